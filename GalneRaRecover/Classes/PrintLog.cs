/*
 * Writes timestamped single-line messages to a per-day log file in a PrintLogs folder under the
 * application base directory, and deletes files there that are older than a day. Log wraps the
 * private writer and discards any exception, so logging cannot fail a print. Writing and cleanup
 * lock on the same static path string, so they never run at the same time within the process.
 */
using System;
using System.IO;

namespace GalneRa.Recover.Classes
{
    public class PrintLog
    {
        #region Constants

        private static readonly string filePartialPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PrintLogs");

        #endregion

        #region static methods

        /// <summary>
        /// Helper that writes a message to the print log without failing
        /// </summary>
        /// <param name="message">the ex.message</param>
        /// <param name="methode">the method name (use string method = MethodInfo.GetCurrentMethod().Name;) to populate this</param>
        public static void Log(string message, string methode)
        {
            try
            {
                log(message, methode);
            }
            catch (Exception)
            {
            }
        }

        private static void log(string message, string method)
        {
            lock (filePartialPath)
            {
                if (!Directory.Exists(filePartialPath))
                {
                    Directory.CreateDirectory(filePartialPath);
                }
                // Each entry reads as local time "yyyy-MM-dd HH:mm:ss :: method :: message", and
                // the file name changes with each local day.
                string strLog = String.Format("{0} :: {1} :: {2}", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), method, RemoveLineBreaks(message));
                string filePath = Path.Combine(filePartialPath, "PrintLog_" + DateTime.Now.ToString("yyyy-MM-dd") + ".log");

                if (!File.Exists(filePath))
                {
                    using (StreamWriter sw = File.CreateText(filePath))
                    {
                        sw.WriteLine(strLog);
                        return;
                    }
                }

                using (StreamWriter sw = File.AppendText(filePath))
                {
                    sw.WriteLine(strLog);
                    return;
                }
            }
        }

        private static string RemoveLineBreaks(string input)
        {
            // Order matters: replacing \r before \r\n would turn one Windows break into two tags.
            // For example, "a\r\nb" becomes "a<br/>b". A null message throws here, and Log then
            // swallows it.
            input = input.Replace(Environment.NewLine, "<br/>");
            input = input.Replace("\r\n", "<br/>");
            input = input.Replace("\r", "<br/>");
            input = input.Replace("\n", "<br/>");

            return input;
        }

        /// <summary>
        /// Removes files older than x hours from the printLog directory
        /// </summary>
        public static void CleanupLogs()
        {
            int hoursOldtoKeepLogs = 24;
            lock (filePartialPath)
            {
                try
                {
                    // Negating gives -24, so the cutoff dt is 24 hours before now, in UTC.
                    hoursOldtoKeepLogs = (-1 * hoursOldtoKeepLogs);
                    DateTime dt = DateTime.UtcNow.AddHours(hoursOldtoKeepLogs);

                    if (Directory.Exists(filePartialPath))
                    {
                        var files = Directory.GetFiles(filePartialPath);

                        foreach (string f in files)
                        {
                            // Age comes from the file's creation time, not from the date in its
                            // name, and any file in the folder older than the cutoff is removed.
                            if (DateTime.Compare(File.GetCreationTimeUtc(f), dt) < 0)
                                File.Delete(f);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // An error ends the loop, so the remaining old files wait for the next call.
                    LogHandler.Instance.Log(ex, "PrintLog.CleanupLogs");
                }
            }
        }

        #endregion
    }
}
