/*
 * Installs process-wide exception logging, then runs the main form only if the startup service's
 * SingleInstance check returns true, and otherwise calls Application.Exit. Exceptions escaping
 * Main's body go to LogHandler, while UI-thread and unhandled domain exceptions go to DebugLog.
 */
using GalneRa.Recover.Classes;
using GalneRa.Recover.Services;
using System;
using System.Threading;
using System.Windows.Forms;

namespace GalneRa.Recover
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {

            // Subscribed before anything else runs, so failures in the startup service or in the
            // form's message loop are still logged.
            Application.ThreadException += Application_ThreadException;
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

            try
            {
                // The using block keeps the startup service alive until Application.Run returns,
                // which is when the main form closes.
                using (var startUpService = new StartUpService())
                {
                    if (startUpService.SingleInstance())
                    {
                        Application.SetCompatibleTextRenderingDefault(false);
                        Application.Run(new Recover_form());
                    }
                    else Application.Exit();
                }
            }
            catch (Exception ex)
            {
                LogHandler.Instance.Log(ex, "Program.Main");
            }
        }

        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            DebugLog.Log("Unhandled Exception!", "Program.CurrentDomain_UnhandledException");
            DebugLog.Log(e.ExceptionObject.ToString() + " - Sender: " + sender.ToString(), "Program.CurrentDomain_UnhandledException");
        }

        private static void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
        {
            DebugLog.Log(e.Exception.Message + " - Sender: " + sender.ToString(), "Program.Application_ThreadException");
        }
    }
}
