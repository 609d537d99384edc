/*
 * Drives a payment terminal through one BAXI control held by a lazily created single instance: it
 * configures the control, opens the connection, sends amounts and administration requests, and
 * forwards several control callbacks as its own events. Opening is blocking: Open and ReOpen call
 * Baxi.Open and then wait on OpenComplete until a local-mode or error callback signals it, and
 * success means the control reported the idle local-mode result. With no configured port, Open
 * tries each serial port name in turn and keeps the first one that reaches idle. Setter methods
 * write host, log path, port and vendor info into the control's properties.
 */
using BBS.BAXI;
using System;
using System.Globalization;
using System.IO.Ports;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using DisplayTextEventArgs = BBS.BAXI.DisplayTextEventArgs;


namespace GalneRa.Recover.Classes
{
    public class CreditCardTerminal : IDisposable
    {
        public delegate void TransactionCompleteHandler(String resp, String respText, String refenceNo, String cardType);
        public event TransactionCompleteHandler TransactionComplete;

        public delegate void RecieptPrintHandler(String reciept);
        /// <summary>
        /// Raised from Baxi_OnPrinterText with the control's print text, and only when a subscriber
        /// is attached.
        /// </summary>
        public event RecieptPrintHandler RecieptPrint;

        public delegate void DisplayStatusHandler(String status);
        /// <summary>
        /// Raised from Baxi_OnDisplayText with each display text; an exception from a subscriber is
        /// caught and logged there.
        /// </summary>
        public event DisplayStatusHandler DisplayStatusChanged;

        public delegate void TerminalCommunicationErrorHandler(BaxiErrorEventArgs args);
        /// <summary>
        /// Raised from Baxi_OnError for every error code except 7102, which only ends a pending
        /// Open wait.
        /// </summary>
        public event TerminalCommunicationErrorHandler TerminalCommunicationError;

        public delegate void TerminalReadyHandler();
        /// <summary>
        /// Raised from Baxi_OnTerminalReady with no arguments.
        /// </summary>
        public event TerminalReadyHandler TerminalReady;

        public delegate void TerminalOnLocalModeHandler(LocalModeEventArgs args);
        /// <summary>
        /// Raised for every local-mode callback, after IsOpen and OpenComplete have been updated
        /// for results 1 and 99.
        /// </summary>
        public event TerminalOnLocalModeHandler TerminalOnLocalMode;

        /// <summary>
        /// Function codes passed to Baxi.Administration by the report, status, last-transaction and
        /// download methods; AnnulTransaction, CancelTransaction and Reconciliation parse their
        /// codes from hex strings instead.
        /// </summary>
        private const int AdminXReport = 0x3136;
        private const int AdminZReport = 0x3137;
        private const int AdminTerminalStatus = 0x313B;
        private const int AdminLastTransaction = 0x313C;
        private const int AdminDownloadSoftware = 0x313E;

        /// <summary>
        /// Local-mode result codes checked in Baxi_OnLocalMode.
        /// </summary>
        private const int LocalModeIdle = 1;
        private const int LocalModeError = 99;

        /// <summary>
        /// Error codes matched in Baxi_OnError; codes not listed here fall to the default branch
        /// and are forwarded.
        /// </summary>
        private const int ErrorOpenTimeout = 7102;
        private const int ErrorResend = 2011;
        private const int ErrorCancel = 2012;
        private const int ErrorConnectionLost = 7011;

        /// <summary>
        /// The single BAXI control, created in the constructor; every terminal call and callback in
        /// this class goes through it.
        /// </summary>
        private BaxiCtrl Baxi;
        /// <summary>
        /// Set by Baxi_OnLocalMode (results 1 or 99) or Baxi_OnError (codes 7102 or 7011). Being
        /// auto-reset, each Set frees one WaitOne; Open and ReOpen call Reset first so a signal
        /// left over from an earlier callback does not end the next wait at once.
        /// </summary>
        private AutoResetEvent OpenComplete = new AutoResetEvent(false);
        /// <summary>
        /// Set by Baxi_OnTerminalReady; Open waits on it for up to 3 seconds when
        /// Baxi.TerminalReady reads 0.
        /// </summary>
        private AutoResetEvent TerminalReadyComplete = new AutoResetEvent(false);
        private bool getLastTransaction;


        /// <summary>
        /// Only Baxi_OnLocalMode sets this to true, on the idle result. Close and a lost
        /// connection (7011) set it back to false.
        /// </summary>
        public bool IsOpen;
        /// <summary>
        /// When non-empty, Open tries only the port already in Baxi.ComPort and skips the scan;
        /// assigning this field does not change Baxi.ComPort, setComPort does. A successful scan
        /// stores the matching port name here.
        /// </summary>
        public string comPort;

        /// <summary>
        /// Protected, so callers reach the terminal through Instance. Sets the control's fixed
        /// options and subscribes the handlers; the host address comes from useTestServer, the port
        /// from setComPort or Open's scan, and the log path from setLogPath.
        /// </summary>
        protected CreditCardTerminal()
        {
            Baxi = new BaxiCtrl();

            Baxi.BaudRate = 57600;

            Baxi.HostPort = 9670;
            Baxi.MsgRouterOn = 0;
            Baxi.MsgRouterIpAddress = "127.0.0.1";
            Baxi.MsgRouterPort = 6000;
            Baxi.TraceLevel = 3;
            Baxi.DeviceString = "SAGEM Telium";
            Baxi.CutterSupport = 0;
            Baxi.PrinterWidth = 24;
            Baxi.DisplayWidth = 20;
            Baxi.IndicateEotTransaction = 1;
            Baxi.AutoGetCustomerInfo = 0;
            // With 1 here, Open skips its 3-second ready wait for as long as the property still
            // reads 1.
            Baxi.TerminalReady = 1;
            Baxi.UseDisplayTextID = 0;
            Baxi.UseExtendedLocalMode = 1;
            Baxi.UseSplitDisplayText = 0;
            Baxi.Use2KBuffer = 0;
            Baxi.SocketListener = 0;
            Baxi.SocketListenerPort = 6001;
            Baxi.PowerCycleCheck = 0;
            Baxi.TidSupervision = 0;
            Baxi.LogFilePrefix = "baxilog";
            Baxi.LogAutoDeleteDays = 45;
            Baxi.SerialDriver = "Nets";
            Baxi.CutterSupport = 0; //false

            // OnLocalMode, OnError and OnTerminalReady drive the waits in Open; the display, print
            // and ready callbacks are also forwarded to this class's events.
            Baxi.OnDisplayText += new DisplayTextEventHandler(Baxi_OnDisplayText);
            Baxi.OnPrintText += Baxi_OnPrinterText;
            Baxi.OnLocalMode += Baxi_OnLocalMode;
            Baxi.OnError += Baxi_OnError;
            Baxi.OnTLDReceived += Baxi_OnTLDReceived;
            Baxi.OnStdRsp += Baxi_OnStdRsp;
            Baxi.OnTerminalReady += Baxi_OnTerminalReady;
        }

        /// <summary>
        /// Lazy&lt;T&gt; in its default mode runs the factory once, on the first read of Instance,
        /// even when several threads read it at the same time.
        /// </summary>
        private static readonly Lazy<CreditCardTerminal> lazyInstance = new Lazy<CreditCardTerminal>(() => new CreditCardTerminal());

        public static CreditCardTerminal Instance
        {
            get
            {
                return lazyInstance.Value;
            }
        }

        /// <summary>
        /// Wraps a TLD type and raw bytes in SendTldArgs and sends them through the control.
        /// </summary>
        private void sendTLD(string tldType, byte[] tldBytes)
        {
            SendTldArgs arg = new SendTldArgs(tldType, tldBytes);
            this.Baxi.SendTLD(arg);
        }

        /// <summary>
        /// Chooses the test or production host address. Only the false branch also writes HostPort;
        /// the true branch keeps the current port, which is 9670 from the constructor unless it has
        /// been changed.
        /// </summary>
        public void useTestServer(bool useTestServer)
        {
            if (useTestServer)
            {
                Baxi.HostIpAddress = "91.102.24.111";
            }
            else
            {
                Baxi.HostIpAddress = "91.102.24.142";
                Baxi.HostPort = 9670;
            }
        }

        /// <summary>
        /// Appends a baxi subfolder with a backslash: C:\logs gives C:\logs\baxi, and a path that
        /// already ends in a backslash gets a doubled one.
        /// </summary>
        public void setLogPath(string path)
        {
            Baxi.LogFilePath = path + "\\baxi";
        }

        /// <summary>
        /// Strips "COM" and parses the rest, so "COM3" sets ComPort to 3. A name with no number
        /// after COM, such as "COM" alone or a non-COM device name, makes int.Parse throw a
        /// FormatException.
        /// </summary>
        public void setComPort(string port)
        {
            Baxi.ComPort = int.Parse(port.Replace("COM", ""));
        }

        public void setVendorInfo(string macAdd, int clubID, decimal version)
        {
            // Example: version 1.5, clubID 42, macAdd "AA-BB" gives "GOL;GBR;1.5;42/AA-BB;". The
            // version always has a dot, whatever the current culture.
            Baxi.VendorInfoExtended = "GOL;GBR;" + version.ToString(CultureInfo.InvariantCulture) + ";" + clubID.ToString() + "/" + macAdd + ";";
        }

        /// <summary>
        /// Private read-back of the string that setVendorInfo writes.
        /// </summary>
        string getVendorInfo
        {
            get { return Baxi.VendorInfoExtended; }
        }

        /// <summary>
        /// Turns each " US" into byte 0x1F and each " RS" into byte 0x1E, then drops the remaining
        /// spaces: "1015 US 0000 US 00 RS" becomes 1015, 0x1F, 0000, 0x1F, 00, 0x1E, which is then
        /// encoded as UTF-8.
        /// </summary>
        public void setTerminalDisplayText()
        {
            byte[] US = new byte[] { 0x1f };
            byte[] RS = new byte[] { 0x1e };
            String displayText = "1015 US 0000 US 00 RS";

            // A single byte below 0x80 decodes to the same single character in UTF-8, so the
            // separators come back unchanged when the string is encoded again.
            String strUS = Encoding.UTF8.GetString(US);
            String strRS = Encoding.UTF8.GetString(RS);
            displayText = displayText.Replace(" US", strUS);
            displayText = displayText.Replace(" RS", strRS);
            displayText = displayText.Replace(" ", "");

            byte[] byteData = Encoding.UTF8.GetBytes(displayText);
        }

        /// <summary>
        /// Same separator replacement as setTerminalDisplayText: "3002 US 0000 US RS" becomes 3002,
        /// 0x1F, 0000, 0x1F, 0x1E.
        /// </summary>
        public void getCardIssuer()
        {
            byte[] US = new byte[] { 0x1f };
            byte[] RS = new byte[] { 0x1e };
            String displayText = "3002 US 0000 US RS";

            String strUS = Encoding.UTF8.GetString(US);
            String strRS = Encoding.UTF8.GetString(RS);
            displayText = displayText.Replace(" US", strUS);
            displayText = displayText.Replace(" RS", strRS);
            displayText = displayText.Replace(" ", "");

            byte[] byteData = Encoding.UTF8.GetBytes(displayText);
        }

        /// <summary>
        /// Reopens with the control's current settings, without the ready wait or the port scan.
        /// The WaitOne has no timeout, so the call blocks until a local-mode 1 or 99 or an error
        /// 7102 or 7011 arrives. If Baxi.Open throws, the exception is logged and the current
        /// IsOpen is returned without waiting.
        /// </summary>
        public bool ReOpen()
        {
            OpenComplete.Reset();
            try
            {
                Baxi.Open();
                OpenComplete.WaitOne();
            }
            catch (Exception ex)
            {
                LogHandler.Instance.Log(ex, "CreditCardTerminal.ReOpen");
            }
            return IsOpen;
        }

        /// <summary>
        /// Returns true once the idle local-mode result has set IsOpen. With comPort set, it tries
        /// only the current Baxi.ComPort and returns from the inner block in every case, so only an
        /// empty comPort reaches the loop over SerialPort.GetPortNames.
        /// </summary>
        public bool Open()
        {
            OpenComplete.Reset();
            try
            {
                string[] ports = SerialPort.GetPortNames();
                if (!String.IsNullOrEmpty(comPort))
                {
                    try
                    {
                        // Already open: Baxi.Open is skipped and success is reported.
                        if (!IsOpen)
                        {

                            if (Baxi.TerminalReady == 0)
                            {
                                DebugLog.Log("Waiting for TerminalReadyEvent to fire.", "CreditCardTerminal.Open");
                                TerminalReadyComplete.WaitOne(3000); //wait 3 seconds for the terminal to be ready (if not set to output start)
                                DebugLog.Log("Waiting for TerminalReadyEvent complete", "CreditCardTerminal.Open");
                            }

                            // Clears a ready signal left set when the wait was skipped, so a later
                            // Open does not pass its wait at once.
                            TerminalReadyComplete.Reset();
                            Baxi.Open();
                            // No timeout: blocks until Baxi_OnLocalMode or Baxi_OnError sets
                            // OpenComplete.
                            OpenComplete.WaitOne();
                        }
                        if (IsOpen)
                        {
                            DebugLog.Log("Terminal status: Open", "CreditCardTerminal.Open");
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    catch (Exception)
                    {
                        return false;
                    }
                }
                else
                {
                    LogHandler.Instance.Log("Call start Open terminal finding com port.", "CreditCardTerminal.Open");
                    var txtPorts = "";
                    // Builds a comma-terminated list for the log; COM1 and COM3 give "COM1,COM3,".
                    ports.ToList().ForEach(port =>
                    {
                        txtPorts = txtPorts + port + ",";
                    });
                    DebugLog.Log("Available ports: " + txtPorts, "CreditCardTerminal.Open");
                }

                // With no ports the loop does not run and the failure is logged. For each port it
                // sets the port, tries to open, waits for the callback only if Baxi.Open did not
                // throw, and closes again before the next port if idle was not reached.
                foreach (string port in ports)
                {
                    bool openFailed = false;
                    // Reset for each port so a signal left from the previous attempt does not end
                    // this port's wait early.
                    OpenComplete.Reset();
                    if (!IsOpen)
                    {
                        DebugLog.Log("Setting com port to: " + port, "CreditCardTerminal.Open");
                        // A port name that setComPort cannot parse throws outside the inner try;
                        // the outer catch logs it and the scan ends with false.
                        setComPort(port);
                    }

                    if (!IsOpen)
                    {
                        try
                        {
                            if (Baxi.TerminalReady == 0)
                            {
                                DebugLog.Log("Waiting for TerminalReadyEvent to fire.", "CreditCardTerminal.Open");
                                TerminalReadyComplete.WaitOne(3000); //wait 3 seconds for the terminal to be ready (if not set to output start)
                                DebugLog.Log("Waiting for TerminalReadyEvent complete", "CreditCardTerminal.Open");
                            }

                            TerminalReadyComplete.Reset();
                            Baxi.Open();
                        }
                        catch (Exception ex)
                        {
                            LogHandler.Instance.Log(ex, "CreditCardTerminal.Open");
                            openFailed = true;
                        }
                    }

                    if (!IsOpen && !openFailed)
                    {
                        // Skipped when Baxi.Open threw, so a failed open does not block waiting
                        // for a callback.
                        OpenComplete.WaitOne();
                    }

                    if (IsOpen)
                    {
                        // Storing the port makes the next Open take the single-port branch.
                        comPort = port;
                        DebugLog.Log("Terminal status: Open", "CreditCardTerminal.Open");
                        LogHandler.Instance.Log("Call end Open status: success, terminal finding com port", "CreditCardTerminal.Open");
                        return true;
                    }
                    else
                    {
                        if (!openFailed)
                        {
                            // Closed only when Baxi.Open did not throw, before the next port is
                            // set.
                            Baxi.Close();
                        }
                    }
                }
                LogHandler.Instance.Log("Call end Open status: error, terminal finding com port.", "CreditCardTerminal.Open");
            }

            catch (Exception ex)
            {
                LogHandler.Instance.Log(ex, "CreditCardTerminal.Open");
            }

            return false;
        }

        /// <summary>
        /// Returns the control's Close result, or 0 when it throws; IsOpen becomes false in both
        /// cases, so the next Open calls Baxi.Open again.
        /// </summary>
        public int Close()
        {
            int result = 0;
            try
            {
                result = Baxi.Close();
                DebugLog.Log("Terminal status: Closed", "CreditCardTerminal.Closed");
            }
            catch (COMException ex)
            {
                LogHandler.Instance.Log(ex, "CreditCardTerminal.Close");
            }
            catch (Exception ex2)
            {
                LogHandler.Instance.Log(ex2, "CreditCardTerminal.Close");
            }
            IsOpen = false;
            return result;
        }

        /// <summary>
        /// Every administration request in this class passes the operator ID "4321".
        /// </summary>
        public void GetLastTransaction()
        {
            Baxi.Administration(new BBS.BAXI.AdministrationArgs(AdminLastTransaction, "4321"));
        }

        public int MethodRejectCode
        {
            get { return Baxi.MethodRejectCode; }
        }

        public string MethodRejectString
        {
            get { return Baxi.MethodRejectInfo; }
        }

        /// <summary>
        /// Each read sends a new status request through Baxi.Administration and returns its int
        /// result; nothing is cached.
        /// </summary>
        public int TerminalStatus
        {
            get { return Baxi.Administration(new BBS.BAXI.AdministrationArgs(AdminTerminalStatus, "4321")); }
        }

        /// <summary>
        /// The whole amount goes in Amount1, and Amount2 and Amount3 are 0. All three type bytes
        /// are 0x30, parsed from the hex string "30". The control's int result is returned
        /// unchanged.
        /// </summary>
        public int TransferAmount(int amount)
        {
            BBS.BAXI.TransferAmountArgs transferAmountArgs = new BBS.BAXI.TransferAmountArgs();
            transferAmountArgs.OperID = "4321";
            transferAmountArgs.Type1 = Convert.ToByte("30", 16);
            transferAmountArgs.Amount1 = amount;
            transferAmountArgs.Type2 = Convert.ToByte("30", 16);
            transferAmountArgs.Amount2 = 0;
            transferAmountArgs.Type3 = Convert.ToByte("30", 16);
            transferAmountArgs.Amount3 = 0;
            transferAmountArgs.HostData = "";
            transferAmountArgs.ArticleDetails = "";
            transferAmountArgs.PaymentConditionCode = "";
            transferAmountArgs.AuthCode = "";
            return this.Baxi.TransferAmount(transferAmountArgs);
        }

        /// <summary>
        /// "3134" is parsed as hexadecimal into the same form as the Admin constants. Exceptions
        /// are logged and 0 is returned, so a result of 0 also covers a failed call.
        /// </summary>
        public int AnnulTransaction()
        {
            int result = 0;
            try
            {
                result = Baxi.Administration(new BBS.BAXI.AdministrationArgs(Int32.Parse("3134", System.Globalization.NumberStyles.HexNumber), "4321"));
            }
            catch (Exception ex)
            {
                LogHandler.Instance.Log(ex, "CreditCardTerminal.AnnulTransaction");
            }
            return result;
        }
        /// <summary>
        /// Same pattern as AnnulTransaction with the code string "3132": hex parse, administration
        /// request, and 0 after logging an exception.
        /// </summary>
        public int CancelTransaction()
        {
            int result = 0;
            try
            {
                result = Baxi.Administration(new BBS.BAXI.AdministrationArgs(Int32.Parse("3132", System.Globalization.NumberStyles.HexNumber), "4321"));
            }
            catch (Exception ex)
            {
                LogHandler.Instance.Log(ex, "CreditCardTerminal.CancelTransaction");
            }
            return result;
        }

        /// <summary>
        /// Same pattern with "3130", plus a debug line logged before the request.
        /// </summary>
        public int Reconciliation()
        {
            int result = 0;
            try
            {
                DebugLog.Log("Reconcilication starting..", "CreditCardTerminal.Reconciliation");
                result = Baxi.Administration(new BBS.BAXI.AdministrationArgs(Int32.Parse("3130", System.Globalization.NumberStyles.HexNumber), "4321"));
            }
            catch (Exception ex)
            {
                LogHandler.Instance.Log(ex, "CreditCardTerminal.Reconciliation");
            }
            return result;
        }

        /// <summary>
        /// Unlike the annul, cancel and reconciliation methods, XReport, ZReport and
        /// DownloadSoftware neither catch exceptions nor return the control's result.
        /// </summary>
        public void XReport()
        {
            Baxi.Administration(new BBS.BAXI.AdministrationArgs(AdminXReport, "4321"));
        }

        public void ZReport()
        {
            Baxi.Administration(new BBS.BAXI.AdministrationArgs(AdminZReport, "4321"));
        }

        public void DownloadSoftware()
        {
            Baxi.Administration(new BBS.BAXI.AdministrationArgs(AdminDownloadSoftware, "4321"));
        }

        /// <summary>
        /// Upper-cases the code, so "se" and "SE" both select sv; "EN" and any code not listed give
        /// en. A null code throws from ToUpper before anything is sent.
        /// </summary>
        public void SetLangugage(string countryISOCode)
        {
            byte[] US = new byte[] { 0x1f };
            byte[] RS = new byte[] { 0x1e };
            byte[] byteData;
            string displayText = "";
            switch (countryISOCode.ToUpper())
            {
                case "DK":
                    displayText = "1014 US 0002 US da RS ";
                    break;
                case "NO":
                    displayText = "1014 US 0002 US no RS ";
                    break;
                case "SE":
                    displayText = "1014 US 0002 US sv RS ";
                    break;
                case "FI":
                    displayText = "1014 US 0002 US fi RS ";
                    break;
                case "DE":
                    displayText = "1014 US 0002 US de RS ";
                    break;
                case "EN":
                    displayText = "1014 US 0002 US en RS ";
                    break;
                default:
                    displayText = "1014 US 0002 US en RS ";
                    break;
            }
            // For "SE", "1014 US 0002 US sv RS " becomes 1014, 0x1F, 0002, 0x1F, sv, 0x1E; the
            // trailing space is removed by the last Replace.
            String strUS = Encoding.UTF8.GetString(US);
            String strRS = Encoding.UTF8.GetString(RS);
            displayText = displayText.Replace(" US", strUS);
            displayText = displayText.Replace(" RS", strRS);
            displayText = displayText.Replace(" ", "");
            byteData = Encoding.UTF8.GetBytes(displayText);
            // Sent as a TLD of type CMD, with the UTF-8 bytes as its field.
            BBS.BAXI.SendTldArgs sendtlds = new SendTldArgs();
            sendtlds.TldType = "CMD";
            sendtlds.TldField = byteData;
            this.Baxi.SendTLD(sendtlds);
        }

        private void Baxi_OnLocalMode(object sender, BBS.BAXI.LocalModeEventArgs args)
        {
            try
            {
                // Any result other than 1 or 99 leaves OpenComplete unset, so a waiting Open keeps
                // blocking; the event below is still raised.
                switch (args.Result)
                {
                    case LocalModeIdle:
                        IsOpen = true;
                        OpenComplete.Set();
                        break;
                    case LocalModeError:
                        OpenComplete.Set();
                        break;
                }
            }
            catch (Exception ex)
            {
                LogHandler.Instance.Log(ex, "CreditCardTerminal.Baxi_OnLocalMode");
            }
            // Raised outside the try, so an exception from a subscriber is not logged here.
            TerminalOnLocalMode?.Invoke(args);
        }
        void Baxi_OnStdRsp(object sender, BBS.BAXI.StdRspReceivedArgs args)
        {
        }
        void Baxi_OnTerminalReady(object sender, BBS.BAXI.TerminalReadyEventArgs args)
        {
            // Setting the event before notifying subscribers lets a blocked Open continue first.
            TerminalReadyComplete.Set();
            if (TerminalReady != null)
            {
                TerminalReady();
            }
        }

        private void Baxi_OnError(object sender, BaxiErrorEventArgs args)
        {
            // 7102 only releases the Open wait and is not forwarded. 7011 both releases it and is
            // forwarded, and marks the connection closed so the next Open opens it again.
            switch (args.ErrorCode)
            {
                case ErrorOpenTimeout:
                    OpenComplete.Set();
                    return;
                // Codes 2011, 2012 and any code not listed are only forwarded; they do not release
                // a pending Open.
                case ErrorResend:
                    if (TerminalCommunicationError != null)
                    {
                        TerminalCommunicationError(args);
                    }
                    break;
                case ErrorCancel:
                    if (TerminalCommunicationError != null)
                    {
                        TerminalCommunicationError(args);
                    }
                    break;
                case ErrorConnectionLost:
                    IsOpen = false;
                    OpenComplete.Set();
                    if (TerminalCommunicationError != null)
                    {
                        TerminalCommunicationError(args);
                    }
                    break;
                default:
                    if (TerminalCommunicationError != null)
                    {
                        TerminalCommunicationError(args);
                    }
                    break;
            }
        }

        /// <summary>
        /// DisplayStatusChanged is invoked directly; any exception, including one from a
        /// subscriber, is logged and not passed back to the control.
        /// </summary>
        private void Baxi_OnDisplayText(object sender, BBS.BAXI.DisplayTextEventArgs e)
        {
            try
            {
                DisplayStatusChanged(e.DisplayText);
            }
            catch (Exception ex)
            {
                LogHandler.Instance.Log(ex, "CreditCardTerminal.Baxi_OnDisplayText");
            }
        }

        private void Baxi_OnPrinterText(object sender, PrintTextEventArgs args)
        {
            if (RecieptPrint != null)
            {
                RecieptPrint(args.PrintText);
            }
        }

        private void Baxi_OnTLDReceived(object sender, TLDReceivedArgs args)
        {
            string strHex = Encoding.ASCII.GetString(args.TldData, 0, args.TldData.Length);

        }

        private void Baxi_OnJsonReceived(object sender, JsonReceivedArgs args)
        {
            string strJson = args.JsonString;
        }

        private void Baxi_OnBarCodeReceived(object sender, BarcodeReaderEventArgs args)
        {
            string strBarCode = args.BarcodeText;
        }

        private void Baxi_OnLastFinancialResult(object sender, LastFinancialResultEventArgs args)
        {
        }

        /// <summary>
        /// These properties read straight from the control each time; nothing is stored in this
        /// class.
        /// </summary>
        public string TerminalType
        {
            get { return Baxi.TermType; }
        }

        public string TerminalSWVersion
        {
            get { return Baxi.TerminalSwVersion; }
        }

        public string TerminalID
        {
            get { return Baxi.TerminalID; }
        }

        public byte[] TerminalDeviceData
        {
            get { return Baxi.TerminalDeviceData_TLD; }
        }

        /// <summary>
        /// Reading Instance builds the terminal if it has not been built yet, so this check always
        /// passes and the call always ends in Close.
        /// </summary>
        public static void DisposeStatic()
        {
            if (CreditCardTerminal.Instance != null)
            {
                CreditCardTerminal.Instance.Dispose();
            }
        }

        /// <summary>
        /// Baxi is assigned in the constructor, so Dispose always ends in Close.
        /// </summary>
        public void Dispose()
        {
            if (Baxi != null)
            {
                Close();
            }
        }
    }
}
