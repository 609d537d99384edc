/*
 * Singleton that wraps one WebView2 control and steers its navigation. setBrowser stores the
 * control and starts core initialization. When initialization completes, ScriptingService is
 * exposed to page script as the host object bridge, autofill, zoom, swipe and context menus are
 * switched off, and the initTouch page is loaded once. Every public navigation or script call is
 * marshalled to the UI thread. The HasInitTouchRun flag is shared with the terminal status
 * handler, and RefreshCounter limits how often refresh reloads before it falls back to the
 * initTouch page.
 */
using GalneRa.Recover.Classes;
using GalneRa.Recover.Extension;
using System;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Web.WebView2;
using Microsoft.Web.WebView2.WinForms;
using Microsoft.Web.WebView2.Core;

namespace GalneRa.Recover.Services
{
    public class BrowserService : IDisposable
    {
        public WebView2 browser;
        public bool BrowserVisible { get; set; }

        public bool HasInitTouchRun { get; set; }

        /// <summary>
        /// Captured once at construction. Schema and host are read through this reference, while
        /// ClubID and CountryISOCode are read from RecoverConfig.Instance directly.
        /// </summary>
        private RecoverConfig config = RecoverConfig.Instance;
        private static object lockObject = new object();
        /// <summary>
        /// Counts reloads done by refresh; only reset sets it back to zero.
        /// </summary>
        private int RefreshCounter;
        public delegate void InvokeScript(string method, params object[] p);
        public delegate void InvokeScript<T>(string method, params object[] p);
        public delegate void InvokeSwitchUrl(string url);
        public delegate void InvokeRefresh(Recover_form main);

        private static BrowserService instance;

        private BrowserService()
        {
            RefreshCounter = 0;
            MountHandler();
            BrowserVisible = false;
            HasInitTouchRun = false;
        }

        public void MountHandler()
        {
            CreditcardTerminalService.Instance.OpenStateChanged += TerminalOpenStatusChange;
        }

        public static BrowserService Instance
        {
            get
            {
                // The lock makes creation happen only once, even when several threads read
                // Instance at the same time.
                lock (lockObject)
                {
                    if (instance == null)
                    {
                        instance = new BrowserService();
                        DebugLog.Log("New Instance", "BrowserService.Instance");
                    }

                    return instance;
                }
            }
        }

        /// <summary>
        /// Must run before BrowserCallback, setUrl or refresh, which throw while no control is set.
        /// Core initialization is started without awaiting, and the rest of the setup happens in
        /// the CoreWebView2InitializationCompleted handler. Two NavigationCompleted handlers are
        /// attached: one logs, and the other watches for setlocal titles.
        /// </summary>
        public void setBrowser(WebView2 browser)
        {
            this.browser = browser;
            this.browser.EnsureCoreWebView2Async();
            this.browser.NavigationCompleted += Browser_DocumentCompleted;
            this.browser.NavigationStarting += Browser_NavigationStarting;
            this.browser.NavigationCompleted += Browser_NavigationCompleted;
            this.browser.VisibleChanged += browser_VisibilityChanged;
            this.browser.CoreWebView2InitializationCompleted += Browser_CoreWebView2InitializationCompleted;

            ScriptingService.Instance.setBrowserService(this);
        }

        private bool ScriptingBound = false;
        private void Browser_CoreWebView2InitializationCompleted(object sender, CoreWebView2InitializationCompletedEventArgs e)
        {
            BrowserVisible = browser.Visible;

            // ScriptingBound keeps the bridge host object from being added a second time if
            // initialization completes again.
            if (!ScriptingBound && browser.CoreWebView2 != null)
            {
                ScriptingBound = true;
                browser.CoreWebView2.AddHostObjectToScript("bridge", ScriptingService.Instance);
                DebugLog.Log("Bound scripting libary", "BrowserService.Browser_DocumentCompleted");
            }

            try
            {
                //Disable autofill
                browser.CoreWebView2.Settings.IsGeneralAutofillEnabled = false;
                browser.CoreWebView2.Settings.IsPasswordAutosaveEnabled = false;
                browser.CoreWebView2.Settings.IsPinchZoomEnabled = false;
                browser.CoreWebView2.Settings.IsZoomControlEnabled = false;
                browser.CoreWebView2.Settings.IsSwipeNavigationEnabled = false;
                browser.CoreWebView2.Settings.AreDefaultContextMenusEnabled = false;
                DebugLog.Log("Disabled AutoFill", "BrowserService.Browser_CoreWebView2InitializationCompleted");
            }
            catch (Exception ex)
            {
                LogHandler.Instance.Log(ex, "BrowserService.Browser_CoreWebView2InitializationCompleted");
            }

            // HasInitTouchRun is shared with TerminalOpenStatusChange, so whichever of the two
            // runs first loads the initTouch page and the other does not repeat it.
            if (!HasInitTouchRun)
            {
                HasInitTouchRun = true;
                DebugLog.Log("Doing InitTouch.asp", "BrowserService.Browser_CoreWebView2InitializationCompleted");
                browser.Source = new Uri(config.GetSchema + "://" + config.Host + "/touch/initTouch.asp?club_id=" + RecoverConfig.Instance.ClubID.ToString() + "&samewindow=1&country=" + RecoverConfig.Instance.CountryISOCode);
            }
        }

        private void Browser_NavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            DebugLog.Log("Browser navigated! Url: " + browser.Source.AbsolutePath, "BrowserService.browser_Navigated");
        }

        private void Browser_NavigationStarting(object sender, CoreWebView2NavigationStartingEventArgs e)
        {
            DebugLog.Log("Browser navigating! Url: " + e.Uri, "BrowserService.browser_Navigating");
        }

        private void browser_VisibilityChanged(object sender, EventArgs e)
        {
            BrowserVisible = browser.Visible;
            DebugLog.Log("Browser is: " + (browser.Visible ? "visible" : "hidden"), "BrowserService.browser_VisibilityChanged");
        }

        public ScriptingService GetScriptingService { get { return ScriptingService.Instance; } }

        /// <summary>
        /// Runs on every completed navigation. A page can change the default action by setting its
        /// title to setlocal: followed by a value.
        /// </summary>
        private void Browser_DocumentCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            try
            {
                //Set config values
                if (!string.IsNullOrEmpty(browser.CoreWebView2.DocumentTitle) && browser.CoreWebView2.DocumentTitle.Length >= 9 && browser.CoreWebView2.DocumentTitle.Substring(0, 9) == "setlocal:")
                {
                    DebugLog.Log("setlocal: " + browser.CoreWebView2.DocumentTitle, "BrowserService.browser_DocumentCompleted");
                    // Saving runs on a new thread, and StartBrowser then marshals back to the UI
                    // thread before navigating.
                    new Thread(new ParameterizedThreadStart(delegate (object defaultAction)
                    {
                        RecoverConfig.Instance.DefaultAction = defaultAction.ToString();
                        RecoverConfig.Instance.SaveConfig();
                        StartBrowser();
                    })).Start(browser.CoreWebView2.DocumentTitle.Split(':')[1]);
                }
            }
            catch (Exception ex)
            {
                LogHandler.Instance.Log(ex, "BrowserService.browser_DocumentComplete");
            }
        }

        private void StartBrowser()
        {
            // Invoke blocks the calling thread until the recursive call has run on the UI thread,
            // where InvokeRequired is false.
            if (browser.InvokeRequired)
            {
                browser.Invoke(new Action(() =>
                {
                    StartBrowser();
                }));
                return;
            }
            browser.Source = new Uri(config.GetSchema + "://" + config.Host + "/touch/initTouch.asp?club_id=" + RecoverConfig.Instance.ClubID.ToString() + "&samewindow=1&country=" + RecoverConfig.Instance.CountryISOCode);
        }

        /// <summary>
        /// Calls a JavaScript function in the page by name with the given arguments, marshalling to
        /// the UI thread with a blocking Invoke. Failures during marshalling or during the call are
        /// logged rather than rethrown.
        /// </summary>
        public void BrowserCallback(string method, params object[] p)
        {
            if (browser == null)
            {
                throw new Exception("Browser component is not set, use setBrowser method.");
            }

            if (browser.InvokeRequired)
            {
                try
                {
                    // method and p are passed as the two delegate arguments, so the params array
                    // reaches the recursive call unchanged.
                    browser.Invoke(new InvokeScript(BrowserCallback), new object[] { method, p });
                }
                catch (Exception ex)
                {
                    LogHandler.Instance.Log(ex, "BrowserService.BrowserCallBack");
                }
                return;
            }
            try
            {
                browser.ExecuteScriptFunctionAsync(method, p);
            }
            catch (Exception ex)
            {
                LogHandler.Instance.Log(ex, "BrowserService.BrowserCallBack");
            }
        }

        public void setUrl(string url)
        {
            if (browser == null)
            {
                throw new Exception("Browser component is not set, use setBrowser method.");
            }

            if (browser.InvokeRequired)
            {
                browser.BeginInvoke(new InvokeSwitchUrl(setUrl), new object[] { url });
                return;
            }

            try
            {
                browser.Source = new Uri(config.GetSchema + "://" + config.Host + url, UriKind.Absolute);
            }
            catch (Exception ex)
            {
                LogHandler.Instance.Log(ex, "BrowserService.setUrl");
            }
        }

        public void refresh()
        {
            if (browser == null)
            {
                throw new Exception("Browser component is not set, use setBrowser method.");
            }
            // Allows three reloads. With the counter at 0, 1 or 2, the page reloads and the
            // counter goes up; the next call, with the counter at 3, calls reset instead, which
            // zeroes the counter and returns to the initTouch page.
            if (RefreshCounter < 3)
            {
                if (browser.InvokeRequired)
                {
                    browser.BeginInvoke(new Action(delegate { refresh(); }));

                    return;
                }
                DebugLog.Log("Refresh called", "BrowserService.refresh");
                browser.Reload();
                // The counter is only increased on the UI thread, after the marshalled call
                // arrives.
                RefreshCounter++;
            }
            else
            {
                reset();
            }

        }

        public void reset()
        {
            RefreshCounter = 0;
            setUrl("/touch/initTouch.asp?club_id=" + RecoverConfig.Instance.ClubID.ToString() + "&samewindow=1&country=" + RecoverConfig.Instance.CountryISOCode);
        }

        public void Dispose()
        {

        }

        /// <summary>
        /// Handler for the terminal service's OpenStateChanged event, marshalled to the UI thread
        /// with BeginInvoke.
        /// </summary>
        public void TerminalOpenStatusChange()
        {
            if (browser.InvokeRequired)
            {
                browser.BeginInvoke(new System.Action(() => TerminalOpenStatusChange()));
                return;
            }
            string browserStatus = browser.CoreWebView2 == null ? "not initialized" : "initialized";
            DebugLog.Log("Terminal status changed to: " + CreditcardTerminalService.Instance.TerminalOpen.ToString() + ", browser is " + browserStatus, "BrowserService.TerminalOpenStatusChange");
            // Before initTouch has run, the first status change loads it. After that, an open
            // terminal leads to a plain logout, and a closed one to a logout whose rUrl is the
            // URL-encoded path /touch/notInitiated.asp.
            if (!HasInitTouchRun)
            {
                HasInitTouchRun = true;
                DebugLog.Log("Doing InitTouch.asp", "BrowserService.TerminalOpenStatusChange");
                browser.Source = new Uri(config.GetSchema + "://" + config.Host + "/touch/initTouch.asp?club_id=" + RecoverConfig.Instance.ClubID.ToString() + "&samewindow=1&country=" + RecoverConfig.Instance.CountryISOCode);
            }
            else if (CreditcardTerminalService.Instance.TerminalOpen)
            {
                setUrl("/touch/logout.asp");
            }
            else
            {
                setUrl("/touch/logout.asp?rUrl=%2Ftouch%2FnotInitiated.asp");
            }
        }
    }
}
