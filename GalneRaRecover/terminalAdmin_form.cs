/*
 * Code-behind for the borderless, top-most payment terminal administration dialog. The constructor
 * subscribes to language, printer-status and terminal open-state events on singleton services, and
 * the FormClosed handler removes those subscriptions again. Both status lights are first set from
 * the services' current state and then kept up to date by the events, which may arrive on other
 * threads and are moved to the UI thread before any control is touched. Each button passes its
 * work to CreditcardTerminalService or BrowserService. The chosen receipt printer is saved only
 * when the close-administration button is used.
 */
using GalneRa.Recover.Classes;
using GalneRa.Recover.Services;
using System;
using System.Windows.Forms;

namespace GalneRa.Recover
{
    public partial class terminalAdmin_form : Form
    {
        /// <summary>
        /// Delegate types that let the event handlers call themselves again on the UI thread
        /// through Control.Invoke.
        /// </summary>
        private delegate void PrinterStatusDelegate(PrintingService.Status status);
        private delegate void TerminalOpenStateDelegate();

        /// <summary>
        /// Cached ConfigService singleton: it is read for the printer list and the saved printer in
        /// the constructor, and written in btnCloseTerminalAdmin_Click.
        /// </summary>
        private ConfigService configService;        

        /// <summary>
        /// Constructor
        /// </summary>
        public terminalAdmin_form()
        {
            // Must run before everything below, because the handlers and the setup code use
            // controls that it creates.
            InitializeComponent();            

            // Translate handler event
            TranslateHandler.Instance.LanguageChanged += LanguageChanged;

            // Print event
            PrintingService.Instance.PrinterStatusChanged += PrinterStatusChanged;

            // Bankterminal event
            CreditcardTerminalService.Instance.OpenStateChanged += TerminalOpenStateChanged;

            // The services outlive the dialog, so its handlers are removed when it closes.
            FormClosed += (sender, e) =>
            {
                // Without these removals the long-lived singletons would keep references to the
                // closed form and keep calling handlers on its disposed controls.
                TranslateHandler.Instance.LanguageChanged -= LanguageChanged;
                PrintingService.Instance.PrinterStatusChanged -= PrinterStatusChanged;
                CreditcardTerminalService.Instance.OpenStateChanged -= TerminalOpenStateChanged;
            };

            // Printers
            configService = ConfigService.Instance;
            // The list is filled before the selection is made. If the saved printer name is not in
            // the list, FindStringExact returns -1 and the combo box is left with no selection.
            cmbBoxPrinter.Items.AddRange(configService.GetPrinters().ToArray());
            cmbBoxPrinter.SelectedIndex = cmbBoxPrinter.FindStringExact(configService.GetTerminalPrinter);

            // Status lights
            ChangeTerminalLight(CreditcardTerminalService.Instance.TerminalOpen);
            // Both lights are set from the current state here, because the events only report
            // changes that happen after subscription.
            ChangePrinterLight(PrintingService.Instance.GetPrinterStatus());

            // Set text
            LanguageChanged();                       
        }

        /// <summary>
        /// Terminalstatus changed event
        /// </summary>
        private void TerminalOpenStateChanged()
        {
            // The event can be raised on a non-UI thread. Invoke blocks until the handler has run
            // again on the UI thread, and the return stops this thread from touching the control.
            if (this.InvokeRequired)
            {
                this.Invoke(new TerminalOpenStateDelegate(TerminalOpenStateChanged));
                return;
            }

            ChangeTerminalLight(CreditcardTerminalService.Instance.TerminalOpen);
        }
        /// <summary>
        /// Resets every translatable caption. It runs once from the constructor and again on each
        /// LanguageChanged event. Translate takes a key and an English fallback text. The Z-report,
        /// X-report and update buttons are not set here, so they keep their designer text.
        /// </summary>
        private void LanguageChanged()
        {
            lblAdminFormHeader.Text = TranslateHandler.Instance.Translate("terminal_-_administration", "Terminal - administration");
            btnRestartTerminalConnection.Text = TranslateHandler.Instance.Translate("restart", "Restart");
            btnInitializeTerminal.Text = TranslateHandler.Instance.Translate("initialize", "Initialize");
            btnCloseTerminalConnection.Text = TranslateHandler.Instance.Translate("close_connection", "Close connection");
            btnReconciliation.Text = TranslateHandler.Instance.Translate("reconciliation", "Reconciliation");
            // The trailing period here, and the colons on the status labels, are added outside
            // Translate, so translated strings should not contain them.
            lblRapportReconciliationInfo.Text = TranslateHandler.Instance.Translate("z_report_x_report_and_reconciliation_more", "Z-RAPPORT, X-RAPPORT and RECONCILIATION all print using reciept printer") + ".";
            lblLastTransactionInfo.Text = TranslateHandler.Instance.Translate("print_a_reciept_of_the_last_known_completed_transaction", "Print a reciept of the last known completed transaction");
            btnLastTransaction.Text = TranslateHandler.Instance.Translate("last_transaction", "Last tranaction");
            btnMerchantInfo.Text = TranslateHandler.Instance.Translate("merchant_information", "Merchant information");
            btnShowLog.Text = TranslateHandler.Instance.Translate("show_logfile", "Show logfile");
            lblTerminalAdminPrinter.Text = TranslateHandler.Instance.Translate("choose_printer_to_print_out_reciepts", "Choose printer to print out reciepts");
            btnCloseTerminalAdmin.Text = TranslateHandler.Instance.Translate("close_administration", "Close administration");
            lblPrinterStatus.Text = TranslateHandler.Instance.Translate("printer_status", "Printer status") + ":";
            lblTerminalStatus.Text = TranslateHandler.Instance.Translate("terminal_status", "Terminal status") + ":";
        }

        /// <summary>
        /// Printer status changed event
        /// </summary>
        /// <param name="status"></param>
        private void PrinterStatusChanged(PrintingService.Status status)
        {
            // Same pattern as TerminalOpenStateChanged, except the status is passed through the
            // object array so the re-invoked call gets the same value.
            if (this.InvokeRequired)
            {
                this.Invoke(new PrinterStatusDelegate(PrinterStatusChanged), new object[] { status });
                return;
            }

            ChangePrinterLight(status);
        }

        /// <summary>
        /// Change the color light of the printer status on the terminal admin form
        /// </summary>     
        private void ChangePrinterLight(PrintingService.Status status)
        {
            // Kontrollér om status er offline
            if (status == PrintingService.Status.Offline)
            {
                // Tænd lampe rød
                colorPrinterStatus.BackColor = System.Drawing.Color.Red;
            }
            else
            {
                // Kontrollér om status er online
                if (status == PrintingService.Status.Online)
                {
                    // Tænd lampe grøn
                    colorPrinterStatus.BackColor = System.Drawing.Color.Green;
                }
                else
                {
                    // Tænd lampe gul
                    colorPrinterStatus.BackColor = System.Drawing.Color.Yellow;
                }
            }
        }

        /// <summary>
        /// Change the color of the terminal status on the terminal admin form
        /// </summary>
        /// <param name="IsTerminalOpen"></param>
        private void ChangeTerminalLight(bool IsTerminalOpen)
        {
            // Kontrollér om terminal er åben
            if (IsTerminalOpen)
            {
                // Tænd lampe grøn
                colorTerminalStatus.BackColor = System.Drawing.Color.Green;
            }
            else
            {
                // Tænd lampe rød
                colorTerminalStatus.BackColor = System.Drawing.Color.Red;
            }
        }

        /// <summary>
        /// Moves the browser to the merchant information page and closes the dialog. The printer
        /// selection is not saved on this path.
        /// </summary>
        private void btnMerchantInfo_Click(object sender, EventArgs e)
        {
            // Skift URL til forhandler information i browseren
            BrowserService.Instance.setUrl("/touch/setup/merchantInfo.asp");
            Close();
        }

        /// <summary>
        /// This is the only path that saves the printer choice. When nothing is selected,
        /// SelectedItem is null and the stored printer is left unchanged.
        /// </summary>
        private void btnCloseTerminalAdmin_Click(object sender, EventArgs e)
        {
            // Opdater printer
            if (cmbBoxPrinter.SelectedItem != null)
            {
                configService.SetTerminalPrinter(cmbBoxPrinter.SelectedItem.ToString());
            }
            Close();
        }

        private void btnReconciliation_Click(object sender, EventArgs e)
        {
            // Afstem terminal            
            CreditcardTerminalService.Instance.Reconciliation();
        }

        /// <summary>
        /// A restart is CloseTerminal followed by OpenTerminal(true). The light is read from
        /// TerminalOpen only after both calls have returned. The click already runs on the UI
        /// thread, so no Invoke is needed.
        /// </summary>
        private void btnRestartTerminalConnection_Click(object sender, EventArgs e)
        {
            // Luk terminal
            CreditcardTerminalService.Instance.CloseTerminal();

            // Genåbn terminal
            CreditcardTerminalService.Instance.OpenTerminal(true);

            // Opdater status lampe
            if (CreditcardTerminalService.Instance.TerminalOpen)
            {
                // Tænd lampe grøn
                colorTerminalStatus.BackColor = System.Drawing.Color.Green;
            }
            else
            {
                // Tænd lampe rød
                colorTerminalStatus.BackColor = System.Drawing.Color.Red;
            }
        }

        /// <summary>
        /// Asks the service to print the receipt of the last completed transaction.
        /// </summary>
        private void btnLastTransaction_Click(object sender, EventArgs e)
        {
            // Print sidste kortbetaling
            CreditcardTerminalService.Instance.PrintLastReciept();
        }
     
        /// <summary>
        /// The light is only ever turned green here. If the terminal did not open, this handler
        /// leaves the light as it was.
        /// </summary>
        private void btnInitializeTerminal_Click(object sender, EventArgs e)
        {
            Classes.DebugLog.Log("Admin clicked open terminal", "CreditcardTerminalAdminForm.btnInitializeTerminal_Click");

            // Åbn terminal
            CreditcardTerminalService.Instance.OpenTerminalAdmin();

            // Opdater status lampe
            if (CreditcardTerminalService.Instance.TerminalOpen)
            {
                // Tænd lampe grøn
                colorTerminalStatus.BackColor = System.Drawing.Color.Green;
            }
        }

        /// <summary>
        /// The light is set to red whatever the result of CloseTerminal.
        /// </summary>
        private void btnCloseTerminalConnection_Click(object sender, EventArgs e)
        {
            Classes.DebugLog.Log("Admin clicked close terminal", "CreditCardTerminalAdminForm.btnCloseTerminalConnection_Click");
            CreditcardTerminalService.Instance.CloseTerminal();

            // Opdater status lampe
            colorTerminalStatus.BackColor = System.Drawing.Color.Red;
        }

        /// <summary>
        /// ShowDialog blocks this dialog until the log viewer is closed. The designer hides this
        /// button.
        /// </summary>
        private void btnShowLog_Click(object sender, EventArgs e)
        {
            // Open LogViewerForm as a dialog
            LogViewerForm logViewerForm = new LogViewerForm();
            logViewerForm.ShowDialog(); // Show the dialog
        }

        /// <summary>
        /// Hidden by the designer, and makes the same call as btn_terminalUpdate_Click.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            CreditcardTerminalService.Instance.UpdateTerminalSoftware();
        }

        /// <summary>
        /// Z-report, X-report and reconciliation each make a single service call. Whatever they
        /// produce comes from the service, and the form adds no status update of its own.
        /// </summary>
        private void btnZRapport_Click(object sender, EventArgs e)
        {
            // Z-rapport
            CreditcardTerminalService.Instance.zreport();
        }

        private void btnXRapport_Click(object sender, EventArgs e)
        {
            // X-rapport
            CreditcardTerminalService.Instance.xreport();
        }

        /// <summary>
        /// The visible UPDATE button. It starts the terminal software update through the service
        /// and does not change any light itself.
        /// </summary>
        private void btn_terminalUpdate_Click(object sender, EventArgs e)
        {
            CreditcardTerminalService.Instance.UpdateTerminalSoftware();
        }
    }
}
