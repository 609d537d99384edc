/*
 * Tests log writing and cleanup, closing, Windows shutdown recovery, cache clearing and the
 * nightly timers. The log test runs inside the test process against Kiosk.BaseDir. Every other
 * test first calls Prepare, which makes a folder for a club and puts a DortaDex.exe recorder
 * there. It then compiles KioskRun against GalneRaRecover.exe in that folder. Each of those tests
 * starts KioskRun.exe with an action and reads back what the run left behind: its console output,
 * its debug log, RecoverConfig.xml and what Runs.Started reports for the recorder. Its finally
 * block then deletes the folder.
 */
using GalneRa.Recover.Classes;
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>
/// Night jobs, logs and closing. Closing and restarting end the process, so those run the kiosk
/// as its own mono process (Runs.cs).
/// </summary>
public class LifecycleTests
{
    // Runs the kiosk's Program.Main with the terminal on COM3, as the harness does. After
    // LoadComplete, on a background thread like the timers', KIOSK_ACTION: "close" closes the
    // form; "shutdown" raises FormClosing with WindowsShutDown (Mono never gives that reason) and
    // ends the process; "clearcache A B" makes the page's two calls; "timers" fires the
    // reconciliation timer twice (its two ticks in an hour), the update timer once, then closes.
    // When Main returns it prints whether the services still run.
    private const string KioskRun = @"using System; using System.Reflection; using System.Threading; using System.Windows.Forms;
using GalneRa.Recover; using GalneRa.Recover.Classes; using GalneRa.Recover.Services;
static class Run {
    const BindingFlags Any = BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public;
    [STAThread] static void Main() {
        CreditCardTerminal.Instance.comPort = ""COM3"";
        LoadService.Instance.LoadComplete += () => new Thread(Act) { IsBackground = true }.Start();
        typeof(Recover_form).Assembly.GetType(""GalneRa.Recover.Program"").GetMethod(""Main"", Any).Invoke(null, null);
        Console.WriteLine(""ended pulse="" + HeartBeatService.Instance.PulseTimer.Enabled + "" keybox="" + KeyboxService.Instance.QueueTimer.Enabled + "" terminal="" + CreditcardTerminalService.Instance.TerminalOpen);
    }
    static void Act() {
        Thread.Sleep(1000);
        Form form = Application.OpenForms[0];
        string[] action = Environment.GetEnvironmentVariable(""KIOSK_ACTION"").Split(' ');
        if (action[0] == ""shutdown"") {
            form.Invoke(new MethodInvoker(() => typeof(Form).GetMethod(""OnFormClosing"", Any).Invoke(form, new object[] { new FormClosingEventArgs(CloseReason.WindowsShutDown, false) })));
            Environment.Exit(0);
        }
        if (action[0] == ""clearcache"") {
            ScriptingService.Instance.CheckClearCacheTime(action[1]);
            Thread.Sleep(2000);
            ScriptingService.Instance.CheckClearCacheTime(action[2]);
            return;
        }
        if (action[0] == ""timers"") {
            MethodInfo reconcile = typeof(CreditcardTerminalService).GetMethod(""ReconciliationTimer_Elapsed"", Any);
            for (int tick = 0; tick < 2; tick++) reconcile.Invoke(CreditcardTerminalService.Instance, new object[] { null, null });
            typeof(UpdaterService).GetMethod(""updateTimer_Elapsed"", Any).Invoke(UpdaterService.Instance, new object[] { null, null });
        }
        try { form.Invoke(new MethodInvoker(form.Close)); } catch (Exception) { }
    } }";

    [Fact]
    public void LogsWriteTodaysFilesAndCleanupDeletesOnlyFilesPastTheirAge()
    {
        // A fresh GUID, so a match in today's shared log files can only come from this run.
        string mark = Guid.NewGuid().ToString();
        DebugLog.Log(mark, "LifecycleTests");
        PrintLog.Log(mark, "LifecycleTests");
        LogHandler.Instance.Log(mark, "LifecycleTests");
        // The folder is the logger name plus "s" and the file prefix is the name plus "_". For
        // example, "ErrorLog" is looked up as ErrorLogs/ErrorLog_…, which is where LogHandler's
        // entry must land.
        foreach (string log in new[] { "DebugLog", "PrintLog", "ErrorLog" })
        {
            // Each entry must be written as "source :: message".
            Assert.Contains("LifecycleTests :: " + mark, Kiosk.TodaysLog(log + "s", log + "_"));
        }

        // Kept files sit just inside each log's age limit and gone files just past it: debug logs
        // at 23 against 25 days, print logs at 23 against 25 hours, error logs at 29 against 31
        // days.
        string[] kept = { Aged("DebugLogs", TimeSpan.FromDays(23)), Aged("PrintLogs", TimeSpan.FromHours(23)), Aged("ErrorLogs", TimeSpan.FromDays(29)) };
        // The last gone file is a DebugLog.txt directly in the base folder with age zero, so it
        // must be removed whatever its age.
        string[] gone = { Aged("DebugLogs", TimeSpan.FromDays(25)), Aged("PrintLogs", TimeSpan.FromHours(25)), Aged("ErrorLogs", TimeSpan.FromDays(31)), Aged("", TimeSpan.Zero, "DebugLog.txt") };
        try
        {
            // All three cleanups run before any check, so each folder is checked after every
            // cleanup has run.
            DebugLog.CleanupLogs();
            PrintLog.CleanupLogs();
            LogHandler.Instance.CleanupLogs();

            Assert.All(kept, file => Assert.True(File.Exists(file), file));
            Assert.All(gone, file => Assert.False(File.Exists(file), file));
            // Today's print log was just written, so it is inside the 23-hour margin and must
            // survive PrintLog's cleanup.
            Assert.Contains(mark, Kiosk.TodaysLog("PrintLogs", "PrintLog_"));
        }
        finally
        {
            // Removes every backdated file still present, whether or not the assertions passed, so
            // later runs start from the same folders.
            foreach (string file in kept.Concat(gone).Where(File.Exists))
            {
                File.Delete(file);
            }
        }
    }

    [Fact]
    public void ClosingStopsHeartbeatKeyboxAndTerminalWithoutLockedMail()
    {
        string dir = Prepare(9173);
        try
        {
            // A keybox that is configured but unreachable, so its timers run.
            File.WriteAllText(Path.Combine(dir, "KeyboxConfig.xml"), "<?xml version=\"1.0\"?>\n<KeyboxConfig><CommunicationType>1</CommunicationType><IPAddress>127.0.0.1</IPAddress>" +
                "<Port>1</Port><KeyBox_GUID>c1053d17-0000-4000-8000-000000009173</KeyBox_GUID><BoxClusters>1</BoxClusters></KeyboxConfig>\n");

            // The "autoInitiate" argument makes this run open the terminal; the "close" action
            // then closes the form after LoadComplete.
            string output = Runs.Finish(Runs.Start(dir, "KioskRun.exe autoInitiate", "close"), 40);

            string log = Runs.DebugLog(dir);
            // The three start lines show that the services were running before the close. The
            // "ended" line is printed by KioskRun after Main returns, so it shows their state
            // after closing.
            Assert.Contains("HeartBeatService.Start :: Timer started", log);
            Assert.Contains("KeyboxService.Start :: Timers started", log);
            Assert.Contains("Terminal open status changed: True", log);
            Assert.Contains("ended pulse=False keybox=False terminal=False", output);
            // Closing on purpose must not reach the mail service, so no mail URL may appear in the
            // log.
            Assert.DoesNotContain("MailService URL", log);
        }
        finally
        {
            Runs.Delete(dir);
        }
    }

    [Fact]
    public void WindowsShutDownMakesTheNextStartOpenTheTerminalOnce()
    {
        string dir = Prepare(0);
        try
        {
            // The "shutdown" action raises FormClosing with CloseReason.WindowsShutDown and exits
            // the process. The form's closing code must then have stored the flag checked next.
            Runs.Finish(Runs.Start(dir, "KioskRun.exe", "shutdown"), 40);
            Assert.Contains("<AutoInitializeOnce>true</AutoInitializeOnce>", Settings(dir));

            // Records the log length so that only the second run's lines are checked, through
            // Substring.
            int before = Runs.DebugLog(dir).Length;
            // This start has no autoInitiate argument, so opening the terminal can only come from
            // the stored flag, which must then be reset to false.
            Runs.Finish(Runs.Start(dir, "KioskRun.exe", "close"), 40);

            string log = Runs.DebugLog(dir).Substring(before);
            Assert.Contains("Recovering from windowsshutdown, auto initializing", log);
            Assert.Contains("Terminal open status changed: True", log);
            Assert.Contains("<AutoInitializeOnce>false</AutoInitializeOnce>", Settings(dir));
        }
        finally
        {
            Runs.Delete(dir);
        }
    }

    [Fact]
    public void ClearCacheWithANewDateStoresItAndRestartsThroughDortaDex()
    {
        string dir = Prepare(0);
        try
        {
            // A stored date far in the past and today's date, both in the same yyyy-MM-dd form the
            // test writes into and expects back from the config.
            string stored = "2000-01-01", today = DateTime.Now.ToString("yyyy-MM-dd");
            // Adds a ClearCacheTime element just before the root's closing tag of the config
            // Prepare left.
            File.WriteAllText(Path.Combine(dir, "RecoverConfig.xml"), Settings(dir).Replace("</RecoverConfig>", "<ClearCacheTime>" + stored + "</ClearCacheTime></RecoverConfig>"));

            // The page's call with the stored date changes nothing; the new date 2 s later restarts.
            Runs.Finish(Runs.Start(dir, "KioskRun.exe", "clearcache " + stored + " " + today), 40);

            // The new date must be saved, the IE cache cleared, and DortaDex started exactly once
            // with "autoInitiate".
            Assert.Contains("<ClearCacheTime>" + today + "</ClearCacheTime>", Settings(dir));
            Assert.Contains("UpdaterService.clearIECache :: Start clear cache", Runs.DebugLog(dir));
            Assert.Equal("autoInitiate\n", Runs.Started(dir));
        }
        finally
        {
            Runs.Delete(dir);
        }
    }

    /// <summary>
    /// The timer handlers read DateTime.Now themselves, so the hour cannot be set: each handler's
    /// logged hour decides what it must have done.
    /// </summary>
    [Fact]
    public void NightTimersReconcileOnceInHour23AndUpdateOnlyInHour1()
    {
        string dir = Prepare(0);
        try
        {
            // The longest limit of these runs, since the timers action fires three handlers before
            // closing.
            Runs.Finish(Runs.Start(dir, "KioskRun.exe autoInitiate", "timers"), 60);

            string log = Runs.DebugLog(dir);
            // Each reconciliation tick logs the hour it saw, so there are two values here, one per
            // tick.
            int[] hours = Regex.Matches(log, @"Hour: (\d+) reconciliationDone").Cast<Match>().Select(m => int.Parse(m.Groups[1].Value)).ToArray();
            int updateHour = int.Parse(Regex.Match(log, @"Updater check!! Hour: (\d+)").Groups[1].Value);
            // One reconciliation is expected if either tick saw hour 23, otherwise none. For
            // example, [22, 23] and [23, 23] both expect 1, so a second tick in hour 23 must skip
            // it, and [5, 5] expects 0.
            int reconciliations = hours[0] == 23 || hours[1] == 23 ? 1 : 0;
            Assert.Equal(reconciliations, Regex.Matches(log, "Starting automatic reconciliation").Count);
            Assert.Equal(reconciliations, Regex.Matches(log, "Reconciliation done!").Count);
            Assert.Equal(updateHour == 1, log.Contains("Starting automatic update"));
            // DortaDex must have been started with "autoInitiate" only when the update ran;
            // otherwise Runs.Started reports null.
            Assert.Equal(updateHour == 1 ? "autoInitiate\n" : null, Runs.Started(dir));
        }
        finally
        {
            Runs.Delete(dir);
        }
    }

    private static string Prepare(int club)
    {
        // The club number passed in goes into the folder Runs.Folder creates; the tests pass 0, or
        // 9173, which also ends the keybox GUID.
        string dir = Runs.Folder("GalneRaRecover", Runs.Host, club);
        Runs.Recorder(Path.Combine(dir, "DortaDex.exe"), "");
        // KioskRun is compiled against Windows Forms and the GalneRaRecover.exe in the same
        // folder, so it calls that copy's Program.Main.
        Runs.Compile(Path.Combine(dir, "KioskRun.exe"), KioskRun, "System.Windows.Forms.dll", Path.Combine(dir, "GalneRaRecover.exe"));
        Runs.Release();
        return dir;
    }

    /// <summary>
    /// Reads the config the kiosk run wrote, so tests see what was saved to disk.
    /// </summary>
    private static string Settings(string dir)
    {
        return File.ReadAllText(Path.Combine(dir, "RecoverConfig.xml"));
    }

    /// <summary>
    /// Makes a file whose creation and write times lie the given age in the past. It goes in a
    /// folder under Kiosk.BaseDir, or directly in it when folder is "", and gets a random "old-"
    /// name unless one is given.
    /// </summary>
    private static string Aged(string folder, TimeSpan age, string name = null)
    {
        string path = Path.Combine(Kiosk.BaseDir, folder, name ?? "old-" + Guid.NewGuid().ToString("N") + ".log");
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, "old");
        // Mono keeps no creation time: it reports the last write time when that is older.
        File.SetCreationTimeUtc(path, DateTime.UtcNow - age);
        // The write time is set to the same age, so cleanup sees that age whichever time it reads.
        File.SetLastWriteTimeUtc(path, DateTime.UtcNow - age);
        return path;
    }
}
