// Stand-in for the vendor's SOAP 1.1 web services the kiosk calls: Updater_v3 (release file
// list), TouchPayment (payment state by GUID) and RecoverServiceMail (staff mails, written to an
// outbox folder). It is a stand-in, not the real services: requests are read with XDocument and
// answers are built by hand in the element names the kiosk's generated proxies read.
using System.Collections.Concurrent;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Xml.Linq;

namespace VendorServer
{
    public static class Soap
    {
        private static readonly XNamespace Envelope = "http://schemas.xmlsoap.org/soap/envelope/";
        private static readonly XNamespace Tempuri = "http://tempuri.org/";
        private static readonly XNamespace Net40 = "http://galnera.dk/web/net40/";

        // Payment states, as CheckPaymentStatus reports them.
        private const int PaymentDone = 2;
        private const int PaymentWaiting = 3;
        private const int PaymentAborted = 5;

        private static readonly ConcurrentDictionary<Guid, int> Payments = new ConcurrentDictionary<Guid, int>();
        private static int mailCounter;

        public static void Map(WebApplication app)
        {
            app.MapPost("/web/services/webservice/2.0/recover/Updater_v3.asmx", (HttpRequest request) => Handle(request, Tempuri, Updater));
            app.MapPost("/web/net40/Booking/TouchPayment.asmx", (HttpRequest request) => Handle(request, Net40, Payment));
            app.MapPost("/web/net40/Recover/RecoverServiceMail.asmx", (HttpRequest request) => Handle(request, Net40, Mail));
        }

        private sealed class SoapFault : Exception
        {
            public SoapFault(string code, string message) : base(message)
            {
                Code = code;
            }

            public string Code { get; }
        }

        /// <summary>
        /// Reads the operation element from the SOAP body, lets the service answer it and wraps
        /// the answer in an envelope; errors become a SOAP fault with status 500.
        /// </summary>
        private static async Task<IResult> Handle(HttpRequest request, XNamespace ns, Func<XElement, object> service)
        {
            XElement answer;
            int status = 200;
            try
            {
                XDocument document;
                try
                {
                    document = await XDocument.LoadAsync(request.Body, LoadOptions.None, CancellationToken.None);
                }
                catch (Exception ex)
                {
                    throw new SoapFault("Client", "The request is not XML: " + ex.Message);
                }
                XElement operation = document.Root?.Element(Envelope + "Body")?.Elements().FirstOrDefault();
                if (document.Root?.Name != Envelope + "Envelope" || operation == null)
                {
                    throw new SoapFault("Client", "The request is not a SOAP 1.1 envelope with a body.");
                }
                if (operation.Name.Namespace != ns)
                {
                    throw new SoapFault("Client", "Unknown namespace " + operation.Name.Namespace + ".");
                }
                string name = operation.Name.LocalName;
                answer = new XElement(ns + (name + "Response"), new XElement(ns + (name + "Result"), service(operation)));
            }
            catch (SoapFault fault)
            {
                status = 500;
                answer = new XElement(Envelope + "Fault",
                    new XElement("faultcode", "soap:" + fault.Code),
                    new XElement("faultstring", fault.Message));
            }
            catch (Exception ex)
            {
                status = 500;
                answer = new XElement(Envelope + "Fault",
                    new XElement("faultcode", "soap:Server"),
                    new XElement("faultstring", ex.Message));
            }

            XElement envelope = new XElement(Envelope + "Envelope",
                new XAttribute(XNamespace.Xmlns + "soap", Envelope.NamespaceName),
                new XAttribute(XNamespace.Xmlns + "xsi", "http://www.w3.org/2001/XMLSchema-instance"),
                new XAttribute(XNamespace.Xmlns + "xsd", "http://www.w3.org/2001/XMLSchema"),
                new XElement(Envelope + "Body", answer));
            string xml = "<?xml version=\"1.0\" encoding=\"utf-8\"?>" + envelope.ToString(SaveOptions.DisableFormatting);
            return Results.Content(xml, "text/xml; charset=utf-8", new UTF8Encoding(false), status);
        }

        /// <summary>
        /// A parameter's text by name, matched without regard to case; null when it is missing.
        /// </summary>
        private static string Parameter(XElement operation, string name)
        {
            XElement element = operation.Elements().FirstOrDefault(e => string.Equals(e.Name.LocalName, name, StringComparison.OrdinalIgnoreCase));
            return element?.Value;
        }

        private static Guid GuidParameter(XElement operation, string name)
        {
            Guid value;
            if (!Guid.TryParse(Parameter(operation, name), out value))
            {
                throw new SoapFault("Client", "Parameter " + name + " is not a GUID.");
            }
            return value;
        }

        private static object Updater(XElement operation)
        {
            if (operation.Name.LocalName != "GetListToDownload")
            {
                throw new SoapFault("Client", "Unknown operation " + operation.Name.LocalName + ".");
            }
            List<XElement> files = new List<XElement>();
            foreach (string file in Directory.GetFiles(Settings.ReleaseDir).OrderBy(f => f, StringComparer.Ordinal))
            {
                string hash;
                using (FileStream stream = File.OpenRead(file))
                {
                    hash = Convert.ToHexStringLower(MD5.HashData(stream));
                }
                files.Add(new XElement(Tempuri + "UpdaterFile",
                    new XElement(Tempuri + "fileName", Path.GetFileName(file)),
                    new XElement(Tempuri + "md5Checksum", hash),
                    new XElement(Tempuri + "path", Settings.ReleasePath)));
            }
            return files;
        }

        private static object Payment(XElement operation)
        {
            string name = operation.Name.LocalName;
            Guid payment = GuidParameter(operation, "TouchPayment_GUID");
            object result;
            lock (Payments)
            {
                int state;
                bool known = Payments.TryGetValue(payment, out state);
                switch (name)
                {
                    case "StartPayment":
                        // 1 starts (or keeps) a payment; a finished or aborted one cannot start again.
                        if (!known || state == PaymentWaiting)
                        {
                            Payments[payment] = PaymentWaiting;
                            result = 1;
                        }
                        else
                        {
                            result = 0;
                        }
                        break;
                    case "AbortPayment":
                        if (!known)
                        {
                            result = "UNKNOWN";
                        }
                        else if (state == PaymentDone)
                        {
                            result = "COMMITTED";
                        }
                        else
                        {
                            Payments[payment] = PaymentAborted;
                            result = "ABORTED";
                        }
                        break;
                    case "CommitPayment":
                        if (known && (state == PaymentWaiting || state == PaymentDone))
                        {
                            Payments[payment] = PaymentDone;
                            result = "SUCCESS";
                        }
                        else
                        {
                            result = known ? "ABORTED" : "UNKNOWN";
                        }
                        break;
                    case "CheckPaymentStatus":
                        result = known ? state : 0;
                        break;
                    default:
                        throw new SoapFault("Client", "Unknown operation " + name + ".");
                }
            }
            string details = name == "CommitPayment" ? " CardType=" + Parameter(operation, "CardType") + " RefNumber=" + Parameter(operation, "RefNumber") : "";
            Log.Write("payments.log", name + " " + payment.ToString("D") + details + " -> " + result);
            return result;
        }

        private static object Mail(XElement operation)
        {
            string kind = operation.Name.LocalName;
            if (kind != "LockedEmail" && kind != "CanceledEmail")
            {
                throw new SoapFault("Client", "Unknown operation " + kind + ".");
            }
            string country = Parameter(operation, "countryISOCode") ?? "";
            int clubId;
            if (!int.TryParse(Parameter(operation, "clubID"), NumberStyles.Integer, CultureInfo.InvariantCulture, out clubId))
            {
                throw new SoapFault("Client", "Parameter clubID is not a number.");
            }

            Club club = Clubs.Find(country, clubId);
            List<string> recipients = club?.Recipients ?? new List<string>();
            StringBuilder mail = new StringBuilder();
            mail.Append("Kind: ").Append(kind).Append('\n');
            mail.Append("Country: ").Append(country).Append('\n');
            mail.Append("Club: ").Append(clubId.ToString(CultureInfo.InvariantCulture)).Append('\n');
            mail.Append("ErrorCode: ").Append(Parameter(operation, "errorCode")).Append('\n');
            mail.Append("Action: ").Append(Parameter(operation, "terminalAction")).Append('\n');
            mail.Append("Auth: ").Append(Parameter(operation, "auth")).Append('\n');
            mail.Append("SecurityToken: ").Append(Parameter(operation, "securityToken")).Append('\n');
            mail.Append("Recipients: ").Append(string.Join(", ", recipients)).Append('\n');

            Directory.CreateDirectory(Settings.MailOutbox);
            string fileName = DateTime.Now.ToString("yyyyMMdd-HHmmss-fff", CultureInfo.InvariantCulture) + "-"
                + Interlocked.Increment(ref mailCounter).ToString(CultureInfo.InvariantCulture) + "-" + kind + ".txt";
            File.WriteAllText(Path.Combine(Settings.MailOutbox, fileName), mail.ToString());

            return recipients.Select(r => new XElement(Net40 + "EmailInfo",
                new XElement(Net40 + "Email", r),
                new XElement(Net40 + "EmailSent", "true")));
        }
    }

    public sealed class Club
    {
        public string Country { get; set; }
        public int ClubID { get; set; }
        public Guid Club_GUID { get; set; }
        public string Name { get; set; }
        public List<string> Recipients { get; set; }
    }

    /// <summary>
    /// The clubs the stand-in knows, read from CLUBS_FILE (data/clubs.json) on each look-up.
    /// </summary>
    public static class Clubs
    {
        public static Club Find(string country, int clubId)
        {
            List<Club> clubs = JsonSerializer.Deserialize<List<Club>>(File.ReadAllText(Settings.ClubsFile), Json.ReadOptions) ?? new List<Club>();
            return clubs.FirstOrDefault(c => c.ClubID == clubId && string.Equals(c.Country, country, StringComparison.OrdinalIgnoreCase));
        }
    }
}
