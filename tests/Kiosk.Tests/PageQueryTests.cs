/*
 * Drives the ScriptingService calls the page makes, checks the config panel's refusals, and checks
 * what each call leaves behind. That is either the script sent back to the page (collected by
 * Kiosk.TakeScripts and Kiosk.WaitForScript), the saved RecoverConfig.xml, today's print log, the
 * mock server's request log, the temp folder or the form's controls. All tests share one running
 * form, config and terminal. So they tag their values uniquely, read the terminal state instead of
 * assuming it, and put back the language and the shown panel in finally blocks.
 */
using GalneRa.Recover;
using GalneRa.Recover.Classes;
using GalneRa.Recover.Services;
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Serialization;
using Xunit;

/// <summary>
/// The page's calls into ScriptingService (queries, language, scorecards) and the config panel's
/// error paths.
/// Page calls run on the UI thread, where the browser delivers them.
/// </summary>
public class PageQueryTests
{
    private static void Page(Action<ScriptingService> call)
    {
        Kiosk.OnUi(() => call(ScriptingService.Instance));
    }

    /// <summary>
    /// Reads the saved file instead of RecoverConfig.Instance, so a value is only seen once it has
    /// been written to disk.
    /// </summary>
    private static RecoverConfig Stored()
    {
        // RecoverConfig.SaveConfig holds this lock while it rewrites the file.
        lock (RecoverConfig.Instance)
        {
            using (FileStream file = File.OpenRead(Path.Combine(Kiosk.BaseDir, "RecoverConfig.xml")))
            {
                return (RecoverConfig)new XmlSerializer(typeof(RecoverConfig)).Deserialize(file);
            }
        }
    }

    /// <summary>
    /// Returns "" while a file is still locked for writing, so a polling check simply tries again.
    /// </summary>
    private static string ReadWhenWritten(string path)
    {
        try { return File.ReadAllText(path); } catch (IOException) { return ""; }
    }

    /// <summary>
    /// The part is escaped so that "/" and "." in request paths match only themselves.
    /// </summary>
    private static int Count(string text, string part)
    {
        return Regex.Matches(text, Regex.Escape(part)).Count;
    }

    [Fact]
    public void QueriesAnswerThroughTheirNamedCallbacks()
    {
        Assert.NotNull(Kiosk.Form);
        // The harness's terminal is connected; whether it is marked open depends on earlier tests.
        Assert.True(CreditcardTerminalService.Instance.TerminalConnected);
        // The expected open flag is taken from the live service as "true" or "false", as the
        // callbacks spell it.
        string open = CreditcardTerminalService.Instance.TerminalOpen ? "true" : "false";
        // Drops scripts collected earlier, so the waits below see only this test's callbacks.
        Kiosk.TakeScripts();

        // The answer echoes the callback name and postback, then "true", then the terminal's open
        // flag as a quoted string.
        Page(s => s.IsPaymentTouch("touchCb7731", "postback7731"));
        Assert.Equal("touchCb7731(\"true\", \"postback7731\", \"" + open + "\");", Kiosk.WaitForScript("touchCb7731"));
        Page(s => s.IsTerminalOpen());
        // Unlike the touch callback, the open flag comes back unquoted here.
        Assert.Equal("CheckBeforeLogoutCallback(" + open + ");", Kiosk.WaitForScript("CheckBeforeLogoutCallback"));
        Page(s => s.GetRejectionReason());
        Kiosk.WaitForScript("GetRejectionReasonCallback");
        Page(s => s.requestBrowserVersion());
        // The first argument must be the WebView2 runtime's own version string.
        Assert.StartsWith("callback_BrowserVersion(\"" + Kiosk.Form.browser2.CoreWebView2.Environment.BrowserVersionString + "\", \"\", \"\", ",
            Kiosk.WaitForScript("callback_BrowserVersion"));
        Page(s => s.CheckRecoverVersion());
        Assert.StartsWith("recoverVersionCallback(\"" + Environment.OSVersion.VersionString + "\", ", Kiosk.WaitForScript("recoverVersionCallback"));
        // Version is read on the UI thread like the page calls and must return 1.
        Assert.Equal(1, Kiosk.OnUi(() => ScriptingService.Instance.Version()));
    }

    [Fact]
    public void MerchantInfoProfileAndPrintEventsAreStored()
    {
        Assert.NotNull(Kiosk.Form);
        // An 8-character tag keeps this run's stored values apart from earlier ones.
        string tag = Guid.NewGuid().ToString("N").Substring(0, 8);
        Kiosk.TakeScripts();

        Page(s => s.setMerchantInfo("Club " + tag, "Road 1", "9000 Town", "+45 1234", "CVR" + tag));
        // Only the CVR number is checked on disk; requestInfo then sends all five fields back in
        // the order they were set.
        Assert.Equal("CVR" + tag, Stored().MerchantCVRNo);
        Page(s => s.requestInfo());
        Assert.Equal("callback_Info(\"Club " + tag + "\", \"Road 1\", \"9000 Town\", \"+45 1234\", \"CVR" + tag + "\");", Kiosk.WaitForScript("callback_Info"));

        // The expected answer is built from the terminal state at this moment, with lower-case
        // booleans.
        bool connected = CreditcardTerminalService.Instance.TerminalConnected, open = CreditcardTerminalService.Instance.TerminalOpen;
        string answer = "selectTouchProfile(\"Profile" + tag + "\", " + connected.ToString().ToLower() + ", " + open.ToString().ToLower() + ");";
        Page(s => s.SetProfile("Profile" + tag));
        // The profile is stored as DefaultAction.
        Assert.Equal("Profile" + tag, Stored().DefaultAction);
        Assert.Equal(answer, Kiosk.WaitForScript("selectTouchProfile"));
        // Clears the first answer, so the next check covers only the two SelectProfile calls.
        Kiosk.TakeScripts();
        Page(s => s.SelectProfile(false));
        Page(s => s.SelectProfile(true));
        // Together the two calls must send exactly one script, identical to the answer SetProfile
        // gave.
        Assert.Equal(new[] { answer }, Kiosk.TakeScripts().ToArray());

        Page(s => s.LogPrintEvent("Printed card " + tag, "page.print"));
        // The print event is logged under its given source name, in the same "source :: message"
        // form as the other logs.
        Assert.Contains("page.print :: Printed card " + tag, Kiosk.TodaysLog("PrintLogs", "PrintLog_"));
    }

    [Fact]
    public void SetLanguageRelabelsTheFormFromTheShippedTranslations()
    {
        Assert.NotNull(Kiosk.Form);
        try
        {
            // Language 1 must relabel the config controls and the communication label with the
            // shipped texts below.
            Page(s => s.SetLanguage(1));
            Assert.Equal("Gem", Kiosk.OnUi(() => Kiosk.Get<Button>("btnConfigOK").Text));
            Assert.Equal("Klub nummer:", Kiosk.OnUi(() => Kiosk.Get<Label>("lblConfigClubNo").Text));
            Assert.Equal("Vent venligst, der kommunikeres med GalneRa", Kiosk.OnUi(() => Kiosk.Get<Label>("lblCommunication").Text));
        }
        finally
        {
            // Puts language 0 back even after a failure, and the checks after it confirm the
            // English labels return.
            Page(s => s.SetLanguage(0));
        }
        Assert.Equal("Save", Kiosk.OnUi(() => Kiosk.Get<Button>("btnConfigOK").Text));
        Assert.Equal("Club number:", Kiosk.OnUi(() => Kiosk.Get<Label>("lblConfigClubNo").Text));
    }

    [Fact]
    public void ScorecardWithoutAnInstalledPrinterRaisesPrinterError()
    {
        Assert.NotNull(Kiosk.Form);
        // Sets language 0 because the expected error text is in English.
        Page(s => s.SetLanguage(0));
        string url = "https://localhost/touch/scorecard/none-" + Guid.NewGuid().ToString("N") + ".pdf";
        Kiosk.TakeScripts();

        // Here the printer argument is a list joined by "@|@|" in which no entry names an
        // installed printer.
        Page(s => s.DownloadAndPrintScoreCard(url, "NoSuchPrinter@|@|pdf", 1, "PORTRAIT"));

        Assert.Equal("RaisePrinterError(\"No matching printer found\");", Kiosk.WaitForScript("RaisePrinterError"));
        // Gives a download request time to reach the server before checking that none did.
        Thread.Sleep(500);
        Assert.DoesNotContain(url.Substring(17), Kiosk.ServerLog("requests.log"));
    }

    [Fact]
    public void ScorecardsAreDownloadedToTempAndHandedToTheLicensedPrintLibrary()
    {
        Assert.NotNull(Kiosk.Form);
        string tag = Guid.NewGuid().ToString("N");
        string temp = Path.Combine(Kiosk.BaseDir, "temp");
        Directory.CreateDirectory(temp);
        string old = Path.Combine(temp, "old-" + tag + ".pdf");
        File.WriteAllText(old, "%PDF-1.4");
        // Dated two hours back; the scorecard run must delete this older temp PDF.
        File.SetLastWriteTime(old, DateTime.Now.AddHours(-2));
        string[] names = { "a-" + tag, "b-" + tag };

        // Two URLs joined by ";" and a list whose second entry is the installed printer, with 2
        // copies.
        Page(s => s.DownloadAndPrintScoreCard(string.Join(";", names.Select(n => "https://localhost/touch/scorecard/" + n + ".pdf")), "NoSuchPrinter@|@|" + Kiosk.Printer, 2, "PORTRAIT"));

        string[] files = null;
        // Finds the two downloaded PDFs by their content, since their temp names are not known. It
        // polls until both exist.
        Kiosk.WaitUntil(() => (files = Directory.GetFiles(temp, "*.pdf").Where(f => names.Any(n => ReadWhenWritten(f).Contains("Scorecard " + n))).ToArray()).Length == 2);
        // The licence check of the PDF print library refuses every job.
        Kiosk.WaitUntil(() => files.All(f => Kiosk.TodaysLog("PrintLogs", "PrintLog_").Contains("no valid licence key was added, so '" + f + "' was not printed to '" + Kiosk.Printer + "'")));
        // The run must also have cleared the two-hour-old PDF from temp.
        Assert.False(File.Exists(old));
    }

    [Fact]
    public void FailedScorecardDownloadIsRetriedThreeTimes()
    {
        Assert.NotNull(Kiosk.Form);
        // A path under /touch/gone/ that the mock server answers with 404.
        string path = "/touch/gone/" + Guid.NewGuid().ToString("N") + ".pdf";

        Page(s => s.DownloadAndPrintScoreCard("https://localhost" + path, Kiosk.Printer, 1, "LANDSCAPE"));

        // Four 404s means the first attempt plus three retries.
        Kiosk.WaitUntil(() => Count(Kiosk.ServerLog("requests.log"), "GET " + path + " 404") == 4, 20);
        // Waits 3.5 s more and checks that no fifth attempt follows.
        Thread.Sleep(3500);
        Assert.Equal(4, Count(Kiosk.ServerLog("requests.log"), "GET " + path + " 404"));
    }

    [Fact]
    public void ConfigPanelRefusesMissingFieldsAndANonNumericClub()
    {
        Recover_form form = Kiosk.Form;
        // Club and country are captured, so the checks can show that the refused entries changed
        // neither memory nor disk.
        int club = RecoverConfig.Instance.ClubID;
        string country = RecoverConfig.Instance.CountryISOCode;
        Func<bool> panelOpen = () => Kiosk.OnUi(() => Kiosk.Get<Panel>("pnlConfig").Visible);
        Func<Label> error = () => Kiosk.Get<Label>("lblConfigErrorMsg");
        try
        {
            Kiosk.OnUi(() => form.ShowPanel(Recover_form.PanelType.ConfigPanel));

            // An empty club number must be refused with the error label shown.
            Kiosk.FillConfigPanel("", "NO", Kiosk.Printer);
            Assert.True(Kiosk.OnUi(() => error().Visible));
            // Hides the label again, so the next check proves that the second call shows it anew.
            Kiosk.OnUi(() => error().Visible = false);
            // A missing country must be refused too.
            Kiosk.FillConfigPanel("555", null, Kiosk.Printer);
            Assert.True(Kiosk.OnUi(() => error().Visible));

            // A club with a letter is refused with its own message.
            Kiosk.FillConfigPanel("12a", "NO", Kiosk.Printer);
            Assert.Equal("Club can only be a number", Kiosk.OnUi(() => error().Text));
            // After 1.5 s the panel must still be open and nothing saved.
            Thread.Sleep(1500);
            Assert.True(panelOpen());
            Assert.Equal(club, RecoverConfig.Instance.ClubID);
            Assert.Equal(country, RecoverConfig.Instance.CountryISOCode);
            Assert.Equal(club, Stored().ClubID);
            Assert.Equal(country, Stored().CountryISOCode);
        }
        finally
        {
            // Restores the shared form for the other tests: error hidden, browser panel shown.
            Kiosk.OnUi(() => error().Visible = false);
            Kiosk.OnUi(() => form.ShowPanel(Recover_form.PanelType.Browser));
        }
    }
}
