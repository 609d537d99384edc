/*
 * Checks the terminal's receipt printer and prints to it, and also downloads PDF scorecards and
 * prints them on a chosen installed printer. A lazily created singleton checks the printer once on
 * construction, and every 30 seconds on a timer once startPrinterStatusTest has run. Each check
 * reads the printer through WMI and its print queue, maps the result to Status, raises
 * PrinterStatusChanged on a change, and closes the credit card terminal when the status turns
 * Offline. Receipt text is printed only when the status allows it. Scorecards are fetched
 * asynchronously into a temp folder, printed with the Foxit PDF printing library when the download
 * completes, and retried after download errors.
 */
using GalneRa.Recover.Classes;
using System;
using System.ComponentModel;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Net;
using System.Printing;
using System.Threading;
using System.Timers;
using Foxit.PDF.Printing;


namespace GalneRa.Recover.Services
{
    public class PrintingService
    {
        private static object lockObject = new object();
        private static PrintingService instance;
        /// <summary>
        /// Holds the last status stored by GetPrinterStatus under the timer lock. Its default,
        /// Unset, never equals a check result.
        /// </summary>
        private Status CurrentPrinterStatus;

        public delegate void PrinterStatusChangedHandler(Status status);

        public event PrinterStatusChangedHandler PrinterStatusChanged;

        /// <summary>
        /// The interval is 30000 ms, or 30 seconds. The timer does nothing until
        /// startPrinterStatusTest starts it.
        /// </summary>
        private System.Timers.Timer printerTimer = new System.Timers.Timer(30000);


        protected PrintingService()
        {
            // This first check compares against Unset, so it always counts as a change. An Offline
            // result here closes the credit card terminal before any handler can be attached to
            // PrinterStatusChanged.
            this.GetPrinterStatus();
            printerTimer.Elapsed += new ElapsedEventHandler(printerTimer_Elapsed);
        }

        public static PrintingService Instance
        {
            get
            {
                lock (lockObject)
                {
                    if (instance == null)
                    {
                        instance = new PrintingService();
                        DebugLog.Log("New instance", "PrintingService.Instance");
                    }
                    return instance;
                }
            }
        }


        public void printCreditcardReciept(string reciept)
        {
            string printString = RecoverConfig.Instance.MerchantName + "\n"
                + RecoverConfig.Instance.MerchantAddress + "\n"
                + RecoverConfig.Instance.MerchantPostAddress + "\n"
                + TranslateHandler.Instance.Translate("phone", "Phone", "recover_", "") + ": " + RecoverConfig.Instance.MerchantPhoneNo + "\n"
                + TranslateHandler.Instance.Translate("cbr", "CBR", "recover_", "") + ": " + RecoverConfig.Instance.MerchantCVRNo + "\n"
                + "\n"
                + reciept;

            this.print(printString);
        }

        public void print(string print)
        {
            // Each comparison calls GetPrinterStatus again, so one print can run up to three full
            // WMI and queue checks, and each of them can raise PrinterStatusChanged.
            // GetPrinterStatus returns only Online, Online_Paper_Empty or Offline, so in practice
            // only Online lets the text print. Otherwise the text is dropped without any log
            // entry.
            if (GetPrinterStatus() != Status.Offline && GetPrinterStatus() != Status.Online_Paper_Empty && GetPrinterStatus() != Status.Online_Open)
            {
                CreditCardRecieptPrinter.Instance.printString(RecoverConfig.Instance.TerminalPrinter, print + "\n\n");
            }
        }




        /// <summary>
        /// Sends CheckPrintStatusCallBack with code 1 for Online and 2 for Online_Paper_Empty. Any
        /// other status, and any exception, gives code 3.
        /// </summary>
        public void PrinterStatusBrowser()
        {
            try
            {
                var status = GetPrinterStatus();

                if (status == Status.Online)
                {
                    BrowserService.Instance.BrowserCallback("CheckPrintStatusCallBack", "1");
                }
                else if (status == Status.Online_Paper_Empty)
                {
                    BrowserService.Instance.BrowserCallback("CheckPrintStatusCallBack", "2");
                }
                else
                {
                    BrowserService.Instance.BrowserCallback("CheckPrintStatusCallBack", "3");

                }
            }
            catch (Exception e)
            {
                DebugLog.Log(e.ToString(), "PrintingService.PrinterStatusBrowser");
                BrowserService.Instance.BrowserCallback("CheckPrintStatusCallBack", "3");
            }
        }

        /// <summary>
        /// Of these values, GetPrinterStatus produces only Online, Online_Paper_Empty and Offline.
        /// An open door is reported as Offline, not Online_Open.
        /// </summary>
        public enum Status
        {
            Unset = 0,
            Online = 1,
            Online_Paper_Near_Empty = 2,
            Online_Paper_Empty = 3,
            Online_Open = 4,
            Online_Paper_Problem = 5,
            Offline = 9
        }


        /// <summary>
        /// pTimer is true only for timer calls. The timer is stopped during the check and restarted
        /// after it, so a slow WMI or queue query cannot overlap a second timed check. The result
        /// defaults to Offline, which is kept when no printer of that name is found or the query
        /// throws.
        /// </summary>
        public Status GetPrinterStatus(bool pTimer = false)
        {


            if (pTimer)
            {
                printerTimer.Stop();
            }
            Status result = Status.Offline;
            try
            {
                using (System.Management.ManagementObjectSearcher searcher = new System.Management.ManagementObjectSearcher("SELECT * FROM Win32_Printer"))
                using (System.Management.ManagementObjectCollection printers = searcher.Get())
                {

                    foreach (var printer in printers)
                    {

                        // The WMI printer is matched by ConfigService's GetTerminalPrinter, while
                        // the queue lookup below uses RecoverConfig's TerminalPrinter instead.
                        // WorkOffline is compared as lower-cased text, so True and true both mean
                        // offline.
                        if (printer["Name"].ToString().Equals(ConfigService.Instance.GetTerminalPrinter))
                        {

                            if (printer["WorkOffline"].ToString().ToLower().Equals("true"))
                            {
                                DebugLog.Log(string.Format("Printer name: {0} | Printer offline", ConfigService.Instance.GetTerminalPrinter), "PrintingService.GetPrinterStatus()");

                                result = Status.Offline;
                            }
                            else
                            {
                                DebugLog.Log(string.Format("Printer name: {0} | Printer online", ConfigService.Instance.GetTerminalPrinter), "PrintingService.GetPrinterStatus()");

                                using (PrintServer server = new PrintServer())
                                {
                                    // Local and connected queues are searched by exact name.
                                    // SingleOrDefault throws if more than one queue has that name,
                                    // and the catch below then leaves the result Offline.
                                    var queue = server.GetPrintQueues(new[] { EnumeratedPrintQueueTypes.Local, EnumeratedPrintQueueTypes.Connections })
                                                               .Where(w => w.Name == RecoverConfig.Instance.TerminalPrinter)
                                                               .SingleOrDefault();


                                    // Cases match exact values only. QueueStatus is a flags
                                    // enumeration, so a queue reporting PaperOut together with
                                    // another flag matches no case and ends in default as Online.
                                    switch (queue.QueueStatus)
                                    {
                                        case PrintQueueStatus.DoorOpen:
                                            result = Status.Offline;
                                            break;

                                        case PrintQueueStatus.Error:
                                        case PrintQueueStatus.Offline:
                                        case PrintQueueStatus.NotAvailable:
                                        case PrintQueueStatus.UserIntervention:
                                        case PrintQueueStatus.OutOfMemory:
                                            result = Status.Offline;
                                            break;

                                        case PrintQueueStatus.PaperOut:
                                        case PrintQueueStatus.PaperProblem:
                                            result = Status.Online_Paper_Empty;
                                            break;

                                        // None, and any other single state such as Printing, Busy
                                        // or TonerLow, counts as Online.
                                        default:
                                            result = Status.Online;
                                            break;
                                    }
                                    DebugLog.Log(string.Format("Printer queue name: {0} | Printer queue Status: {1} | GbPrinterStatus: {2}", queue.Name, queue.QueueStatus, result), "PrintingService.GetPrinterStatus()");
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // The exception is written to both logs and the result stays Offline. The change
                // handling below therefore treats a failed check like a printer that has gone
                // offline.
                DebugLog.Log("Exception: " + e.ToString(), "PrintingService.GetPrinterStatus");
                LogHandler.Instance.Log(e.ToString(), "PrintingService.GetPrinterStatus");
            }

            // Handlers run and the terminal closes only when the status changes. A printer that
            // stays Offline closes the terminal once, not on every poll. For polls, the handlers
            // run on a timer thread-pool thread. The status is compared and stored under one lock,
            // so two checks at once report a change once.
            bool changed;
            lock (printerTimer)
            {
                changed = CurrentPrinterStatus != result;
                CurrentPrinterStatus = result;
            }
            if (changed)
            {
                if (PrinterStatusChanged != null)
                {
                    PrinterStatusChanged(result);
                }

                if (result == Status.Offline)
                {
                    CreditcardTerminalService.Instance.CloseTerminal();
                }
            }

            // The timer restarts only after the change handlers and CloseTerminal have run, so the
            // next tick comes 30 seconds after this check ends.
            if (pTimer)
            {
                printerTimer.Start();
            }

            return result;
        }

        private void printerTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            GetPrinterStatus(true);
        }

        public void startPrinterStatusTest()
        {
            printerTimer.Start();
            DebugLog.Log("Print timer started", "PrintingService.startPrinterStatusTest");
        }


        /// <summary>
        /// The WebClient raises DownloadFileCompleted once the file is written. printSet is passed
        /// as user state, so the completion handler gets the same settings object back, including
        /// its retry count.
        /// </summary>
        private void DownloadAndPrintScorecard(GBPrintSettings printSet)
        {
            try
            {


                using (WebClient client = new WebClient())
                {
                    Uri url = new Uri(printSet.url);
                    string tempPath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "temp");

                    if (!Directory.Exists(tempPath))
                    {
                        Directory.CreateDirectory(tempPath);
                    }
                    // A retry reuses the same filePath, so a file left by an earlier attempt is
                    // removed before the download writes it again.
                    if (File.Exists(printSet.filePath))
                    {
                        File.Delete(printSet.filePath);
                    }
                    client.DownloadFileCompleted += WebClientDownloadCompleted;

                    PrintLog.Log("Starting async download of: " + printSet.filePath + " RetryCount: " + printSet.retryCount, "PrintingService.DownloadAndPrintScorecard");
                    client.DownloadFileAsync(url, printSet.filePath, printSet);
                }

            }
            catch (Exception e)
            {
                LogHandler.Instance.Log(e, "PrintingService.DownloadAndPrintScorecard");
            }
        }

        private void WebClientDownloadCompleted(object sender, AsyncCompletedEventArgs args)
        {
            GBPrintSettings printSet = (GBPrintSettings)args.UserState;
            // Printing is tried only for a download that completed without being cancelled. A
            // failure while printing is logged but does not lead to a retry, because the retry
            // test below looks only at the download error.
            if (!args.Cancelled && args.Error == null)
            {
                PrintLog.Log("Finished async download of: " + printSet.filePath + " RetryCount: " + printSet.retryCount, "PrintingService.WebClientDownloadCompleted");
                try
                {


                    Foxit.PDF.Printing.PrintJob.AddLicense("FOXIT_LICENSE_KEY_PLACEHOLDER");

                    Foxit.PDF.Printing.PrintJob printJob = new Foxit.PDF.Printing.PrintJob(printSet.printer, printSet.filePath);
                    printJob.PrintOptions.Copies = printSet.Copies;
                    printJob.PrintOptions.Scaling = new Foxit.PDF.Printing.PercentagePageScaling(1.0f);

                    // The job prints at 100 percent scaling and in black and white. It prints
                    // portrait only for the exact upper-case text PORTRAIT; any other value,
                    // including portrait in lower case, gives landscape.
                    if (printSet.orientation == "PORTRAIT")
                    {
                        printJob.PrintOptions.Orientation.Type = Foxit.PDF.Printing.OrientationType.Portrait;
                    }
                    else
                    {
                        printJob.PrintOptions.Orientation.Type = Foxit.PDF.Printing.OrientationType.Landscape;
                    }
                    printJob.PrintOptions.Color = false;
                    printJob.Print();
                    PrintLog.Log("Done printing: " + printSet.filePath + " RetryCount: " + printSet.retryCount, "PrintingService.WebClientDownloadCompleted");
                }
                catch (Exception e)
                {
                    PrintLog.Log("Error printing: " + printSet.filePath + " RetryCount: " + printSet.retryCount, "PrintingService.WebClientDownloadCompleted");
                    PrintLog.Log("Error message: " + e.ToString(), "PrintingService.WebClientDownloadCompleted");
                    LogHandler.Instance.Log(e, "PrintService.WebClientDownloadCompleted");
                }
            }
            else
            {
                PrintLog.Log("Error async download of: " + printSet.filePath + " RetryCount: " + printSet.retryCount, "PrintingService.WebClientDownloadCompleted");
                if (args.Error != null)
                {
                    PrintLog.Log("Error message: " + args.Error.ToString(), "PrintingService.WebClientDownloadCompleted");
                }
                if (args.Cancelled)
                {
                    PrintLog.Log("Error download cancelled", "PrintingService.WebClientDownloadCompleted");
                }
            }
            // A download error triggers a retry after a 3-second pause, but a cancelled download
            // with no error does not. A retry runs while retryCount is 0, 1 or 2, and the count is
            // raised each time. One URL therefore gets at most four download attempts: the count
            // goes 0 to 1, 1 to 2, 2 to 3, and at 3 the test fails.
            if (args.Error != null && printSet.retryCount <= 2)
            {
                // The pause blocks the thread running this completion handler for 3 seconds.
                Thread.Sleep(3000);
                printSet.retryCount++;
                this.DownloadAndPrintScorecard(printSet);
            }
        }

        /// <summary>
        /// Deletes PDFs in the temp folder whose last write is more than an hour old. A file
        /// written 90 minutes ago gives 1.5 hours and is deleted; one written exactly 60 minutes
        /// ago is kept. An error on one file is ignored, so the remaining files are still checked.
        /// </summary>
        private void cleanupPdf()
        {
            DateTime now = DateTime.Now;
            string tempPath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "temp");
            if (Directory.Exists(tempPath))
            {
                foreach (string file in Directory.GetFiles(tempPath, "*.pdf"))
                {
                    try
                    {
                        FileInfo info = new FileInfo(file);
                        if ((now - info.LastWriteTime).TotalHours > 1)
                        {
                            File.Delete(file);
                        }
                    }
                    catch (Exception) { }
                }
            }
        }


        /// <summary>
        /// url is a semicolon-separated list, and printers is a list separated by @|@|; empty
        /// entries are dropped from both. The first listed printer that is installed wins: for
        /// "A@|@|B" with only B installed, B is used for every URL. Each URL gets its own
        /// GUID-named PDF path in the temp folder and its download starts at once.
        /// </summary>
        public void StartDownLoadAndPdfPrint(string url, string printers, int copies, string orientation)
        {

            try
            {
                string[] printerSeparator = new string[] { "@|@|" };
                string[] urlSeparator = new string[] { ";" };
                string[] urlList = url.Split(urlSeparator, StringSplitOptions.RemoveEmptyEntries);

                string[] printerList = printers.Split(printerSeparator, StringSplitOptions.RemoveEmptyEntries);

                string matchingPrinter = "";

                foreach (string printer in printerList)
                {
                    foreach (string installedPrinter in System.Drawing.Printing.PrinterSettings.InstalledPrinters)
                    {
                        if (printer == installedPrinter)
                        {
                            matchingPrinter = installedPrinter;
                            break;
                        }
                    }
                    if (matchingPrinter != "")
                    {
                        break;
                    }
                }

                // With no matching printer, the browser gets RaisePrinterError with a translated
                // message, and nothing is downloaded.
                if (matchingPrinter == "")
                {
                    PrintLog.Log("No printer found", "PrintingService.StartDownLoadAndPdfPrint");
                    string msg = TranslateHandler.Instance.Translate("No_matching_printer_found", "No matching printer found", "recover_", "");
                    BrowserService.Instance.BrowserCallback("RaisePrinterError", msg);
                }
                else
                {
                    PrintLog.Log("Printer found", "PrintingService.StartDownLoadAndPdfPrint");

                    foreach (string currentUrl in urlList)
                    {

                        GBPrintSettings printSet = new GBPrintSettings();
                        printSet.url = currentUrl;
                        printSet.filePath = System.IO.Path.Combine(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "temp"), Guid.NewGuid().ToString() + ".pdf");
                        printSet.retryCount = 0;
                        printSet.printer = matchingPrinter;
                        printSet.Copies = copies;
                        printSet.orientation = orientation;
                        this.DownloadAndPrintScorecard(printSet);
                    }
                }
                // This runs whether or not a printer matched, right after the downloads have
                // started. The files they write are new, so the one-hour age limit leaves them
                // alone.
                cleanupPdf();
            }
            catch (Exception e)
            {
                LogHandler.Instance.Log(e, "PrintingService.StartDownLoadAndPdfPrint");
            }
        }
    }
}
