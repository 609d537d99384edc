/*
 * Drives the kiosk's card-terminal service and its admin dialog inside the running kiosk form.
 * Results are checked through PDFs printed to PdfDir and read back with pdftotext, through scripts
 * taken from the page, and through the debug log and the server's request log. Start puts each
 * test on its own merchant header, which later PDF searches look for. Every PDF check snapshots
 * the folder before an action and reads only files added after it, so prints from earlier steps
 * never match. The dialog's controls are private fields, reached by reflection.
 */
using BBS.BAXI;
using GalneRa.Recover;
using GalneRa.Recover.Services;
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

public class TerminalAdminTests
{
    private const string PdfDir = "/root/PDF";

    private static CreditcardTerminalService Terminal { get { return CreditcardTerminalService.Instance; } }

    /// <summary>
    /// An absent folder counts as empty, so a snapshot taken before anything was printed is empty
    /// and every later PDF counts as new.
    /// </summary>
    private static string[] Pdfs() => Directory.Exists(PdfDir) ? Directory.GetFiles(PdfDir, "*.pdf") : new string[0];

    private static string Run(string tool, string args)
    {
        // Standard output is read to the end before the wait, so the returned text is complete
        // once the tool has ended; the exit code is not checked.
        ProcessStartInfo info = new ProcessStartInfo(tool, args) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
        using (Process process = Process.Start(info))
        {
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return output;
        }
    }

    /// <summary>
    /// The text of the first PDF printed since "before" that holds the given text.
    /// </summary>
    private static string WaitForPdf(string[] before, string text)
    {
        string found = null;
        // Each poll converts every PDF not in before to text on standard output ("-") and keeps
        // the first text that holds the search text. For example, with before = {a.pdf} and a
        // folder holding a.pdf and b.pdf, only b.pdf is converted. The assignment inside the
        // lambda carries the match out.
        Kiosk.WaitUntil(() => (found = Pdfs().Except(before).Select(f => Run("pdftotext", "-layout \"" + f + "\" -")).FirstOrDefault(t => t.Contains(text))) != null, 30);
        return found;
    }

    private static void Start(string merchant)
    {
        Assert.NotNull(Kiosk.Form);
        Terminal.OpenTerminalAdmin();
        // Set before any transaction starts, so the transaction in the receipt test runs with this
        // outcome.
        BaxiCtrl.Outcomes = "approve";
        Kiosk.OnUi(() => ScriptingService.Instance.setMerchantInfo(merchant, "Fairway 7", "7731 Green", "70707731", "77317731"));
        // The result is thrown away here, so later TakeScripts results are compared against
        // scripts from the test's own steps.
        Kiosk.TakeScripts();
    }

    [Fact]
    public void PrintRecieptPrintsMerchantHeaderAndTheTerminalReceiptOnce()
    {
        Start("Receipt Club 7731");
        // The amount "7731" is expected to come back on the receipt as "DKK 77,31".
        Kiosk.OnUi(() => ScriptingService.Instance.InitiateTransaction("7731", Guid.NewGuid().ToString()));
        Kiosk.WaitForScript("DKEXECallback");
        // Printing waits for the transaction's callback and for Terminal.Ready, so the receipt
        // holds this transaction.
        Kiosk.WaitUntil(() => Terminal.Ready);

        string[] before = Pdfs();
        Kiosk.OnUi(() => ScriptingService.Instance.PrintReciept("Tak for besoeget<br />Booking 7731"));
        Assert.Contains("PrintDKEXECABonFINALCallBack(\"\");", Kiosk.TakeScripts());
        string receipt = WaitForPdf(before, "Booking 7731");
        // The receipt must hold all five merchant lines set in Start, both parts of the page text
        // split at the br tag, and the terminal's receipt heading and amount.
        Assert.All(new[] { "Receipt Club 7731", "Fairway 7", "7731 Green", "70707731", "77317731", "Tak for besoeget", "KUNDEKVITTERING", "DKK 77,31" }, line => Assert.Contains(line, receipt));

        before = Pdfs();
        Kiosk.OnUi(() => ScriptingService.Instance.PrintErrorReciept());
        // The error receipt, found by its merchant header, must not repeat the terminal receipt.
        Assert.DoesNotContain("KUNDEKVITTERING", WaitForPdf(before, "Receipt Club 7731"));
    }

    /// <summary>
    /// Throws if the named field is absent, because GetField then returns null.
    /// </summary>
    private static T Field<T>(object owner, string name) => (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);

    private static T OpenForm<T>() where T : Form
    {
        T found = null;
        // Application.OpenForms is read on the UI thread on each poll.
        Kiosk.WaitUntil(() => (found = Kiosk.OnUi(() => Application.OpenForms.OfType<T>().FirstOrDefault())) != null);
        return found;
    }

    private static terminalAdmin_form OpenDialog()
    {
        // Queued with BeginInvoke rather than run through Kiosk.OnUi, so the test thread does not
        // wait for the call to return and can find the dialog while it is open.
        Kiosk.Form.BeginInvoke(new MethodInvoker(() => ScriptingService.Instance.OpenTerminalDialog()));
        return OpenForm<terminalAdmin_form>();
    }

    private static void Click(Form dialog, string button) => Kiosk.OnUi(() => Field<Button>(dialog, button).PerformClick());

    private static Color Light(Form dialog, string light) => Kiosk.OnUi(() => Field<RichTextBox>(dialog, light).BackColor);

    private static void Print(Form dialog, string button, string text)
    {
        string[] before = Pdfs();
        Click(dialog, button);
        Assert.Contains("Admin Club 8842", WaitForPdf(before, text));
        // The next button is pressed only after the terminal is back to no action.
        Kiosk.WaitUntil(() => Terminal.CurrentAction == CreditcardTerminalService.TerminalAction.None);
    }

    private static void Logged(Form dialog, string button, string text)
    {
        // Only text appended after this length is searched, so an identical line logged earlier
        // does not count.
        int logged = Kiosk.TodaysLog("DebugLogs", "DebugLog_").Length;
        Click(dialog, button);
        Kiosk.WaitUntil(() => Kiosk.TodaysLog("DebugLogs", "DebugLog_").Substring(logged).Contains(text));
    }

    [Fact]
    public void TerminalDialogRunsTheTerminalAndPrinterActionsAndSavesThePrinter()
    {
        Start("Admin Club 8842");
        terminalAdmin_form dialog = OpenDialog();
        try
        {
            // Start opened the terminal and the printer is online, so both lights start green.
            Assert.Equal(Color.Green, Light(dialog, "colorTerminalStatus"));
            Assert.Equal(Color.Green, Light(dialog, "colorPrinterStatus"));
            Print(dialog, "btnXRapport", "X-RAPPORT");
            Print(dialog, "btnZRapport", "Z-RAPPORT");
            Print(dialog, "btnLastTransaction", "KOPI");
            Logged(dialog, "btnReconciliation", "Reconciliation done!");
            Logged(dialog, "btn_terminalUpdate", "Updated terminal software");

            Click(dialog, "btnCloseTerminalConnection");
            Assert.False(Terminal.TerminalOpen);
            Assert.Equal(Color.Red, Light(dialog, "colorTerminalStatus"));
            Click(dialog, "btnInitializeTerminal");
            Assert.True(Terminal.TerminalOpen);
            Assert.Equal(Color.Green, Light(dialog, "colorTerminalStatus"));
            // A restart must leave the terminal open.
            Click(dialog, "btnRestartTerminalConnection");
            Assert.True(Terminal.TerminalOpen);

            // An offline printer is reported to the page as 3 and closes the terminal.
            Run("cupsdisable", Kiosk.Printer);
            try
            {
                Kiosk.OnUi(() => ScriptingService.Instance.CheckTerminalPrinterStatus());
                Assert.Contains("CheckPrintStatusCallBack(\"3\");", Kiosk.TakeScripts());
                Kiosk.WaitUntil(() => !Terminal.TerminalOpen);
                Assert.Equal(Color.Red, Light(dialog, "colorPrinterStatus"));
                Assert.Equal(Color.Red, Light(dialog, "colorTerminalStatus"));
            }
            finally
            {
                // The printer queue is enabled again even if an assertion fails, so later prints
                // still reach the PDF folder.
                Run("cupsenable", Kiosk.Printer);
            }
            Kiosk.OnUi(() => ScriptingService.Instance.CheckTerminalPrinterStatus());
            Assert.Contains("CheckPrintStatusCallBack(\"1\");", Kiosk.TakeScripts());
            Assert.Equal(Color.Green, Light(dialog, "colorPrinterStatus"));

            // The log button is hidden in the designer, and showing a long log takes Mono half a
            // minute, so the viewer it opens is only built here: it holds today's debug log.
            Assert.Contains("Admin clicked open terminal", Kiosk.OnUi(() => { using (Form v = new LogViewerForm()) return Field<TextBox>(v, "txtLog").Text; }));

            string configFile = Path.Combine(Kiosk.BaseDir, "RecoverConfig.xml");
            // The stored printer is rewritten to "Old", so the check below shows that closing the
            // dialog wrote the selection back.
            File.WriteAllText(configFile, File.ReadAllText(configFile).Replace("<TerminalPrinter>" + Kiosk.Printer + "<", "<TerminalPrinter>Old<"));
            Kiosk.OnUi(() => Field<ComboBox>(dialog, "cmbBoxPrinter").SelectedItem = Kiosk.Printer);
            Click(dialog, "btnCloseTerminalAdmin");
            Kiosk.WaitUntil(() => dialog.IsDisposed);
            Assert.Contains("<TerminalPrinter>" + Kiosk.Printer + "</TerminalPrinter>", File.ReadAllText(configFile));
            // The closed dialog must not stand in the way of later terminal changes off the UI thread.
            Terminal.CloseTerminal();
            // The reopen from the test thread must report success.
            Assert.True(Terminal.OpenTerminalAdmin());

            // Only requests logged after this length are searched for the merchant-info GET.
            int requests = Kiosk.ServerLog("requests.log").Length;
            dialog = OpenDialog();
            Click(dialog, "btnMerchantInfo");
            Kiosk.WaitUntil(() => dialog.IsDisposed);
            Kiosk.WaitUntil(() => Kiosk.ServerLog("requests.log").Substring(requests).Contains("GET /touch/setup/merchantInfo.asp "));
        }
        finally
        {
            // The list is copied with ToList before any form closes, because closing a form
            // changes Application.OpenForms; the main kiosk form stays open for other tests.
            Kiosk.OnUi(() => { foreach (Form open in Application.OpenForms.OfType<Form>().Where(f => f != Kiosk.Form).ToList()) open.Close(); });
        }
    }
}
