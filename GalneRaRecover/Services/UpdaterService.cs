/*
 * Keeps the installed program files in step with a list served by Updater_v3. CheckForUpdates
 * first makes sure the current user has full control of the application folder, then compares each
 * listed file's MD5 with its local copy. A stale DortaDex.exe is downloaded and swapped in
 * directly. Any other stale file, or a cache-clear request, hands off to DortaDex.exe and calls
 * Application.Exit; otherwise UpdateComplete fires and an hourly timer starts, whose ticks in the
 * 1 o'clock hour repeat the check with cache clearing. A WebView2 extension in the same file runs
 * JavaScript function calls.
 */
using GalneRa.Recover.Classes;
using GalneRa.Recover.Terminal;
using System;
using System.IO;
using System.Net;
using System.Windows.Forms;
using System.Security.Cryptography;
using System.Diagnostics;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Timers;
using Newtonsoft.Json;
using Microsoft.Web.WebView2.WinForms;
using System.Threading;
using System.Threading.Tasks;

namespace GalneRa.Recover.Services
{
    /// <summary>
    /// Events are raised synchronously on whichever thread runs CheckForUpdates, which for
    /// automatic runs is the timer's thread-pool thread.
    /// </summary>
    public class UpdaterService
    {
        /// <summary>
        /// Tells subscribers which argument of UpdateProgressChange carries data: ProgressChange
        /// passes download progress with an empty message, MessageChange passes text with null
        /// progress.
        /// </summary>
        public enum ProgressState
        {
            ProgressChange,
            MessageChange
        }

        /// <summary>
        /// startupRun repeats the value passed to CheckForUpdates.
        /// </summary>
        public delegate void UpdateCompleteHandler(bool startupRun);

        public delegate void UpdateProgressChangeHandler(ProgressState state, string message, DownloadProgressChangedEventArgs e);

        public event UpdateCompleteHandler UpdateComplete;

        public event UpdateProgressChangeHandler UpdateProgressChange;

        private static UpdaterService instance;

        /// <summary>
        /// Starts at its default interval and is raised by one hour on the first completed check;
        /// the arithmetic is shown where it is started.
        /// </summary>
        private System.Timers.Timer updateTimer = new System.Timers.Timer();

        private static object lockObject = new object();

        public static UpdaterService Instance
        {
            get
            {
                // Holding the lock across both the null check and the creation means concurrent
                // first calls still produce a single instance.
                lock (lockObject)
                {
                    if (instance == null)
                    {
                        instance = new UpdaterService();
                        DebugLog.Log("New Instance", "UpdaterService.Instance");
                    }
                    return instance;
                }
            }
        }


        /// <summary>
        /// clearCache true empties the IE cache and then launches the external updater. Several
        /// status messages are each followed by a one-second sleep, so the calling thread is
        /// blocked for several seconds.
        /// </summary>
        public void CheckForUpdates(bool startupRun, bool clearCache)
        {

            // Folder rights are handled in their own try, so a failure to read or change the ACL
            // is logged and the update check still runs.
            try
            {
                var userName = WindowsIdentity.GetCurrent().Name;
                if (!HasFileAccess(AppDomain.CurrentDomain.BaseDirectory, userName, WindowsIdentity.GetCurrent().User))
                {
                    DebugLog.Log("Trying to grant user " + userName +" directory access", "UpdaterService.CheckForUpdates");
                    GrantAccess(AppDomain.CurrentDomain.BaseDirectory, userName, WindowsIdentity.GetCurrent().User);
                }
                else
                {
                    DebugLog.Log("User " + userName + " has directory access", "UpdaterService.CheckForUpdates");
                }
            }
            catch (Exception ex)
            {
                LogHandler.Instance.Log(ex, "UpdaterService.CheckForUpdates");
            }


            // Set when any listed file other than DortaDex.exe is missing locally or differs by
            // MD5.
            bool runUpdater = false;

            try
            {
                // Config is loaded only when Host is null; an empty Host after loading still falls
                // back to the built-in host below.
                if (RecoverConfig.Instance.Host == null)
                {
                    RecoverConfig.Instance.LoadConfig();
                }
                UpdateProgressChange(ProgressState.MessageChange, TranslateHandler.Instance.Translate("checking_for_new_updates", "Checking for new updates", "recover_", "") + "...", null);
                Thread.Sleep(1000);
                Updater_v3 updater = new Updater_v3();
                string host = RecoverConfig.Instance.Host;
                if (string.IsNullOrEmpty(host))
                {
                    host = "touch.vendor.example";
                }

                // The URL is rebuilt from the configured schema and host on each run, replacing
                // the proxy's default URL.
                updater.Url = RecoverConfig.Instance.GetSchema + "://" + host + "/web/services/webservice/2.0/recover/Updater_v3.asmx";
                // If the service returns null, the List constructor throws ArgumentNullException,
                // which the catch below logs before loading continues.
                var listDownload = new System.Collections.Generic.List<UpdaterFile>(updater.GetListToDownload());
                UpdaterFile updateItem = null;
                bool updaterDownload = false;
                foreach (UpdaterFile item in listDownload)
                {
                    // CompareLocal is false for a missing file as well as for a checksum mismatch,
                    // so an absent file counts as an update.
                    if (!CompareLocal(item))
                    {
                        // DortaDex.exe is the program RunUpdateProgram launches, so it is replaced
                        // here in-process; if the list names it twice, the last entry is kept.
                        if (item.fileName == "DortaDex.exe")
                        {
                            updaterDownload = true;
                            updateItem = item;
                            continue;
                        }
                        else
                        {
                            runUpdater = true;
                        }


                    }
                }
                // The updater is refreshed before any launch below, so a hand-off uses the new
                // copy when its download succeeded.
                if (updaterDownload)
                {
                    UpdateProgressChange(ProgressState.MessageChange, TranslateHandler.Instance.Translate("downloading_new_updater", "Downloading new updater", "recover_", "") + "...", null);
                    DownloadUpdater(updateItem);
                }

                if (clearCache)
                {
                    clearIECache(false);
                }

                // After the launch calls Application.Exit, return skips UpdateComplete and the
                // timer; if the launch throws, the catch logs it and loading continues.
                if (runUpdater ||clearCache)
                {
                    RunUpdateProgram();
                    return;
                }
                else
                {
                    // Inside this branch runUpdater is already false, so the message appears only
                    // when DortaDex.exe was not downloaded either.
                    if (!updaterDownload && !runUpdater)
                    {
                        DebugLog.Log("No new updates available!", "UpdaterService.CheckForUpdates");
                        UpdateProgressChange(ProgressState.MessageChange, TranslateHandler.Instance.Translate("no_new_updates_available", "No new updates available", "recover_", "") + "...", null);
                        Thread.Sleep(1000);
                    }
                }
            }
            catch (Exception ex)
            {
                LogHandler.Instance.Log(ex, "UpdaterService.CheckForUpdates");
            }

            // Reached on the normal path and after any logged exception, so loading proceeds
            // unless the updater was launched.
            UpdateProgressChange(ProgressState.MessageChange, TranslateHandler.Instance.Translate("please_wait_while_galnera_touch_is_loading", "Please wait while GalneRa Touch is loading", "recover_", "") + "...", null);

            if (UpdateComplete != null)
            {
                UpdateComplete(startupRun);
            }

            // Enabled stays true after Start, so the handler is attached and the timer started
            // only once. System.Timers.Timer defaults to 100 ms, so the += makes the interval 100
            // + 3,600,000 = 3,600,100 ms.
            if (!updateTimer.Enabled)
            {
                updateTimer.Elapsed += updateTimer_Elapsed;
                updateTimer.Interval += (60000 * 60); // Check updates every hour

                updateTimer.Start();
            }
        }

        /// <summary>
        /// Ticks are just over an hour apart, so one tick normally falls between 01:00 and 01:59.
        /// That tick's check passes clearCache true, which clears the cache and launches the
        /// updater.
        /// </summary>
        private void updateTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            DebugLog.Log("Updater check!! Hour: " + DateTime.Now.Hour, "UpdaterService.updateTimer_Elapsed");
            //Update if time between 1-2
            if (DateTime.Now.Hour == 1)
            {
                DebugLog.Log("Starting automatic update", "UpdaterService.updateTimer_Elapsed");
                // Going through Instance means the automatic check raises the events of the shared
                // instance.
                Instance.CheckForUpdates(false, true);
            }
        }

        /// <summary>
        /// Looks at both explicit and inherited rules for the user's SID and returns true at the
        /// first Allow rule whose rights share any bit with FullControl; Deny rules are skipped.
        /// </summary>
        private bool HasFileAccess(string fullPath, string userName, SecurityIdentifier securityIdentifier)
        {
            DirectoryInfo dInfo = new DirectoryInfo(fullPath);
            DirectorySecurity dSecurity = dInfo.GetAccessControl();
            foreach (FileSystemAccessRule rule in dSecurity.GetAccessRules(true, true, typeof(SecurityIdentifier)))
            {
                if (rule.IdentityReference.Equals(securityIdentifier))
                {
                    if ((rule.FileSystemRights & FileSystemRights.FullControl) > 0 && rule.AccessControlType != AccessControlType.Deny)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Adds an Allow FullControl rule for the SID that files and subfolders inherit;
        /// NoPropagateInherit limits that inheritance to direct children. Throws when the process
        /// may not change the folder's ACL, which CheckForUpdates catches.
        /// </summary>
        private void GrantAccess(string fullPath, string userName, SecurityIdentifier securityIdentifier)
        {
            DirectoryInfo dInfo = new DirectoryInfo(fullPath);
            DirectorySecurity dSecurity = dInfo.GetAccessControl();
            dSecurity.AddAccessRule(new FileSystemAccessRule(securityIdentifier, FileSystemRights.FullControl, InheritanceFlags.ObjectInherit | InheritanceFlags.ContainerInherit, PropagationFlags.NoPropagateInherit, AccessControlType.Allow));
            dInfo.SetAccessControl(dSecurity);
        }

        /// <summary>
        /// Starts DortaDex.exe from the application folder with the autoInitiate argument, then
        /// calls Application.Exit.
        /// </summary>
        private void RunUpdateProgram()
        {
            DebugLog.Log("Update program running", "UpdaterService.RunUpdateProgram");
            ProcessStartInfo startInfo = new ProcessStartInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DortaDex.exe"))
            {
                Arguments = "autoInitiate"
            };

            Process proc = new Process
            {
                StartInfo = startInfo
            };
            // The runas verb asks for elevation on Windows Vista and later (major version 6 and
            // up).
            if (Environment.OSVersion.Version.Major >= 6)
            {
                proc.StartInfo.Verb = "runas";
            }
            DebugLog.Log("Starting GalneRa Updater from GalneRa Recover", "UpdaterService.RunUpdateProgram");
            // If Start throws, for example when elevation is declined, Application.Exit is not
            // reached and the exception goes to the caller.
            proc.Start();
            DebugLog.Log("GalneRa Updater started from GalneRa Recover", "UpdaterService.RunUpdateProgram");
            Application.Exit();
        }

        /// <summary>
        /// Tries up to three times. Each attempt downloads to tmp_ plus the file name, and only a
        /// file whose MD5 matches the listed checksum replaces the real one. The outcome is not
        /// returned to the caller.
        /// </summary>
        public void DownloadUpdater(UpdaterFile item)
        {
            var tmpPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "tmp_" + item.fileName);
            var newFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, item.fileName);
            int loops = 1;
            bool success = false;
            while (loops <= 3 && !success)
            {
                if (loops > 1)
                {
                    UpdateProgressChange(ProgressState.MessageChange, TranslateHandler.Instance.Translate("retrying_download", "Retrying download", "recover_", "") + "...", null);
                    Thread.Sleep(1000);
                }
                try
                {
                    using (WebClient client = new WebClient())
                    {
                        client.DownloadProgressChanged += new DownloadProgressChangedEventHandler(client_DownloadProgressChanged);
                        string host = RecoverConfig.Instance.Host;
                        if (string.IsNullOrEmpty(host))
                        {
                            host = "www.vendor.example";
                        }
                        client.DownloadFile(new Uri(RecoverConfig.Instance.GetSchema + "://" + host + Path.Combine(item.path, item.fileName)), tmpPath);
                        // A mismatch throws nothing and leaves success false, so the loop simply
                        // tries again.
                        if (CalcMd5(tmpPath) == item.md5Checksum)
                        {
                            // File.Move fails when the target exists, so the old copy is deleted
                            // first.
                            if (File.Exists(newFilePath))
                            {
                                File.Delete(newFilePath);
                            }
                            File.Move(tmpPath, newFilePath);

                            success = true;
                            UpdateProgressChange(ProgressState.MessageChange, TranslateHandler.Instance.Translate("downloader_updated_successfully", "Downloader updated successfully", "recover_", ""), null);
                            Thread.Sleep(1000);
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogHandler.Instance.Log(ex, "UpdaterService.DownloadUpdater");
                }
                finally
                {
                    // Advancing the counter in finally makes failed attempts count too, keeping
                    // the total at three.
                    ++loops;
                }
            }
            // A download that failed every check leaves no temporary file behind.
            if (!success && File.Exists(tmpPath))
            {
                File.Delete(tmpPath);
            }
        }

        /// <summary>
        /// Forwards WebClient progress with an empty message, matching
        /// ProgressState.ProgressChange.
        /// </summary>
        private void client_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            UpdateProgressChange(ProgressState.ProgressChange, "", e);
        }

        /// <summary>
        /// Returns true only when the local file exists and its hash string equals the listed
        /// checksum exactly; == is case-sensitive, so only a lowercase checksum can match.
        /// </summary>
        private bool CompareLocal(UpdaterFile item)
        {
            var filePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, item.fileName);
            if (File.Exists(filePath))
            {
                using (var md5 = MD5.Create())
                {
                    using (var stream = File.OpenRead(filePath))
                    {
                        // For bytes 0x0A, 0xFF, BitConverter gives 0A-FF; removing dashes and
                        // lowering yields 0aff.
                        var fileHash = BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", "").ToLower();
                        if (item.md5Checksum == fileHash)
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Produces the same lowercase hex form as CompareLocal; any read error is logged and an
        /// empty string is returned instead of throwing.
        /// </summary>
        public string CalcMd5(string fileName)
        {
            try
            {
                using (var md5 = MD5.Create())
                {
                    using (var stream = File.OpenRead(fileName))
                    {
                        return BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", "").ToLower();
                    }
                }
            }
            catch (Exception ex)
            {
                LogHandler.Instance.Log(ex, "UpdaterService.CalcMd5");
                return "";
            }
        }

        /// <summary>
        /// Deletes the files under the current user's Internet Cache folder, showing status
        /// messages, and logs errors instead of throwing. With runUpdater true the updater is
        /// launched from finally, so it runs even when clearing failed; CheckForUpdates passes
        /// false and launches it itself.
        /// </summary>
        public void clearIECache(bool runUpdater)
        {
            try
            {
                DebugLog.Log("Start clear cache", "UpdaterService.clearIECache");
                UpdateProgressChange(ProgressState.MessageChange, TranslateHandler.Instance.Translate("clearing_ie_cache", "Clearing IE cache", "recover_", ""), null);
                ClearFolder(new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.InternetCache)));
                UpdateProgressChange(ProgressState.MessageChange, TranslateHandler.Instance.Translate("restarting_recover", "Restarting Recover", "recover_", ""), null);
                System.Threading.Thread.Sleep(1000);
                DebugLog.Log("End clear cache", "UpdaterService.clearIECache");
            }
            catch (Exception ex)
            {
                DebugLog.Log("Clear cache error!!! " + ex.Message, "UpdaterService.clearIECache");
            }
            finally
            {
                if (runUpdater)
                {
                    DebugLog.Log("Running updater after clear cache", "UpdaterService.clearIECache");
                    RunUpdateProgram();
                }
            }
        }

        /// <summary>
        /// Deletes files depth-first but keeps every directory. A file that cannot be deleted is
        /// logged and skipped, while an error listing a folder propagates and stops the rest of the
        /// clear in clearIECache's catch.
        /// </summary>
        private void ClearFolder(DirectoryInfo folder)
        {
            foreach (FileInfo file in folder.GetFiles())
            {
                try
                {
                    file.Delete();
                }
                catch (Exception ex)
                {
                    DebugLog.Log("Clear cache error!!! " + ex.Message, "UpdaterService.ClearFolder");
                }
            }
            foreach (DirectoryInfo subFolder in folder.GetDirectories())
            {
                ClearFolder(subFolder);
            }
        }
    }
}

namespace GalneRa.Recover.Extension
{
    /// <summary>
    /// Lets callers invoke a page function by name with .NET values as arguments.
    /// </summary>
    public static class WebViewExtensions
    {
        /// <summary>
        /// Each argument goes through JsonConvert, so strings are quoted and escaped: ("show", "a",
        /// 3) builds show("a", 3); and no arguments build show();. functionName is inserted
        /// unchanged. The returned string is the script's result encoded as JSON, as
        /// ExecuteScriptAsync returns it.
        /// </summary>
        public static async Task<string> ExecuteScriptFunctionAsync(this WebView2 webView2, string functionName, params object[] parameters)
        {
            // Create a JavaScript script that will call the specified function with the provided parameters
            string script = $"{functionName}(";

            for (int i = 0; i < parameters.Length; i++)
            {
                script += JsonConvert.SerializeObject(parameters[i]);
                if (i < parameters.Length - 1)
                {
                    script += ", ";
                }
            }

            script += ");";


            // Execute the JavaScript script in the WebView2
            DebugLog.Log(script, "WebViewExtension");
            return await webView2.ExecuteScriptAsync(script);

        }
    }
}
