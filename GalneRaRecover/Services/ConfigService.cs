/*
 * Singleton front over the shared RecoverConfig instance. LoadConfig reports through events:
 * ToggleConfigPanel when no stored configuration exists, and ConfigLoadedComplete otherwise. Both
 * events are raised without a null check, so handlers must be attached first. SaveConfig writes
 * the configuration, reloads it and then raises both events on a thread-pool thread. Other members
 * read or set single values, such as the terminal printer, and persist them straight away.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.Threading;
using GalneRa.Recover.Classes;
using Newtonsoft.Json;

namespace GalneRa.Recover.Services
{
    public class ConfigService : IDisposable
    {
		private RecoverConfig config;
        public delegate void ToggleConfigPanelHandler();
        public delegate void ConfigLoadedHandler();

        public event ToggleConfigPanelHandler ToggleConfigPanel;
        public event ConfigLoadedHandler ConfigLoadedComplete;
        private static object lockObject = new object();

        private static ConfigService instance;
        private ConfigService ()
        {
			config = RecoverConfig.Instance;
        }

        public static ConfigService Instance
        {
            get
            {
                lock (lockObject)
                {
                    if (instance == null)
                    {
                        instance = new ConfigService();
                        DebugLog.Log("New Instance", "ConfigService.Instance");
                    }

                    return instance;
                }
            }
        }

        public RecoverConfig LoadConfig()
        {
            if (!config.ConfigExists())
            {
                ToggleConfigPanel();
                return null ;
            }
            else
            {
                ConfigLoadedComplete();
                return config;
            }
        }

        public void SaveMerchantInfo(string merchantName, string merchantAddress, string merchantPostAddress, string merchantPhoneNo, string merchantCVRNo)
        {
            // Locks on the config object, the same lock the background save takes, so setting the
            // five fields and saving them cannot interleave with that save.
            lock (config)
            {
                config.MerchantName = merchantName;
                config.MerchantAddress = merchantAddress;
                config.MerchantPostAddress = merchantPostAddress;
                config.MerchantPhoneNo = merchantPhoneNo;
                config.MerchantCVRNo = merchantCVRNo;
                config.SaveConfig();
            }
        }

        /// <summary>
        /// Returns at once. The write happens later on a pool thread, so subscribers to the two
        /// events must marshal to the UI thread themselves.
        /// </summary>
        public void SaveConfig()
        {
            ThreadPool.QueueUserWorkItem(new WaitCallback(this._SaveConfig), RecoverConfig.Instance);
        }

        private void _SaveConfig(object config)
        {
            lock (this.config)
            {
                // The argument is RecoverConfig.Instance as queued by SaveConfig, and it replaces
                // the field. Saving and then reloading makes the in-memory values match what was
                // written before the events fire.
                this.config = (RecoverConfig)config;
                this.config.SaveConfig();
                this.config.LoadConfig();
                ToggleConfigPanel();
                ConfigLoadedComplete();
            }
        }

        public List<string> GetPrinters()
        {
            List<string> printers = new List<string>();
            // Entry 0 is a translated placeholder ending in an ellipsis, so installed printer
            // names start at index 1.
            printers.Add(TranslateHandler.Instance.Translate("choose_a_printer", "Choose a printer", dataPrefix:"recover_") + "...");
            foreach (String printerName in PrinterSettings.InstalledPrinters)
            {
                printers.Add(printerName);
            }
            return printers;
        }

        public string GetTerminalPrinter
        {
            get { return RecoverConfig.Instance.TerminalPrinter;}
        }

        public string SecurityToken { get { return RecoverConfig.Instance.SecurityToken;  } }

        public void SetTerminalPrinter(string printerName)
        {
            RecoverConfig.Instance.TerminalPrinter = printerName;
            RecoverConfig.Instance.SaveConfig();
        }

        public bool ConfigExists()
        {
            return config.ConfigExists();
        }
        
        public bool HasTerminalInfo
        {
            get
            {
                // True only when all five merchant fields are non-empty; any null or empty value
                // makes it false.
                if (string.IsNullOrEmpty(config.MerchantAddress) || string.IsNullOrEmpty(config.MerchantCVRNo) || string.IsNullOrEmpty(config.MerchantName) || string.IsNullOrEmpty(config.MerchantPhoneNo) || string.IsNullOrEmpty(config.MerchantPostAddress))
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }

        }

        /// <summary>
        /// Stores the flag and persists it immediately.
        /// </summary>
        public void CancelTransaction(bool cancelTransaction)
        {
            DebugLog.Log("Setting cancel last transaction to true!", "ConfigService.CancelTransaction");
            RecoverConfig.Instance.CancelLastTransaction = cancelTransaction;
            RecoverConfig.Instance.SaveConfig();
        }

        public void Dispose()
        {

        }
    }
}
