// Stand-in for the vendor's web server: the touch pages, the release files, the SOAP services
// (Soap.cs), the REST API (Api.cs) and, as a background service, the Flexbox locker device
// (Flexbox.cs). It is a stand-in, not the real server: it answers only what the kiosk and its
// updater call, and it writes what they send to logs under VENDOR_LOG_DIR.
using System.Globalization;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Microsoft.AspNetCore.Http.Features;
using VendorServer;

var builder = WebApplication.CreateBuilder(args);
builder.Logging.SetMinimumLevel(LogLevel.Warning);
builder.Services.AddHostedService<FlexboxDevice>();
builder.WebHost.ConfigureKestrel(options =>
{
    options.ListenLocalhost(Settings.HttpPort);
    if (File.Exists(Settings.CertFile) && File.Exists(Settings.KeyFile))
    {
        X509Certificate2 certificate = X509Certificate2.CreateFromPemFile(Settings.CertFile, Settings.KeyFile);
        options.ListenLocalhost(Settings.HttpsPort, listen => listen.UseHttps(certificate));
    }
    else
    {
        Console.Error.WriteLine("No certificate at " + Settings.CertFile + ": https is off");
    }
});

var app = builder.Build();

Directory.CreateDirectory(Settings.LogDir);
Directory.CreateDirectory(Settings.ReleaseDir);
Directory.CreateDirectory(Settings.MailOutbox);

// One line per request: time, method, the target as sent, status, scheme and host.
app.Use(async (context, next) =>
{
    try
    {
        await next();
    }
    finally
    {
        string target = context.Features.Get<IHttpRequestFeature>()?.RawTarget ?? (context.Request.Path + context.Request.QueryString);
        Log.Write("requests.log", context.Request.Method + " " + target + " " + context.Response.StatusCode + " " + context.Request.Scheme + "://" + context.Request.Host);
    }
});

// Touch pages. The kiosk only reads their titles.
app.MapGet("/touch/initTouch.asp", (HttpRequest request) =>
{
    string club = request.Query["club_id"];
    string country = request.Query["country"];
    return Pages.Html(Pages.TouchTitle, "Welcome", "Club " + club + " (" + country + ")");
});
app.MapGet("/touch/logout.asp", (HttpRequest request) =>
{
    string returnUrl = request.Query["rUrl"];
    // Only a path on this server is followed, never another host.
    if (!string.IsNullOrEmpty(returnUrl) && returnUrl.StartsWith('/') && !returnUrl.StartsWith("//"))
    {
        return Results.Redirect(returnUrl);
    }
    return Pages.Html(Pages.TouchTitle, "Logged out", "You have been logged out.");
});
app.MapGet("/touch/notInitiated.asp", () => Pages.Html(Pages.TouchTitle, "Terminal not initiated", "The card terminal is not open."));
app.MapGet("/touch/testConnection.asp", () => Results.Text("OK", "text/plain"));
app.MapGet("/touch/booking/payment/error.asp", (HttpRequest request) =>
    Pages.Html(Pages.TouchTitle, "Payment error", "The payment failed. Error code: " + request.Query["errorCode"]));
app.MapGet("/touch/setup/merchantInfo.asp", () => Pages.Html(Pages.TouchTitle, "Merchant information", "Merchant information for this terminal."));
app.MapGet("/touch/setlocal.asp", (HttpRequest request) =>
{
    string name = request.Query["name"];
    return Pages.Html("setlocal:" + name, "Profile", "Machine profile: " + name);
});
app.MapGet("/touch/scorecard/{name}.pdf", (string name) => Results.Bytes(Pages.ScorecardPdf(name), "application/pdf"));

// Release files, under the path GetListToDownload gives them.
app.MapGet(Settings.ReleasePath + "{name}", (string name) =>
{
    string file = Path.Combine(Settings.ReleaseDir, name);
    if (name != Path.GetFileName(name) || !File.Exists(file))
    {
        return Pages.NotFound();
    }
    return Results.File(file, "application/octet-stream");
});

Soap.Map(app);
Api.Map(app);

// Any other path, with or without a file extension, is a 404 page with a title that is not the
// touch screen's.
app.MapFallback("{*path}", () => Pages.NotFound());

app.Run();

namespace VendorServer
{
    /// <summary>
    /// Where the server listens, reads and writes; each value can be set by environment variable.
    /// </summary>
    public static class Settings
    {
        public const string ReleasePath = "/release/";

        public static readonly string ProjectDir = FindProjectDir();
        public static readonly string LogDir = Env("VENDOR_LOG_DIR", "/tmp/vendor-server");
        public static readonly string ReleaseDir = Env("RELEASE_DIR", Path.Combine(ProjectDir, "release"));
        public static readonly string MailOutbox = Env("MAIL_OUTBOX", Path.Combine(LogDir, "outbox"));
        public static readonly string ClubsFile = Env("CLUBS_FILE", Path.Combine(ProjectDir, "data", "clubs.json"));
        public static readonly string KeyboxQueueFile = Env("KEYBOX_QUEUE_FILE", Path.Combine(ProjectDir, "data", "keybox-queue.json"));
        public static readonly string CertFile = Env("VENDOR_CERT", "/var/lib/kiosk-stubs/server.crt");
        public static readonly string KeyFile = Env("VENDOR_KEY", "/var/lib/kiosk-stubs/server.key");
        public static readonly int HttpPort = int.Parse(Env("VENDOR_HTTP_PORT", "80"), CultureInfo.InvariantCulture);
        public static readonly int HttpsPort = int.Parse(Env("VENDOR_HTTPS_PORT", "443"), CultureInfo.InvariantCulture);
        public static readonly int FlexboxPort = int.Parse(Env("FLEXBOX_PORT", "4001"), CultureInfo.InvariantCulture);
        public static readonly int FlexboxClusters = int.Parse(Env("FLEXBOX_CLUSTERS", "4"), CultureInfo.InvariantCulture);

        private static string Env(string name, string fallback)
        {
            string value = Environment.GetEnvironmentVariable(name);
            return string.IsNullOrEmpty(value) ? fallback : value;
        }

        /// <summary>
        /// The folder holding VendorServer.csproj, found upwards from the program; else the
        /// current folder.
        /// </summary>
        private static string FindProjectDir()
        {
            for (DirectoryInfo dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
            {
                if (File.Exists(Path.Combine(dir.FullName, "VendorServer.csproj")))
                {
                    return dir.FullName;
                }
            }
            return Directory.GetCurrentDirectory();
        }
    }

    /// <summary>
    /// Appends time-stamped lines to the log files a run can read.
    /// </summary>
    public static class Log
    {
        private static readonly object Gate = new object();

        public static void Write(string fileName, string line)
        {
            string stamp = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
            lock (Gate)
            {
                File.AppendAllText(Path.Combine(Settings.LogDir, fileName), stamp + " " + line + "\n");
            }
        }
    }

    public static class Pages
    {
        public const string TouchTitle = "GalneRa - TouchScreen";

        public static IResult Html(string title, string heading, string text, int status = 200)
        {
            string html = "<!DOCTYPE html>\n<html><head><meta charset=\"utf-8\"><title>" + WebUtility.HtmlEncode(title) + "</title></head>\n"
                + "<body><h1>" + WebUtility.HtmlEncode(heading) + "</h1><p>" + WebUtility.HtmlEncode(text) + "</p></body></html>\n";
            return Results.Content(html, "text/html; charset=utf-8", Encoding.UTF8, status);
        }

        public static IResult NotFound()
        {
            return Html("404 - File or directory not found", "Not found", "The page does not exist.", 404);
        }

        /// <summary>
        /// A one-page A4 PDF with the scorecard's name on it, with a correct cross-reference table.
        /// </summary>
        public static byte[] ScorecardPdf(string name)
        {
            StringBuilder text = new StringBuilder();
            foreach (char c in "Scorecard " + name)
            {
                if (c == '(' || c == ')' || c == '\\')
                {
                    text.Append('\\');
                }
                text.Append(c >= 32 && c < 127 ? c : '?');
            }
            string content = "BT /F1 24 Tf 72 760 Td (" + text + ") Tj ET";
            string[] objects =
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Contents 4 0 R /Resources << /Font << /F1 5 0 R >> >> >>",
                "<< /Length " + content.Length + " >>\nstream\n" + content + "\nendstream",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>"
            };

            StringBuilder pdf = new StringBuilder("%PDF-1.4\n");
            List<int> offsets = new List<int>();
            for (int i = 0; i < objects.Length; i++)
            {
                offsets.Add(pdf.Length);
                pdf.Append(i + 1).Append(" 0 obj\n").Append(objects[i]).Append("\nendobj\n");
            }
            int xref = pdf.Length;
            pdf.Append("xref\n0 ").Append(objects.Length + 1).Append("\n0000000000 65535 f \n");
            foreach (int offset in offsets)
            {
                pdf.Append(offset.ToString("D10", CultureInfo.InvariantCulture)).Append(" 00000 n \n");
            }
            pdf.Append("trailer\n<< /Size ").Append(objects.Length + 1).Append(" /Root 1 0 R >>\nstartxref\n").Append(xref).Append("\n%%EOF\n");
            return Encoding.ASCII.GetBytes(pdf.ToString());
        }
    }
}
