/*
 * Appends timestamped, single-line error entries to a file named after the current day, and
 * deletes old files. One instance is created on first use and reached through Instance. Log and
 * CleanupLogs both lock on the shared folder path string, so the two do not run over each other
 * within the process. Log(Exception) only turns the exception into text for Log(string).
 */
using System;
using System.IO;

namespace GalneRa.Recover.Classes
{
    /// <summary>
    /// Writes errors to one log file per day in ErrorLogs under the application base directory.
    /// Every write failure is swallowed.
    /// </summary>
    public class LogHandler
    {
        private static readonly string filePartialPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ErrorLogs");
        private static LogHandler instance;
        private static object lockObject = new object();

        private LogHandler() { }

        public static LogHandler Instance
        {
            get
            {
                lock (lockObject)
                {
                    if (instance == null)
                    {
                        instance = new LogHandler();
                    }
                    return instance;
                }
            }
        }

        public void Log(Exception ex, string method)
        {
            // A null exception is logged as an empty message instead of throwing.
            Log(ex == null ? "" : ex.ToString(), method);
        }

        public void Log(string message, string method)
        {
            try
            {
                lock (filePartialPath)
                {
                    if (!Directory.Exists(filePartialPath))
                    {
                        Directory.CreateDirectory(filePartialPath);
                    }
                    // Line breaks of every style become <br/>, so each entry stays on one line,
                    // e.g. "a\r\nb" is written as "a<br/>b".
                    string text = String.Format("{0} :: {1} :: {2}", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), method, message.Replace("\r\n", "<br/>").Replace("\r", "<br/>").Replace("\n", "<br/>"));
                    // The file name uses today's local date, so entries written after midnight go
                    // into a new file.
                    File.AppendAllText(Path.Combine(filePartialPath, "ErrorLog_" + DateTime.Now.ToString("yyyy-MM-dd") + ".log"), text + Environment.NewLine);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Removes error logs created more than 30 days ago.
        /// </summary>
        public void CleanupLogs()
        {
            lock (filePartialPath)
            {
                try
                {
                    // The cutoff is compared with UTC creation times, so it means 30 days of
                    // elapsed time whatever the time zone. A failure on one file ends the loop,
                    // and later files wait for the next call.
                    DateTime dtDaysBack = DateTime.UtcNow.AddDays(-30);
                    if (Directory.Exists(filePartialPath))
                    {
                        foreach (string file in Directory.GetFiles(filePartialPath))
                        {
                            if (DateTime.Compare(File.GetCreationTimeUtc(file), dtDaysBack) < 0)
                            {
                                File.Delete(file);
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
