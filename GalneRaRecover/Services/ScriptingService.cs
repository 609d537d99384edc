/*
 * Receives commands from script as a COM-visible singleton and passes each one to the payment
 * terminal, printing, config, heartbeat and translation services. It answers by calling named
 * browser callbacks with plain values. Three events let the host react to a request for the
 * terminal settings dialog, a finished transaction and a cache clear. setBrowserService must be
 * called before requestInfo, requestMachineProfileName, requestBrowserVersion, IsPaymentTouch,
 * SelectProfile and SetProfile, because they use the stored BrowserService. The other methods go
 * through BrowserService.Instance.
 */
using System;
using System.Linq;
using System.Security.Permissions;
using System.Runtime.InteropServices;
using GalneRa.Recover.Classes;
using System.Threading;
using System.Windows;

namespace GalneRa.Recover.Services
{
    [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
    [ComVisibleAttribute(true)]
    public class ScriptingService
    {
        private static object lockObject = new object();
        private static ScriptingService instance;
        private BrowserService browserService;
        public delegate void OpenTerminalSettingsHandler();
        public delegate void GalneRaTransactionHandler();
        public delegate void ClearCacheHandler();
        public event OpenTerminalSettingsHandler OpenTerminalSettings;
        public event GalneRaTransactionHandler GalneRaTransactionComplete;
        public event ClearCacheHandler ClearCacheFired;

        public static ScriptingService Instance
        {
            get
            {
                lock (lockObject)
                {
                    if (instance == null)
                    {
                        instance = new ScriptingService();
                        DebugLog.Log("New instance", "ScriptingService.Instance");
                    }
                    return instance;
                }
            }
        }

        /// <summary>
        /// Captures RecoverConfig.Instance when the singleton is created. requestInfo reads the
        /// merchant details from it.
        /// </summary>
        RecoverConfig config = RecoverConfig.Instance;
        AutoResetEvent waitHandle = new AutoResetEvent(false);

        private ScriptingService()
        {

        }

        public void setBrowserService(BrowserService browserService)
        {
            this.browserService = browserService;
        }

        public void CallingFromJavaScript(string cmd)
        {
            if (cmd == "PrintDKEXECABonFINAL")
            {
                return;
            }
            if (cmd.Contains("DKEXE|"))
            {
                // Limiting the split to three parts keeps any | inside the receipt text.
                // "DKEXE|a:b|x|y" splits into DKEXE, a:b and x|y, and the a:b part is then split
                // again on colons.
                string[] inSplit = cmd.Split("|".ToCharArray(), 3);

                string[] amount = inSplit[1].Split(":".ToCharArray());
                string currentReciept = inSplit[2].Replace("\r\n", Environment.NewLine).Replace("\r", Environment.NewLine).Replace("\n", Environment.NewLine);
            }
        }

        public void InitiateTransaction(string amount, string touchPaymentGuid)
        {
            DebugLog.Log("InitiateTransaction called! Amount: " + amount + " TouchPaymentGuid: " + touchPaymentGuid, "ScriptingService.InitiateTransaction");

            // new Guid throws a FormatException for text that is not a GUID, before any payment
            // starts.
            TouchPaymentService.Instance.TouchPaymentGuid = new Guid(touchPaymentGuid);

            // Only a StartPayment result of exactly 1 sends the amount to the terminal; any other
            // value aborts the touch payment.
            if (TouchPaymentService.Instance.StartPayment() == 1)
            {

                DebugLog.Log("InitiateTransaction called! Amount: " + amount + " TouchPaymentGuid: " + touchPaymentGuid, "ScriptingService.InitiateTransaction");
                CreditcardTerminalService.Instance.Amount = Convert.ToInt32(amount);
                CreditcardTerminalService.Instance.TransferAmount(Convert.ToInt32(amount));

            }else
            {
                TouchPaymentService.Instance.AbortPayment();
            }


        }

        public void ResponseMachineProfile(String profileName)
        {
            DebugLog.Log(profileName, "ScriptingService.ResponseMachineProfile");
            HeartBeatService.Instance.CurrentProfileName = profileName;
        }

        public void SetLanguage(int lang)
        {
            DebugLog.Log("Setting language to: " + lang, "ScriptingService.SetLanguage");
            // The int is cast without a range check, so a number outside GBLanguage still reaches
            // setLang.
            TranslateHandler.Instance.setLang((TranslateHandler.GBLanguage)lang);
        }

        public void IsTerminalOpen()
        {
            try
            {
                // If reading the terminal state or making the callback throws, the exception is
                // dropped and the caller gets no callback.
                BrowserService.Instance.BrowserCallback("CheckBeforeLogoutCallback", CreditcardTerminalService.Instance.TerminalOpen);
            }
            catch (Exception)
            {

            }
        }

        public void Payment(string amount)
        {
        }

        public void TerminalDialog()
        {
        }

        public void CheckTerminalPrinterStatus()
        {
            PrintingService.Instance.PrinterStatusBrowser();
        }

        public void OpenTerminalDialog()
        {
            if (OpenTerminalSettings != null)
            {
                OpenTerminalSettings();
            }
        }

        public void UserInfo(string info)
        {
        }

        public void requestInfo()
        {
            browserService.BrowserCallback("callback_Info",
                                            config.MerchantName,
                                            config.MerchantAddress,
                                            config.MerchantPostAddress,
                                            config.MerchantPhoneNo,
                                            config.MerchantCVRNo);
        }

        public void requestMachineProfileName()
        {
            browserService.BrowserCallback("requestMachineProfile");
        }

        public void requestBrowserVersion()
        {
            // The arguments are the WebView2 browser version, two empty strings, 1 or 0 for a
            // 64-bit OS, the OS version string, and its major and minor numbers.
            browserService.BrowserCallback("callback_BrowserVersion",
                                            browserService.browser.CoreWebView2.Environment.BrowserVersionString,
                                            "",
                                            "",
                                            Environment.Is64BitOperatingSystem ? 1 : 0,
                                            Environment.OSVersion.VersionString,
                                            Environment.OSVersion.Version.Major,
                                            Environment.OSVersion.Version.Minor);
        }

        public void setMerchantInfo(string merchantName, string merchantAddress, string merchantPostAddress, string merchantPhoneNo, string merchantCVRNo)
        {
            ConfigService.Instance.SaveMerchantInfo(merchantName, merchantAddress, merchantPostAddress, merchantPhoneNo, merchantCVRNo);
        }

        public void IsPaymentTouch(string callbackMethod, string postbackName)
        {
            // The check runs on a new thread, so this call returns at once and the answer arrives
            // later through callbackMethod.
            Thread thread = new Thread(() =>
            {
                this._IsPaymentTouch(callbackMethod, postbackName);
            });

            thread.Start();
        }

        public void DownloadAndPrintScoreCard(string url, string printers, int copies, string orientation)
        {
            PrintLog.Log("Call recieved to dl/print scorecard", "ScriptingService.DownloadAndPrintScoreCard");
            PrintingService.Instance.StartDownLoadAndPdfPrint(url, printers, copies, orientation);
        }

        public void LogPrintEvent(string message, string method)
        {
            PrintLog.Log(message, method);
        }

        public void PrintReciept(string reciept)
        {
            // Only the exact form <br /> becomes a newline; <br> or <br/> stay as written.
            // Afterwards PrintDKEXECABonFINALCallBack is called with an empty argument.
            reciept = reciept.Replace("<br />", "\n");
            CreditcardTerminalService.Instance.PrintReciept(reciept);

            BrowserService.Instance.BrowserCallback("PrintDKEXECABonFINALCallBack", "");
        }

        public void PrintErrorReciept()
        {
            CreditcardTerminalService.Instance.PrintReciept(string.Empty);
        }

        public void ResetReciept()
        {
            CreditcardTerminalService.Instance.ResetReciept();
        }

        public void ConfirmSavePayment()
        {
            if (GalneRaTransactionComplete != null)
            {
                GalneRaTransactionComplete();
            }
        }

        public void GetRejectionReason()
        {
            try
            {
                BrowserService.Instance.BrowserCallback("GetRejectionReasonCallback", CreditcardTerminalService.Instance.RejectionReason);
            }
            catch (Exception)
            {

            }
        }






        /// <summary>
        /// With a connected terminal, replies "true", the given postbackName and whether the
        /// terminal is open. Otherwise it replies "false", "Default" and "false", ignoring
        /// postbackName.
        /// </summary>
        private void _IsPaymentTouch(string callbackMethod, string postbackName)
        {
            if (CreditcardTerminalService.Instance.TerminalConnected == true)
            {
                browserService.BrowserCallback(callbackMethod, "true", postbackName, CreditcardTerminalService.Instance.TerminalOpen ? "true" : "false");
            }

            else
            {
                browserService.BrowserCallback(callbackMethod, "false", "Default", "false");
            }

        }

        public void CheckClearCacheTime(string clearDate)
        {
            // Only a date different from the stored one is saved and fires ClearCacheFired, so
            // sending the same value again does nothing.
            if (RecoverConfig.Instance.ClearCacheTime != clearDate)
            {
                RecoverConfig.Instance.ClearCacheTime = clearDate;
                RecoverConfig.Instance.SaveConfig();
                ClearCacheFired();
            }
        }

        public void SelectProfile(bool autoSelect)
        {
            // With autoSelect false, nothing is sent.
            if (autoSelect == true)
            {
                browserService.BrowserCallback("selectTouchProfile", RecoverConfig.Instance.DefaultAction, CreditcardTerminalService.Instance.TerminalConnected, CreditcardTerminalService.Instance.TerminalOpen);
            }
        }

        public void SetProfile(string profileName)
        {
            // The profile is stored as DefaultAction and saved before the reply, so a later
            // SelectProfile(true) sends this name.
            RecoverConfig.Instance.DefaultAction = profileName;
            RecoverConfig.Instance.SaveConfig();
            browserService.BrowserCallback("selectTouchProfile", profileName, CreditcardTerminalService.Instance.TerminalConnected, CreditcardTerminalService.Instance.TerminalOpen);
        }

        public void CheckRecoverVersion()
        {
            BrowserService.Instance.BrowserCallback("recoverVersionCallback", RecoverConfig.Instance.WindowsVersion, UpdaterService.Instance.CalcMd5("MelleVan.exe"), RecoverConfig.Instance.MacAddress);
        }

        public int Version()
        {
            return 1;
        }


    }
}
