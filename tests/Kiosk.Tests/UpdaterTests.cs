/*
 * Tests the DortaDex update run and the kiosk's update check by starting each as its own mono
 * process in temp folders made by Runs.Folder, served from the shared release folder. Each test
 * fills the release folder, runs the processes to their end through Runs.Finish, and checks file
 * contents, the server's request log, debug logs and the started.txt that Runs.Recorder programs
 * write. File names carry the id prefix. Every finally block empties the release folder and
 * deletes the folders it made, so later tests see no leftovers.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

/// <summary>
/// The update run of DortaDex and the kiosk's update check. Both end their process, so each runs
/// as its own mono process (Runs.cs) against the server's release folder.
/// </summary>
public class UpdaterTests
{
    // Shows the updater's log box: writes it to txtLog.txt on every change, else runs Form1 as
    // DortaDex's Program.Main does.
    private const string DexRun = @"using System; using System.IO; using System.Reflection; using System.Windows.Forms;
static class Run { [STAThread] static void Main() {
    string dir = AppDomain.CurrentDomain.BaseDirectory;
    Application.EnableVisualStyles(); Application.SetCompatibleTextRenderingDefault(false);
    Form form = (Form)Activator.CreateInstance(Assembly.LoadFrom(Path.Combine(dir, ""DortaDex.exe"")).GetType(""DortaDex.Form1""));
    Control log = (Control)form.GetType().GetProperty(""txtLog"", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form, null);
    log.TextChanged += delegate { File.WriteAllText(Path.Combine(dir, ""txtLog.txt""), log.Text); };
    Application.Run(form); } }";

    /// <summary>
    /// xUnit makes a new instance for each test, so every test gets its own 8-character prefix in
    /// the shared release folder and request log.
    /// </summary>
    private readonly string id = Guid.NewGuid().ToString("N").Substring(0, 8);

    [Fact]
    public void UpdateRunReplacesOnlyOutdatedFilesAndStartsRecoverWithAutoInitiate()
    {
        string dir = Runs.Folder("DortaDex", Runs.Host);
        // Https off in the settings and a port that serves plain http only: the files come over
        // http as the list does.
        string plain = Runs.Folder("DortaDex", Runs.Host + ":80");
        try
        {
            byte[] updater = File.ReadAllBytes(Path.Combine(dir, "DortaDex.exe"));
            foreach (string folder in new[] { dir, plain })
            {
                // A recorder with an empty mark writes only its arguments, so a start with
                // autoInitiate leaves "autoInitiate\n".
                Runs.Recorder(Path.Combine(folder, "GalneRaRecover.exe"), "");
                File.WriteAllText(Path.Combine(folder, id + "-same.dll"), "same");
                File.WriteAllText(Path.Combine(folder, id + "-old.dll"), "old");
                // The name matches one of the trap entries in the release.
                File.WriteAllText(Path.Combine(folder, id + "-a#b"), "kept");
            }
            // The release offers a different DortaDex.exe, yet the assertion on updater below
            // expects the running updater's file to stay as it was.
            ReleaseWithTraps("DortaDex.exe", "newer updater", id + "-same.dll", "same", id + "-old.dll", "new");
            string settings = Path.Combine(plain, "RecoverConfig.xml");
            File.WriteAllText(settings, File.ReadAllText(settings).Replace("<UseHttps>true<", "<UseHttps>false<"));

            // The http run starts first and keeps running while the https run is finished, so both
            // run at the same time against one release folder.
            Process overHttp = Runs.Start(plain, "DortaDex.exe autoInitiate");
            Runs.Finish(Runs.Start(dir, "DortaDex.exe autoInitiate"), 60);
            Runs.Finish(overHttp, 30);

            Assert.Equal("new", File.ReadAllText(Path.Combine(plain, id + "-old.dll")));
            Assert.Equal("new", File.ReadAllText(Path.Combine(dir, id + "-old.dll")));
            // No tmp_ copy of a replaced file may be left behind.
            Assert.False(File.Exists(Path.Combine(dir, "tmp_" + id + "-old.dll")));
            Assert.Equal(updater, File.ReadAllBytes(Path.Combine(dir, "DortaDex.exe")));
            // "a#b" fetches "a" (the # starts a fragment), whose MD5 differs: never replaced.
            Assert.Equal("kept", File.ReadAllText(Path.Combine(dir, id + "-a#b")));
            string requests = Kiosk.ServerLog("requests.log");
            Assert.Contains("GET /release/" + id + "-old.dll 200 https://", requests);
            Assert.Contains("GET /release/" + id + "-old.dll 200 http://", requests);
            // same.dll already matches, so it is never downloaded.
            Assert.DoesNotContain(id + "-same.dll 200", requests);
            Assert.Equal("autoInitiate\n", Runs.Started(dir));
        }
        finally
        {
            Runs.Release();
            Runs.Delete(dir);
            Runs.Delete(plain);
        }
    }

    [Fact]
    public void UpdateRunLogsFailedChecksUnreachableServerAndMissingRecover()
    {
        // Port 1 is where the test expects no server, as the connection error asserted below
        // shows.
        string offline = Runs.Folder("DortaDex", "localhost:1");
        string noRecover = Runs.Folder("DortaDex", Runs.Host);
        try
        {
            Runs.Recorder(Path.Combine(offline, "GalneRaRecover.exe"), "");
            Runs.Compile(Path.Combine(offline, "DexRun.exe"), DexRun, "System.Windows.Forms.dll");
            // Compiled once and copied, so both folders run the same program.
            File.Copy(Path.Combine(offline, "DexRun.exe"), Path.Combine(noRecover, "DexRun.exe"));
            // Only trap files are released, which makes this folder's validation fail.
            ReleaseWithTraps();

            Process first = Runs.Start(offline, "DexRun.exe autoInitiate");
            Runs.Finish(Runs.Start(noRecover, "DexRun.exe autoInitiate"), 60);
            Runs.Finish(first, 30);

            Assert.Contains("Error connection to update server", File.ReadAllText(Path.Combine(offline, "txtLog.txt")));
            Assert.Equal("autoInitiate\n", Runs.Started(offline));
            string log = File.ReadAllText(Path.Combine(noRecover, "txtLog.txt"));
            Assert.Contains("Validation failed!", log);
            // The backslash name is logged and refused, not written outside the folder.
            Assert.Contains("Invalid file name: ..\\" + id + "-out.txt", log);
            Assert.Contains("Error GalneRaRecover.exe NOT found!", log);
        }
        finally
        {
            Runs.Release();
            Runs.Delete(offline);
            Runs.Delete(noRecover);
        }
    }

    [Fact]
    public void ChangedReleaseFileStartsDortaDexAndEndsTheKiosk()
    {
        string dir = Runs.Folder("GalneRaRecover", Runs.Host);
        try
        {
            // The release holds a file the kiosk folder lacks, so the kiosk is expected to start
            // this recorder with autoInitiate and end itself; Runs.Finish throws if it does not
            // end within 30 seconds.
            Runs.Recorder(Path.Combine(dir, "DortaDex.exe"), "");
            Runs.Release(id + "-lib.dll", "changed");

            Runs.Finish(Runs.Start(dir, "GalneRaRecover.exe"), 30);

            Assert.Equal("autoInitiate\n", Runs.Started(dir));
            Assert.Contains("Update program running", Runs.DebugLog(dir));
        }
        finally
        {
            Runs.Release();
            Runs.Delete(dir);
        }
    }

    [Fact]
    public void NewerDortaDexIsDownloadedNotStartedAndTheTerminalOpens()
    {
        string dir = Runs.Folder("GalneRaRecover", Runs.Host);
        Process kiosk = null;
        try
        {
            Runs.Recorder(Path.Combine(dir, "DortaDex.exe"), "old ");
            Runs.Release();
            Runs.Recorder(Path.Combine(Runs.ReleaseDir, "DortaDex.exe"), "new ");
            // The release copy of the kiosk matches its own file, so only DortaDex.exe differs.
            File.Copy(Path.Combine(dir, "GalneRaRecover.exe"), Path.Combine(Runs.ReleaseDir, "GalneRaRecover.exe"));
            string oldLog = Path.Combine(dir, "DebugLogs", "DebugLog_2000-01-01.log");
            Directory.CreateDirectory(Path.GetDirectoryName(oldLog));
            File.WriteAllText(oldLog, "old");
            // Dated 40 days back, so the startup is expected to delete this old log.
            File.SetLastWriteTimeUtc(oldLog, DateTime.UtcNow.AddDays(-40));

            kiosk = Runs.Start(dir, "GalneRaRecover.exe");
            Kiosk.WaitUntil(() => Runs.DebugLog(dir).Contains("Recover.Form.LoadComplete :: CreditcardTerminalService.Instance.TerminalConnected"), 30);

            // The new DortaDex is copied in but never run, since started.txt stays absent and the
            // kiosk keeps running.
            Assert.Equal(File.ReadAllBytes(Path.Combine(Runs.ReleaseDir, "DortaDex.exe")), File.ReadAllBytes(Path.Combine(dir, "DortaDex.exe")));
            Assert.False(kiosk.HasExited);
            Assert.Null(Runs.Started(dir));
            Assert.False(File.Exists(oldLog));
        }
        finally
        {
            if (kiosk != null && !kiosk.HasExited)
            {
                // The kiosk does not end by itself in this test, so it is killed here.
                kiosk.Kill();
            }
            Runs.Release();
            Runs.Delete(dir);
        }
    }

    /// <summary>
    /// The given files plus two the updater must not take: "a#b", whose download fetches "a", and
    /// a name that leaves the folder through a backslash (a separator under MONO_IOMAP=all).
    /// </summary>
    private void ReleaseWithTraps(params string[] files)
    {
        // Arguments come in name/content pairs: ReleaseWithTraps("x", "1") releases x, id-a,
        // id-a#b and ..\id-out.txt with contents "1", "A", "B" and "out".
        Runs.Release(files.Concat(new[] { id + "-a", "A", id + "-a#b", "B", "..\\" + id + "-out.txt", "out" }).ToArray());
    }
}
