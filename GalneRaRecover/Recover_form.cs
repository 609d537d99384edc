/*
 * Runs the kiosk's main window: a WebView2 page sits under six docked overlay panels (loading,
 * config, no connection, payment, payment wait and payment error), and the events of the singleton
 * services subscribed to in the constructor switch between them. Startup is a chain: Shown starts
 * log cleanup and an update check, UpdateComplete on the startup run opens the terminal through
 * LoadService, and LoadComplete hides the loading panel, wires the terminal's transaction events,
 * loads the config and starts the keybox. ConfigLoaded then hands the browser to BrowserService
 * and starts the heartbeat. Each finished navigation is judged by its page title, and an unknown
 * title swaps in the no-connection panel and starts a connectivity check. Handlers that may be
 * raised off the UI thread re-enter themselves through Invoke or BeginInvoke before touching
 * controls, and closing on the UI thread disposes the heartbeat, keybox and terminal services.
 */
using GalneRa.Recover.Classes;
using GalneRa.Recover.Services;
using Microsoft.Web.WebView2.WinForms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Printing;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Timers;
using System.Windows.Forms;

namespace GalneRa.Recover
{
    /// <summary>
    /// The full-screen kiosk form. It hosts the WebView2 browser and overlays the loading, config,
    /// no-connection and payment panels on it, and it wires the singleton services' events to them.
    /// </summary>
    public class Recover_form : System.Windows.Forms.Form
    {
        #region Declarations

        /// <summary>
        /// Set from ConfigService.LoadConfig in LoadComplete and replaced by RecoverConfig.Instance
        /// in btnConfikOK_Click. The host rewrite in LoadComplete reads and saves through this
        /// reference.
        /// </summary>
        private Classes.RecoverConfig config;
        /// <summary>
        /// Taken from ConfigService.Instance in the constructor. The config panel toggle uses it
        /// for the printer list, and the Save button uses it to persist settings.
        /// </summary>
        private Services.ConfigService configService;

        /// <summary>
        /// Owns the two WinForms timers created in InitializeComponent, so Dispose stops and frees
        /// them along with this container.
        /// </summary>
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Public so BrowserService.setBrowser and Connectivity.DoCheck can be handed the same
        /// WebView2 instance the form shows.
        /// </summary>
        public Microsoft.Web.WebView2.WinForms.WebView2 browser2;
        private System.Windows.Forms.Panel pnlConfig;
        private System.Windows.Forms.Label lblTerminalPrinterInfo;
        private System.Windows.Forms.ComboBox cmbBoxTerminalPrinter;
        private System.Windows.Forms.Label lblTerminalPrinter;
        private System.Windows.Forms.TextBox txtBoxConfigClubNo;
        private System.Windows.Forms.Label lblConfigCountry;
        private System.Windows.Forms.Label lblConfigClubNo;
        private System.Windows.Forms.Button btnConfigOK;
        private System.Windows.Forms.Label lblConfigErrorMsg;
        private System.Windows.Forms.Label lblTouchConfig;
        /// <summary>
        /// Ticks once a second (the interval is set in the constructor). Its Enabled flag also
        /// serves as the "retry in progress" signal that Browser2_DocumentCompleted and startTimer
        /// check.
        /// </summary>
        private System.Windows.Forms.Timer timer_countDown;
        private System.Windows.Forms.Panel pnlNoConnection;
        private System.Windows.Forms.Label lblStatus;
        private System.Windows.Forms.ProgressBar pbStatus;
        private System.Windows.Forms.Label lblCountDown;
        private System.Windows.Forms.Panel pnlPayment;
        private System.Windows.Forms.TableLayoutPanel tblPayment;
        private System.Windows.Forms.Panel pnlLoading;
        private System.Windows.Forms.Label lblLoading;
        private System.Windows.Forms.PictureBox pBoxLoadingSpinner;
        private System.Windows.Forms.Panel pnlPaymentWait;
        private System.Windows.Forms.TableLayoutPanel tblPaymentWait;
        private System.Windows.Forms.PictureBox picBoxSpinner;
        private System.Windows.Forms.Label lblCommunication;
        private System.Windows.Forms.Label lblPaymentTerminalMsg;
        private System.Windows.Forms.PictureBox picBoxPayment;
        private System.Windows.Forms.Panel pnlPaymentError;
        private System.Windows.Forms.Label lblPaymentError;
        private System.Windows.Forms.Button btnPaymentErrorOk;
        /// <summary>
        /// Ticks every 1000 ms and counts ErrorTimer down before closing the payment error panel.
        /// </summary>
        private System.Windows.Forms.Timer timerErrorMessage;
        private System.Windows.Forms.ComboBox cmbCountry;
        /// <summary>
        /// 90000 ms is 90 s. When it elapses, the error panel is shown and the current transaction
        /// is cancelled.
        /// </summary>
        private System.Timers.Timer transactionCancelTimer = new System.Timers.Timer(90000);
        /// <summary>
        /// 30000 ms is 30 s.
        /// </summary>
        private System.Timers.Timer transactionCloseTimer = new System.Timers.Timer(30000);
        #endregion

        #region constructer & destructor
        /// <summary>
        /// InitializeComponent has to run first, because every later line of this constructor reads
        /// or positions controls it creates.
        /// </summary>
        public Recover_form()
        {
            try
            {
                InitializeComponent();
            }
            catch (System.Exception ex)
            {
                // The exception is logged and rethrown, so no half-built form is used.
                LogHandler.Instance.Log( ex, "Recover.Form.Recover_Form");
                throw;
            }

            // The keybox config must be loaded before LoadComplete runs, which reads HasConfig to
            // start the keybox thread.
            KeyboxConfig kbconfig = KeyboxConfig.Instance;
            kbconfig.LoadConfig();
            DebugLog.Log("KeyBoxConfig.Hasconfig: " + kbconfig.HasConfig, "Recover.Form.LoadComplete");

            // Only the handler is attached here. The 90 s countdown begins when something calls
            // Start on the timer.
            transactionCancelTimer.Elapsed += new ElapsedEventHandler(transactionCancelTimer_Elapsed);

            // The updater's two events are handled differently: UpdateProgressChange marshals
            // itself to the UI thread, while UpdateComplete only starts a thread and touches no
            // control.
            UpdaterService updateService = Services.UpdaterService.Instance;
            updateService.UpdateComplete += new Services.UpdaterService.UpdateCompleteHandler(UpdateComplete);
            updateService.UpdateProgressChange += new Services.UpdaterService.UpdateProgressChangeHandler(UpdateProgressChange);

            CreditcardTerminalService ccard = CreditcardTerminalService.Instance;
            // The terminal service can raise error messages from any thread, because
            // setErrorMessage posts itself to the UI thread with BeginInvoke.
            ccard.SetErrorMessage += new Services.CreditcardTerminalService.SetErrorMessageHandler(setErrorMessage);

            LoadService load = Services.LoadService.Instance;
            // LoadComplete is the step that finally hides the loading panel shown at the end of
            // this constructor.
            load.LoadComplete += new Services.LoadService.LoadCompleteHandler(LoadComplete);

            TranslateHandler translate = Classes.TranslateHandler.Instance;
            // LanguageChanged sets label texts without checking InvokeRequired, so this event has
            // to be raised on the UI thread.
            translate.LanguageChanged += new TranslateHandler.LanguageChangedHandler(LanguageChanged);

            ScriptingService scriptService = Services.ScriptingService.Instance;
            // ClearIECache goes through ShowPanel, which marshals itself, so this event may come
            // from any thread.
            scriptService.ClearCacheFired += new ScriptingService.ClearCacheHandler(ClearIECache);

            //Setting up panels
            pbStatus.Minimum = 0;
            // Together with the step of 5 added in tickProgressStatus, a maximum of 100 gives a
            // countdown of exactly 20 ticks.
            pbStatus.Maximum = 100;
            pbStatus.Visible = false;
            lblCountDown.Visible = false;
            // 1000 ms makes each tick one second of the retry countdown, so the displayed count is
            // in seconds.
            timer_countDown.Interval = 1000;
            // Every finished navigation, successful or not, goes to Browser2_DocumentCompleted,
            // which decides between showing the page and the no-connection panel.
            browser2.NavigationCompleted += new EventHandler<Microsoft.Web.WebView2.Core.CoreWebView2NavigationCompletedEventArgs>(Browser2_DocumentCompleted);
            // Initialization completes asynchronously after the control is created. The handler
            // replays terminal state that may have arrived before the browser was ready.
            browser2.CoreWebView2InitializationCompleted += new EventHandler<Microsoft.Web.WebView2.Core.CoreWebView2InitializationCompletedEventArgs>(Browser2_CoreWebView2InitializationCompleted);

            configService = Services.ConfigService.Instance;
            // Raised to show or hide the config panel. The handler marshals itself with Invoke.
            configService.ToggleConfigPanel += new Services.ConfigService.ToggleConfigPanelHandler(configService_ToggleConfigPanel);
            // Raised once the config is loaded. That handler is where the browser is handed to
            // BrowserService and the heartbeat thread starts.
            configService.ConfigLoadedComplete += new Services.ConfigService.ConfigLoadedHandler(configService_ConfigLoaded);


            // For example, with a form 1315 wide, a status label 0 wide and this label 400 wide:
            // 1315 / 2 = 657, then 657 - 400 + 200 = 457.
            lblLoading.Left = ((this.Width - lblStatus.Width) / 2 - lblLoading.Width) + 200;
            // The loading text sits 100 px above the bottom edge of the form.
            lblLoading.Top = this.Height - 100;

            // On the same numbers, 657 + 210 = 867, which puts the spinner 10 px right of the
            // label's right edge at 857. It is also 5 px higher.
            pBoxLoadingSpinner.Left = (this.Width - lblStatus.Width) / 2 + 210;
            pBoxLoadingSpinner.Top = this.Height - 105;
            
            // The loading panel stays on top from here until LoadComplete hides it or ShowPanel
            // switches to another panel.
            pnlLoading.Visible = true;
            pnlLoading.BringToFront();

            // setErrorMessage re-centres this label and the button every time a message is shown,
            // so these positions hold only until then.
            lblPaymentError.Left = ((this.Width - lblPaymentError.Width) / 2 - lblPaymentError.Width) + 200;
            // With the designer label (227 wide) on a 1315-wide form: (1315 - 227) / 2 = 544, then
            // 544 - 227 + 200 = 517.
            lblPaymentError.Top = this.Height - 100;

            btnPaymentErrorOk.Left = ((this.Width - lblPaymentError.Width) / 2 - lblPaymentError.Width) + 200;
            // With the 22 px label height, 80 - 22 = 58, so the button's Top is the form height
            // minus 58.
            btnPaymentErrorOk.Top = this.Height - (80 - lblPaymentError.Height);

        }

        /// <summary>
        /// Disposing the container stops and frees the timers. base.Dispose then disposes the child
        /// controls, including the WebView2.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion
        #region Browser_CoreWebView2InitializationCompleted
        /// <summary>
        /// Runs on the UI thread once the WebView2 core exists. Mounting the handler and replaying
        /// the missed status are two separate checks, so both can happen in one call.
        /// </summary>
        private void Browser2_CoreWebView2InitializationCompleted(object sender, Microsoft.Web.WebView2.Core.CoreWebView2InitializationCompletedEventArgs e)
        {

            // WebView2 finishes initializing asynchronously. If the terminal open-status handler
            // wasn't mounted yet, it is mounted now.
            if(!CreditcardTerminalService.Instance.IsTerminalOpenStatusInstanciated())
            {
                DebugLog.Log("TerminalOpenStatus even was not mounted", "Recover.Form.Browser2_CoreWebView2InitializationCompleted");
                BrowserService.Instance.MountHandler();
            }

            // A terminal open-status change that arrived before the browser was ready is replayed
            // here.
            if (CreditcardTerminalService.Instance.HasMissedOpenHandlerStatus)
            {
                DebugLog.Log("Force call to TerminalOpenStatusChange", "Recover.Form.Browser2_CoreWebView2InitializationCompleted");
                BrowserService.Instance.TerminalOpenStatusChange();
            }

        }
        #endregion
        #region LoadComplete
        /// <summary>
        /// Raised by LoadService, usually after OpenTerminal was started on its own thread. Invoke
        /// is synchronous, so the raising thread waits until the whole UI-thread run below has
        /// finished.
        /// </summary>
        public void LoadComplete()
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new MethodInvoker(this.LoadComplete));
            }
            else
            {
                pnlLoading.Visible = false;

                // The terminal's connected state is logged before it decides whether the payment
                // events get wired.
                DebugLog.Log("CreditcardTerminalService.Instance.TerminalConnected: " + CreditcardTerminalService.Instance.TerminalConnected, "Recover.Form.LoadComplete");
                // The terminal events are wired only when a terminal is connected; otherwise the
                // payment panels are never driven by them.
                if (CreditcardTerminalService.Instance.TerminalConnected == true)
                {
                    // The printer status test gets its own thread so LoadComplete doesn't wait on
                    // the printer.
                    Thread testprintThread = new Thread(new ThreadStart(Services.PrintingService.Instance.startPrinterStatusTest));
                    testprintThread.Start();

                    // These handlers are added on every call, so this method is expected to run
                    // once per form. A second run would deliver each terminal event twice.
                    CreditcardTerminalService.Instance.TerminalMessage += new Services.CreditcardTerminalService.TerminalMessageHandler(SetPaymentMessage);
                    CreditcardTerminalService.Instance.TransactionInitiated += new Services.CreditcardTerminalService.TransactionInitiatedHandler(TransactionInitiated);
                    CreditcardTerminalService.Instance.TransactionComplete += new Services.CreditcardTerminalService.TransactionCompleteHandler(TransactionComplete);
                    CreditcardTerminalService.Instance.TransactionError += new Services.CreditcardTerminalService.TransactionErrorHandler(TransactionError);
                    CreditcardTerminalService.Instance.TransactionCancel += new Services.CreditcardTerminalService.TransactionCancelHandler(Instance_TransactionCancel);
                }
                // LoadConfig's result is the object whose Host is checked and rewritten below.
                config = configService.LoadConfig();

                // HasConfig was filled by the LoadConfig call in the constructor.
                // InvokeCloseKeybox uses the same flag on shutdown.
                if (KeyboxConfig.Instance.HasConfig)
                {
                    ThreadStart keyboxStart = new ThreadStart(Services.KeyboxService.Instance.Start);
                    Thread keyboxThread = new Thread(keyboxStart);
                    keyboxThread.Start();
                }

                // This block dereferences config from LoadConfig above, so it relies on LoadConfig
                // returning an object whenever ConfigExists is true.
                if (RecoverConfig.Instance.ConfigExists())
                {

                    //change host if needed
                    if (config.Host.StartsWith("www."))
                    {
                        config.Host = config.Host.Replace("www.", "touch.");
                        config.SaveConfig();
                    }

                    if (config.Host.StartsWith("legacy-devhost"))
                    {
                        config.Host = config.Host.Replace("legacy-devhost", "dev.touchportal.example");
                        config.SaveConfig();
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Raised when the terminal starts cancelling a transaction. ShowPanel marshals the call,
        /// and the wait panel stays up until another event switches it.
        /// </summary>
        private void Instance_TransactionCancel()
        {
            DebugLog.Log("Waiting for transaction to be canceled!", "Recover.Form.Instance_TransactionCancel");
            ShowPanel(PanelType.PaymentWaitPanel);
        }

        /// <summary>
        /// Called when the terminal reports a finished transaction. Each ShowPanel call is a
        /// separate synchronous Invoke when raised off the UI thread.
        /// </summary>
        private void TransactionComplete(bool approved, string reciept)
        {
            DebugLog.Log("Transaction complete", "Recover.Form.TransactionComplete");
            // ShowPanel hides every panel first, so the call below decides which panel stays.
            ShowPanel(PanelType.Browser);
            // Approved, not-ready or pending-cancel states keep the wait panel up. In the code
            // here, only ScriptingService_GalneRaTransactionComplete switches it back to the
            // browser.
            if (approved || !CreditcardTerminalService.Instance.Ready || CreditcardTerminalService.Instance.CancelLastTransaction)
            {
                ShowPanel(PanelType.PaymentWaitPanel);
            }
            else
            {
                ShowPanel(PanelType.Browser);
            }
        }

        /// <summary>
        /// The receipt and error flag are not used here. Only errorMsg reaches the panel.
        /// </summary>
        private void TransactionError(bool error, string reciept, string errorMsg)
        {
            try
            {
                 // Source can be null before any navigation. The log is wrapped so it can never
                 // stop the error panel from showing.
                 DebugLog.Log("Page: " + browser2.Source.AbsoluteUri, "Recover.Form.TransactionError");
            }
            catch (Exception ex)
            {

            }
            ShowPanel(PanelType.PaymentErrorPanel);
            // The OK button is shown and no auto-close timer starts, so the panel stays until the
            // user taps OK.
            setErrorMessage(errorMsg, true, false, 0);
        }

        /// <summary>
        /// Raised when a payment starts. The payment panel covers the page until a completion,
        /// error or cancel event replaces it.
        /// </summary>
        private void TransactionInitiated()
        {
            try
            {
                 DebugLog.Log("Page: " + browser2.Source.AbsoluteUri, "Recover.Form.TransactionInitiated");
            }
            catch (Exception ex)
            {

            }
            ShowPanel(PanelType.PaymentPanel);  
        }

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread and repeats by default.
        /// Stopping first makes the cancel run once, and the UI calls below marshal themselves.
        /// </summary>
        private void transactionCancelTimer_Elapsed(object sender, ElapsedEventArgs eventargs)
        {
            transactionCancelTimer.Stop();
            try
            {
                DebugLog.Log("Timer done, transaction is being canceled.", "Recover.Form.transactionCancelTimer_Elapsed");
            }
            catch (Exception ex)
            {
                // A logging failure is caught, so the error panel and the cancel below still run.
                LogHandler.Instance.Log(ex.Message, "Recover.Form.transactionCanceltimer_Elapsed");
            }
            ShowPanel(PanelType.PaymentErrorPanel);
            DebugLog.Log("Showing Payment error panel", "Recover.Form.transacitonCancelTimer_Elapsed");
            // The translated text gets a full stop appended before it is shown with the OK button
            // and without the auto-close timer.
            setErrorMessage(Classes.TranslateHandler.Instance.Translate("An_error_has_occured_during_communication_with_GalneRa_your_payment_is_being_canceled", "An error has occured during communication with GalneRa, your payment is being canceled", "recover_", "") + ".", true, false, 0);
            // The cancel runs on its own thread, so neither the timer thread nor the UI waits on
            // the terminal.
            ThreadStart doTransactionCancelThreadStart = new ThreadStart(Services.CreditcardTerminalService.Instance.CancelTransaction);
            Thread doTransactionCancelThread = new Thread(doTransactionCancelThreadStart);
            // The thread is started and not joined, so this handler returns as soon as the cancel
            // is under way.
            doTransactionCancelThread.Start();  
        }


        /// <summary>
        /// Raised by the scripting service once the page reports its side of the transaction as
        /// done. The terminal is told first, then the page is shown.
        /// </summary>
        private void ScriptingService_GalneRaTransactionComplete()
        {
            CreditcardTerminalService.Instance.TransactionFinished();
            ShowPanel(PanelType.Browser);
        }


        #region ShowBrowser
        /// <summary>
        /// Unlike ShowPanel, this leaves the payment wait and error panels as they are and does not
        /// bring the browser to the front.
        /// </summary>
        public void ShowBrowser()
        {
            // Invoke is synchronous, so a caller on another thread returns only after the controls
            // below have changed.
            if (this.InvokeRequired)
            {
                this.Invoke(new MethodInvoker(this.ShowBrowser));
            }
            else
            {
                lblCountDown.Visible = false;
                pbStatus.Visible = false;
                pnlNoConnection.Visible = false;
                pnlLoading.Visible = false;
                pnlPayment.Visible = false;
                pnlConfig.Visible = false;
                browser2.Visible = true;
            }
        }
        #endregion
        #region Browser_DocumentCompleted
        /// <summary>
        /// WebView2 raises NavigationCompleted on the UI thread, so controls are changed here
        /// directly. A recognised title or a "setlocal:" title counts as a loaded page; anything
        /// else hides the browser behind the no-connection panel.
        /// </summary>
        private void Browser2_DocumentCompleted(object sender, Microsoft.Web.WebView2.Core.CoreWebView2NavigationCompletedEventArgs e)
        {
            DebugLog.Log("DocumentComplete", "Recover.Form.browser_DocumentCompleted");

            // Any ongoing terminal action is logged to LogHandler, which makes a failed navigation
            // during a payment traceable.
            if (CreditcardTerminalService.Instance.CurrentAction != CreditcardTerminalService.TerminalAction.None)
            {
                LogHandler.Instance.Log("Terminal action: " + CreditcardTerminalService.Instance.CurrentAction, "Recover.Form.browser_DocumentCompleted");
            }
            // Navigation results are evaluated only when the browser reports a source.
            if (!String.IsNullOrEmpty(browser2.Source.ToString()))
            {

                // While a retry countdown is running, navigation results are ignored; the
                // countdown itself ends in a browser reset.
                if (!timer_countDown.Enabled)
                {
                    DebugLog.Log("timer not running", "Recover.Form.browser_DocumentCompleted");
                    // Before CoreWebView2 exists there is no document title to judge, so nothing
                    // is changed.
                    if (browser2.CoreWebView2 != null)
                    {
                        // Both titles are compared exactly and case-sensitively, so "galnera"
                        // would fall through to the checks below.
                        if ((browser2.CoreWebView2.DocumentTitle == "GalneRa") || (browser2.CoreWebView2.DocumentTitle == "GalneRa - TouchScreen"))
                        {
                            if (timer_countDown.Enabled) { timer_countDown.Stop(); }
                            pnlNoConnection.Visible = false;
                            browser2.Visible = true;
                        }
                        else
                        {
                            DebugLog.Log("browser2.CoreWebView2.DocumentTitle: " + browser2.CoreWebView2.DocumentTitle, "Recover.Form");
                            // The title is padded with 17 dots so Substring(0, 9) never throws on
                            // short titles; "abc" becomes "abc......" and simply fails the match.
                            // Titles starting with "setlocal:" count as a loaded page.
                            if ((browser2.CoreWebView2.DocumentTitle + ".................").Substring(0, 9) == "setlocal:")
                            {
                                if (timer_countDown.Enabled) { timer_countDown.Stop(); }
                                pnlNoConnection.Visible = false;
                                browser2.Visible = true;
                            }
                            else
                            {
                                try
                                {
                                    try
                                    {
                                        // WebErrorStatus from the event args tells why the
                                        // navigation ended, for example a failed connection.
                                        DebugLog.Log(e.WebErrorStatus + " page: " + browser2.Source.AbsoluteUri, "Recover.Form.browser_DocumentCompleted");
                                    }
                                    catch
                                    {
                                        DebugLog.Log("Not able to get body page: " + browser2.Source.AbsoluteUri, "Recover.Form.browser_DocumentCompleted");
                                    }
                                }
                                catch (Exception ex)
                                {
                                    LogHandler.Instance.Log(ex, "Recover.Form.browser_DocumentCompleted");
                                }
                                // The page is hidden before the panel is shown, so the error page
                                // never appears above the overlay.
                                browser2.Visible = false;
                                pnlNoConnection.Visible = true;


                                // While a transaction is running, only the panel swap above
                                // happens and no connection check is started.
                                if (CreditcardTerminalService.Instance.CurrentAction != CreditcardTerminalService.TerminalAction.Transaction)
                                {
                                    if (!timer_countDown.Enabled)
                                    {
                                        DebugLog.Log("DocumentComplete: Doing refresh!", "Recover.Form.browser_DocumentCompleted");
                                        // The check runs off the UI thread and gets the form and
                                        // the browser so it can report back through the form's
                                        // marshalled methods.
                                        Thread connctionCheckThread = new Thread(delegate ()
                                        {
                                            Classes.Connectivity.Instance.DoCheck(this, browser2);
                                        });
                                        // The thread is not joined, so the UI thread is free while
                                        // the check runs.
                                        connctionCheckThread.Start();
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        #endregion

        #region startTimer (For connection check)
        /// <summary>
        /// Matches startTimer's signature, so BeginInvoke can post startTimer back to the UI
        /// thread.
        /// </summary>
        public delegate void TimerDelegate();

        /// <summary>
        /// Restarts the progress bar at 0 and starts the countdown only if it isn't already
        /// running. A running countdown keeps its phase and Counter.
        /// </summary>
        public void startTimer()
        {
            if (this.InvokeRequired)
            {
                // BeginInvoke lets callers off the UI thread return at once. Counter and the label
                // are not reset here, only the bar.
                this.BeginInvoke(new TimerDelegate(startTimer));
            }
            else
            {
                pbStatus.Value = 0;
                if (!timer_countDown.Enabled)
                {
                    timer_countDown.Start();
                }
            }
        }
        #endregion
        #region SetPaymentMessage
        /// <summary>
        /// The object parameter still binds to the String-typed InvokeDelegate, so a message
        /// marshalled from another thread is passed through as that argument.
        /// </summary>
        public void SetPaymentMessage(object msg)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new InvokeDelegate(SetPaymentMessage), msg);  
            }
            else
            {
                string vPaymentMsg;
                // Terminal text is lowercased and its line breaks turned into "<br/>", so every
                // key below ends in "<br/>". For example, "Godkendt\r\n" matches "godkendt<br/>",
                // but "Godkendt" without a trailing break falls to the default case.
                switch (RemoveLineBreaks(msg.ToString().ToLower()))
                {
                    case "indsæt kort<br/>":
                        vPaymentMsg = Classes.TranslateHandler.Instance.Translate("insert_card", "Insert card", "recover_", "");
                        break;
                    case "godkendt<br/>":
                        vPaymentMsg = Classes.TranslateHandler.Instance.Translate("approved", "Approved", "recover_", "");
                        break;
                    case "afbrudt af kunde<br/>":
                        vPaymentMsg = Classes.TranslateHandler.Instance.Translate("interrupted_by_the_customer", "Interrupted by the customer", "recover_", "");
                        break;
                    case "afvist<br/>":
                        vPaymentMsg = Classes.TranslateHandler.Instance.Translate("rejected", "Rejected", "recover_", "");
                        break;
                    case "tast pin+ok<br/>":
                        vPaymentMsg = Classes.TranslateHandler.Instance.Translate("Enter_pin_code__ok", "Enter pin code + OK", "recover_", "");
                        break;
                    case "tag kortet<br/>":
                        vPaymentMsg = Classes.TranslateHandler.Instance.Translate("remove_card", "Remove card", "recover_", "");
                        break;
                    case "teknisk fejl<br/>":
                        vPaymentMsg = Classes.TranslateHandler.Instance.Translate("technical_error", "Technical error", "recover_", "");
                        break;
                    case "køb<br/>vent<br/>":
                        vPaymentMsg = Classes.TranslateHandler.Instance.Translate("purchase_wait", "Purchase please wait", "recover_", "");
                        break;
                    case "forkert pin<br/>":
                        vPaymentMsg = Classes.TranslateHandler.Instance.Translate("incorrect_pin_code", "Incorrect pin code", "recover_", "");
                        break;
                    case "læsefejl<br/>prøv igen<br/>":
                        vPaymentMsg = Classes.TranslateHandler.Instance.Translate("read_error_try_again", "Read error, try again", "recover_", "");
                        break;
                    case "annullering<br/>vent<br/>":
                        vPaymentMsg = Classes.TranslateHandler.Instance.Translate("canceling_please_wait", "Canceling, please wait", "recover_", "");
                        break;
                    case "chip lesefeil<br/>":
                        vPaymentMsg = Classes.TranslateHandler.Instance.Translate("chip_read_error", "Chip read error", "recover_", "");
                        break;
                    case "afstemning 1<br/>venter 1<br/>":
                        vPaymentMsg = Classes.TranslateHandler.Instance.Translate("reconciliation_waiting_1", "Reconciliation waiting 1", "recover_", "");
                        break;
                    case "udskrift<br/>":
                        vPaymentMsg = Classes.TranslateHandler.Instance.Translate("print", "Print", "recover_", "");
                        break;
                    // Card brand names are shown as the terminal sent them, in their original case
                    // and line breaks, with no translation.
                    case "visadankort<br/>":
                        vPaymentMsg = msg.ToString();
                        break;
                    case "mastercard<br/>":
                        vPaymentMsg = msg.ToString();
                        break;
                    default:
                        vPaymentMsg = msg.ToString();
                        // The colons around the text show any leading or trailing whitespace that
                        // kept it from matching a case.
                        DebugLog.Log("PaymentMessage:" + msg.ToString().ToLower() + ":", "Recover.Form.SetPaymentMessage");
                        break;
                }
                // Set on the UI thread; the label is centred by its table cell, so a longer text
                // needs no repositioning.
                lblPaymentTerminalMsg.Text = vPaymentMsg;
            }
        }
        #endregion
        #region RemoveLineBreaks
        /// <summary>
        /// Produces the switch keys used in SetPaymentMessage. An input with no line breaks comes
        /// back unchanged.
        /// </summary>
        private static String RemoveLineBreaks(String input)
        {
            // "\r\n" must be replaced before the lone "\r" and "\n", or one Windows line break
            // would become two "<br/>" tags. For example, "a\r\nb\n" becomes "a<br/>b<br/>".
            input = input.Replace("\r\n", "<br/>");
            input = input.Replace("\r", "<br/>");
            input = input.Replace("\n", "<br/>");
            return input;
        }
        #endregion
                                                                   
        #region SetStatusMessage
        /// <summary>
        /// Shared by setStatusMessage and SetPaymentMessage for marshalling one string argument to
        /// the UI thread.
        /// </summary>
        public delegate void InvokeDelegate(String message);
        /// <summary>
        /// BeginInvoke returns at once to a worker caller. For example, a 300 px wide label on a
        /// 1315 px form gets Left (1315 - 300) / 2 = 507.
        /// </summary>
        public void setStatusMessage(String message)
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new InvokeDelegate(setStatusMessage), message);
            }
            else
            {
                lblStatus.Text = message;
                lblStatus.Top = this.Height - 100;
                lblStatus.Left = (this.Width - lblStatus.Width) / 2;
            }
        }
        #endregion
        #region SetErrorMessage
        /// <summary>
        /// Carries all four parameters of setErrorMessage through BeginInvoke.
        /// </summary>
        public delegate void InvokeSetErrorMessage(string message, bool showButton, bool startTimer, int timer);

        /// <summary>
        /// message is shown on the error panel, showButton controls the OK button, and startTimer
        /// with timer starts the auto-close count in seconds. The panel itself is not made visible
        /// here; callers use ShowPanel for that.
        /// </summary>
        public void setErrorMessage(string message, bool showButton, bool startTimer, int timer)
        {
            if (this.InvokeRequired)
            {

                // BeginInvoke, so a terminal or timer thread raising the error does not wait for
                // the UI.
                this.BeginInvoke(new InvokeSetErrorMessage(setErrorMessage), message, showButton, startTimer, timer);
            }
            else
            {
                // Clearing the text first makes the auto-sized label resize from empty before
                // taking the new message.
                lblPaymentError.Text = "";
                lblPaymentError.Text = message;
                // The label auto-sizes, so its width is measured after Text is set. For example,
                // with a 1315-wide panel a 200-wide button gets Left 557.
                lblPaymentError.Left = (pnlPaymentError.Width - lblPaymentError.Width) / 2;
                btnPaymentErrorOk.Left = (pnlPaymentError.Width - btnPaymentErrorOk.Width) / 2;
                // The button is placed 50 px below the label's top edge, so it sits under a
                // one-line message.
                btnPaymentErrorOk.Top = lblPaymentError.Top + 50;
                btnPaymentErrorOk.Visible = showButton;

                if (startTimer)
                {
                    // A second message while the timer runs overwrites ErrorTimer, and Start on a
                    // running timer leaves it running. The auto-close count starts over from the
                    // new value.
                    ErrorTimer = timer;
                    timerErrorMessage.Start();

                }
            }
        }
        #endregion

        #region configService_ConfigLoaded
        /// <summary>
        /// The Invoke-then-return pattern runs the whole body once, on the UI thread.
        /// </summary>
        private void configService_ConfigLoaded()
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new MethodInvoker(this.configService_ConfigLoaded));
                return;
            }

            BrowserService browserService = BrowserService.Instance;
            // BrowserService gets the form's browser here, and the scripting service is then taken
            // from BrowserService.
            browserService.setBrowser(browser2);

            ScriptingService scriptService = browserService.GetScriptingService;
            // Every ConfigLoaded event adds these handlers again and starts another heartbeat
            // thread, so the event is expected once.
            scriptService.OpenTerminalSettings += new ScriptingService.OpenTerminalSettingsHandler(GetScriptingService_OpenTerminalSettings);
            scriptService.GalneRaTransactionComplete += new ScriptingService.GalneRaTransactionHandler(ScriptingService_GalneRaTransactionComplete);


            // The heartbeat starts only once a config has been loaded.
            ThreadStart beatStart = new ThreadStart(HeartBeatService.Instance.Start);
            Thread beatThread = new Thread(beatStart);
            beatThread.Start();
        }
        #endregion

        #region GetScriptingService..OpenTerminalSettings
        /// <summary>
        /// ShowDialog is modal and this handler doesn't check InvokeRequired, so it has to be
        /// raised on the UI thread. It blocks there until the dialog closes.
        /// </summary>
        private void GetScriptingService_OpenTerminalSettings()
        {
            using (terminalAdmin_form terminalAdmin = new terminalAdmin_form())
            {
                terminalAdmin.ShowDialog();
                // Only a Yes result brings up the payment panel. The using block disposes the
                // dialog either way.
                if (terminalAdmin.DialogResult == System.Windows.Forms.DialogResult.Yes)
                {
                    pnlPayment.Visible = true;
                    pnlPayment.BringToFront();
                }
            }
        }
        #endregion

        #region configService_ToggleConfigPanel
        /// <summary>
        /// Showing the panel rebuilds the printer list each time, and hiding it leaves the list as
        /// it is.
        /// </summary>
        private void configService_ToggleConfigPanel()
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new MethodInvoker(this.configService_ToggleConfigPanel));
            }
            else
            {
                if (pnlConfig.Visible == true)
                {
                    pnlConfig.Visible = false;
                }
                else
                {
                    // Clearing first stops printers from being listed twice when the panel is
                    // opened again.
                    cmbBoxTerminalPrinter.Items.Clear();
                    cmbBoxTerminalPrinter.Items.AddRange(configService.GetPrinters().ToArray());

                    // GetPrinters must return at least one entry, because index 0 on an empty list
                    // throws. Index 0 means "no printer chosen" in btnConfikOK_Click.
                    cmbBoxTerminalPrinter.SelectedIndex = 0;
                    
                    pnlConfig.Visible = true;
                    pnlConfig.BringToFront();
                    // The club number box gets focus, so typing and Enter go straight to the
                    // config form.
                    txtBoxConfigClubNo.Focus();
                }
            }
        }
        #endregion
        #region closing
        /// <summary>
        /// The order of the shutdown steps matters: the heartbeat and keybox stop before the
        /// terminal, and only the terminal step receives the closing args.
        /// </summary>
        private void Recover_form_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
        {
            DebugLog.Log("Recover closing! Reason for closing: " + e.CloseReason, "Recover.Form.Recover_form_FormClosing");
            // Off the UI thread, only the terminal is closed, marshalled through Invoke.
            if (this.InvokeRequired)
            {
                try
                {
                    DebugLog.Log("Form closing! Invoke required to close terminal", "Recover_form_FormClosing");
                    this.Invoke(new InvokeTerminalCloseDelegate(this.InvokeCloseTerminal), e);
                }
                catch (System.Exception ex)
                {
                    DebugLog.Log("Error orrured when closing form", "Recover_form_FormClosing");
                }
            }
            else
            {
                // Heartbeat, keybox and terminal are closed in this order. Each step is in its own
                // try, so one failure doesn't skip the rest.
                try
                {
                    this.InvokeCloseHeartBeat();
                }
                catch
                {
                    DebugLog.Log("Closing heartbeat resulted in an error!", "Recover_form_FormClosing");
                }

                try
                {
                    this.InvokeCloseKeybox();
                }
                catch
                {
                    DebugLog.Log("Closing keybox resulted in an error!", "Recover_form_FormClosing");
                }
                try
                {
                    this.InvokeCloseTerminal(e);
                }
                catch
                {
                    DebugLog.Log("Closing terminal resulted in an error!", "Recover_form_FormClosing");
                }
            }
        }

        public delegate void InvokeTerminalCloseDelegate(System.Windows.Forms.FormClosingEventArgs e);
        /// <summary>
        /// FormClosing gets the form and the closing args before Dispose releases the terminal
        /// service. Exceptions are logged, so closing continues.
        /// </summary>
        private void InvokeCloseTerminal(System.Windows.Forms.FormClosingEventArgs e)
        {
            try
            {
                DebugLog.Log("Start of InvokoCloseTerminal method", "Recover.Form.InvokeCloseTerminal");
                // Without a started terminal service, nothing is closed or disposed.
                if (CreditcardTerminalService.IsStarted())
                {

                    CreditcardTerminalService.Instance.FormClosing(this, e);
                    DebugLog.Log("Terminal service is about to close", "Recover.Form.InvokeCloseTerminal");
                    CreditcardTerminalService.Instance.Dispose();
                    DebugLog.Log("Terminal service is CLOSED!", "Recover.Form.InvokeCloseTerminal");
                }
            }
            catch (Exception eerr)
            {
                DebugLog.Log(eerr.Message, "Recover.Form.InvokeCloseTerminal");
            }
        }

        /// <summary>
        /// Exceptions from Dispose are logged here, so the caller's own catch only sees failures
        /// outside this method.
        /// </summary>
        private void InvokeCloseKeybox()
        {
            try
            {
                DebugLog.Log("Start of InvokoCloseTerminalKeybox method", "Recover.Form.InvokeCloseKeybox");
                // This matches the start condition in LoadComplete, so only a keybox that was
                // started is disposed.
                if (KeyboxConfig.Instance.HasConfig)
                {
                    DebugLog.Log("Keybox service is about to close", "Recover.Form.InvokeCloseKeybox");
                    KeyboxService.Instance.Dispose();
                    DebugLog.Log("Keybox service is CLOSED!", "Recover.Form.InvokeCloseKeybox");
                }
            }
            catch (Exception eerr)
            {
                DebugLog.Log(eerr.Message, "Recover.Form.InvokeCloseKeybox");
            }
        }

        /// <summary>
        /// Disposes the heartbeat service without any condition, whether or not ConfigLoaded
        /// started its thread.
        /// </summary>
        private void InvokeCloseHeartBeat()
        {
            try
            {
                DebugLog.Log("HeartBeat service is about to close", "Recover.Form.InvokeCloseHeartBeat");
                HeartBeatService.Instance.Dispose();
                DebugLog.Log("Heartbeat service is CLOSED!", "Recover.Form.InvokeCloseHeartBeat");
            }
            catch (Exception eerr)
            {
                DebugLog.Log(eerr.Message, "Recover.Form.InvokeCloseHeartBeat");
            }
        }
        #endregion

        #region Forrm_Closed

        private void Recover_form_FormClosed(object sender, FormClosedEventArgs e)
        {
        }

        #endregion

        #region btnConfigOK_Click
        /// <summary>
        /// Also reached through pnlConfig_KeyPress when Enter is pressed. Convert.ToInt32 accepts
        /// surrounding whitespace and a sign, so " -5 " is stored as -5, while "12a" or a number
        /// too large for Int32 throws and lands in the catch.
        /// </summary>
        private void btnConfikOK_Click(object sender, EventArgs e)
        {
            // Both a club number and a country are required. Otherwise only the error label is
            // shown and nothing is saved.
            if (txtBoxConfigClubNo.Text.Length > 0 && cmbCountry.SelectedItem != null && cmbCountry.SelectedItem.ToString().Length > 0)
            {
                config = RecoverConfig.Instance;
                try
                {
                    config.ClubID = Convert.ToInt32(txtBoxConfigClubNo.Text);
                }
                catch
                {
                    lblConfigErrorMsg.Text =  Classes.TranslateHandler.Instance.Translate("Club_can_only_be_a_number", "Club can only be a number", "recover_", "");
                    lblConfigErrorMsg.Visible = true;
                    return;
                }
                // The country is saved only after the club number parsed, so a bad club number
                // changes nothing in the config.
                config.CountryISOCode = cmbCountry.SelectedItem.ToString();
                // Index 0 is the no-choice entry, so choosing it keeps the previously stored
                // TerminalPrinter.
                if (cmbBoxTerminalPrinter.SelectedIndex > 0)
                {
                    config.TerminalPrinter = cmbBoxTerminalPrinter.SelectedItem.ToString();
                }

                // ClubID, CountryISOCode and any chosen printer are set on RecoverConfig.Instance
                // before ConfigService saves.
                configService.SaveConfig();

            }
            else
            {
                lblConfigErrorMsg.Visible = true;
            }

        }

        /// <summary>
        /// The designer wires this handler to the club number box and the printer list, not to the
        /// panel itself.
        /// </summary>
        private void pnlConfig_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Keys.Enter is 13, the carriage return that Enter produces in KeyPress, so Enter in
            // the club box or printer list acts as Save.
            if (e.KeyChar == System.Convert.ToChar(System.Windows.Forms.Keys.Enter))
            {
                this.btnConfikOK_Click(sender, e);
            }
        }
        #endregion
        #region Retrying
        /// <summary>
        /// Runs on each timer_countDown tick. The browser reset at 100 is what ends a no-connection
        /// retry cycle.
        /// </summary>
        private void tickProgressStatus()
        {
            if (pbStatus.InvokeRequired)
            {
                this.Invoke(new MethodInvoker(this.tickProgressStatus));
            }
            else
            {
                // Each one-second tick adds 5, so the bar reaches 100 after 20 ticks, matching
                // Counter = 20. The label shows 20 before the first tick, 20 again on it, and ends
                // on 1. Value must stay a multiple of 5: the check is for equality, and
                // ProgressBar throws if Value goes above Maximum.
                pbStatus.Value = pbStatus.Value + 5;
                string strCount =  Classes.TranslateHandler.Instance.Translate("Retrying_in_xx_seconds", "Retrying in: %seconds% seconds", "recover_", "");
                strCount = strCount.Replace("%seconds%", Counter.ToString());
                lblCountDown.Text = strCount;
                if (pbStatus.Value == pbStatus.Maximum)
                {
                    // The timer is stopped before the reset, so a navigation completed by the
                    // reset is not ignored as "timer running".
                    timer_countDown.Stop();
                    ShowBrowser();
                    // The browser is made visible first, then BrowserService resets it. The
                    // resulting navigation is judged again by Browser2_DocumentCompleted.
                    Services.BrowserService.Instance.reset();
                }
                // Counter also goes down on the final tick. StartCountDownTimer sets it back to 20
                // before the next countdown.
                Counter--;
            }
        }

        /// <summary>
        /// Seconds left to show in the retry countdown.
        /// </summary>
        private int Counter;
        /// <summary>
        /// Sets up and starts the 20-second retry display on the no-connection panel. On a 1315 by
        /// 623 form, the bar goes to Top 311 + 260 = 571 and Left (1315 - 459) / 2 = 428, and the
        /// label to Top 531.
        /// </summary>
        public void StartCountDownTimer()
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new MethodInvoker(this.StartCountDownTimer));
            }
            else
            {


                // The countdown label sits 40 px above the bar, both centred horizontally.
                pbStatus.Top = this.Height / 2 + 260;
                pbStatus.Left = (this.Width - pbStatus.Width) / 2;

                // 20 matches the 20 ticks of 5 that take the bar from 0 to 100.
                Counter = 20;
                string strCount = Classes.TranslateHandler.Instance.Translate("Retrying_in_xx_seconds", "Retrying in: %seconds% seconds", "recover_", "");
                strCount = strCount.Replace("%seconds%", Counter.ToString());
                lblCountDown.Text = strCount;
                lblCountDown.Top = this.Height / 2 + 220;

                // The label auto-sizes, so it is centred after its text is set, using the new
                // width.
                lblCountDown.Left = (this.Width - lblCountDown.Width) / 2;

                // Resetting Value to 0 keeps the tick additions on multiples of 5.
                pbStatus.Value = 0;
                pbStatus.Visible = true;
                lblCountDown.Visible = true;

                // If a countdown is already running, the bar and Counter are reset, but the timer
                // keeps its current tick phase.
                if (!timer_countDown.Enabled)
                {
                    timer_countDown.Start();
                }
            }
        }

        /// <summary>
        /// A WinForms timer ticks on the UI thread, so tickProgressStatus runs its body without
        /// marshalling.
        /// </summary>
        private void timer_countDown_Tick(object sender, EventArgs e)
        {
            this.tickProgressStatus();
        }
        #endregion

        /// <summary>
        /// Log cleanup and the update check run on their own threads so the form paints at once.
        /// </summary>
        private void Recover_form_Shown(object sender, EventArgs e)
        {
            // The three log cleanups run on separate threads and aren't joined, so they can run
            // alongside the update check.
            ThreadStart loglocalThread = new ThreadStart(LogHandler.Instance.CleanupLogs);
            Thread loglocalcleanup = new Thread(loglocalThread);
            loglocalcleanup.Start();

            ThreadStart eventlogThread = new ThreadStart(DebugLog.CleanupLogs);
            Thread eventlogcleanup = new Thread(eventlogThread);
            eventlogcleanup.Start();

            ThreadStart printLogThread = new ThreadStart(PrintLog.CleanupLogs);
            Thread printlogcleanup = new Thread(printLogThread);
            printlogcleanup.Start();

            //check for updates
            Thread chkUpd = new Thread(() =>
            {
                Services.UpdaterService.Instance.CheckForUpdates(true, false);
            });
            // The update check runs off the UI thread. Its result comes back through the
            // UpdateComplete and UpdateProgressChange events wired in the constructor.
            chkUpd.Start();
        }

        /// <summary>
        /// Touches no control, so it needs no marshalling. A non-startup run does nothing here.
        /// </summary>
        private void UpdateComplete(bool startupRun)
        {
            // Only the startup update check opens the terminal. The loading panel stays up until
            // LoadService raises LoadComplete.
            if (startupRun)
            {
                // OpenTerminal runs on its own thread; LoadService raises LoadComplete, which then
                // updates the form.
                ThreadStart loadStart = new ThreadStart(Services.LoadService.Instance.OpenTerminal);
                Thread loadThread = new Thread(loadStart);
                loadThread.Start();
            }
        }

        /// <summary>
        /// Invoke is synchronous, so the updater's thread waits until the label text has changed.
        /// </summary>
        private void UpdateProgressChange(Services.UpdaterService.ProgressState state, String message, DownloadProgressChangedEventArgs e)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new Recover_form.InvokeUpdateChange(this.UpdateProgressChange), state, message, e);
            }
            else
            {
                // Only message changes are shown; every other progress state is ignored here.
                switch (state)
                {
                    case Services.UpdaterService.ProgressState.MessageChange:
                        // lblLoading auto-sizes but is not repositioned here, so it keeps the Left
                        // computed in the constructor.
                        lblLoading.Text = message;
                        break;
                }
            }
        }

        /// <summary>
        /// Matches UpdateProgressChange's three parameters, so the call can be marshalled to the UI
        /// thread.
        /// </summary>
        public delegate void InvokeUpdateChange(Services.UpdaterService.ProgressState state, string message, System.Net.DownloadProgressChangedEventArgs e);


        /// <summary>
        /// One value per overlay, plus Browser, which shows the page with every overlay hidden.
        /// </summary>
        public enum PanelType
        {
            LoadPanel, ConfigPanel, NoConnectionPanel, PaymentPanel, PaymentWaitPanel, PaymentErrorPanel, Browser
        }
        public delegate void InvokeShowPanel(PanelType key);

        /// <summary>
        /// Hides all six overlays, then shows at most one item for the chosen key. Calling it with
        /// Browser leaves only the page visible.
        /// </summary>
        public void ShowPanel(PanelType key)
        {
            if (this.InvokeRequired)
            {
                // Invoke, not BeginInvoke, so a caller on another thread waits until the panel has
                // switched.
                this.Invoke(new InvokeShowPanel(this.ShowPanel), key);
            }
            else
            {
                // browser2 is never hidden here. The panels dock to fill the form and cover it
                // through BringToFront.
                pnlLoading.Visible = false;
                pnlConfig.Visible = false;
                pnlNoConnection.Visible = false;
                pnlPayment.Visible = false;
                pnlPaymentWait.Visible = false;
                pnlPaymentError.Visible = false;
                // Each case makes its control visible and brings it to the front, because the
                // overlays share the same docked area.
                switch (key)
                {
                    case PanelType.LoadPanel:
                        pnlLoading.Visible = true;
                        pnlLoading.BringToFront();
                        break;
                    case PanelType.ConfigPanel:
                        pnlConfig.Visible = true;
                        pnlConfig.BringToFront();
                        break;
                    case PanelType.NoConnectionPanel:
                        pnlNoConnection.Visible = true;
                        pnlNoConnection.BringToFront();
                        break;
                    case PanelType.PaymentPanel:
                        pnlPayment.Visible = true;
                        pnlPayment.BringToFront();
                        break;
                    case PanelType.PaymentWaitPanel:
                        pnlPaymentWait.Visible = true;
                        pnlPaymentWait.BringToFront();
                        break;
                    case PanelType.PaymentErrorPanel:
                        pnlPaymentError.Visible = true;
                        pnlPaymentError.BringToFront();
                        break;
                    case PanelType.Browser:
                        browser2.Visible = true;
                        browser2.BringToFront();
                        break;
                }
            }
        }

        /// <summary>
        /// The logout URL is a path given to BrowserService.setUrl. The browser is then shown
        /// whether or not a terminal is open.
        /// </summary>
        private void btnPaymentErrorOk_Click(object sender, EventArgs e)
        {

            // Logging out only makes sense with an open terminal. The browser is shown either way.
            if (CreditcardTerminalService.Instance.TerminalOpen)
            {
                DebugLog.Log("Calling /touch/logout.asp", "Recover.Form.btnPaymentErrorOk_Click");
                // Logging out on the page ends the session that started the failed payment.
                BrowserService.Instance.setUrl("/touch/logout.asp");
            }

            ShowPanel(PanelType.Browser);
        }
        /// <summary>
        /// Seconds left before the payment error panel closes itself.
        /// </summary>
        int ErrorTimer;
        /// <summary>
        /// Runs on the UI thread once a second after setErrorMessage starts timerErrorMessage with
        /// a count.
        /// </summary>
        private void timerErrorMessage_Tick(object sender, EventArgs e)
        {

            // The panel closes one tick after ErrorTimer reaches 0. With timer = 5 the ticks take
            // it 5 to 0 over five seconds and the sixth tick closes it, about 6 s. Zero or less
            // closes it on the first tick.
            if (ErrorTimer <= 0)
            {
                if (CreditcardTerminalService.Instance.TerminalOpen)
                {
                    DebugLog.Log("Calling /touch/logout.asp", "Recover.Form.timerErrorMessage_Tick");
                    BrowserService.Instance.setUrl("/touch/logout.asp");
                }
                // The timer is stopped before the panel switch, so no further tick can repeat the
                // logout.
                timerErrorMessage.Stop();
                ShowPanel(PanelType.Browser);

            }
            else
            {
                ErrorTimer--;
            }

        }

        /// <summary>
        /// Auto-sized labels change width with the new text, and none of them is repositioned here.
        /// </summary>
        private void LanguageChanged()
        {
            lblTouchConfig.Text = Classes.TranslateHandler.Instance.Translate("touch_settings", "Touch settings", "recover_", "");
            lblConfigClubNo.Text = Classes.TranslateHandler.Instance.Translate("club_number", "Club number", "recover_", "") + ":";
            lblConfigCountry.Text = Classes.TranslateHandler.Instance.Translate("country", "Country", "recover_", "") + ":";
            lblTerminalPrinter.Text = Classes.TranslateHandler.Instance.Translate("terminal_printer", "Terminal printer", "recover_", "") + ":";
            lblTerminalPrinterInfo.Text = Classes.TranslateHandler.Instance.Translate("only_used_if_a_paymet_terminal_is_connected", "Only used if a payment terminal is connected", "recover_", "");
            lblConfigErrorMsg.Text = Classes.TranslateHandler.Instance.Translate("both_club_number_and_country_needs_to_be_supplied", "Both club number and country needs to be supplied", "recover_", "") + ".";
            btnConfigOK.Text =  Classes.TranslateHandler.Instance.Translate("save", "Save", "recover_", "");
            lblLoading.Text = Classes.TranslateHandler.Instance.Translate("please_wait_while_galnera_touch_is_loading", "Please wait while GalneRa Touch is loading", "recover_", "") + "...";
            // A language change also resets the terminal message to "Insert card".
            lblPaymentTerminalMsg.Text = Classes.TranslateHandler.Instance.Translate("insert_card", "Insert card", "recover_", "");
            lblCommunication.Text = Classes.TranslateHandler.Instance.Translate("please_wait_while_we_are_attempting_communication_with_galnera", "Please wait, while we are attempting communication with GalneRa", "recover_", "");
        }

        /// <summary>
        /// Nothing here hides the loading panel again.
        /// </summary>
        public void ClearIECache()
        {
            ShowPanel(PanelType.LoadPanel);
            // The cache clearing runs on a thread that isn't joined, so this handler returns while
            // the loading panel is still up.
            Thread updateIEThread = new Thread(delegate ()
            {

                Services.UpdaterService.Instance.clearIECache(true);
            });
            updateIEThread.Start();
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// The seven Controls.Add calls set the z-order: the control added first (pnlPaymentError)
        /// is on top and browser2 is at the bottom until BringToFront changes it. Each overlay
        /// docks to fill the 1315 by 623 client area. The form is borderless, maximized and
        /// TopMost. tickProgressStatus adds 5 to the bar's Value itself, so the bar's Step of 20
        /// doesn't drive the countdown. The Danish default texts are replaced when LanguageChanged
        /// runs.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Recover_form));
            this.pnlConfig = new System.Windows.Forms.Panel();
            this.cmbCountry = new System.Windows.Forms.ComboBox();
            this.lblConfigErrorMsg = new System.Windows.Forms.Label();
            this.lblTerminalPrinterInfo = new System.Windows.Forms.Label();
            this.cmbBoxTerminalPrinter = new System.Windows.Forms.ComboBox();
            this.lblTerminalPrinter = new System.Windows.Forms.Label();
            this.lblTouchConfig = new System.Windows.Forms.Label();
            this.txtBoxConfigClubNo = new System.Windows.Forms.TextBox();
            this.lblConfigCountry = new System.Windows.Forms.Label();
            this.lblConfigClubNo = new System.Windows.Forms.Label();
            this.btnConfigOK = new System.Windows.Forms.Button();
            this.timer_countDown = new System.Windows.Forms.Timer(this.components);
            this.pnlNoConnection = new System.Windows.Forms.Panel();
            this.lblCountDown = new System.Windows.Forms.Label();
            this.pbStatus = new System.Windows.Forms.ProgressBar();
            this.lblStatus = new System.Windows.Forms.Label();
            this.pnlPayment = new System.Windows.Forms.Panel();
            this.tblPayment = new System.Windows.Forms.TableLayoutPanel();
            this.lblPaymentTerminalMsg = new System.Windows.Forms.Label();
            this.picBoxPayment = new System.Windows.Forms.PictureBox();
            this.pnlLoading = new System.Windows.Forms.Panel();
            this.pBoxLoadingSpinner = new System.Windows.Forms.PictureBox();
            this.lblLoading = new System.Windows.Forms.Label();
            this.pnlPaymentWait = new System.Windows.Forms.Panel();
            this.tblPaymentWait = new System.Windows.Forms.TableLayoutPanel();
            this.picBoxSpinner = new System.Windows.Forms.PictureBox();
            this.lblCommunication = new System.Windows.Forms.Label();
            this.pnlPaymentError = new System.Windows.Forms.Panel();
            this.lblPaymentError = new System.Windows.Forms.Label();
            this.btnPaymentErrorOk = new System.Windows.Forms.Button();
            this.browser2 = new Microsoft.Web.WebView2.WinForms.WebView2();
            this.timerErrorMessage = new System.Windows.Forms.Timer(this.components);
            this.pnlConfig.SuspendLayout();
            this.pnlNoConnection.SuspendLayout();
            this.pnlPayment.SuspendLayout();
            this.tblPayment.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picBoxPayment)).BeginInit();
            this.pnlLoading.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pBoxLoadingSpinner)).BeginInit();
            this.pnlPaymentWait.SuspendLayout();
            this.tblPaymentWait.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picBoxSpinner)).BeginInit();
            this.pnlPaymentError.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.browser2)).BeginInit();
            this.SuspendLayout();
            // 
            // pnlConfig
            // 
            this.pnlConfig.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(41)))), ((int)(((byte)(128)))), ((int)(((byte)(185)))));
            this.pnlConfig.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("pnlConfig.BackgroundImage")));
            this.pnlConfig.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.pnlConfig.Controls.Add(this.cmbCountry);
            this.pnlConfig.Controls.Add(this.lblConfigErrorMsg);
            this.pnlConfig.Controls.Add(this.lblTerminalPrinterInfo);
            this.pnlConfig.Controls.Add(this.cmbBoxTerminalPrinter);
            this.pnlConfig.Controls.Add(this.lblTerminalPrinter);
            this.pnlConfig.Controls.Add(this.lblTouchConfig);
            this.pnlConfig.Controls.Add(this.txtBoxConfigClubNo);
            this.pnlConfig.Controls.Add(this.lblConfigCountry);
            this.pnlConfig.Controls.Add(this.lblConfigClubNo);
            this.pnlConfig.Controls.Add(this.btnConfigOK);
            this.pnlConfig.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlConfig.Location = new System.Drawing.Point(0, 0);
            this.pnlConfig.Name = "pnlConfig";
            this.pnlConfig.Size = new System.Drawing.Size(1315, 623);
            this.pnlConfig.TabIndex = 3;
            this.pnlConfig.Visible = false;
            // 
            // cmbCountry
            // 
            this.cmbCountry.Font = new System.Drawing.Font("Arial", 14F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel);
            this.cmbCountry.FormattingEnabled = true;
            this.cmbCountry.Items.AddRange(new object[] {
            "DK",
            "NO",
            "FI",
            "EE",
            "IS"});
            this.cmbCountry.Location = new System.Drawing.Point(161, 96);
            this.cmbCountry.Name = "cmbCountry";
            this.cmbCountry.Size = new System.Drawing.Size(121, 24);
            this.cmbCountry.TabIndex = 11;
            // 
            // lblConfigErrorMsg
            // 
            this.lblConfigErrorMsg.AutoSize = true;
            this.lblConfigErrorMsg.BackColor = System.Drawing.Color.Transparent;
            this.lblConfigErrorMsg.Font = new System.Drawing.Font("Arial", 14F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel);
            this.lblConfigErrorMsg.ForeColor = System.Drawing.Color.Red;
            this.lblConfigErrorMsg.Location = new System.Drawing.Point(19, 196);
            this.lblConfigErrorMsg.Name = "lblConfigErrorMsg";
            this.lblConfigErrorMsg.Size = new System.Drawing.Size(294, 16);
            this.lblConfigErrorMsg.TabIndex = 10;
            this.lblConfigErrorMsg.Text = "Både klub nummer og land skal udfyldes.";
            this.lblConfigErrorMsg.Visible = false;
            // 
            // lblTerminalPrinterInfo
            // 
            this.lblTerminalPrinterInfo.AutoSize = true;
            this.lblTerminalPrinterInfo.Font = new System.Drawing.Font("Arial", 11.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblTerminalPrinterInfo.ForeColor = System.Drawing.Color.White;
            this.lblTerminalPrinterInfo.Location = new System.Drawing.Point(19, 176);
            this.lblTerminalPrinterInfo.Name = "lblTerminalPrinterInfo";
            this.lblTerminalPrinterInfo.Size = new System.Drawing.Size(381, 18);
            this.lblTerminalPrinterInfo.TabIndex = 9;
            this.lblTerminalPrinterInfo.Text = "Bruges kun hvis der er tilsluttet en betalingsterminal";
            // 
            // cmbBoxTerminalPrinter
            // 
            this.cmbBoxTerminalPrinter.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbBoxTerminalPrinter.Font = new System.Drawing.Font("Arial", 11.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cmbBoxTerminalPrinter.FormattingEnabled = true;
            this.cmbBoxTerminalPrinter.Location = new System.Drawing.Point(22, 148);
            this.cmbBoxTerminalPrinter.Name = "cmbBoxTerminalPrinter";
            this.cmbBoxTerminalPrinter.Size = new System.Drawing.Size(239, 26);
            this.cmbBoxTerminalPrinter.TabIndex = 8;
            this.cmbBoxTerminalPrinter.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.pnlConfig_KeyPress);
            // 
            // lblTerminalPrinter
            // 
            this.lblTerminalPrinter.AutoSize = true;
            this.lblTerminalPrinter.Font = new System.Drawing.Font("Arial", 14F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel);
            this.lblTerminalPrinter.ForeColor = System.Drawing.Color.White;
            this.lblTerminalPrinter.Location = new System.Drawing.Point(19, 129);
            this.lblTerminalPrinter.Name = "lblTerminalPrinter";
            this.lblTerminalPrinter.Size = new System.Drawing.Size(126, 16);
            this.lblTerminalPrinter.TabIndex = 7;
            this.lblTerminalPrinter.Text = "Terminal printer :";
            // 
            // lblTouchConfig
            // 
            this.lblTouchConfig.AutoSize = true;
            this.lblTouchConfig.Font = new System.Drawing.Font("Arial", 14.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblTouchConfig.ForeColor = System.Drawing.Color.White;
            this.lblTouchConfig.Location = new System.Drawing.Point(51, 9);
            this.lblTouchConfig.Name = "lblTouchConfig";
            this.lblTouchConfig.Size = new System.Drawing.Size(183, 22);
            this.lblTouchConfig.TabIndex = 6;
            this.lblTouchConfig.Text = "Touch indstillinger";
            this.lblTouchConfig.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // txtBoxConfigClubNo
            // 
            this.txtBoxConfigClubNo.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtBoxConfigClubNo.Font = new System.Drawing.Font("Arial", 14F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel);
            this.txtBoxConfigClubNo.Location = new System.Drawing.Point(161, 65);
            this.txtBoxConfigClubNo.Name = "txtBoxConfigClubNo";
            this.txtBoxConfigClubNo.Size = new System.Drawing.Size(100, 24);
            this.txtBoxConfigClubNo.TabIndex = 3;
            this.txtBoxConfigClubNo.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.pnlConfig_KeyPress);
            // 
            // lblConfigCountry
            // 
            this.lblConfigCountry.AutoSize = true;
            this.lblConfigCountry.Font = new System.Drawing.Font("Arial", 14F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel);
            this.lblConfigCountry.ForeColor = System.Drawing.Color.White;
            this.lblConfigCountry.Location = new System.Drawing.Point(19, 99);
            this.lblConfigCountry.Name = "lblConfigCountry";
            this.lblConfigCountry.Size = new System.Drawing.Size(70, 16);
            this.lblConfigCountry.TabIndex = 2;
            this.lblConfigCountry.Text = "Country :";
            // 
            // lblConfigClubNo
            // 
            this.lblConfigClubNo.AutoSize = true;
            this.lblConfigClubNo.Font = new System.Drawing.Font("Arial", 14F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel);
            this.lblConfigClubNo.ForeColor = System.Drawing.Color.White;
            this.lblConfigClubNo.Location = new System.Drawing.Point(19, 68);
            this.lblConfigClubNo.Name = "lblConfigClubNo";
            this.lblConfigClubNo.Size = new System.Drawing.Size(105, 16);
            this.lblConfigClubNo.TabIndex = 1;
            this.lblConfigClubNo.Text = "Club number :";
            // 
            // btnConfigOK
            // 
            this.btnConfigOK.BackColor = System.Drawing.Color.Transparent;
            this.btnConfigOK.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("btnConfigOK.BackgroundImage")));
            this.btnConfigOK.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(41)))), ((int)(((byte)(128)))), ((int)(((byte)(185)))));
            this.btnConfigOK.FlatAppearance.BorderSize = 0;
            this.btnConfigOK.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnConfigOK.Font = new System.Drawing.Font("Arial", 14F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel);
            this.btnConfigOK.ForeColor = System.Drawing.Color.White;
            this.btnConfigOK.Location = new System.Drawing.Point(22, 215);
            this.btnConfigOK.Name = "btnConfigOK";
            this.btnConfigOK.Size = new System.Drawing.Size(200, 50);
            this.btnConfigOK.TabIndex = 0;
            this.btnConfigOK.UseVisualStyleBackColor = false;
            this.btnConfigOK.Click += new System.EventHandler(this.btnConfikOK_Click);
            // 
            // timer_countDown
            // 
            this.timer_countDown.Tick += new System.EventHandler(this.timer_countDown_Tick);
            // 
            // pnlNoConnection
            // 
            this.pnlNoConnection.BackgroundImage = global::GalneRa.Recover.Properties.Resources.galnera_logo_touch_screensaver;
            this.pnlNoConnection.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.pnlNoConnection.Controls.Add(this.lblCountDown);
            this.pnlNoConnection.Controls.Add(this.pbStatus);
            this.pnlNoConnection.Controls.Add(this.lblStatus);
            this.pnlNoConnection.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlNoConnection.Location = new System.Drawing.Point(0, 0);
            this.pnlNoConnection.Name = "pnlNoConnection";
            this.pnlNoConnection.Size = new System.Drawing.Size(1315, 623);
            this.pnlNoConnection.TabIndex = 12;
            this.pnlNoConnection.Visible = false;
            // 
            // lblCountDown
            // 
            this.lblCountDown.AutoSize = true;
            this.lblCountDown.Font = new System.Drawing.Font("Microsoft Sans Serif", 18F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblCountDown.ForeColor = System.Drawing.SystemColors.Control;
            this.lblCountDown.Location = new System.Drawing.Point(567, 439);
            this.lblCountDown.Name = "lblCountDown";
            this.lblCountDown.Size = new System.Drawing.Size(0, 29);
            this.lblCountDown.TabIndex = 2;
            // 
            // pbStatus
            // 
            this.pbStatus.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(189)))), ((int)(((byte)(195)))), ((int)(((byte)(199)))));
            this.pbStatus.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(230)))), ((int)(((byte)(126)))), ((int)(((byte)(34)))));
            this.pbStatus.Location = new System.Drawing.Point(460, 471);
            this.pbStatus.Name = "pbStatus";
            this.pbStatus.Size = new System.Drawing.Size(459, 23);
            this.pbStatus.Step = 20;
            this.pbStatus.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
            this.pbStatus.TabIndex = 1;
            // 
            // lblStatus
            // 
            this.lblStatus.AutoSize = true;
            this.lblStatus.Font = new System.Drawing.Font("Microsoft Sans Serif", 18F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblStatus.ForeColor = System.Drawing.SystemColors.Control;
            this.lblStatus.Location = new System.Drawing.Point(455, 439);
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new System.Drawing.Size(0, 29);
            this.lblStatus.TabIndex = 0;
            // 
            // pnlPayment
            // 
            this.pnlPayment.Controls.Add(this.tblPayment);
            this.pnlPayment.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlPayment.Location = new System.Drawing.Point(0, 0);
            this.pnlPayment.Name = "pnlPayment";
            this.pnlPayment.Size = new System.Drawing.Size(1315, 623);
            this.pnlPayment.TabIndex = 13;
            this.pnlPayment.Visible = false;
            // 
            // tblPayment
            // 
            this.tblPayment.ColumnCount = 3;
            this.tblPayment.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tblPayment.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 576F));
            this.tblPayment.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tblPayment.Controls.Add(this.lblPaymentTerminalMsg, 1, 2);
            this.tblPayment.Controls.Add(this.picBoxPayment, 1, 1);
            this.tblPayment.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tblPayment.Location = new System.Drawing.Point(0, 0);
            this.tblPayment.Name = "tblPayment";
            this.tblPayment.RowCount = 3;
            this.tblPayment.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tblPayment.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 376F));
            this.tblPayment.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tblPayment.Size = new System.Drawing.Size(1315, 623);
            this.tblPayment.TabIndex = 0;
            // 
            // lblPaymentTerminalMsg
            // 
            this.lblPaymentTerminalMsg.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.lblPaymentTerminalMsg.AutoSize = true;
            this.lblPaymentTerminalMsg.Font = new System.Drawing.Font("Arial", 18F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel);
            this.lblPaymentTerminalMsg.ForeColor = System.Drawing.Color.White;
            this.lblPaymentTerminalMsg.Location = new System.Drawing.Point(603, 550);
            this.lblPaymentTerminalMsg.Name = "lblPaymentTerminalMsg";
            this.lblPaymentTerminalMsg.Size = new System.Drawing.Size(108, 21);
            this.lblPaymentTerminalMsg.TabIndex = 2;
            this.lblPaymentTerminalMsg.Text = "Indsæt kort";
            // 
            // picBoxPayment
            // 
            this.picBoxPayment.Dock = System.Windows.Forms.DockStyle.Fill;
            this.picBoxPayment.Image = ((System.Drawing.Image)(resources.GetObject("picBoxPayment.Image")));
            this.picBoxPayment.InitialImage = ((System.Drawing.Image)(resources.GetObject("picBoxPayment.InitialImage")));
            this.picBoxPayment.Location = new System.Drawing.Point(372, 126);
            this.picBoxPayment.Name = "picBoxPayment";
            this.picBoxPayment.Size = new System.Drawing.Size(570, 370);
            this.picBoxPayment.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.picBoxPayment.TabIndex = 3;
            this.picBoxPayment.TabStop = false;
            // 
            // pnlLoading
            // 
            this.pnlLoading.BackgroundImage = global::GalneRa.Recover.Properties.Resources.galnera_logo_touch_screensaver;
            this.pnlLoading.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.pnlLoading.Controls.Add(this.pBoxLoadingSpinner);
            this.pnlLoading.Controls.Add(this.lblLoading);
            this.pnlLoading.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlLoading.Location = new System.Drawing.Point(0, 0);
            this.pnlLoading.Name = "pnlLoading";
            this.pnlLoading.Size = new System.Drawing.Size(1315, 623);
            this.pnlLoading.TabIndex = 14;
            // 
            // pBoxLoadingSpinner
            // 
            this.pBoxLoadingSpinner.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.pBoxLoadingSpinner.Image = ((System.Drawing.Image)(resources.GetObject("pBoxLoadingSpinner.Image")));
            this.pBoxLoadingSpinner.Location = new System.Drawing.Point(862, 439);
            this.pBoxLoadingSpinner.Name = "pBoxLoadingSpinner";
            this.pBoxLoadingSpinner.Size = new System.Drawing.Size(35, 35);
            this.pBoxLoadingSpinner.TabIndex = 2;
            this.pBoxLoadingSpinner.TabStop = false;
            // 
            // lblLoading
            // 
            this.lblLoading.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.lblLoading.AutoSize = true;
            this.lblLoading.Font = new System.Drawing.Font("Arial", 18F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel);
            this.lblLoading.ForeColor = System.Drawing.Color.White;
            this.lblLoading.Location = new System.Drawing.Point(456, 447);
            this.lblLoading.Name = "lblLoading";
            this.lblLoading.Size = new System.Drawing.Size(400, 21);
            this.lblLoading.TabIndex = 1;
            this.lblLoading.Text = "Please wait while GalneRa Touch is loading...";
            this.lblLoading.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // pnlPaymentWait
            // 
            this.pnlPaymentWait.Controls.Add(this.tblPaymentWait);
            this.pnlPaymentWait.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlPaymentWait.Location = new System.Drawing.Point(0, 0);
            this.pnlPaymentWait.Name = "pnlPaymentWait";
            this.pnlPaymentWait.Size = new System.Drawing.Size(1315, 623);
            this.pnlPaymentWait.TabIndex = 15;
            this.pnlPaymentWait.Visible = false;
            // 
            // tblPaymentWait
            // 
            this.tblPaymentWait.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)));
            this.tblPaymentWait.ColumnCount = 3;
            this.tblPaymentWait.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 33.33333F));
            this.tblPaymentWait.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 33.33333F));
            this.tblPaymentWait.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 33.33334F));
            this.tblPaymentWait.Controls.Add(this.picBoxSpinner, 1, 1);
            this.tblPaymentWait.Controls.Add(this.lblCommunication, 1, 2);
            this.tblPaymentWait.Location = new System.Drawing.Point(0, 0);
            this.tblPaymentWait.Name = "tblPaymentWait";
            this.tblPaymentWait.RowCount = 3;
            this.tblPaymentWait.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 33.33333F));
            this.tblPaymentWait.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 33.33333F));
            this.tblPaymentWait.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 33.33334F));
            this.tblPaymentWait.Size = new System.Drawing.Size(1315, 623);
            this.tblPaymentWait.TabIndex = 0;
            // 
            // picBoxSpinner
            // 
            this.picBoxSpinner.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)));
            this.picBoxSpinner.Image = global::GalneRa.Recover.Properties.Resources.galnera_spinner_white_blue_160x160;
            this.picBoxSpinner.Location = new System.Drawing.Point(575, 210);
            this.picBoxSpinner.Name = "picBoxSpinner";
            this.picBoxSpinner.Size = new System.Drawing.Size(164, 201);
            this.picBoxSpinner.TabIndex = 1;
            this.picBoxSpinner.TabStop = false;
            // 
            // lblCommunication
            // 
            this.lblCommunication.AutoSize = true;
            this.lblCommunication.Dock = System.Windows.Forms.DockStyle.Top;
            this.lblCommunication.Font = new System.Drawing.Font("Arial", 18F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel);
            this.lblCommunication.ForeColor = System.Drawing.Color.White;
            this.lblCommunication.Location = new System.Drawing.Point(441, 414);
            this.lblCommunication.Name = "lblCommunication";
            this.lblCommunication.Size = new System.Drawing.Size(432, 21);
            this.lblCommunication.TabIndex = 2;
            this.lblCommunication.Text = "Vent venligst, der kommunikeres med GalneRa";
            this.lblCommunication.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // pnlPaymentError
            // 
            this.pnlPaymentError.BackgroundImage = global::GalneRa.Recover.Properties.Resources.galnera_logo_touch_screensaver;
            this.pnlPaymentError.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.pnlPaymentError.Controls.Add(this.lblPaymentError);
            this.pnlPaymentError.Controls.Add(this.btnPaymentErrorOk);
            this.pnlPaymentError.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlPaymentError.Location = new System.Drawing.Point(0, 0);
            this.pnlPaymentError.Name = "pnlPaymentError";
            this.pnlPaymentError.Size = new System.Drawing.Size(1315, 623);
            this.pnlPaymentError.TabIndex = 16;
            this.pnlPaymentError.Visible = false;
            // 
            // lblPaymentError
            // 
            this.lblPaymentError.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.lblPaymentError.AutoSize = true;
            this.lblPaymentError.Font = new System.Drawing.Font("Arial", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblPaymentError.ForeColor = System.Drawing.Color.White;
            this.lblPaymentError.Location = new System.Drawing.Point(280, 468);
            this.lblPaymentError.Name = "lblPaymentError";
            this.lblPaymentError.Size = new System.Drawing.Size(227, 22);
            this.lblPaymentError.TabIndex = 2;
            this.lblPaymentError.Text = "Error message goes here";
            this.lblPaymentError.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // btnPaymentErrorOk
            // 
            this.btnPaymentErrorOk.BackColor = System.Drawing.Color.Green;
            this.btnPaymentErrorOk.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.btnPaymentErrorOk.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnPaymentErrorOk.Font = new System.Drawing.Font("Arial", 18F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel);
            this.btnPaymentErrorOk.ForeColor = System.Drawing.Color.White;
            this.btnPaymentErrorOk.Location = new System.Drawing.Point(572, 561);
            this.btnPaymentErrorOk.Name = "btnPaymentErrorOk";
            this.btnPaymentErrorOk.Size = new System.Drawing.Size(200, 50);
            this.btnPaymentErrorOk.TabIndex = 4;
            this.btnPaymentErrorOk.Text = "OK";
            this.btnPaymentErrorOk.UseVisualStyleBackColor = false;
            this.btnPaymentErrorOk.Click += new System.EventHandler(this.btnPaymentErrorOk_Click);
            // 
            // browser2
            // 
            this.browser2.AllowExternalDrop = true;
            this.browser2.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.browser2.CreationProperties = null;
            this.browser2.DefaultBackgroundColor = System.Drawing.Color.White;
            this.browser2.Location = new System.Drawing.Point(0, 0);
            this.browser2.Margin = new System.Windows.Forms.Padding(2);
            this.browser2.Name = "browser2";
            this.browser2.Size = new System.Drawing.Size(1315, 642);
            this.browser2.TabIndex = 0;
            this.browser2.ZoomFactor = 1D;
            // 
            // timerErrorMessage
            // 
            this.timerErrorMessage.Interval = 1000;
            this.timerErrorMessage.Tick += new System.EventHandler(this.timerErrorMessage_Tick);
            // 
            // Recover_form
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(41)))), ((int)(((byte)(128)))), ((int)(((byte)(185)))));
            this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.ClientSize = new System.Drawing.Size(1315, 623);
            this.Controls.Add(this.pnlPaymentError);
            this.Controls.Add(this.pnlConfig);
            this.Controls.Add(this.pnlPaymentWait);
            this.Controls.Add(this.pnlPayment);
            this.Controls.Add(this.pnlNoConnection);
            this.Controls.Add(this.pnlLoading);
            this.Controls.Add(this.browser2);
            this.DoubleBuffered = true;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Recover_form";
            this.ShowIcon = false;
            this.Text = "GalneRa Recover";
            this.TopMost = true;
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Recover_form_FormClosing);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.Recover_form_FormClosed);
            this.Shown += new System.EventHandler(this.Recover_form_Shown);
            this.pnlConfig.ResumeLayout(false);
            this.pnlConfig.PerformLayout();
            this.pnlNoConnection.ResumeLayout(false);
            this.pnlNoConnection.PerformLayout();
            this.pnlPayment.ResumeLayout(false);
            this.tblPayment.ResumeLayout(false);
            this.tblPayment.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picBoxPayment)).EndInit();
            this.pnlLoading.ResumeLayout(false);
            this.pnlLoading.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pBoxLoadingSpinner)).EndInit();
            this.pnlPaymentWait.ResumeLayout(false);
            this.tblPaymentWait.ResumeLayout(false);
            this.tblPaymentWait.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picBoxSpinner)).EndInit();
            this.pnlPaymentError.ResumeLayout(false);
            this.pnlPaymentError.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.browser2)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion
    }
}
