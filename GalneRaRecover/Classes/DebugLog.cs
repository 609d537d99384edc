/*
 * Appends timestamped one-line debug messages to a per-day file in a DebugLogs folder under the
 * application base directory, and deletes old log files on request. Log writes only while
 * DebugLogging is true, which the static constructor sets, and swallows any failure so it never
 * throws to callers. Writes and cleanup lock on the same folder-path string object, so within the
 * process they do not run at the same time.
 */
using System;
using System.IO;

namespace GalneRa.Recover.Classes
{
    public class DebugLog
    {
        static string oldFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DebugLog.txt");
        static string filePartialPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DebugLogs");

        public static bool DebugLogging { get; set; }

        static DebugLog()
        {
            DebugLogging = true;
        }

        public static void Log(string message, string methode)
        {
            if (DebugLogging)
            {
                try
                {
                    log(message, methode);

                }
                catch (Exception)
                {
                }
            }
        }
        private static void log(string message, string method)
        {
            string fPath;
            fPath = filePartialPath;

            lock (fPath)
            {
                if (!Directory.Exists(fPath))
                {
                    Directory.CreateDirectory(fPath);
                }

                string text = string.Format("{0} :: {1} :: {2}", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), method, RemoveLineBreaks(message));
                // The file name is DebugLog_ plus the local date as yyyy-MM-dd plus .log, and each
                // line reads time :: method :: message.
                if (!File.Exists(fPath + "\\DebugLog_" + DateTime.Now.ToString("yyyy-MM-dd") + ".log"))
                {
                    using (StreamWriter streamWriter = File.CreateText(fPath + "\\DebugLog_" + DateTime.Now.ToString("yyyy-MM-dd") + ".log"))
                    {
                        streamWriter.WriteLine(text);
                    }
                }
                else
                {
                    using (StreamWriter streamWriter = File.AppendText(fPath + "\\DebugLog_" + DateTime.Now.ToString("yyyy-MM-dd") + ".log"))
                    {
                        streamWriter.WriteLine(text);
                    }
                }
            }
        }

        private static string RemoveLineBreaks(string input)
        {
            // CRLF is replaced before a lone CR or LF, so one CRLF line break becomes one <br/>
            // and not two: "a\r\nb\nc" gives "a<br/>b<br/>c".
            input = input.Replace(System.Environment.NewLine, "<br/>");
            input = input.Replace("\r\n", "<br/>");
            input = input.Replace("\r", "<br/>");
            input = input.Replace("\n", "<br/>");

            return input;
        }

        /// <summary>
        /// Deletes files whose UTC creation time is more than 24 days before now. The legacy
        /// DebugLog.txt is deleted first, outside the try, so a failure there reaches the caller.
        /// </summary>
        public static void CleanupLogs()
        {
            int daysBack = 24;

            lock (oldFilePath)
            {
                if (File.Exists(oldFilePath))
                {
                    File.Delete(oldFilePath);
                }
            }
            lock (filePartialPath)
            {
                try
                {
                    daysBack = -1 * daysBack;

                    DateTime dtDaysBack = DateTime.UtcNow.AddDays(daysBack);
                    if (Directory.Exists(filePartialPath))
                    {
                        string[] files = Directory.GetFiles(filePartialPath);

                        foreach (string file in files)
                        {
                            if (DateTime.Compare(File.GetCreationTimeUtc(file), dtDaysBack) < 0)
                            {
                                File.Delete(file);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogHandler.Instance.Log(ex, "DebugLog.CleanupLogs");
                }
            }
        }

    }
}
