/*
 * Singleton that runs the start-up step for the card terminal. OpenTerminal chooses between
 * opening with initialization and opening manually, based on the command line and config. It then
 * cancels the last transaction if the config asks for it, and finally raises LoadComplete.
 */
using GalneRa.Recover.Classes;
using System;
using System.Windows.Forms;

namespace GalneRa.Recover.Services
{
    public class LoadService
    {
        private static LoadService instance;
        private static object lockObject = new object();
        public delegate void LoadCompleteHandler();
        public event LoadCompleteHandler LoadComplete;
        private LoadService() { }

        public static LoadService Instance
        {
            get
            {
                lock(lockObject)
                {
                    if(instance == null)
                    {
                        instance = new LoadService();
                        DebugLog.Log("New instance", "LoadService.Instance");
                    }
                    return instance;
                }
            }
        }

        /// <summary>
        /// Opens the terminal, initiating it automatically when requested
        /// </summary>
        public void  OpenTerminal()
        {
            // A first argument of autoInitiate opens with initialization. Any other first argument
            // opens manually.
            if(Environment.GetCommandLineArgs().Length > 1)
            {
                if(Environment.GetCommandLineArgs()[1] == "autoInitiate")
                {
                    CreditcardTerminalService.Instance.OpenTerminal(true);
                }
                else
                {
                    CreditcardTerminalService.Instance.OpenTerminalManual();
                }
            }
            else
            {
                // With no arguments, AutoInitializeOnce requests one automatic initialization. The
                // flag is cleared and saved, so the next start without arguments opens manually.
                if(RecoverConfig.Instance.AutoInitializeOnce)
                {
                    DebugLog.Log("Recovering from windowsshutdown, auto initializing", "LoadService.OpenTerminal()");
                    CreditcardTerminalService.Instance.OpenTerminal(true);
                    RecoverConfig.Instance.AutoInitializeOnce = false;
                    RecoverConfig.Instance.SaveConfig();
                }
                else
                {
                    CreditcardTerminalService.Instance.OpenTerminalManual();
                }
            }

            // Runs after whichever open path was taken, whenever the config flag is set.
            if(RecoverConfig.Instance.CancelLastTransaction)
            {            
                CreditcardTerminalService.Instance.CancelTransaction();
            }

            // Raised last, after the open and any cancel, and only when there is at least one
            // subscriber.
            if(LoadComplete != null)
            {
                LoadComplete();
            }
        }
    }

}
