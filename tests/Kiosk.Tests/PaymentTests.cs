/*
 * Tests payments, cancels, reconciliation and terminal errors against the shared kiosk's
 * CreditcardTerminalService. BaxiCtrl.Outcomes holds the answers the terminal control gives, as a
 * comma-separated sequence such as "2101,approve". The tests check the mock server's payments and
 * request logs, new mails in its outbox, the page callbacks and the shown panels. Ready opens the
 * terminal and sets the outcomes, and Pay starts a transaction on the UI thread. xUnit builds a
 * new instance for each test and calls Dispose after it, which resets the outcomes, payment
 * timeout, handlers, cancel flag and panels that every test shares.
 */
using BBS.BAXI;
using GalneRa.Recover;
using GalneRa.Recover.Classes;
using GalneRa.Recover.Payment;
using GalneRa.Recover.Services;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

public class PaymentTests : IDisposable
{
    /// <summary>
    /// Flags for the service's private instance members, which several tests read or set through
    /// reflection.
    /// </summary>
    private const BindingFlags Hidden = BindingFlags.Instance | BindingFlags.NonPublic;

    private static CreditcardTerminalService Terminal { get { return CreditcardTerminalService.Instance; } }

    private static void Ready(string outcomes)
    {
        Terminal.OpenTerminalAdmin();
        // Open returns as the terminal reports idle; the service handles that report just after,
        // and a command sent before it would be taken as done by it.
        System.Threading.Thread.Sleep(500);
        BaxiCtrl.Outcomes = outcomes;
        // Drops older scripts, so WaitForScript finds this payment's callback.
        Kiosk.TakeScripts();
    }

    /// <summary>
    /// The amount is in minor units: 12345 is shown to the page as "DKK 123,45".
    /// </summary>
    private static void Pay(int amount, string guid) => Kiosk.OnUi(() => ScriptingService.Instance.InitiateTransaction(amount.ToString(), guid));

    private static string Payments(string guid) => string.Join("\n", Kiosk.ServerLog("payments.log").Split('\n').Where(l => l.Contains(guid)));

    /// <summary>
    /// Takes the text after the first "RefNumber=" in this payment's lines, up to the next space.
    /// </summary>
    private static string Reference(string guid) => Payments(guid).Split(new[] { "RefNumber=" }, StringSplitOptions.None)[1].Split(' ')[0];

    private static string[] Outbox() => Directory.GetFiles(Path.Combine(Kiosk.ServerLogs, "outbox"));

    /// <summary>
    /// Returns the first outbox mail not in the earlier snapshot that has the given Kind and text,
    /// or null.
    /// </summary>
    private static string NewMail(string[] before, string kind, string text) =>
        Outbox().Except(before).Select(File.ReadAllText).FirstOrDefault(m => m.Contains("Kind: " + kind) && m.Contains(text));

    private static bool Shown(string panel) => Kiosk.OnUi(() => Kiosk.Get<Panel>(panel).Visible);

    /// <summary>
    /// The private payment timer, so a test can shorten the wait for a card.
    /// </summary>
    private static System.Timers.Timer PaymentTimer => (System.Timers.Timer)typeof(CreditcardTerminalService).GetField("paymentTimer", Hidden).GetValue(Terminal);

    /// <summary>
    /// The terminal message label, whose changes the approval test records through watch.
    /// </summary>
    private readonly Label message = Kiosk.Get<Label>("lblPaymentTerminalMsg");
    private EventHandler watch;
    private CreditcardTerminalService.TerminalMessageHandler abort;

    public void Dispose()
    {
        // Restores the approving terminal and the 120000 ms payment timeout, then removes the
        // abort handler.
        BaxiCtrl.Outcomes = "approve";
        PaymentTimer.Interval = 120000;
        Terminal.TerminalMessage -= abort;
        // Ends any transaction a test left and clears the private cancel flag, so the next test's
        // payment starts cleanly.
        Terminal.TransactionFinished();
        typeof(CreditcardTerminalService).GetField("_cancelTransaction", Hidden).SetValue(Terminal, false);
        // The label handler, the error-message timer and the panel belong to the form, so they are
        // reset on the UI thread.
        Kiosk.OnUi(() =>
        {
            message.TextChanged -= watch;
            Kiosk.Get<Timer>("timerErrorMessage").Stop();
            Kiosk.Form.ShowPanel(Recover_form.PanelType.Browser);
        });
    }

    [Fact]
    public void ApprovedPaymentShowsTerminalTextsCommitsAndCallsThePageBack()
    {
        Ready("approve");
        string guid = Guid.NewGuid().ToString();
        List<string> shown = new List<string>();
        watch = (s, e) => shown.Add(message.Text);
        Kiosk.OnUi(() => message.TextChanged += watch);
        Pay(12345, guid);
        // The payment panel must be up as soon as the call returns.
        Assert.True(Shown("pnlPayment"));
        string callback = Kiosk.WaitForScript("DKEXECallback");
        // The commit must carry the card type and the terminal's reference number.
        Assert.Contains("CommitPayment " + guid + " CardType=VisaDankort RefNumber=" + Reference(guid) + " -> SUCCESS", Payments(guid));
        // Status "0" marks success; the callback carries the amount formatted as "DKK 123,45" and
        // ends with the reference and card type.
        Assert.StartsWith("DKEXECallback(\"0\", \"", callback);
        Assert.Contains("DKK 123,45", callback);
        Assert.EndsWith("\"" + Reference(guid) + "\", \"VisaDankort\");", callback);
        // The terminal's PIN prompt must have reached the label in its translated form.
        Assert.Contains(TranslateHandler.Instance.Translate("Enter_pin_code__ok", "Enter pin code + OK", "recover_"), shown);

        Kiosk.WaitUntil(() => Terminal.Ready);
        Kiosk.OnUi(() => Kiosk.Form.ShowPanel(Recover_form.PanelType.PaymentWaitPanel));
        // Once the terminal is ready, confirming the save must close the wait panel and leave no
        // action running.
        Kiosk.OnUi(() => ScriptingService.Instance.ConfirmSavePayment());
        Assert.False(Shown("pnlPaymentWait"));
        Assert.Equal(CreditcardTerminalService.TerminalAction.None, Terminal.CurrentAction);
    }

    [Fact]
    public void DeclinedOrTimedOutPaymentIsAbortedAndReportedToThePage()
    {
        Ready("decline");
        string declined = Guid.NewGuid().ToString();
        Pay(2250, declined);
        // Status "1" tells the page the payment failed, and the server must log the abort.
        Assert.StartsWith("DKEXECallback(\"1\", ", Kiosk.WaitForScript("DKEXECallback"));
        Assert.Contains("AbortPayment " + declined + " -> ABORTED", Payments(declined));
        Kiosk.WaitUntil(() => Terminal.Ready);

        // No card within the (shortened) payment timeout.
        PaymentTimer.Interval = 1500;
        // "wait" keeps the terminal from answering, so the 1500 ms timer has to end the payment.
        Ready("wait");
        string silent = Guid.NewGuid().ToString();
        Pay(2260, silent);
        Assert.StartsWith("DKEXECallback(\"1\", ", Kiosk.WaitForScript("DKEXECallback", 15));
        Assert.Contains("AbortPayment " + silent + " -> ABORTED", Payments(silent));
        Kiosk.WaitUntil(() => Terminal.Ready);
    }

    [Fact]
    public void FirstCommunicationErrorIsRetriedOnceASecondShowsTheErrorPanel()
    {
        // One communication error followed by approval: the retry must succeed and commit.
        Ready("2101,approve");
        string retried = Guid.NewGuid().ToString();
        Pay(3320, retried);
        Assert.StartsWith("DKEXECallback(\"0\", ", Kiosk.WaitForScript("DKEXECallback"));
        Assert.Contains("CommitPayment " + retried, Payments(retried));
        Kiosk.WaitUntil(() => Terminal.Ready);

        // Two communication errors in a row go past the single retry. The translated error must
        // appear on the error panel and the payment be aborted, then the OK click dismisses the
        // panel.
        Ready("2101,2101");
        string failed = Guid.NewGuid().ToString();
        Pay(3310, failed);
        Kiosk.WaitUntil(() => Shown("pnlPaymentError"));
        string text = TranslateHandler.Instance.Translate("communication_error", "Communication error", "recover_");
        Kiosk.WaitUntil(() => Kiosk.OnUi(() => Kiosk.Get<Label>("lblPaymentError").Text) == text);
        Kiosk.WaitUntil(() => Payments(failed).Contains("AbortPayment " + failed + " -> ABORTED"));
        Kiosk.OnUi(() => Kiosk.Get<Button>("btnPaymentErrorOk").PerformClick());
    }

    [Fact]
    public void PaymentAbortedOnTheServerIsAnnulledMailedAndSentToTheErrorPage()
    {
        Ready("approve");
        string guid = Guid.NewGuid().ToString();
        string[] mails = Outbox();
        // Snapshots the mails and the request log length, so only this payment's mail and requests
        // are checked.
        int requests = Kiosk.ServerLog("requests.log").Length;
        // With this flag set, the service must annul the payment and clear the flag, as checked at
        // the end.
        RecoverConfig.Instance.CancelLastTransaction = true;
        // The booking server drops the payment while the card is asked for.
        abort = msg =>
        {
            if (msg.ToString().StartsWith("Indsæt kort"))
            {
                // Aborts this payment on the server through the TouchPayment web service, with
                // Guid.Empty as the first argument.
                new TouchPayment { Url = "https://localhost/web/net40/Booking/TouchPayment.asmx" }.AbortPayment(Guid.Empty, new Guid(guid));
            }
        };
        Terminal.TerminalMessage += abort;
        Pay(4410, guid);
        // The page is sent to the payment error page with errorCode=2 instead of getting a
        // callback.
        Kiosk.WaitUntil(() => Kiosk.ServerLog("requests.log").Substring(requests).Contains("GET /touch/booking/payment/error.asp?errorCode=2 "), 30);
        Assert.Contains(" -> ABORTED", Payments(guid).Split('\n').First(l => l.Contains("CommitPayment")));
        // The status check must return 5, and a CanceledEmail for club 101 must carry the
        // terminal's reference.
        Assert.Contains("CheckPaymentStatus " + guid + " -> 5", Payments(guid));
        string auth = "Auth: " + Reference(guid) + "\n";
        Kiosk.WaitUntil(() => NewMail(mails, "CanceledEmail", auth) != null);
        Assert.Contains("Club: 101\n", NewMail(mails, "CanceledEmail", auth));
        Assert.False(RecoverConfig.Instance.CancelLastTransaction);
        // No DKEXECallback may reach the page for this payment.
        Assert.DoesNotContain(Kiosk.TakeScripts(), s => s.StartsWith("DKEXECallback("));
    }

    [Fact]
    public void StoredCancelIsKeptWhenTheAnnulFailsAndDoneAtTheNextStart()
    {
        // LoadComplete's private backing field, kept so the form's handler can be put back after
        // each simulated start.
        FieldInfo loadComplete = typeof(LoadService).GetField("LoadComplete", Hidden);
        object formHandler = loadComplete.GetValue(LoadService.Instance);
        string[] mails = Outbox();
        Func<bool> stored = () => File.ReadAllText(Path.Combine(Kiosk.BaseDir, "RecoverConfig.xml")).Contains("<CancelLastTransaction>true<");
        // A kiosk start, without the loaded form's LoadComplete.
        Action start = () =>
        {
            Terminal.CloseTerminal();
            // Cleared so the form's own LoadComplete handler does not run during this open, and
            // restored in finally.
            loadComplete.SetValue(LoadService.Instance, null);
            try { LoadService.Instance.OpenTerminal(); } finally { loadComplete.SetValue(LoadService.Instance, formHandler); }
        };
        RecoverConfig.Instance.CancelLastTransaction = true;
        // The flag is saved to disk, so the start below finds a stored cancel.
        RecoverConfig.Instance.SaveConfig();
        // A failing annul must leave the stored flag in place and send no CanceledEmail.
        BaxiCtrl.Outcomes = "2101";
        start();
        Kiosk.WaitUntil(() => Terminal.CurrentAction == CreditcardTerminalService.TerminalAction.None);
        Assert.True(stored());
        Assert.Null(NewMail(mails, "CanceledEmail", "Club: 101\n"));

        BaxiCtrl.Outcomes = "approve";
        // The next start with an approving terminal must do the annul, remove the flag from disk
        // and send the mail.
        start();
        Kiosk.WaitUntil(() => !stored());
        Kiosk.WaitUntil(() => NewMail(mails, "CanceledEmail", "Club: 101\n") != null);
    }

    [Fact]
    public void TerminalClosedByAnErrorMailsLockedTerminalOnlyFrom0200To2259()
    {
        // Marks any closing as unexpected, so the error below counts as locking the terminal.
        typeof(CreditcardTerminalService).GetProperty("ExpectedClosing", Hidden).SetValue(Terminal, false);
        string[] mails = Outbox();
        // Two hours just outside the 02:00 to 22:59 window and two just inside it, each paired
        // with its own error code, 2161 to 2164.
        int[] hours = { 1, 2, 22, 23 };
        for (int i = 0; i < 4; i++)
        {
            int code = 2161 + i;
            // Clears the previous round's transaction before the next reconciliation.
            Terminal.TransactionFinished();
            AtHour(hours[i], () =>
            {
                Ready(code.ToString());
                // The error log length before this round, so only the new error line is matched.
                int logged = Kiosk.TodaysLog("ErrorLogs", "ErrorLog_").Length;
                Terminal.Reconciliation();
                Kiosk.WaitUntil(() => Kiosk.TodaysLog("ErrorLogs", "ErrorLog_").Substring(logged).Contains("TerminalError. ErrorCode: " + code + ","));
            });
            Assert.False(Terminal.TerminalOpen);
            string mail = NewMail(mails, "LockedEmail", "ErrorCode: " + code + "\n");
            // Hours 1 and 23 must send no LockedEmail; hours 2 and 22 must send one with the club,
            // code and action.
            if (hours[i] == 1 || hours[i] == 23)
            {
                Assert.Null(mail);
            }
            else
            {
                Assert.Contains("Club: 101\nErrorCode: " + code + "\nAction: Reconciliation\n", mail);
            }
        }
    }

    [Fact]
    public void NightlyReconciliationGivesUpWhenTheTerminalNeverAnswers()
    {
        Ready("wait");
        FieldInfo timeout = typeof(CreditcardTerminalService).GetField("reconciliationTimeout", Hidden);
        // Shortens the reconciliation wait to 1000 ms, while "wait" keeps the terminal silent.
        timeout.SetValue(Terminal, 1000);
        try
        {
            // The private nightly method runs on a task, so a hang shows up as the 10 s wait
            // failing.
            System.Threading.Tasks.Task nightly = System.Threading.Tasks.Task.Run(() => Kiosk.Call(Terminal, "ReconciliateTerminal"));
            Assert.True(nightly.Wait(10000));
            Assert.Equal(CreditcardTerminalService.TerminalAction.None, Terminal.CurrentAction);
        }
        finally
        {
            // Restores the 300000 ms timeout, then cancels the terminal's pending job and waits
            // until the log shows it ended.
            timeout.SetValue(Terminal, 300000);
            int logged = Kiosk.TodaysLog("DebugLogs", "DebugLog_").Length;
            CreditCardTerminal.Instance.CancelTransaction();
            Kiosk.WaitUntil(() => Kiosk.TodaysLog("DebugLogs", "DebugLog_").Substring(logged).Contains("Current action: None - Result: 1"));
        }
    }

    // Runs the action with the time zone moved so that DateTime.Now has the given hour.
    private static void AtHour(int hour, Action action)
    {
        // Waits until the minute is below 59, so the hour cannot roll over while the action runs.
        Kiosk.WaitUntil(() => DateTime.UtcNow.Minute < 59, 61);
        // The zone offset that turns the current UTC hour into the target. For example, target 2
        // at UTC 20 gives (2 − 20 + 24) % 24 = 6.
        int offset = (hour - DateTime.UtcNow.Hour + 24) % 24;
        // Offsets 15 to 23 become −9 to −1, which fits the range of the Etc zones.
        offset = offset > 14 ? offset - 24 : offset;
        string zone = Environment.GetEnvironmentVariable("TZ");
        // Etc zone names reverse the sign, so an offset of 6 is written "Etc/GMT-6".
        Environment.SetEnvironmentVariable("TZ", "Etc/GMT" + (offset > 0 ? "-" : "+") + Math.Abs(offset));
        // Drops the cached local zone, so DateTime.Now uses the new TZ at once; the finally block
        // does the same after restoring it.
        TimeZoneInfo.ClearCachedData();
        try
        {
            Assert.Equal(hour, DateTime.Now.Hour);
            action();
        }
        finally
        {
            Environment.SetEnvironmentVariable("TZ", zone);
            TimeZoneInfo.ClearCachedData();
        }
    }
}
