using Microsoft.CSharp;
using System;
using System.CodeDom.Compiler;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

/// <summary>
/// Runs DortaDex or the kiosk as its own mono process (for the jobs that end their process), in a
/// temp copy of the program's build output, against the server stand-in and its release folder.
/// </summary>
internal static class Runs
{
    public const string Host = "localhost";
    public static readonly string ReleaseDir = Kiosk.ReleaseDir;
    private static readonly ConcurrentDictionary<Process, Task<string>> outputs = new ConcurrentDictionary<Process, Task<string>>();

    /// <summary>
    /// A temp folder with the project's programs, libraries and translations, and a settings file
    /// with the given host over https, the PDF printer and, above 0, a club in DK.
    /// </summary>
    public static string Folder(string project, string host, int club = 0)
    {
        DirectoryInfo repo = new DirectoryInfo(Kiosk.BaseDir);
        while (!Directory.Exists(Path.Combine(repo.FullName, project)))
        {
            repo = repo.Parent;
        }
        // The test's own output is bin/<configuration>/net48, as is the program's.
        string from = Path.Combine(repo.FullName, project, "bin", Path.GetFileName(Path.GetDirectoryName(Kiosk.BaseDir.TrimEnd('/'))), "net48");
        string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "kiosk-run-" + Guid.NewGuid().ToString("N"))).FullName;
        Directory.CreateDirectory(Path.Combine(dir, "Languages"));
        foreach (string file in Directory.GetFiles(from).Where(f => new[] { ".exe", ".dll", ".config" }.Contains(Path.GetExtension(f)))
            .Concat(Directory.Exists(Path.Combine(from, "Languages")) ? Directory.GetFiles(Path.Combine(from, "Languages")) : new string[0]))
        {
            File.Copy(file, dir + file.Substring(from.Length));
        }
        File.WriteAllText(Path.Combine(dir, "RecoverConfig.xml"), "<?xml version=\"1.0\"?>\n<RecoverConfig><Host>" + host + "</Host><UseHttps>true</UseHttps>" +
            (club > 0 ? "<ClubID>" + club + "</ClubID><CountryISOCode>DK</CountryISOCode>" : "") + "<TerminalPrinter>" + Kiosk.Printer + "</TerminalPrinter></RecoverConfig>\n");
        return dir;
    }

    public static void Compile(string path, string source, params string[] references)
    {
        using (CSharpCodeProvider provider = new CSharpCodeProvider())
        {
            CompilerParameters options = new CompilerParameters(new[] { "System.dll" }.Concat(references).ToArray(), path) { GenerateExecutable = true };
            CompilerResults results = provider.CompileAssemblyFromSource(options, source);
            Assert.False(results.Errors.HasErrors, string.Join("\n", results.Errors.Cast<CompilerError>()));
        }
    }

    /// <summary>
    /// A stand-in program that appends the mark and its arguments to started.txt in its folder.
    /// </summary>
    public static void Recorder(string path, string mark)
    {
        Compile(path, "class P { static void Main(string[] a) { System.IO.File.AppendAllText(System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, \"started.txt\"), \"" +
            mark + "\" + string.Join(\" \", a) + \"\\n\"); } }");
    }

    public static string Started(string dir)
    {
        string path = Path.Combine(dir, "started.txt");
        return File.Exists(path) ? File.ReadAllText(path) : null;
    }

    /// <summary>
    /// Starts "mono commandLine" in the folder, with MONO_IOMAP=all as the suite runs, and the
    /// action for a driver program in KIOSK_ACTION.
    /// </summary>
    public static Process Start(string dir, string commandLine, string action = "")
    {
        ProcessStartInfo info = new ProcessStartInfo("mono", commandLine) { UseShellExecute = false, WorkingDirectory = dir, RedirectStandardOutput = true };
        info.EnvironmentVariables["MONO_IOMAP"] = "all";
        info.EnvironmentVariables["KIOSK_ACTION"] = action;
        Process process = Process.Start(info);
        outputs[process] = process.StandardOutput.ReadToEndAsync();
        return process;
    }

    /// <summary>
    /// Waits for the process to end by itself and returns what it wrote; kills it on a timeout.
    /// </summary>
    public static string Finish(Process process, int seconds)
    {
        if (!process.WaitForExit(seconds * 1000))
        {
            process.Kill();
            throw new TimeoutException("The process did not end within " + seconds + " s");
        }
        Task<string> output;
        outputs.TryRemove(process, out output);
        return output.Result;
    }

    /// <summary>
    /// Empties the server's release folder and puts the given name/content pairs in it, through
    /// find and mv: MONO_IOMAP=all would turn a backslash in a name into a separator.
    /// </summary>
    public static void Release(params string[] files)
    {
        Directory.CreateDirectory(ReleaseDir);
        Shell("find", "\"" + ReleaseDir + "\" -mindepth 1 -delete");
        for (int i = 0; i < files.Length; i += 2)
        {
            string temp = Path.GetTempFileName();
            File.WriteAllText(temp, files[i + 1]);
            Shell("mv", "\"" + temp + "\" \"" + ReleaseDir + "/" + files[i] + "\"");
        }
    }

    private static void Shell(string program, string arguments)
    {
        using (Process process = Process.Start(new ProcessStartInfo(program, arguments) { UseShellExecute = false }))
        {
            process.WaitForExit();
            Assert.Equal(0, process.ExitCode);
        }
    }

    public static string DebugLog(string dir)
    {
        string path = Path.Combine(dir, "DebugLogs", "DebugLog_" + DateTime.Now.ToString("yyyy-MM-dd") + ".log");
        return File.Exists(path) ? File.ReadAllText(path) : "";
    }

    public static void Delete(string dir)
    {
        try { Directory.Delete(dir, true); } catch (IOException) { }
    }
}
