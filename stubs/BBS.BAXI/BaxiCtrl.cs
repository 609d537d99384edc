// Stand-in for the Nets card terminal and its BAXI control (BBS.BAXI.BaxiCtrl). This is a stand-in,
// not the real library: it emulates one terminal inside the process, with only the members the
// kiosk's CreditCardTerminal and CreditcardTerminalService use. Every call returns at once (1 when
// accepted, 0 when refused, with MethodRejectCode/MethodRejectInfo telling why); the terminal then
// answers through the events, from its own thread, a short pause (StepDelay) apart:
// - Open: OnLocalMode result 1 (idle). Any ComPort is accepted (no serial port is used).
// - TransferAmount (type 0x30, amount in øre): display "Indsæt kort", "Tast PIN+OK", then
//   "Godkendt" or "Afvist" (each line ends in "\r\n"), the customer receipt via OnPrintText,
//   OnLocalMode result 0 (approved, StanAuth = STAN + auth code) or 1 (declined), OnTerminalReady.
// - Administration: 0x3130 reconciliation, 0x3134 annul the last transaction, 0x313E software
//   download (these three ask the host), 0x3136 X report, 0x3137 Z report, 0x313C last receipt,
//   0x313B status: a display text, a printout, then OnLocalMode (0 done, 1 refused by the host,
//   2 nothing to annul). 0x3132 cancels the running operation: "Afbrudt af kunde", OnLocalMode 1
//   and, for a payment, OnTerminalReady.
// - Close ends the session; events of that session that have not been raised yet are dropped.
//
// Test knob: BaxiCtrl.Outcomes (static) decides how the host answers the next operations that ask
// it (TransferAmount, reconciliation, annul, software download). It is a comma separated list,
// one entry taken per operation, the last entry staying for all later ones. Entries: "approve"
// (the default), "decline", "wait" (no card is presented and the operation waits until 0x3132 or
// Close), or an error code raised through OnError instead of the result, e.g. "2101"
// (communication error: CreditcardTerminalService reopens and retries the payment once).
// Example: "2101,approve" fails the first payment and approves its retry; "2101" fails both.
// Nothing in the kiosk sets it.
//
// Serial ports: CreditCardTerminal.Open scans SerialPort.GetPortNames() and parses each name as
// "COMn". Under Mono the names are /dev/tty*, which that parse rejects, so the scan opens nothing
// here (on Windows it finds "COMn"). Tests, and whoever drives a run, set the public field
// CreditCardTerminal.Instance.comPort to a COM name (e.g. "COM3") instead: Open then calls
// BaxiCtrl.Open directly, without the scan.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;

namespace BBS.BAXI
{
    public class BaxiCtrl
    {
        /// <summary>
        /// Pause in milliseconds before each step of the terminal's answer.
        /// </summary>
        public const int StepDelay = 300;

        // MethodRejectCode values of this emulator.
        private const int RejectNotOpen = 1;
        private const int RejectBusy = 2;
        private const int RejectInvalidArgument = 3;
        private const int RejectUnknownCommand = 4;
        private const int RejectNothingToCancel = 5;

        private const int AdminReconciliation = 0x3130;
        private const int AdminCancel = 0x3132;
        private const int AdminAnnul = 0x3134;
        private const int AdminXReport = 0x3136;
        private const int AdminZReport = 0x3137;
        private const int AdminStatus = 0x313B;
        private const int AdminLastTransaction = 0x313C;
        private const int AdminDownloadSoftware = 0x313E;

        private const byte TypePurchase = 0x30;
        private const string CardIssuer = "VisaDankort";

        private static readonly object outcomeLock = new object();
        private static string outcomes = "approve";

        /// <summary>
        /// How the host answers the next operations; see the comment at the top of this file.
        /// </summary>
        public static string Outcomes
        {
            get
            {
                lock (outcomeLock)
                {
                    return outcomes;
                }
            }
            set
            {
                string list = string.IsNullOrWhiteSpace(value) ? "approve" : value;
                foreach (string entry in list.Split(','))
                {
                    string e = entry.Trim().ToLowerInvariant();
                    int code;
                    if (e != "approve" && e != "decline" && e != "wait" && !int.TryParse(e, out code))
                    {
                        throw new ArgumentException("Unknown outcome: " + entry);
                    }
                }
                lock (outcomeLock)
                {
                    outcomes = list;
                }
            }
        }

        private static string TakeOutcome()
        {
            lock (outcomeLock)
            {
                string[] entries = outcomes.Split(',');
                if (entries.Length > 1)
                {
                    outcomes = string.Join(",", entries.Skip(1));
                }
                return entries[0].Trim().ToLowerInvariant();
            }
        }

        public event DisplayTextEventHandler OnDisplayText;
        public event EventHandler<PrintTextEventArgs> OnPrintText;
        public event EventHandler<LocalModeEventArgs> OnLocalMode;
        public event EventHandler<BaxiErrorEventArgs> OnError;
#pragma warning disable 67
        // The kiosk listens to these two, but the emulated terminal never sends a TLD or a
        // standard response of its own.
        public event EventHandler<TLDReceivedArgs> OnTLDReceived;
        public event EventHandler<StdRspReceivedArgs> OnStdRsp;
#pragma warning restore 67
        public event EventHandler<TerminalReadyEventArgs> OnTerminalReady;

        // Settings. The emulator keeps them; PrinterWidth sets the width of its receipts.
        public int BaudRate { get; set; }
        public string HostIpAddress { get; set; }
        public int HostPort { get; set; }
        public int MsgRouterOn { get; set; }
        public string MsgRouterIpAddress { get; set; }
        public int MsgRouterPort { get; set; }
        public int TraceLevel { get; set; }
        public string DeviceString { get; set; }
        public int CutterSupport { get; set; }
        public int PrinterWidth { get; set; }
        public int DisplayWidth { get; set; }
        public int IndicateEotTransaction { get; set; }
        public int AutoGetCustomerInfo { get; set; }
        public int TerminalReady { get; set; }
        public int UseDisplayTextID { get; set; }
        public int UseExtendedLocalMode { get; set; }
        public int UseSplitDisplayText { get; set; }
        public int Use2KBuffer { get; set; }
        public int SocketListener { get; set; }
        public int SocketListenerPort { get; set; }
        public int PowerCycleCheck { get; set; }
        public int TidSupervision { get; set; }
        public string LogFilePrefix { get; set; }
        public int LogAutoDeleteDays { get; set; }
        public string SerialDriver { get; set; }
        public string LogFilePath { get; set; }
        public int ComPort { get; set; }
        public string VendorInfoExtended { get; set; }

        public int MethodRejectCode { get; private set; }
        public string MethodRejectInfo { get; private set; }

        // Terminal data, known once the terminal has been opened.
        public string TermType { get; private set; }
        public string TerminalSwVersion { get; private set; }
        public string TerminalID { get; private set; }
        public byte[] TerminalDeviceData_TLD { get; private set; }

        /// <summary>
        /// One operation of the terminal, from its call until its last event.
        /// </summary>
        private class Job
        {
            public int Session;
            public bool Payment;
            public Action<Job> Run;
            public readonly ManualResetEvent Interrupt = new ManualResetEvent(false);
        }

        private class Transaction
        {
            public int Stan;
            public int Amount;
            public string AuthCode;
            public bool Approved;
            public bool Annulled;
            public DateTime Time;

            public string StanAuth
            {
                get { return Stan.ToString("D6") + AuthCode; }
            }
        }

        private readonly object sync = new object();
        private readonly BlockingCollection<Job> jobs = new BlockingCollection<Job>();
        private readonly Random random = new Random();
        private Thread worker;
        private bool open;
        private int session;
        // The operation that has not reached its result yet; only one at a time.
        private Job current;
        private int lastStan;
        // Approved payments since the last Z report or reconciliation.
        private readonly List<Transaction> batch = new List<Transaction>();
        private Transaction lastTransaction;
        private string lastReceipt;

        public int Open()
        {
            lock (sync)
            {
                // A second Open starts a new session, like Close followed by Open.
                EndSession();
                open = true;
                TermType = "Emulated terminal";
                TerminalSwVersion = "1.0.0";
                TerminalID = "EMU00001";
                TerminalDeviceData_TLD = Encoding.ASCII.GetBytes(Tld("0101", TerminalID) + Tld("0102", TermType) + Tld("0103", TerminalSwVersion));
                Start(false, RunOpen);
            }
            return Accept();
        }

        public int Close()
        {
            lock (sync)
            {
                if (!open)
                {
                    return Reject(RejectNotOpen, "Terminal is not open");
                }
                EndSession();
            }
            return Accept();
        }

        public int TransferAmount(TransferAmountArgs args)
        {
            lock (sync)
            {
                if (!open)
                {
                    return Reject(RejectNotOpen, "Terminal is not open");
                }
                if (current != null)
                {
                    return Reject(RejectBusy, "Terminal is busy");
                }
                if (args == null || args.Type1 != TypePurchase || args.Amount1 <= 0)
                {
                    return Reject(RejectInvalidArgument, "Only purchases (type 0x30) of a positive amount");
                }
                int amount = args.Amount1;
                string outcome = TakeOutcome();
                Start(true, job => RunPayment(job, amount, outcome));
            }
            return Accept();
        }

        public int Administration(AdministrationArgs args)
        {
            lock (sync)
            {
                if (!open)
                {
                    return Reject(RejectNotOpen, "Terminal is not open");
                }
                int code = args == null ? 0 : args.AdmCode;
                if (code == AdminCancel)
                {
                    if (current == null)
                    {
                        return Reject(RejectNothingToCancel, "No operation to cancel");
                    }
                    current.Interrupt.Set();
                    return Accept();
                }
                if (current != null)
                {
                    return Reject(RejectBusy, "Terminal is busy");
                }
                switch (code)
                {
                    case AdminReconciliation:
                        {
                            string outcome = TakeOutcome();
                            Start(false, job => RunHostAdmin(job, outcome, "Afstemning 1\r\nVenter 1\r\n", "AFSTEMNING", Reconcile));
                        }
                        break;
                    case AdminAnnul:
                        {
                            string outcome = TakeOutcome();
                            Start(false, job => RunHostAdmin(job, outcome, "Annullering\r\nVent\r\n", "ANNULLERING", Annul));
                        }
                        break;
                    case AdminDownloadSoftware:
                        {
                            string outcome = TakeOutcome();
                            Start(false, job => RunHostAdmin(job, outcome, "Henter software\r\nVent\r\n", "SOFTWARE", DownloadSoftware));
                        }
                        break;
                    case AdminXReport:
                        Start(false, job => RunPrint(job, () => Report("X-RAPPORT", false)));
                        break;
                    case AdminZReport:
                        Start(false, job => RunPrint(job, () => Report("Z-RAPPORT", true)));
                        break;
                    case AdminLastTransaction:
                        Start(false, job => RunPrint(job, LastReceiptCopy));
                        break;
                    case AdminStatus:
                        Start(false, job => RunPrint(job, StatusReport));
                        break;
                    default:
                        return Reject(RejectUnknownCommand, "Unknown administration code 0x" + code.ToString("X4"));
                }
            }
            return Accept();
        }

        /// <summary>
        /// Takes TLD records ("tag US length US value RS"); the emulated terminal only checks their
        /// form.
        /// </summary>
        public int SendTLD(SendTldArgs args)
        {
            lock (sync)
            {
                if (!open)
                {
                    return Reject(RejectNotOpen, "Terminal is not open");
                }
            }
            if (args == null || string.IsNullOrEmpty(args.TldType) || args.TldField == null || !IsTld(Encoding.UTF8.GetString(args.TldField)))
            {
                return Reject(RejectInvalidArgument, "Malformed TLD");
            }
            return Accept();
        }

        private int Accept()
        {
            MethodRejectCode = 0;
            MethodRejectInfo = "";
            return 1;
        }

        private int Reject(int code, string info)
        {
            MethodRejectCode = code;
            MethodRejectInfo = info;
            return 0;
        }

        // Called with sync held.
        private void EndSession()
        {
            open = false;
            session++;
            if (current != null)
            {
                current.Interrupt.Set();
                current = null;
            }
        }

        // Called with sync held.
        private void Start(bool payment, Action<Job> run)
        {
            current = new Job { Session = session, Payment = payment, Run = run };
            if (worker == null)
            {
                worker = new Thread(Work) { IsBackground = true, Name = "BAXI terminal" };
                worker.Start();
            }
            jobs.Add(current);
        }

        private void Work()
        {
            foreach (Job job in jobs.GetConsumingEnumerable())
            {
                if (IsLive(job))
                {
                    try
                    {
                        job.Run(job);
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine("BaxiCtrl: " + ex);
                    }
                }
                lock (sync)
                {
                    if (current == job)
                    {
                        current = null;
                    }
                }
            }
        }

        private bool IsLive(Job job)
        {
            lock (sync)
            {
                return job.Session == session;
            }
        }

        /// <summary>
        /// Waits, and tells whether the operation was cancelled or its session ended meanwhile.
        /// </summary>
        private bool Pause(Job job, int milliseconds)
        {
            return job.Interrupt.WaitOne(milliseconds) || !IsLive(job);
        }

        /// <summary>
        /// The operation has its result: another may start from here on, also from the handlers.
        /// </summary>
        private void Done(Job job)
        {
            lock (sync)
            {
                if (current == job)
                {
                    current = null;
                }
            }
        }

        private void Raise(Job job, Action raise)
        {
            if (!IsLive(job))
            {
                return;
            }
            try
            {
                raise();
            }
            catch (Exception ex)
            {
                // A handler's exception must not stop the terminal's thread.
                Trace.WriteLine("BaxiCtrl: event handler failed: " + ex);
            }
        }

        private void Display(Job job, string text)
        {
            Raise(job, () =>
            {
                DisplayTextEventHandler handler = OnDisplayText;
                if (handler != null)
                {
                    handler(this, new DisplayTextEventArgs(text));
                }
            });
        }

        private void Print(Job job, string text)
        {
            Raise(job, () =>
            {
                EventHandler<PrintTextEventArgs> handler = OnPrintText;
                if (handler != null)
                {
                    handler(this, new PrintTextEventArgs(text));
                }
            });
        }

        private void LocalMode(Job job, int result, string stanAuth, string cardIssuer)
        {
            Done(job);
            Raise(job, () =>
            {
                EventHandler<LocalModeEventArgs> handler = OnLocalMode;
                if (handler != null)
                {
                    handler(this, new LocalModeEventArgs(result, stanAuth, cardIssuer));
                }
            });
        }

        private void Error(Job job, int code)
        {
            Done(job);
            Raise(job, () =>
            {
                EventHandler<BaxiErrorEventArgs> handler = OnError;
                if (handler != null)
                {
                    handler(this, new BaxiErrorEventArgs(code, "Terminal error " + code));
                }
            });
        }

        private void Ready(Job job)
        {
            Raise(job, () =>
            {
                EventHandler<TerminalReadyEventArgs> handler = OnTerminalReady;
                if (handler != null)
                {
                    handler(this, new TerminalReadyEventArgs());
                }
            });
        }

        private void RunOpen(Job job)
        {
            Thread.Sleep(StepDelay);
            LocalMode(job, 1, "", "");
        }

        /// <summary>
        /// Ends a cancelled operation; nothing is raised when Close ended it.
        /// </summary>
        private void Cancelled(Job job)
        {
            Thread.Sleep(StepDelay);
            Display(job, "Afbrudt af kunde\r\n");
            LocalMode(job, 1, "", "");
            if (job.Payment)
            {
                Thread.Sleep(StepDelay);
                Ready(job);
            }
        }

        /// <summary>
        /// The steps every host operation starts with: its display text, the wait for the card or
        /// the host, and an error code in place of a result. False when the operation ended there.
        /// </summary>
        private bool Begin(Job job, string outcome, string displayText)
        {
            if (Pause(job, StepDelay))
            {
                Cancelled(job);
                return false;
            }
            Display(job, displayText);
            if (Pause(job, outcome == "wait" ? Timeout.Infinite : StepDelay))
            {
                Cancelled(job);
                return false;
            }
            int errorCode;
            if (int.TryParse(outcome, out errorCode))
            {
                Error(job, errorCode);
                return false;
            }
            return true;
        }

        private void RunPayment(Job job, int amount, string outcome)
        {
            if (!Begin(job, outcome, "Indsæt kort\r\n"))
            {
                return;
            }
            Display(job, "Tast PIN+OK\r\n");
            if (Pause(job, StepDelay))
            {
                Cancelled(job);
                return;
            }

            Transaction transaction = new Transaction();
            transaction.Amount = amount;
            transaction.Approved = outcome == "approve";
            transaction.AuthCode = transaction.Approved ? random.Next(0, 1000000).ToString("D6") : "";
            transaction.Time = DateTime.Now;
            string receipt;
            lock (sync)
            {
                transaction.Stan = ++lastStan;
                receipt = CustomerReceipt(transaction);
                lastTransaction = transaction;
                lastReceipt = receipt;
                if (transaction.Approved)
                {
                    batch.Add(transaction);
                }
            }

            // From here on the payment can no longer be cancelled.
            Display(job, transaction.Approved ? "Godkendt\r\n" : "Afvist\r\n");
            Thread.Sleep(StepDelay);
            Print(job, receipt);
            LocalMode(job, transaction.Approved ? 0 : 1, transaction.StanAuth, CardIssuer);
            Thread.Sleep(StepDelay);
            Ready(job);
        }

        /// <summary>
        /// What an administration command that asks the host prints and reports when the host
        /// accepts it.
        /// </summary>
        private class AdminAnswer
        {
            public string Receipt;
            public int Result;
            public string StanAuth = "";
            public string CardIssuer = "";
        }

        private void RunHostAdmin(Job job, string outcome, string displayText, string title, Func<AdminAnswer> accepted)
        {
            if (!Begin(job, outcome, displayText))
            {
                return;
            }
            if (outcome == "decline")
            {
                Display(job, "Afvist\r\n");
                Print(job, Receipt(Center(title), Stamp(), "", Center("AFVIST")));
                LocalMode(job, 1, "", "");
                return;
            }
            AdminAnswer answer;
            lock (sync)
            {
                answer = accepted();
            }
            Print(job, answer.Receipt);
            LocalMode(job, answer.Result, answer.StanAuth, answer.CardIssuer);
        }

        private void RunPrint(Job job, Func<string> report)
        {
            if (Pause(job, StepDelay))
            {
                Cancelled(job);
                return;
            }
            Display(job, "Udskrift\r\n");
            if (Pause(job, StepDelay))
            {
                Cancelled(job);
                return;
            }
            string text;
            lock (sync)
            {
                text = report();
            }
            Print(job, text);
            LocalMode(job, 0, "", "");
        }

        // The receipts and reports below are built with sync held.

        private AdminAnswer Reconcile()
        {
            return new AdminAnswer { Receipt = Report("AFSTEMNING", true), Result = 0 };
        }

        private AdminAnswer Annul()
        {
            Transaction t = lastTransaction;
            if (t == null || !t.Approved || t.Annulled || !batch.Contains(t))
            {
                return new AdminAnswer { Receipt = Receipt(Center("ANNULLERING"), Stamp(), "", "Ingen transaktion", "at annullere"), Result = 2 };
            }
            t.Annulled = true;
            string receipt = Receipt(Center("ANNULLERING"), Stamp(), Pair("Terminal:", TerminalID), CardIssuer,
                Pair("ANNUL.", "DKK -" + Kroner(t.Amount)), Pair("STAN:", t.Stan.ToString("D6")), Pair("AUTH:", t.AuthCode), "", Center("GODKENDT"));
            lastReceipt = receipt;
            return new AdminAnswer { Receipt = receipt, Result = 0, StanAuth = t.StanAuth, CardIssuer = CardIssuer };
        }

        private AdminAnswer DownloadSoftware()
        {
            return new AdminAnswer { Receipt = Receipt(Center("SOFTWARE"), Stamp(), Pair("Version:", TerminalSwVersion), "", "Software er opdateret"), Result = 0 };
        }

        private string CustomerReceipt(Transaction t)
        {
            List<string> lines = new List<string>();
            lines.Add(Center("KUNDEKVITTERING"));
            lines.Add(t.Time.ToString("dd.MM.yyyy HH:mm", CultureInfo.InvariantCulture));
            lines.Add(Pair("Terminal:", TerminalID));
            lines.Add(CardIssuer);
            lines.Add(Pair("KØB", "DKK " + Kroner(t.Amount)));
            lines.Add(Pair("STAN:", t.Stan.ToString("D6")));
            if (t.Approved)
            {
                lines.Add(Pair("AUTH:", t.AuthCode));
            }
            lines.Add("");
            lines.Add(Center(t.Approved ? "GODKENDT" : "AFVIST"));
            return Receipt(lines.ToArray());
        }

        private string Report(string title, bool closeBatch)
        {
            List<Transaction> annulled = batch.Where(t => t.Annulled).ToList();
            int total = batch.Sum(t => t.Amount);
            int annulledTotal = annulled.Sum(t => t.Amount);
            List<string> lines = new List<string>();
            lines.Add(Center(title));
            lines.Add(Stamp());
            lines.Add(Pair("Terminal:", TerminalID));
            lines.Add(Pair("Køb antal:", batch.Count.ToString()));
            lines.Add(Pair("Køb:", "DKK " + Kroner(total)));
            lines.Add(Pair("Annul. antal:", annulled.Count.ToString()));
            lines.Add(Pair("Annul.:", "DKK " + Kroner(annulledTotal)));
            lines.Add(Pair("Netto:", "DKK " + Kroner(total - annulledTotal)));
            if (closeBatch)
            {
                batch.Clear();
                lines.Add("");
                lines.Add(Center("PERIODE AFSLUTTET"));
            }
            return Receipt(lines.ToArray());
        }

        private string LastReceiptCopy()
        {
            if (lastReceipt == null)
            {
                return Receipt(Center("KOPI"), "", "Ingen transaktion");
            }
            return Receipt(Center("KOPI"), lastReceipt);
        }

        private string StatusReport()
        {
            return Receipt(Center("STATUS"), Stamp(), Pair("Terminal:", TerminalID), Pair("Type:", TermType),
                Pair("Software:", TerminalSwVersion), Pair("Køb i periode:", batch.Count.ToString()));
        }

        private int Width
        {
            get { return PrinterWidth > 0 ? PrinterWidth : 24; }
        }

        private static string Receipt(params string[] lines)
        {
            return string.Join("\n", lines);
        }

        private static string Stamp()
        {
            return DateTime.Now.ToString("dd.MM.yyyy HH:mm", CultureInfo.InvariantCulture);
        }

        private string Center(string text)
        {
            int left = Math.Max(0, (Width - text.Length) / 2);
            return new string(' ', left) + text;
        }

        private string Pair(string label, string value)
        {
            int gap = Math.Max(1, Width - label.Length - value.Length);
            return label + new string(' ', gap) + value;
        }

        private static string Kroner(int ore)
        {
            return (ore / 100).ToString(CultureInfo.InvariantCulture) + "," + (ore % 100).ToString("D2");
        }

        private static string Tld(string tag, string value)
        {
            return tag + "\u001f" + value.Length.ToString("D4") + "\u001f" + value + "\u001e";
        }

        private static bool IsTld(string text)
        {
            if (text.Length == 0)
            {
                return false;
            }
            int i = 0;
            while (i < text.Length)
            {
                int length;
                if (i + 10 > text.Length || text[i + 4] != '\u001f' || text[i + 9] != '\u001f'
                    || !int.TryParse(text.Substring(i + 5, 4), out length) || i + 10 + length >= text.Length
                    || text[i + 10 + length] != '\u001e')
                {
                    return false;
                }
                i += 11 + length;
            }
            return true;
        }
    }
}
