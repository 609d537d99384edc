// Stand-in for the argument and event types of the BAXI card terminal control (BBS.BAXI). This is a
// stand-in, not the real library: it holds only the members the kiosk's CreditCardTerminal and
// CreditcardTerminalService use. The emulated terminal itself is in BaxiCtrl.cs.
using System;

namespace BBS.BAXI
{
    public delegate void DisplayTextEventHandler(object sender, DisplayTextEventArgs e);

    /// <summary>
    /// A text the terminal shows on its display. Lines end with "\r\n", e.g. "Indsæt kort\r\n".
    /// </summary>
    public class DisplayTextEventArgs : EventArgs
    {
        public DisplayTextEventArgs(string displayText)
        {
            DisplayText = displayText;
        }

        public string DisplayText { get; private set; }
    }

    /// <summary>
    /// A receipt or report the terminal asks its host to print.
    /// </summary>
    public class PrintTextEventArgs : EventArgs
    {
        public PrintTextEventArgs(string printText)
        {
            PrintText = printText;
        }

        public string PrintText { get; private set; }
    }

    /// <summary>
    /// The terminal went back to local mode. Result: 0 accepted/approved, 1 idle (after Open) or
    /// rejected, 2 nothing to annul, 99 terminal error.
    /// </summary>
    public class LocalModeEventArgs : EventArgs
    {
        public LocalModeEventArgs(int result, string stanAuth, string cardIssuerName)
        {
            Result = result;
            StanAuth = stanAuth;
            CardIssuerName = cardIssuerName;
        }

        public int Result { get; private set; }

        /// <summary>
        /// The 6-digit STAN followed by the 6-digit authorisation code (STAN only when declined,
        /// empty when no card was read).
        /// </summary>
        public string StanAuth { get; private set; }

        public string CardIssuerName { get; private set; }
    }

    public class BaxiErrorEventArgs : EventArgs
    {
        public BaxiErrorEventArgs(int errorCode, string errorString)
        {
            ErrorCode = errorCode;
            ErrorString = errorString;
        }

        public int ErrorCode { get; private set; }

        public string ErrorString { get; private set; }
    }

    public class TLDReceivedArgs : EventArgs
    {
        public TLDReceivedArgs(byte[] tldData)
        {
            TldData = tldData;
        }

        public byte[] TldData { get; private set; }
    }

    public class StdRspReceivedArgs : EventArgs
    {
    }

    public class TerminalReadyEventArgs : EventArgs
    {
    }

    public class JsonReceivedArgs : EventArgs
    {
        public JsonReceivedArgs(string jsonString)
        {
            JsonString = jsonString;
        }

        public string JsonString { get; private set; }
    }

    public class BarcodeReaderEventArgs : EventArgs
    {
        public BarcodeReaderEventArgs(string barcodeText)
        {
            BarcodeText = barcodeText;
        }

        public string BarcodeText { get; private set; }
    }

    public class LastFinancialResultEventArgs : EventArgs
    {
    }

    /// <summary>
    /// A TLD block for the terminal. TldField holds records "tag US length US value RS", where the
    /// tag and length are 4 digits, US is 0x1F and RS is 0x1E.
    /// </summary>
    public class SendTldArgs
    {
        public SendTldArgs()
        {
        }

        public SendTldArgs(string tldType, byte[] tldField)
        {
            TldType = tldType;
            TldField = tldField;
        }

        public string TldType { get; set; }

        public byte[] TldField { get; set; }
    }

    public class AdministrationArgs
    {
        public AdministrationArgs(int admCode, string operID)
        {
            AdmCode = admCode;
            OperID = operID;
        }

        public int AdmCode { get; set; }

        public string OperID { get; set; }
    }

    /// <summary>
    /// Amounts are in the smallest unit (øre). Type 0x30 is a purchase.
    /// </summary>
    public class TransferAmountArgs
    {
        public string OperID { get; set; }
        public byte Type1 { get; set; }
        public int Amount1 { get; set; }
        public byte Type2 { get; set; }
        public int Amount2 { get; set; }
        public byte Type3 { get; set; }
        public int Amount3 { get; set; }
        public string HostData { get; set; }
        public string ArticleDetails { get; set; }
        public string PaymentConditionCode { get; set; }
        public string AuthCode { get; set; }
    }
}
