// Stand-in for the Edge browser control (Microsoft.Web.WebView2.WinForms.WebView2). This is a
// stand-in, not the real library. It fetches the page over http(s) with HttpWebRequest (normal
// certificate validation, redirects followed, cookies kept), takes the page's <title> as the
// document title and paints the title and address. There is no script engine:
// ExecuteScriptAsync writes the script to standard output.
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;

namespace Microsoft.Web.WebView2.WinForms
{
    public class WebView2 : Control, ISupportInitialize
    {
        /// <summary>
        /// Each line ExecuteScriptAsync writes to standard output starts with this.
        /// </summary>
        public const string ScriptOutputPrefix = "[webview2-script] ";

        private const int FetchTimeoutMilliseconds = 30000;

        private static readonly Regex TitlePattern = new Regex(@"<title[^>]*>(.*?)</title>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        private static readonly Regex CharsetPattern = new Regex(@"charset\s*=\s*""?([^\s;""]+)", RegexOptions.IgnoreCase);

        private readonly CookieContainer cookies = new CookieContainer();
        private SynchronizationContext uiContext;
        private Uri source;
        private int navigationId;
        private string statusText = "";
        private Color defaultBackgroundColor = Color.White;

        public WebView2()
        {
            uiContext = SynchronizationContext.Current;
            BackColor = defaultBackgroundColor;
            ZoomFactor = 1D;
            DoubleBuffered = true;
            ResizeRedraw = true;
        }

        public event EventHandler<CoreWebView2InitializationCompletedEventArgs> CoreWebView2InitializationCompleted;

        public event EventHandler<CoreWebView2NavigationStartingEventArgs> NavigationStarting;

        public event EventHandler<CoreWebView2NavigationCompletedEventArgs> NavigationCompleted;

        /// <summary>
        /// Null until EnsureCoreWebView2Async is called or Source is first set.
        /// </summary>
        [Browsable(false)]
        public CoreWebView2 CoreWebView2 { get; private set; }

        public bool AllowExternalDrop { get; set; }

        /// <summary>
        /// Stored only.
        /// </summary>
        public CoreWebView2CreationProperties CreationProperties { get; set; }

        public Color DefaultBackgroundColor
        {
            get { return defaultBackgroundColor; }
            set
            {
                defaultBackgroundColor = value;
                BackColor = value;
            }
        }

        /// <summary>
        /// Stored only.
        /// </summary>
        public double ZoomFactor { get; set; }

        /// <summary>
        /// The address of the current page. Setting it starts a navigation; once a page has been
        /// fetched it holds the address reached after redirects.
        /// </summary>
        public Uri Source
        {
            get { return source; }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }
                Navigate(value);
            }
        }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }

        /// <summary>
        /// Creates the CoreWebView2 if needed and raises CoreWebView2InitializationCompleted on the
        /// UI thread after the caller has returned. Like the real control, creating it from a thread
        /// other than the control's throws InvalidOperationException.
        /// </summary>
        public Task EnsureCoreWebView2Async()
        {
            if (CoreWebView2 != null)
            {
                return Task.FromResult(0);
            }
            if (InvokeRequired)
            {
                throw new InvalidOperationException("CoreWebView2 can only be created from the control's UI thread.");
            }
            CaptureUiContext();
            CoreWebView2 = new CoreWebView2();
            TaskCompletionSource<int> done = new TaskCompletionSource<int>();
            RunOnUiThread(delegate
            {
                EventHandler<CoreWebView2InitializationCompletedEventArgs> handler = CoreWebView2InitializationCompleted;
                if (handler != null)
                {
                    handler(this, new CoreWebView2InitializationCompletedEventArgs());
                }
                done.TrySetResult(0);
            });
            return done.Task;
        }

        /// <summary>
        /// Fetches Source again.
        /// </summary>
        public void Reload()
        {
            if (source != null)
            {
                Navigate(source);
            }
        }

        /// <summary>
        /// Writes the script as one line, after ScriptOutputPrefix, to standard output and answers
        /// "null", as no script is run.
        /// </summary>
        public Task<string> ExecuteScriptAsync(string script)
        {
            string line = (script ?? "").Replace("\r\n", " ").Replace('\r', ' ').Replace('\n', ' ');
            lock (Console.Out)
            {
                Console.Out.WriteLine(ScriptOutputPrefix + line);
                Console.Out.Flush();
            }
            return Task.FromResult("null");
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            string title = CoreWebView2 == null || string.IsNullOrEmpty(CoreWebView2.DocumentTitle) ? "(no title)" : CoreWebView2.DocumentTitle;
            string address = source == null ? "(no page)" : source.AbsoluteUri;
            using (Font titleFont = new Font(Font.FontFamily, 20F, FontStyle.Bold))
            using (Brush brush = new SolidBrush(ForeColor))
            {
                e.Graphics.DrawString(title, titleFont, brush, new RectangleF(10, 10, Width - 20, 80));
                e.Graphics.DrawString(address, Font, brush, new RectangleF(10, 90, Width - 20, 40));
                e.Graphics.DrawString(statusText, Font, brush, new RectangleF(10, 130, Width - 20, 40));
            }
        }

        private void Navigate(Uri address)
        {
            CaptureUiContext();
            if (CoreWebView2 == null)
            {
                EnsureCoreWebView2Async();
            }
            source = address;
            int id = Interlocked.Increment(ref navigationId);
            RunOnUiThread(delegate
            {
                if (id != navigationId)
                {
                    return;
                }
                statusText = "Loading...";
                Invalidate();
                EventHandler<CoreWebView2NavigationStartingEventArgs> handler = NavigationStarting;
                if (handler != null)
                {
                    handler(this, new CoreWebView2NavigationStartingEventArgs(address.AbsoluteUri));
                }
                ThreadPool.QueueUserWorkItem(delegate { Fetch(id, address); });
            });
        }

        /// <summary>
        /// Runs off the UI thread: fetches the page, then completes the navigation on the UI
        /// thread unless a newer navigation has started meanwhile.
        /// </summary>
        private void Fetch(int id, Uri address)
        {
            bool isSuccess = false;
            CoreWebView2WebErrorStatus status = CoreWebView2WebErrorStatus.Unknown;
            string title = "";
            Uri finalAddress = address;
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(address);
                request.AllowAutoRedirect = true;
                request.CookieContainer = cookies;
                request.Timeout = FetchTimeoutMilliseconds;
                request.ReadWriteTimeout = FetchTimeoutMilliseconds;
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    finalAddress = response.ResponseUri;
                    title = ReadTitle(response);
                    isSuccess = true;
                }
            }
            catch (WebException ex)
            {
                status = ToErrorStatus(ex.Status);
                HttpWebResponse response = ex.Response as HttpWebResponse;
                if (response != null)
                {
                    // An HTTP error status: the server's own error page is shown.
                    using (response)
                    {
                        finalAddress = response.ResponseUri;
                        try
                        {
                            title = ReadTitle(response);
                        }
                        catch (Exception)
                        {
                            title = "";
                        }
                    }
                }
            }
            catch (Exception)
            {
                status = CoreWebView2WebErrorStatus.Unknown;
            }

            RunOnUiThread(delegate
            {
                if (id != navigationId)
                {
                    return;
                }
                source = finalAddress;
                CoreWebView2.DocumentTitle = title;
                statusText = isSuccess ? "" : "Navigation failed: " + status;
                Invalidate();
                EventHandler<CoreWebView2NavigationCompletedEventArgs> handler = NavigationCompleted;
                if (handler != null)
                {
                    handler(this, new CoreWebView2NavigationCompletedEventArgs(isSuccess, isSuccess ? CoreWebView2WebErrorStatus.Unknown : status));
                }
            });
        }

        /// <summary>
        /// The page's &lt;title&gt; text, decoded and with white space collapsed; the address when
        /// the page has no title.
        /// </summary>
        private static string ReadTitle(HttpWebResponse response)
        {
            Encoding encoding = Encoding.UTF8;
            Match charset = CharsetPattern.Match(response.ContentType ?? "");
            if (charset.Success)
            {
                try
                {
                    encoding = Encoding.GetEncoding(charset.Groups[1].Value);
                }
                catch (ArgumentException)
                {
                    encoding = Encoding.UTF8;
                }
            }
            string body;
            using (StreamReader reader = new StreamReader(response.GetResponseStream(), encoding))
            {
                body = reader.ReadToEnd();
            }
            Match title = TitlePattern.Match(body);
            if (!title.Success)
            {
                return response.ResponseUri.AbsoluteUri;
            }
            return Regex.Replace(WebUtility.HtmlDecode(title.Groups[1].Value), @"\s+", " ").Trim();
        }

        private static CoreWebView2WebErrorStatus ToErrorStatus(WebExceptionStatus status)
        {
            switch (status)
            {
                case WebExceptionStatus.ConnectFailure:
                    return CoreWebView2WebErrorStatus.CannotConnect;
                case WebExceptionStatus.NameResolutionFailure:
                    return CoreWebView2WebErrorStatus.HostNameNotResolved;
                case WebExceptionStatus.Timeout:
                    return CoreWebView2WebErrorStatus.Timeout;
                case WebExceptionStatus.TrustFailure:
                case WebExceptionStatus.SecureChannelFailure:
                    return CoreWebView2WebErrorStatus.CertificateIsInvalid;
                case WebExceptionStatus.ConnectionClosed:
                    return CoreWebView2WebErrorStatus.ConnectionAborted;
                case WebExceptionStatus.ReceiveFailure:
                case WebExceptionStatus.SendFailure:
                    return CoreWebView2WebErrorStatus.ConnectionReset;
                case WebExceptionStatus.RequestCanceled:
                    return CoreWebView2WebErrorStatus.OperationCanceled;
                default:
                    return CoreWebView2WebErrorStatus.Unknown;
            }
        }

        private void CaptureUiContext()
        {
            if (uiContext == null && !InvokeRequired)
            {
                uiContext = SynchronizationContext.Current;
            }
        }

        /// <summary>
        /// Queues the action on the UI thread: through the control's handle when it exists, else
        /// through the UI thread's synchronization context, else it runs at once.
        /// </summary>
        private void RunOnUiThread(Action action)
        {
            if (IsDisposed)
            {
                return;
            }
            if (IsHandleCreated)
            {
                try
                {
                    BeginInvoke(action);
                    return;
                }
                catch (InvalidOperationException)
                {
                    // The handle went away meanwhile; fall through to the other ways.
                }
            }
            if (uiContext != null)
            {
                uiContext.Post(delegate { action(); }, null);
                return;
            }
            action();
        }
    }
}
