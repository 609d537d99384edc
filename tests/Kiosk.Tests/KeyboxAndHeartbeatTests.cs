using GalneRa.Recover.Classes;
using GalneRa.Recover.Services;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

/// <summary>
/// The heartbeat to the vendor's API and the key lockers.
/// </summary>
public class KeyboxAndHeartbeatTests
{
    private const string QueueFile = "/tmp/vendor-server/keybox-queue.json";

    private static void PulseTimerElapsed()
    {
        // The handler the 60 s pulse timer runs.
        typeof(HeartBeatService).GetMethod("Initialize_Pulse", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(HeartBeatService.Instance, new object[] { null, null });
    }

    [Fact]
    public void HeartbeatRegistersTheMachineThenPulsesItsState()
    {
        Assert.NotNull(Kiosk.Form);
        Kiosk.WaitUntil(() => !string.IsNullOrEmpty(RecoverConfig.Instance.Machine_GUID), 30);
        string guid = RecoverConfig.Instance.Machine_GUID;
        Assert.Contains("REGISTER " + guid + " Country_ISOCode=" + RecoverConfig.Instance.CountryISOCode + " Club_ID=" + RecoverConfig.Instance.ClubID, Kiosk.ServerLog("pulses.log"));
        string profile = "Front" + Guid.NewGuid().ToString("N").Substring(0, 8);
        Kiosk.OnUi(() => ScriptingService.Instance.ResponseMachineProfile(profile));
        Kiosk.TakeScripts();

        PulseTimerElapsed();

        Assert.Equal("requestMachineProfile();", Kiosk.WaitForScript("requestMachineProfile"));
        Assert.Contains("PULSE " + guid + " TerminalConnectionOpen=" + CreditcardTerminalService.Instance.TerminalOpen
            + " FlexBoxConnectionOpen=False Machine_Profile=" + profile + " BrowserVisible=" + BrowserService.Instance.BrowserVisible, Kiosk.ServerLog("pulses.log"));
    }

    [Fact]
    public void HeartbeatReRegistersWhenTheStoredMachineIsUnknown()
    {
        Assert.NotNull(Kiosk.Form);
        Kiosk.WaitUntil(() => !string.IsNullOrEmpty(RecoverConfig.Instance.Machine_GUID), 30);
        Guid unknown = Guid.NewGuid();
        // As a start with that GUID in the settings file leaves it.
        RecoverConfig.Instance.Machine_GUID = unknown.ToString("D");
        HeartBeatService.Instance.Machine_GUID = unknown;

        PulseTimerElapsed();

        string log = Kiosk.ServerLog("pulses.log");
        int at = log.IndexOf("UNKNOWN " + unknown);
        Assert.True(at > 0);
        Assert.NotEqual(unknown.ToString("D"), RecoverConfig.Instance.Machine_GUID);
        Assert.Equal(HeartBeatService.Instance.Machine_GUID.ToString("D"), RecoverConfig.Instance.Machine_GUID);
        Assert.True(log.IndexOf("REGISTER " + RecoverConfig.Instance.Machine_GUID, at) > at);
    }

    /// <summary>
    /// Writes KeyboxConfig.xml, loads it as the form's constructor does and creates the service
    /// from it, then starts it on a thread as LoadComplete does. Runs the test, then stops the
    /// service and puts the settings file back.
    /// </summary>
    private static void WithKeybox(Guid kiosk, int port, Action<KeyboxService> test)
    {
        Assert.NotNull(Kiosk.Form);
        string path = Path.Combine(Kiosk.BaseDir, "KeyboxConfig.xml");
        string before = File.Exists(path) ? File.ReadAllText(path) : null;
        KeyboxService keybox = null;
        try
        {
            File.WriteAllText(path, "<?xml version=\"1.0\"?>\n<KeyboxConfig><CommunicationType>1</CommunicationType><IPAddress>127.0.0.1</IPAddress><Port>" + port
                + "</Port><KeyBox_GUID>" + kiosk + "</KeyBox_GUID><BoxClusters>4</BoxClusters></KeyboxConfig>\n");
            Assert.True(KeyboxConfig.Instance.LoadConfig() && KeyboxConfig.Instance.HasConfig);
            // The kiosk's singleton may already exist from the heartbeat, built before this file
            // was there; this one is built the same way, from the file just written.
            keybox = (KeyboxService)Activator.CreateInstance(typeof(KeyboxService), true);
            new Thread(keybox.Start).Start();
            test(keybox);
        }
        finally
        {
            if (keybox != null)
            {
                keybox.Dispose();
                keybox.Connector.CloseComm();
            }
            if (before == null) { File.Delete(path); } else { File.WriteAllText(path, before); }
            KeyboxConfig.Instance.LoadConfig();
        }
    }

    private static int FlexboxLines(string part)
    {
        return Regex.Matches(Kiosk.ServerLog("flexbox.log"), Regex.Escape(part)).Count;
    }

    [Fact]
    public void QueuedJobsOpenTheirBoxesAndAreReportedDone()
    {
        Guid kiosk = Guid.NewGuid(), job40 = Guid.NewGuid(), job11 = Guid.NewGuid(), job25 = Guid.NewGuid();
        JArray jobs = JArray.Parse(File.ReadAllText(QueueFile));
        // Box 40 is past the four clusters: that job is dropped and does not hold up the others.
        foreach (var job in new[] { Tuple.Create(job40, 40), Tuple.Create(job11, 11), Tuple.Create(job25, 25) })
        {
            jobs.Add(new JObject { { "ID", job.Item1 }, { "KioskID", kiosk }, { "BoxNumber", job.Item2 }, { "BoxInventoryID", Guid.NewGuid() },
                { "IsOpen", false }, { "Status", 0 }, { "JobDate", null }, { "RequestType", 1 }, { "Created", "2024-05-01T08:30:00" } });
        }
        int opened18 = FlexboxLines("OPEN address=18 cluster=2 position=2 box=11"), opened48 = FlexboxLines("OPEN address=48 cluster=4 position=0 box=25");
        File.WriteAllText(QueueFile, jobs.ToString());
        try
        {
            WithKeybox(kiosk, 4001, keybox =>
            {
                Kiosk.WaitUntil(() => Kiosk.ServerLog("keybox.log").Contains("DONE " + job25 + " Status=1"), 30);
                Assert.Contains("DONE " + job11 + " Status=1 KioskID=" + kiosk + " BoxNumber=11", Kiosk.ServerLog("keybox.log"));
                // Box index 10 is lock address 18 and index 24 lock address 48 (16 per cluster).
                Assert.Equal(opened18 + 1, FlexboxLines("OPEN address=18 cluster=2 position=2 box=11"));
                Assert.Equal(opened48 + 1, FlexboxLines("OPEN address=48 cluster=4 position=0 box=25"));
                Assert.True(keybox.KeyboxResponding);
                string status = Path.Combine(Kiosk.ServerLogs, "keybox-status-" + kiosk + ".json");
                Kiosk.WaitUntil(() => File.Exists(status) && JObject.Parse(File.ReadAllText(status))["KeyboxIsResponding"].Value<bool>());
                Assert.Equal(32, ((JArray)JObject.Parse(File.ReadAllText(status))["BoxLockedState"]).Count);

                // Index 32, the first lock of a fifth cluster, is address 64 (the device has four).
                int unknownLocks = FlexboxLines("OPEN-NO-LOCK address=64");
                keybox.OpenBox(32);
                Kiosk.WaitUntil(() => FlexboxLines("OPEN-NO-LOCK address=64") > unknownLocks, 5);
                Assert.DoesNotContain("DONE " + job40, Kiosk.ServerLog("keybox.log"));

                // The server still answers the job for box 40. Once a job is in the completed
                // queue, waiting to be reported, the next fetch does not queue it again.
                KeyboxService idle = (KeyboxService)Activator.CreateInstance(typeof(KeyboxService), true);
                idle.FetchQueue(null, null);
                Assert.Equal(job40, ((BoxQueue)idle.OpenBoxQueue.Peek()).ID);
                idle.BoxQueueCompleted.Enqueue(idle.OpenBoxQueue.Dequeue());
                idle.FetchQueue(null, null);
                Assert.Empty(idle.OpenBoxQueue);
            });
        }
        finally
        {
            // Takes its own jobs out of the queue file again.
            JArray left = JArray.Parse(File.ReadAllText(QueueFile));
            foreach (JToken job in left.Where(j => (Guid)j["KioskID"] == kiosk).ToList())
            {
                job.Remove();
            }
            File.WriteAllText(QueueFile, left.ToString());
        }
    }

    [Fact]
    public void SilenceOverFiveSecondsResetsTheLink()
    {
        // A device that answers every request with a frame that fails the checksum, so no
        // status ever arrives.
        TcpListener device = new TcpListener(IPAddress.Loopback, 0);
        device.Start();
        int connections = 0;
        new Thread(() =>
        {
            try
            {
                while (true)
                {
                    TcpClient client = device.AcceptTcpClient();
                    Interlocked.Increment(ref connections);
                    new Thread(() =>
                    {
                        try
                        {
                            byte[] buffer = new byte[64];
                            NetworkStream stream = client.GetStream();
                            while (stream.Read(buffer, 0, buffer.Length) > 0)
                            {
                                stream.Write(new byte[] { 2, 0, 53, 0, 0, 3, 0 }, 0, 7);
                            }
                        }
                        catch (Exception) { }
                    }) { IsBackground = true }.Start();
                }
            }
            catch (Exception) { }
        }) { IsBackground = true }.Start();
        try
        {
            WithKeybox(Guid.NewGuid(), ((IPEndPoint)device.LocalEndpoint).Port, keybox =>
            {
                Kiosk.WaitUntil(() => connections == 1, 5);
                DateTime first = DateTime.Now;
                Kiosk.WaitUntil(() => connections == 2, 15);
                Assert.True(DateTime.Now - first > TimeSpan.FromSeconds(5));
                Assert.False(keybox.KeyboxResponding);
            });
        }
        finally
        {
            device.Stop();
        }
    }
}
