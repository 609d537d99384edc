// Stand-in for the Edge browser control's core types (Microsoft.Web.WebView2.Core). This is a
// stand-in, not the real library: it holds only what the kiosk's code uses. There is no script
// engine; the page is fetched over http(s) by the WebView2 control in WebView2.cs.
using System;
using System.Collections.Generic;

namespace Microsoft.Web.WebView2.Core
{
    /// <summary>
    /// The browser core behind a WebView2 control: the loaded document's title, the settings, the
    /// environment and the objects handed to the page's script.
    /// </summary>
    public class CoreWebView2
    {
        private readonly Dictionary<string, object> hostObjects = new Dictionary<string, object>();

        internal CoreWebView2()
        {
            Settings = new CoreWebView2Settings();
            Environment = new CoreWebView2Environment();
            DocumentTitle = "";
        }

        /// <summary>
        /// The &lt;title&gt; of the last page that was fetched; empty when the last fetch failed.
        /// </summary>
        public string DocumentTitle { get; internal set; }

        public CoreWebView2Settings Settings { get; private set; }

        public CoreWebView2Environment Environment { get; private set; }

        /// <summary>
        /// Keeps the object under its name. Nothing calls it, as there is no script engine.
        /// </summary>
        public void AddHostObjectToScript(string name, object rawObject)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }
            lock (hostObjects)
            {
                hostObjects[name] = rawObject;
            }
        }
    }

    /// <summary>
    /// Browser switches. They are only stored; the stand-in has no autofill, zoom or menus.
    /// </summary>
    public class CoreWebView2Settings
    {
        internal CoreWebView2Settings()
        {
            IsGeneralAutofillEnabled = true;
            IsPasswordAutosaveEnabled = true;
            IsPinchZoomEnabled = true;
            IsZoomControlEnabled = true;
            IsSwipeNavigationEnabled = true;
            AreDefaultContextMenusEnabled = true;
        }

        public bool IsGeneralAutofillEnabled { get; set; }

        public bool IsPasswordAutosaveEnabled { get; set; }

        public bool IsPinchZoomEnabled { get; set; }

        public bool IsZoomControlEnabled { get; set; }

        public bool IsSwipeNavigationEnabled { get; set; }

        public bool AreDefaultContextMenusEnabled { get; set; }
    }

    public class CoreWebView2Environment
    {
        internal CoreWebView2Environment()
        {
        }

        /// <summary>
        /// The stand-in's own assembly version, as there is no browser installed.
        /// </summary>
        public string BrowserVersionString
        {
            get { return typeof(CoreWebView2Environment).Assembly.GetName().Version.ToString(); }
        }
    }

    /// <summary>
    /// Options for creating the browser core. The stand-in ignores them.
    /// </summary>
    public class CoreWebView2CreationProperties
    {
    }

    public enum CoreWebView2WebErrorStatus
    {
        Unknown,
        CertificateIsInvalid,
        Timeout,
        ConnectionAborted,
        ConnectionReset,
        CannotConnect,
        HostNameNotResolved,
        OperationCanceled
    }

    public class CoreWebView2InitializationCompletedEventArgs : EventArgs
    {
        internal CoreWebView2InitializationCompletedEventArgs()
        {
        }
    }

    public class CoreWebView2NavigationStartingEventArgs : EventArgs
    {
        internal CoreWebView2NavigationStartingEventArgs(string uri)
        {
            Uri = uri;
        }

        /// <summary>
        /// The address being opened.
        /// </summary>
        public string Uri { get; private set; }
    }

    public class CoreWebView2NavigationCompletedEventArgs : EventArgs
    {
        internal CoreWebView2NavigationCompletedEventArgs(bool isSuccess, CoreWebView2WebErrorStatus webErrorStatus)
        {
            IsSuccess = isSuccess;
            WebErrorStatus = webErrorStatus;
        }

        public bool IsSuccess { get; private set; }

        /// <summary>
        /// Why the page could not be loaded; Unknown when IsSuccess is true.
        /// </summary>
        public CoreWebView2WebErrorStatus WebErrorStatus { get; private set; }
    }
}
