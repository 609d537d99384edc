using GalneRa.Recover;
using GalneRa.Recover.Classes;
using GalneRa.Recover.Services;
using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml.Serialization;
using Xunit;

/// <summary>
/// The booking site in the browser: setlocal profiles and host rewrites, and recovery from pages
/// that are not GalneRa's.
/// </summary>
public class BrowserTests
{
    /// <summary>
    /// Counts literal occurrences, so a line such as "GET /touch/testConnection.asp 200" is matched
    /// verbatim, not as a pattern; a missing log counts as zero.
    /// </summary>
    private static int Requests(string part)
    {
        return Regex.Matches(Kiosk.ServerLog("requests.log"), Regex.Escape(part)).Count;
    }

    private static string InitTouch()
    {
        return "/touch/initTouch.asp?club_id=" + RecoverConfig.Instance.ClubID + "&samewindow=1&country=" + RecoverConfig.Instance.CountryISOCode;
    }

    /// <summary>
    /// True once the browser shows the site's start page on localhost and no panel covers it.
    /// </summary>
    private static bool OnInitTouch()
    {
        Recover_form form = Kiosk.Form;
        // Source holds the address reached after redirects, so a redirect away from localhost or a
        // changed query string makes this false.
        return Kiosk.OnUi(() => form.browser2.Visible && !Kiosk.Get<Panel>("pnlNoConnection").Visible
            && form.browser2.Source.AbsoluteUri == "https://localhost" + InitTouch()
            && form.browser2.CoreWebView2.DocumentTitle == "GalneRa - TouchScreen");
    }

    [Fact]
    public void SetlocalPageStoresTheProfileAndReopensInitTouch()
    {
        Assert.NotNull(Kiosk.Form);
        // The random suffix makes the profile differ from any left by earlier runs, so the wait on
        // DefaultAction cannot pass early.
        string name = "Desk" + Guid.NewGuid().ToString("N").Substring(0, 8);

        BrowserService.Instance.setUrl("/touch/setlocal.asp?name=" + name);

        Kiosk.WaitUntil(() => RecoverConfig.Instance.DefaultAction == name);
        Kiosk.WaitUntil(OnInitTouch);
        string log = Kiosk.ServerLog("requests.log");
        // Searching from the position of the setlocal request proves the start page was requested
        // after it, not before.
        Assert.True(log.IndexOf("GET " + InitTouch(), log.IndexOf("GET /touch/setlocal.asp?name=" + name)) > 0);
        lock (RecoverConfig.Instance)
        {
            // Reads the saved file back rather than the in-memory instance, so the check needs the
            // profile to have been written to disk.
            using (FileStream file = File.OpenRead(Path.Combine(Kiosk.BaseDir, "RecoverConfig.xml")))
            {
                Assert.Equal(name, ((RecoverConfig)new XmlSerializer(typeof(RecoverConfig)).Deserialize(file)).DefaultAction);
            }
        }
    }

    [Fact]
    public void StartRewritesWwwAndLegacyDevhostHosts()
    {
        string[] hosts = { "www.club4242.invalid", "legacy-devhost.invalid" };
        string[] rewritten = { "touch.club4242.invalid", "dev.touchportal.example.invalid" };
        string[] dirs = new string[2];
        Process[] kiosks = new Process[2];
        try
        {
            // Two kiosks of their own, started as their users start them.
            for (int i = 0; i < 2; i++)
            {
                dirs[i] = Runs.Folder("GalneRaRecover", hosts[i], 4242);
                kiosks[i] = Runs.Start(dirs[i], "GalneRaRecover.exe");
            }
            for (int i = 0; i < 2; i++)
            {
                string config = Path.Combine(dirs[i], "RecoverConfig.xml");
                // A missing or half-written file raises IOException (FileNotFoundException
                // included) and counts as not yet; each kiosk gets up to 40 s. The lambda runs
                // within its own iteration, so i still names that kiosk.
                Kiosk.WaitUntil(() => { try { return File.ReadAllText(config).Contains("<Host>" + rewritten[i] + "</Host>"); } catch (IOException) { return false; } }, 40);
            }
        }
        finally
        {
            for (int i = 0; i < 2; i++)
            {
                // The null checks cover a start that failed before both kiosks or folders existed.
                if (kiosks[i] != null && !kiosks[i].HasExited)
                {
                    kiosks[i].Kill();
                    kiosks[i].WaitForExit(5000);
                }
                if (dirs[i] != null)
                {
                    Runs.Delete(dirs[i]);
                }
            }
        }
    }

    [Fact]
    public void UnknownPageShowsNoConnectionChecksTheServerReloadsThenResets()
    {
        Recover_form form = Kiosk.Form;
        // The GUID makes the path unique, so every 404 line for it in the log comes from this
        // test.
        string page = "/touch/missing-" + Guid.NewGuid().ToString("N") + ".asp";
        // Baseline, so only server checks made after this navigation count.
        int checks = Requests("GET /touch/testConnection.asp 200");

        BrowserService.Instance.setUrl(page);

        Kiosk.WaitUntil(() => Kiosk.OnUi(() => Kiosk.Get<Panel>("pnlNoConnection").Visible && !form.browser2.Visible));
        Kiosk.WaitUntil(() => Requests("GET /touch/testConnection.asp 200") > checks);
        // At least two 404s: the first load and the reload that follows the server check.
        Kiosk.WaitUntil(() => Requests("GET " + page + " 404") >= 2);
        Kiosk.WaitUntil(OnInitTouch, 40);
        Assert.False(Kiosk.OnUi(() => Kiosk.Get<Timer>("timer_countDown").Enabled));
    }

    [Fact]
    public void UnreachableServerRunsTheCountdownThatResetsToInitTouch()
    {
        Recover_form form = Kiosk.Form;
        // Yields the label text only while it shows and "" once hidden, which lets the final
        // assert prove the label was hidden.
        Func<string> countDown = () => Kiosk.OnUi(() => Kiosk.Get<Label>("lblCountDown").Visible ? Kiosk.Get<Label>("lblCountDown").Text : "");
        string host = RecoverConfig.Instance.Host;
        try
        {
            // Nothing listens on 127.0.0.2, so both the page and testConnection.asp fail.
            RecoverConfig.Instance.Host = "127.0.0.2";
            BrowserService.Instance.setUrl(InitTouch());
            Kiosk.WaitUntil(() => countDown() == "Retrying in: 20 seconds", 30);
        }
        finally
        {
            // Restored once the countdown runs, so the retry at its end reaches the real server
            // and can land on the start page.
            RecoverConfig.Instance.Host = host;
        }
        Assert.True(Kiosk.OnUi(() => Kiosk.Get<Panel>("pnlNoConnection").Visible && Kiosk.Get<Timer>("timer_countDown").Enabled));
        // One tick from 20 to 19 within 5 s shows the countdown is actually running.
        Kiosk.WaitUntil(() => countDown() == "Retrying in: 19 seconds", 5);

        // Skips to the last two seconds of the countdown.
        Kiosk.OnUi(() => Kiosk.Get<ProgressBar>("pbStatus").Value = 90);

        Kiosk.WaitUntil(OnInitTouch, 15);
        Assert.Equal("", countDown());
        Assert.False(Kiosk.OnUi(() => Kiosk.Get<Timer>("timer_countDown").Enabled));
    }
}
