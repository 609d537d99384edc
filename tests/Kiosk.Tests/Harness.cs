using GalneRa.Recover;
using GalneRa.Recover.Classes;
using GalneRa.Recover.Services;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

// The kiosk's services are process-wide singletons, so no two tests run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Runs the kiosk's own form in this process, the way Program.Main does, against the stand-ins
/// that stubs/setup.sh starts (server on localhost and www.service.example, CUPS queue PDF,
/// Flexbox on 127.0.0.1:4001).
/// </summary>
public static class Kiosk
{
    public const string Printer = "PDF";
    public static readonly string BaseDir = AppDomain.CurrentDomain.BaseDirectory;
    public static readonly string ServerLogs = "/tmp/vendor-server";
    public static readonly string ReleaseDir = "/tmp/vendor-server/release";
    private static Recover_form form;
    private static readonly ScriptWriter scripts = new ScriptWriter(Console.Out);

    static Kiosk()
    {
        // The browser stand-in writes every script call as one line to standard output.
        Console.SetOut(scripts);
        // The terminal is reached through this port in place of the Windows serial-port scan.
        GalneRa.Recover.Classes.CreditCardTerminal.Instance.comPort = "COM3";
    }

    /// <summary>
    /// Writes the settings file as the installation does: host and https only, or with a club.
    /// </summary>
    public static void WriteConfig(int clubID = 0, string country = null)
    {
        File.WriteAllText(Path.Combine(BaseDir, "RecoverConfig.xml"),
            "<?xml version=\"1.0\"?>\n<RecoverConfig><Host>localhost</Host><UseHttps>true</UseHttps>" +
            (clubID > 0 ? "<ClubID>" + clubID + "</ClubID><CountryISOCode>" + country + "</CountryISOCode><TerminalPrinter>" + Printer + "</TerminalPrinter>" : "") +
            "</RecoverConfig>\n");
        RecoverConfig.Instance.LoadConfig();
        RecoverConfig.Instance.ClubID = clubID;
        RecoverConfig.Instance.CountryISOCode = country;
    }

    /// <summary>
    /// True when the config panel stood open on the first run, before the club was saved.
    /// </summary>
    public static bool ConfigPanelShownOnFirstRun { get; private set; }

    /// <summary>
    /// The running kiosk form, started once as a first run (the settings file holds only the
    /// host); club 101, DK and the PDF printer are then saved through the config panel.
    /// </summary>
    public static Recover_form Form
    {
        get
        {
            if (form == null)
            {
                WriteConfig();
                ManualResetEvent created = new ManualResetEvent(false);
                Thread ui = new Thread(() =>
                {
                    form = new Recover_form();
                    created.Set();
                    Application.Run(form);
                });
                ui.SetApartmentState(ApartmentState.STA);
                ui.IsBackground = true;
                ui.Start();
                created.WaitOne();
                WaitUntil(() => Get<Panel>("pnlConfig").Visible, 60);
                ConfigPanelShownOnFirstRun = !Get<Panel>("pnlLoading").Visible;
                FillConfigPanel("101", "DK", Printer);
                WaitUntil(() => !Get<Panel>("pnlConfig").Visible);
                WaitUntil(() => BrowserService.Instance.browser != null && BrowserService.Instance.browser.CoreWebView2 != null, 30);
            }
            return form;
        }
    }

    /// <summary>
    /// Types into the config panel and presses Save, as a user does.
    /// </summary>
    public static void FillConfigPanel(string club, string country, string printer)
    {
        OnUi(() =>
        {
            Get<TextBox>("txtBoxConfigClubNo").Text = club;
            Get<ComboBox>("cmbCountry").SelectedItem = country;
            ComboBox printers = Get<ComboBox>("cmbBoxTerminalPrinter");
            printers.SelectedIndex = Math.Max(0, printers.FindStringExact(printer));
            Get<Button>("btnConfigOK").PerformClick();
        });
    }

    public static T Get<T>(string field)
    {
        return (T)typeof(Recover_form).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(form ?? Form);
    }

    public static object Call(object target, string method, params object[] args)
    {
        return target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(target, args);
    }

    public static T OnUi<T>(Func<T> func)
    {
        return (T)(form ?? Form).Invoke(func);
    }

    public static void OnUi(Action action)
    {
        (form ?? Form).Invoke(action);
    }

    public static void WaitUntil(Func<bool> condition, int seconds = 20)
    {
        DateTime end = DateTime.Now.AddSeconds(seconds);
        while (!condition())
        {
            if (DateTime.Now > end)
            {
                throw new TimeoutException("Condition not met within " + seconds + " s");
            }
            Thread.Sleep(100);
        }
    }

    /// <summary>
    /// Script lines the page received since the last call, as "name(args);".
    /// </summary>
    public static List<string> TakeScripts()
    {
        return scripts.Take();
    }

    /// <summary>
    /// Waits for a script call to the page whose text starts with the given function name.
    /// </summary>
    public static string WaitForScript(string function, int seconds = 20)
    {
        string found = null;
        WaitUntil(() => (found = scripts.Peek().FirstOrDefault(s => s.StartsWith(function + "("))) != null, seconds);
        return found;
    }

    public static string ServerLog(string name)
    {
        string path = Path.Combine(ServerLogs, name);
        return File.Exists(path) ? File.ReadAllText(path) : "";
    }

    public static string TodaysLog(string folder, string prefix)
    {
        string path = Path.Combine(BaseDir, folder, prefix + DateTime.Now.ToString("yyyy-MM-dd") + ".log");
        if (!File.Exists(path))
        {
            return "";
        }
        // Read with the file shared for writing, so a log write of the program never fails on it.
        using (StreamReader reader = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
        {
            return reader.ReadToEnd();
        }
    }

    private class ScriptWriter : TextWriter
    {
        private const string Prefix = "[webview2-script] ";
        private readonly TextWriter inner;
        private readonly List<string> lines = new List<string>();
        private readonly StringBuilder current = new StringBuilder();

        public ScriptWriter(TextWriter inner) { this.inner = inner; }

        public override Encoding Encoding { get { return Encoding.UTF8; } }

        public override void Write(char value)
        {
            lock (lines)
            {
                if (value == '\n')
                {
                    string line = current.ToString().TrimEnd('\r');
                    current.Clear();
                    if (line.StartsWith(Prefix))
                    {
                        lines.Add(line.Substring(Prefix.Length));
                    }
                }
                else
                {
                    current.Append(value);
                }
            }
            inner.Write(value);
        }

        public List<string> Peek()
        {
            lock (lines) { return new List<string>(lines); }
        }

        public List<string> Take()
        {
            lock (lines)
            {
                List<string> taken = new List<string>(lines);
                lines.Clear();
                return taken;
            }
        }
    }
}
