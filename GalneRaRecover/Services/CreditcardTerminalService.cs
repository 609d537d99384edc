/*
 * Wraps the process-wide card terminal from the payment library in a single service that drives
 * payments, cancellations, reconciliations, reports and software downloads, and passes the
 * terminal's callbacks on to the UI as this class's own events. Most requests store a
 * TerminalAction in currentAction before calling the terminal. The local-mode, ready and
 * communication-error handlers switch on that value to decide what an answer means, so it must be
 * set before each call. A payment arms a two-minute timeout. An approved card result is committed
 * through the touch payment service and, if not confirmed at once, its status is polled every
 * three seconds. Opening the terminal also starts a half-hourly timer that runs one reconciliation
 * in the 23:00 hour, followed by a software update.
 */
using System;
using System.IO;
using System.Linq;
using BBS.BAXI;
using System.Threading;
using GalneRa.Recover.Classes;
using System.Timers;
using System.Windows.Forms;

namespace GalneRa.Recover.Services
{
    /// <summary>
    /// Reached only through Instance. The private constructor subscribes to the terminal events,
    /// and instance is never set back to null here, so those subscriptions are made once per
    /// process.
    /// </summary>
    public class CreditcardTerminalService : IDisposable
    {
        /// <summary>
        /// Guards only the creation and null check of instance; no other field in the class is read
        /// or written under it.
        /// </summary>
        private static object lockObject = new object();

        private CreditcardTerminalService()
        {
            // A RetryAttempt of 0 lets the first communication error during a payment trigger one
            // automatic reopen and resend instead of an error report.
            RetryAttempt = 0;
            AutoOpenTerminal = false;
            CreditCardTerminal.Instance.TerminalOnLocalMode += Instance_TerminalOnLocalMode;
            CreditCardTerminal.Instance.TerminalReady += Instance_TerminalReady;
            CreditCardTerminal.Instance.TerminalCommunicationError += Instance_TerminalCommunicationError;
            CreditCardTerminal.Instance.DisplayStatusChanged += Instance_DisplayStatusChanged;
            CreditCardTerminal.Instance.RecieptPrint += Instance_RecieptPrint;

            // 120000 ms is two minutes. The elapsed handler stops the timer, so it fires once per
            // payment even though AutoReset is left at its default.
            paymentTimer = new System.Timers.Timer(120000);
            paymentTimer.Elapsed += paymentTimer_Elapsed;

            counterPullStatus = 0;
            // A 3000 ms poll interval, used only after CommitPayment fails to confirm a payment.
            // Each tick stops the timer, and a tick restarts it only when the status says to keep
            // waiting.
            timerPullStatus = new System.Timers.Timer(3000);
            timerPullStatus.Elapsed += timerPullStatus_Elapsed;
        }

        /// <summary>
        /// Payment timeout: polling and the payment timer are stopped, the terminal is asked to
        /// cancel, and subscribers get a timeout message and a not-approved completion with an
        /// empty receipt.
        /// </summary>
        private void paymentTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            timerPullStatus.Stop();
            StopPaymentTimer();
            CreditCardTerminal.Instance.CancelTransaction();
            TerminalMessage?.Invoke("Betalings timeout");
            TransactionComplete?.Invoke(false, "");
        }

        /// <summary>
        /// Stops the timer only when it is running, so the log line marks real stops and every
        /// handler can call this without checking first.
        /// </summary>
        private void StopPaymentTimer()
        {
            if (paymentTimer.Enabled)
            {
                DebugLog.Log("PaymentTimer stopped!", "CreditcardTerminalService");
                paymentTimer.Stop();
            }
        }

        /// <summary>
        /// Created lazily by Instance; IsStarted reads it without creating it.
        /// </summary>
        private static CreditcardTerminalService instance = null;

        /// <summary>
        /// Lets callers test for the service without constructing it, since construction subscribes
        /// to the terminal events.
        /// </summary>
        public static bool IsStarted()
        {
            lock (lockObject)
            {
                return instance != null;
            }
        }

        public static CreditcardTerminalService Instance
        {
            get
            {
                lock (lockObject)
                {
                    if (instance == null)
                    {
                        instance = new CreditcardTerminalService();
                        DebugLog.Log("New instance", "CreditcardTerminalService.Instance");
                    }
                    return instance;
                }
            }
        }

        /// <summary>
        /// True once any handler is attached. When it is false, the TerminalOpen setter records the
        /// missed change in HasMissedOpenHandlerStatus instead.
        /// </summary>
        public bool IsTerminalOpenStatusInstanciated()
        {
            return OpenStateChanged != null;
        }

        /// <summary>
        /// Written only by FormClosing. When true, a change of TerminalOpen to false does not send
        /// the locked-terminal mail.
        /// </summary>
        private bool ExpectedClosing { get; set; }

        private bool terminalConnected;
        /// <summary>
        /// Set to true after a successful Open in OpenTerminal. No method in this class sets it
        /// back to false.
        /// </summary>
        public bool TerminalConnected
        {
            get { return terminalConnected; }
            private set { terminalConnected = value;  }
        }

        private bool terminalOpen;
        public bool TerminalOpen
        {
            get { return terminalOpen; }
            // Acts only on a real change. A change to false first closes the underlying terminal
            // if it is still open, and every change then raises OpenStateChanged.
            private set
            {
                if (terminalOpen != value)
                {
                    DebugLog.Log("Terminal open status changed: " + value.ToString(), "CreditcardTerminalService.TerminalOpen");
                    terminalOpen = value;

                    if(!terminalOpen && CreditCardTerminal.Instance.IsOpen)
                    {
                        CreditCardTerminal.Instance.Close();
                    }

                    if (OpenStateChanged != null)
                    {
                        OpenStateChanged();
                    }
                    else
                    {
                        // Lets a handler that subscribes later see that it missed an open-state
                        // change.
                        HasMissedOpenHandlerStatus = true;
                        DebugLog.Log("OpenStateChanged is null, it should not be!", "reditcardTerminalService.TerminalOpen");
                    }

                    // The locked-terminal mail goes out only for unexpected closes from 02:00 to
                    // 22:59, because Hour < 23 and Hour > 1 leave hours 2 through 22. For example,
                    // a close at 01:40 (hour 1) sends nothing, while a close at 14:10 sends the
                    // mail. Any exception from sending is swallowed, so the state change still
                    // completes.
                    if (!value)
                    {
                        try
                        {
                            if (DateTime.Now.Hour < 23)
                            {
                                if (DateTime.Now.Hour > 1 && !this.ExpectedClosing)
                                {
                                    MailService.Instance.SendLockedTerminal();
                                }
                            }
                        }
                        catch (Exception) { }
                    }
                }
                
            }
        }

        private bool terminalReady;
        /// <summary>
        /// Set to true only by Instance_TerminalReady, and cleared when a request starts or local
        /// mode is reported. CancelTransaction uses it to decide whether it can annul now or must
        /// wait.
        /// </summary>
        public bool Ready
        {
            get
            {
                return terminalReady;
            }
            private set
            {
                terminalReady = value;
            }
        }

        /// <summary>
        /// Set by CancelTransaction. If the terminal was not ready, it stays true, and the next
        /// ready event calls CancelTransaction again. It is cleared only after the annul has been
        /// sent.
        /// </summary>
        private bool _cancelTransaction;
        public bool CancelLastTransaction
        {
            get
            {
                return _cancelTransaction;
            }
        }
        /// <summary>
        /// Set by the TerminalOpen setter when a change found no OpenStateChanged subscriber.
        /// Nothing in this class clears it.
        /// </summary>
        public bool HasMissedOpenHandlerStatus { get; set; }

        public bool AutoOpenTerminal { get; set; }

        public delegate void LocalModeHandler();
        public event LocalModeHandler LocalMode;

        public delegate void OpenStateChangedHandler();
        public event OpenStateChangedHandler OpenStateChanged;

        public delegate void TerminalMessageHandler(object msg);
        public event TerminalMessageHandler TerminalMessage;

        public delegate void TerminalTransferInitiatedHandler();
        public event TerminalTransferInitiatedHandler TransferInitiated;

        /// <summary>
        /// approved is true only for a confirmed payment. The cancel, timeout, ready and rejection
        /// paths all raise this event with false.
        /// </summary>
        public delegate void TransactionCompleteHandler(bool approved, string receipt);
        public event TransactionCompleteHandler TransactionComplete;

        public delegate void TransactionErrorHandler(bool approved, string receipt, string errorMsg);
        public event TransactionErrorHandler TransactionError;

        public delegate void TransactionInitiatedHandler();
        public event TransactionInitiatedHandler TransactionInitiated;

        public delegate void TransactionCancelHandler();
        public event TransactionCancelHandler TransactionCancel;

        /// <summary>
        /// showButton, startTimer and timer are passed straight to the subscriber. The two calls in
        /// CancelTransaction use (false, false, 0) and (true, true, 20).
        /// </summary>
        public delegate void SetErrorMessageHandler(string message, bool showButton, bool startTimer, int timer);
        public event SetErrorMessageHandler SetErrorMessage;

        /// <summary>
        /// Filled from an approved local-mode result, so the pull-status timer can send the same
        /// browser callback later without the event arguments.
        /// </summary>
        public string StanAuth { get; private set; }
        public int TransactionResult { get; private set; }
        public string CardIssuer { get; private set; }

        /// <summary>
        /// Sets the log path and vendor info, chooses the production or test server from the
        /// configured host, and opens the terminal. A failed Open returns false and leaves all
        /// service state untouched. On success, the service's open flag follows autoOpen rather
        /// than the Open result, an annul is sent if configured, and the reconciliation timer
        /// starts.
        /// </summary>
        public bool OpenTerminal(bool autoOpen)
        {
            this.Ready = false;
            CreditCardTerminal.Instance.setLogPath(Directory.GetCurrentDirectory());
            CreditCardTerminal.Instance.setVendorInfo(RecoverConfig.Instance.MacAddress, RecoverConfig.Instance.ClubID, RecoverConfig.Instance.UpdaterVersion);
            // Only these four host names select the production server; any other configured host
            // selects the test server.
            if (RecoverConfig.Instance.Host == "www.club-portal-dk.example" || RecoverConfig.Instance.Host == "www.club-portal-no.example" || RecoverConfig.Instance.Host == "touch.club-portal-dk.example" || RecoverConfig.Instance.Host == "touch.club-portal-no.example")
            {
                CreditCardTerminal.Instance.useTestServer(false);
            }
            else
            {
                CreditCardTerminal.Instance.useTestServer(true);
            }
            bool result =  CreditCardTerminal.Instance.Open();
            if (!result)
            {
                return result;
            }

            this.TerminalConnected = true;
            TerminalOpen = autoOpen;

            // When configured, the last transaction is annulled right after opening. Its outcome
            // arrives through the local mode or communication error handlers under the
            // Cancellation action, which is set before the request so a quick answer finds it.
            if (RecoverConfig.Instance.CancelLastTransaction)
            {
                currentAction = TerminalAction.Cancellation;
                CreditCardTerminal.Instance.AnnulTransaction();
            }

            // Runs for every successful open through this method, including OpenTerminalManual,
            // which stops the timer again right after.
            StartAutomaticReconciliation();

            return result;
        }

        /// <summary>
        /// Opens without setting the log path, vendor info or server choice, and without annulling
        /// the last transaction. The open flag takes the Open result, and the reconciliation timer
        /// starts even when Open failed.
        /// </summary>
        public bool OpenTerminalAdmin()
        {
            TerminalOpen = CreditCardTerminal.Instance.Open();
            StartAutomaticReconciliation();

            return TerminalOpen;
        }

        /// <summary>
        /// Does a full open with autoOpen false, then forces the flag to false and stops the
        /// reconciliation timer that OpenTerminal started. The result is an open connection with no
        /// nightly reconciliation.
        /// </summary>
        public bool OpenTerminalManual()
        {
            bool result = OpenTerminal(false);
            TerminalOpen = false;
            StopAutomaticReconciliation();
            return result;
        }

        /// <summary>
        /// The terminal is closed first, so the TerminalOpen setter finds it already closed and
        /// only raises OpenStateChanged. Unless ExpectedClosing is set, this close can still send
        /// the locked-terminal mail during the day.
        /// </summary>
        public void CloseTerminal()
        {
            CreditCardTerminal.Instance.Close();
            StopAutomaticReconciliation();
            TerminalOpen = false;
            Ready = false;
        }


        //ENUM
        public enum TerminalAction { None, Transaction, Cancellation, Reconciliation, Opening, ZReport, XReport, LastReciept, SoftwareDownload, ReOpen}


        /// <summary>
        /// Read by the three terminal handlers to route the next answer. The handled branches set
        /// it back to None once an answer is dealt with.
        /// </summary>
        private TerminalAction currentAction;
        private TerminalAction lastAction;
        public TerminalAction CurrentAction { get { return currentAction; } }
        /// <summary>
        /// Marks the terminal busy, sets the Transaction action, and sends the amount. It then
        /// restarts the two-minute timeout and raises TransactionInitiated. The amount is not
        /// stored in Amount, so the automatic retry in AutoOpenConnection sends whatever Amount the
        /// caller set.
        /// </summary>
        public void TransferAmount(int amount)
        {
            this.Ready = false;
            DebugLog.Log("starting transaction", "CreditCardTerminalService.TransferAmount");
            currentAction = TerminalAction.Transaction;

            CreditCardTerminal.Instance.TransferAmount(amount); 
            try
            {
                // Stopping before starting resets the countdown to a full 120 s, even if an
                // earlier payment left the timer running.
                StopPaymentTimer();
                paymentTimer.Start();
                DebugLog.Log("PaymentTimer Started!", "CreditcardTerminalSerivce.TransferAmount");
            }
            catch (Exception ex)
            {
                DebugLog.Log(ex.Message, "CreditcardTerminalService.TransferAmount");
            }
            

            if (TransactionInitiated != null)
            {
                DebugLog.Log("calling transaction initiated handler", "CreditCardTerminalService.TransferAmount");
                TransactionInitiated();
            }
        }

        /// <summary>
        /// Always reports a not-approved completion with an empty receipt first. If the terminal is
        /// ready, it stops the timeout, raises TransactionCancel, annuls with status messages, and
        /// sends the browser to the payment error page. If the terminal is not ready,
        /// _cancelTransaction stays true and Instance_TerminalReady repeats this call once the
        /// terminal reports ready.
        /// </summary>
        public void CancelTransaction()
        {
            _cancelTransaction = true;
            if (TransactionComplete != null)
            {
                TransactionComplete(false, "");
            }

            if (Ready)
            {
                StopPaymentTimer();

                if (TransactionCancel != null)
                {
                    TransactionCancel();
                }

                this.Ready = false;

                
                DebugLog.Log("Canceling transaction!", "CreditcardTerminalService.CancelTransaction");
                // Set before the annul, so the terminal's answer reaches the Cancellation branch
                // of the local-mode or error handler.
                currentAction = TerminalAction.Cancellation;
                // Blocks the calling thread for one second. That thread can be a timer thread or
                // the terminal's ready callback.
                Thread.Sleep(1000);
                SetErrorMessage?.Invoke(TranslateHandler.Instance.Translate("canceling_transaction", "Canceling transaction", "recover_", ""), false, false, 0);
                CreditCardTerminal.Instance.AnnulTransaction();
                SetErrorMessage?.Invoke(TranslateHandler.Instance.Translate("the_transaction_has_been_canceled", "The transaction has been canceled", "recover_", ""), true, true, 20);
                _cancelTransaction = false;

                BrowserService.Instance.setUrl("/touch/booking/payment/error.asp?errorCode=2");
            }
            else
            {
                DebugLog.Log("Terminal is not ready, waiting to cancel last transaction!", "CreditcardTerminalSerrvice.CancelTransaction");
            }
            
        }

        /// <summary>
        /// A manual reconciliation. A local-mode result of 0 or 1 calls Reconciliaticon_Done, whose
        /// delayed update check sees reconciliationDone false outside the nightly run.
        /// </summary>
        public void Reconciliation()
        {
            this.Ready = false;
            currentAction = TerminalAction.Reconciliation;
            CreditCardTerminal.Instance.Reconciliation();
        }

        /// <summary>
        /// The display text is kept in RejectionReason and also forwarded. The last text shown
        /// before a failure can therefore still be read afterwards.
        /// </summary>
        private void Instance_DisplayStatusChanged(string status)
        {
            this.RejectionReason = status;
            if (TerminalMessage != null)
            {
                TerminalMessage(status);
                DebugLog.Log("TerminalMessage is initialized, and has sent message: " + status, "CreditCardTermailSerivce.Instance_DisplayStatusChanged");
            }
            else
            {
                DebugLog.Log("TerminalMessage is null", "CreditCardTermailSerivce.Instance_DisplayStatusChanged");
            }
        }

        /// <summary>
        /// Holds the most recent terminal display text, whatever it said, not only rejection
        /// messages.
        /// </summary>
        public string RejectionReason { get; private set; }

        /// <summary>
        /// The code from the latest communication error; it is not cleared when a later operation
        /// succeeds.
        /// </summary>
        public int ErrorCode { get; private set; }

        /// <summary>
        /// Runs on its own thread, started by the error handler. After a successful reopen it waits
        /// 500 ms and resends Amount through TransferAmount, which sets the Transaction action
        /// again and restarts the timeout. If the reopen fails, the action goes back to
        /// Transaction. RetryAttempt is incremented either way, so the next error in the same
        /// payment takes the normal error path.
        /// </summary>
        private void AutoOpenConnection()
        {
            CreditCardTerminal.Instance.Close();
            if (CreditCardTerminal.Instance.ReOpen())
            {
                Thread.Sleep(500);
                TransferAmount(this.Amount);
            }
            else
            {
                currentAction = TerminalAction.Transaction;
            }
            RetryAttempt += 1;
        }

        /// <summary>
        /// On the first error during a payment with no retry used yet, it switches to ReOpen and
        /// retries on a new thread so this handler returns at once. Otherwise it aborts the payment
        /// through the API, maps the code to a translated message, and reports according to
        /// currentAction. For example, code 2150 falls in 2111–2199 and gives the socket message,
        /// while an unlisted code 1234 gives "Unknown error code: 1234".
        /// </summary>
        private void Instance_TerminalCommunicationError(BaxiErrorEventArgs args)
        {
            StopPaymentTimer();
            if (this.CurrentAction == TerminalAction.Transaction && this.RetryAttempt == 0)
            {
                currentAction = TerminalAction.ReOpen;
                Thread openThread = new Thread(AutoOpenConnection);
                openThread.Start();
            }
            else
            {
                try
                {
                    TouchPaymentService.Instance.AbortPayment(); //Abort using api
                }
                catch (Exception)
                {
                    DebugLog.Log("Error when sending abort to GalneRa", "CreditcardTerminalService.Instance_TerminalCommunicationError");
                }

                DebugLog.Log("Instance_TerminalCommunicationError", "Error from Baxi. ErrorCode: " + args.ErrorCode + " Error msg: " + args.ErrorString + " Terminal action: " + this.currentAction.ToString());
                string errorMessage = "";

                ErrorCode = args.ErrorCode;

                // Codes 2111–2199, 2011, 2012 and 7016 set TerminalOpen to false, which closes the
                // terminal, raises OpenStateChanged and may send the locked-terminal mail. All
                // other codes only produce a message.
                if (args.ErrorCode >= 2111 && args.ErrorCode <= 2199)
                {
                    TerminalOpen = false;
                    errorMessage = TranslateHandler.Instance.Translate("terminal_server_socket_communication_error", "Terminal server socket communication error", "recover_");
                }
                else
                {
                    switch (args.ErrorCode)
                    {
                        case 2011:
                            {
                                TerminalOpen = false;
                                errorMessage = TranslateHandler.Instance.Translate("terminal_socket_sending_communication_error", "Terminal socket sending communication error", "recover_");
                            }
                            break;
                        case 2012:
                            {
                                TerminalOpen = false;
                                errorMessage = TranslateHandler.Instance.Translate("terminal_socket_receiving_communication_error_", "Terminal socket_receiving communication error", "recover_");
                            }
                            break;

                        case 2101:
                            {
                                errorMessage = TranslateHandler.Instance.Translate("communication_error", "Communication error", "recover_");
                            }
                            break;
                        case 2102:
                            {
                                errorMessage = TranslateHandler.Instance.Translate("communication_timeout", "Communication timeout", "recover_");
                            }
                            break;
                        case 2103:
                            {
                                errorMessage = TranslateHandler.Instance.Translate("socket_error", "Socket error", "recover_");
                            }
                            break;
                        case 2104:
                            {
                                errorMessage = TranslateHandler.Instance.Translate("message_length_error", "Message length error", "recover_");
                            }
                            break;
                        case 2105:
                            {
                                errorMessage = TranslateHandler.Instance.Translate("message_communication_failed", "Message communication failed", "recover_");
                            }
                            break;
                        case 2106:
                            {
                                errorMessage = TranslateHandler.Instance.Translate("connection_error", "Connection error", "recover_");
                            }
                            break;
                        case 6006:
                            {
                                errorMessage = TranslateHandler.Instance.Translate("baxi_locked", "Baxi locked", "recover_");
                            }
                            break;
                        case 7001:
                            {
                                errorMessage = TranslateHandler.Instance.Translate("unknown_error", "Unknown error", "recover_");
                            }
                            break;

                        case 7005:
                            {
                                errorMessage = TranslateHandler.Instance.Translate("open_rejected", "Open rejected", "recover_");
                            }
                            break;

                        case 7007:
                            {
                                errorMessage = TranslateHandler.Instance.Translate("obsolete_terminal_version", "Obsolete terminal version", "recover_");
                            }
                            break;
                        case 7008:
                            {
                                errorMessage = TranslateHandler.Instance.Translate("no_host_contact", "No host contact", "recover_");
                            }
                            break;
                        case 7009:
                            {
                                errorMessage = TranslateHandler.Instance.Translate("no_response_from_terminal", "No response from terminal", "recover_");
                            }
                            break;
                        case 7010:
                            {
                                errorMessage = TranslateHandler.Instance.Translate("failed_to_create_log_directory", "Failed to create log directory", "recover_");
                            }
                            break;
                        case 7011:
                            {
                                errorMessage = TranslateHandler.Instance.Translate("open_io_failure", "Open IO failure", "recover_");
                            }
                            break;
                        case 7012:
                            {
                                errorMessage = TranslateHandler.Instance.Translate("unexpected_frame", "Unexpected frame", "recover_");
                            }
                            break;
                        case 7013:
                            {
                                errorMessage = TranslateHandler.Instance.Translate("close_rejected", "Close rejected", "recover_");
                            }
                            break;

                        case 7015:
                            {
                                errorMessage = TranslateHandler.Instance.Translate("unknown_terminal_frame", "Unknown terminal frame", "recover_");
                            }
                            break;
                        case 7016:
                            {
                                TerminalOpen = false;
                                errorMessage = TranslateHandler.Instance.Translate("Terminal_Reboot_detected", "Terminal reboot detected", "recover_");
                            }
                            break;

                        default:
                            {
                                errorMessage = TranslateHandler.Instance.Translate("unknown_error", "Unknown error", "recover_") + " code: " + args.ErrorCode;
                            }
                            break;
                    }
                }

                LogHandler.Instance.Log("TerminalError. ErrorCode: " + args.ErrorCode.ToString() + ", GBErrorMessage: " + errorMessage + ", BaxiErrorMessage: " + args.ErrorString, "Instance_TerminalCommunicationError");

                // Only the Transaction and Cancellation actions are reported further. Errors
                // during any other action, including ReOpen, are logged only and leave
                // currentAction unchanged.
                switch (currentAction)
                {
                    case TerminalAction.Transaction:
                        // The reset to None sits inside this check, so with no TransactionError
                        // subscriber the action stays Transaction.
                        if (TransactionError != null)
                        {
                            try
                            {
                                TransactionError(true, string.IsNullOrEmpty(this.Reciept) ? "" : Reciept, errorMessage);
                            }
                            catch (Exception ex)
                            {
                                LogHandler.Instance.Log(ex, "CreditcardTerminalService.Instance_TerminalCommunicationError");
                            }
                            finally
                            {
                                currentAction = TerminalAction.None;
                            }
                        }
                        break;
                    case TerminalAction.Cancellation:
                        try
                        {
                            // Passes true here, while the local-mode handler passes false after an
                            // annul that succeeded.
                            ConfigService.Instance.CancelTransaction(true);
                        }
                        catch (Exception ex)
                        {
                            LogHandler.Instance.Log(ex, "CreditcardTerminalService.Instance_TerminalCommunicationError");
                        }
                        finally
                        {
                            currentAction = TerminalAction.None;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Stops the timeout and marks the terminal ready. Only when TransactionComplete has
        /// subscribers does it report a not-approved completion with the stored receipt and run a
        /// deferred cancel. Exceptions are logged, so the ready state is kept even if a subscriber
        /// throws.
        /// </summary>
        private void Instance_TerminalReady()
        {
            try
            {
                StopPaymentTimer();
                this.Ready = true;
                if (TransactionComplete != null)
                {
                    TransactionComplete(false, this.Reciept);
                    if (_cancelTransaction == true)
                    {
                        CancelTransaction();
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLog.Log(ex.Message, "CreditcardterminalService.Instance_TerminalReady");
            }
            
            DebugLog.Log("Terminal ready event!!", "CreditcardTerminalService.Instance_TerminalReady");
        }

        /// <summary>
        /// Time of the latest local-mode report; it stays DateTime.MinValue until the first one
        /// arrives.
        /// </summary>
        DateTime OnLocalCalltime = DateTime.MinValue;

        /// <summary>
        /// Handles the terminal's end-of-operation report. It always stops the timeout and clears
        /// Ready, then branches on the action that was in progress.
        /// </summary>
        private void Instance_TerminalOnLocalMode(LocalModeEventArgs args)
        {
            StopPaymentTimer();
            this.Ready = false;
            OnLocalCalltime = DateTime.Now;

            DebugLog.Log("Current action: " + this.CurrentAction.ToString() + " - Result: " + args.Result.ToString(), "CreditcardTerminalService.Instance_TerminalOnLocalMode");
            switch (currentAction)
            {
                case TerminalAction.Transaction:
                    if (TransactionComplete != null)
                    {
                        // Result 0 is treated as a card approval. The values are saved, the retry
                        // count is reset, and the payment is committed. If CommitPayment throws,
                        // the exception is only logged and the payment timer is already stopped,
                        // so no completion or timeout follows and the action stays Transaction.
                        if (args.Result == 0)
                        {
                            try
                            {
                                TerminalMessage?.Invoke(TranslateHandler.Instance.Translate("please_wait_while_we_are_attempting_communication_with_galnera", "Please wait, while we are attempting communication with GalneRa", "recover_"));
                                this.TransactionResult = args.Result;
                                this.StanAuth = args.StanAuth;
                                this.CardIssuer = args.CardIssuerName;
                                RetryAttempt = 0;
                                string commitResult = TouchPaymentService.Instance.CommitPayment(args.CardIssuerName, args.StanAuth);
                                DebugLog.Log("Result from CommitPayment: " + commitResult, "Instance_TerminalOnLocalMode");
                                // The reply is compared after ToUpper, so "success" in any letter
                                // case counts. Any other reply starts polling from a count of 0.
                                if (commitResult.ToUpper() == "SUCCESS") //success
                                {
                                    //Run callback directly
                                    BrowserService.Instance.BrowserCallback("DKEXECallback", new object[] {args.Result.ToString(), this.Reciept, args.StanAuth, args.CardIssuerName});
                                    currentAction = TerminalAction.None;
                                    TransactionComplete(true, this.Reciept);
                                }
                                else //start pullstatus
                                {
                                    counterPullStatus = 0;
                                    timerPullStatus.Start();
                                }
                            }
                            catch (Exception ex)
                            {
                                LogHandler.Instance.Log(ex, "CreditcardTerminalService.Instance_TerminalOnLocalMode");
                            }
                        }
                        else
                        {
                            // A nonzero result aborts the payment and reports it to the browser
                            // and subscribers as not approved. If AbortPayment throws, the
                            // callback, the completion and the retry reset are all skipped.
                            try
                            {
                                TouchPaymentService.Instance.AbortPayment();
                                //Run callback directly
                                BrowserService.Instance.BrowserCallback("DKEXECallback", new object[] { args.Result.ToString(), this.Reciept, args.StanAuth, args.CardIssuerName });
                                currentAction = TerminalAction.None;
                                TransactionComplete(false, this.Reciept);
                                RetryAttempt = 0;
                            }
                            catch (Exception ex)
                            {
                                LogHandler.Instance.Log(ex, "CreditcardTerminalService.Instance_TerminalOnLocalMode");    
                            }
                        }
                    }
                    break;
                case TerminalAction.Cancellation:
                    // Results 0 and 2 count as a completed annul. This branch never resets
                    // currentAction, so it stays Cancellation until the next request sets a new
                    // action.
                    if (args.Result == 0 || args.Result == 2)
                    {

                        ConfigService.Instance.CancelTransaction(false);
                        DebugLog.Log("Cancelation DONE! StanAuth: " + args.StanAuth.ToString() + " CardIssuer: " + args.CardIssuerName, "CreditcardTerminalService.Instance_TerminalOnLocalMode");

                        try
                        {
                            MailService.Instance.SendMailCanceledTransaction(args.StanAuth.ToString());
                        }
                        catch (Exception ex)
                        {
                            LogHandler.Instance.Log(ex, "CreditcardTerminalService.Instance_TerminalOnLocalMode");
                        }
                    }
                    break;
                case TerminalAction.Reconciliation:
                    // Results 0 and 1 count as done. Any other result leaves the nightly
                    // ReconciliateTerminal waiting until its five-minute timeout.
                    if (args.Result == 0 || args.Result == 1)
                    {
                        try
                        {
                            DebugLog.Log("Reconciliation done!", "CreditcardTerminalService.Instance_TerminalOnLocalMode");
                            Reconciliaticon_Done();
                        }
                        catch (Exception ex)
                        {
                            LogHandler.Instance.Log(ex.Message, "CreditcardTerminalService.Instance_TerminalOnLocalMode");
                        }
                    }
                    break;
                case TerminalAction.SoftwareDownload:
                    DebugLog.Log("Updated terminal software, in localmode!", "CreditcardTerminalService.Instance_TerminalOnLocalMode");
                    currentAction = TerminalAction.None;
                    break;
                // The report branches print the text last stored by Instance_RecieptPrint, then
                // clear it so it is not printed again with a later receipt.
                case TerminalAction.ZReport:
                    {
                        //print

                        PrintingService.Instance.printCreditcardReciept(this.Reciept);

                        this.Reciept = "";

                        currentAction = TerminalAction.None;
                    }
                    break;
                case TerminalAction.XReport:
                    {
                        //print
                        PrintingService.Instance.printCreditcardReciept(this.Reciept);

                        this.Reciept = "";

                        currentAction = TerminalAction.None;
                    }
                    break;
                case TerminalAction.LastReciept:
                    {
                        //print

                        PrintingService.Instance.printCreditcardReciept(this.Reciept);

                        this.Reciept = "";

                        currentAction = TerminalAction.None;
                    }
                    break;
            }
        }

        /// <summary>
        /// The timer is stopped first, so a slow status call cannot overlap the next tick. Statuses
        /// 3 (keep waiting), 5 (cancel) and 2 (confirmed) are handled; any other status ends
        /// polling with nothing reported. For example, counting from 0, ticks at about 3, 6 and 9 s
        /// query the status, and a tick at 12 s sees a count of 3 and cancels.
        /// </summary>
        private void timerPullStatus_Elapsed(object sender, ElapsedEventArgs e)
        {
            timerPullStatus.Stop();
            if (counterPullStatus < 3)
            {
                int result = TouchPaymentService.Instance.GetPaymentStatus();
                switch (result)
                {
                    case 3:
                        {
                            timerPullStatus.Start();
                        }
                        break;
                    case 5:
                        {
                            // CancelTransaction has already raised TransactionComplete(false, ""),
                            // so subscribers get a second not-approved completion here, this time
                            // with the receipt.
                            CancelTransaction();
                            TransactionComplete?.Invoke(false, this.Reciept);
                        }
                        break;
                    case 2:
                        {
                            BrowserService.Instance.BrowserCallback("DKEXECallback", new object[] { TransactionResult.ToString(), this.Reciept, this.StanAuth, this.CardIssuer});
                            currentAction = TerminalAction.None;
                            TransactionComplete?.Invoke(true, this.Reciept);
                        }
                        break;
                }

            }
            else
            {
                CancelTransaction();
                TransactionComplete?.Invoke(false, this.Reciept);
            }
            counterPullStatus++;
        }

        /// <summary>
        /// The terminal's answer goes to the SoftwareDownload branch of the local-mode handler,
        /// which only logs it and resets the action.
        /// </summary>
        public void UpdateTerminalSoftware()
        {
            DebugLog.Log("Updating terminal software!", "CreditcardTerminalService.UpdateTerminalSoftware");
            currentAction = TerminalAction.SoftwareDownload;
            CreditCardTerminal.Instance.DownloadSoftware();
        }

        /// <summary>
        /// Lets callers clear the action after a payment flow, so a later terminal report is not
        /// read as a transaction result.
        /// </summary>
        public void TransactionFinished()
        {
            DebugLog.Log("Transaction finished", "CreditcardTermialService.TransactionFinished");
            currentAction = TerminalAction.None;
        }


        /// <summary>
        /// Replaced by each receipt event from the terminal. It is cleared by PrintReciept,
        /// ResetReciept and the report branches.
        /// </summary>
        public string Reciept { get; private set; }

        public void ResetReciept()
        {
            DebugLog.Log("Terminal reciept resetting. Reciept resetting: " + this.Reciept, "CreditcardTerminalService.ResetReciept");
            this.Reciept = "";
        }

        /// <summary>
        /// Prints the customer receipt first, then the terminal receipt after a blank line; for
        /// example, "A" and "B" print as "A\n\nB". The terminal receipt is cleared before printing,
        /// so this method prints it at most once.
        /// </summary>
        public void PrintReciept(string customerReciept)
        {
            string print = customerReciept;
            if (!string.IsNullOrEmpty(Reciept))
            {
                print = print + "\n\n" + Reciept;
            }
            Reciept = "";

            PrintingService.Instance.printCreditcardReciept(string.IsNullOrEmpty(print) ? "" : print);
        }

        private void Instance_RecieptPrint(string reciept)
        {
            this.Reciept = reciept;
        }

        public void SetLanguage(string countryISOCode)
        {
            CreditCardTerminal.Instance.SetLangugage(countryISOCode);
        }

        /// <summary>
        /// Application exit, user, task manager and owner closing count as expected. A Windows
        /// shutdown also counts, and it additionally sets AutoInitializeOnce and saves the config.
        /// Any other reason clears the flag, so a later close of the terminal can send the
        /// locked-terminal mail. The method has an effect only once it is attached to a form's
        /// FormClosing event.
        /// </summary>
        public void FormClosing(object sender, FormClosingEventArgs e)
        {
            DebugLog.Log("Setting ExpectedClosing boolean.", "CreditcardTerminalService.FormClosing");
            if (e.CloseReason == CloseReason.ApplicationExitCall || e.CloseReason == CloseReason.UserClosing ||
                e.CloseReason == CloseReason.TaskManagerClosing || e.CloseReason == CloseReason.FormOwnerClosing)
            {
                this.ExpectedClosing = true;
            }
            else if (e.CloseReason == CloseReason.WindowsShutDown)
            {
                DebugLog.Log("Setting autoinit due to windowsshutdown", "CreditCardTerminalService.FormClosing");
                RecoverConfig.Instance.AutoInitializeOnce = true;
                RecoverConfig.Instance.SaveConfig();
                this.ExpectedClosing = true;
            }
            else
            {
                this.ExpectedClosing = false;
            }
            DebugLog.Log("ExpectedClosing set to " + ExpectedClosing.ToString(), "CreditCardTerminalService.FormClosing");
        }

        /// <summary>
        /// Setting TerminalOpen to false closes an open terminal and raises OpenStateChanged before
        /// the terminal's static resources are released. instance is not cleared, so Instance still
        /// returns this object afterwards.
        /// </summary>
        public void Dispose()
        {
            TerminalOpen = false;
            CreditCardTerminal.DisposeStatic();
        }

        /// <summary>
        /// Counts pull-status ticks since polling began, and is set back to 0 each time polling
        /// starts.
        /// </summary>
        private int counterPullStatus;
        public System.Timers.Timer timerPullStatus;

        /// <summary>
        /// The stored receipt is printed by the ZReport branch when the terminal reports local
        /// mode.
        /// </summary>
        public void zreport()
        {
            this.currentAction = TerminalAction.ZReport;
            CreditCardTerminal.Instance.ZReport();
        }

        public void xreport()
        {
            this.currentAction = TerminalAction.XReport;
            CreditCardTerminal.Instance.XReport();
        }

        /// <summary>
        /// The LastReciept branch of the local-mode handler prints the receipt text the terminal
        /// sends back.
        /// </summary>
        public void PrintLastReciept()
        {
            this.currentAction = TerminalAction.LastReciept;
            CreditCardTerminal.Instance.GetLastTransaction();
        }

        private System.Timers.Timer paymentTimer;

        #region automatic reconciliation

        /// <summary>
        /// Replaced on every StartAutomaticReconciliation; StopAutomaticReconciliation only stops
        /// it.
        /// </summary>
        private System.Timers.Timer reconciliationTimer;
        /// <summary>
        /// An AutoResetEvent, so a single Set releases one waiter and then resets.
        /// </summary>
        private AutoResetEvent reconciliationResetEvent = new AutoResetEvent(false);
        /// <summary>
        /// How long the nightly reconciliation waits for the terminal's done report: 5 minutes.
        /// </summary>
        private int reconciliationTimeout = 300000;
        /// <summary>
        /// Kept here so the one-shot update timer is not collected before it fires.
        /// </summary>
        private System.Threading.Timer updateTimer;

        /// <summary>
        /// Set to true after the nightly run and to false by any tick that does not start one. The
        /// delayed update in Reconciliaticon_Done checks it.
        /// </summary>
        private bool reconciliationDone;

        /// <summary>
        /// A value of 0 allows one automatic reopen during a payment. AutoOpenConnection increments
        /// it, and the transaction branches of the local-mode handler reset it to 0.
        /// </summary>
        public int RetryAttempt { get; set; }
        /// <summary>
        /// Read only by the retry in AutoOpenConnection; callers must set it to the amount being
        /// paid.
        /// </summary>
        public int Amount { get; set; }
        public int TerminalId { get; set; }

        private void StartAutomaticReconciliation()
        {
            DebugLog.Log("Automatic reconciliation started", "CreditcardTerminalService.StartAutomaticReconciliation");
            // A timer from an earlier open is released, so only one keeps firing.
            reconciliationTimer?.Dispose();
            reconciliationTimer = new System.Timers.Timer();
            // Ticks every 30 minutes, giving two ticks in the 23:00 hour. For example, a tick at
            // 23:05 runs the reconciliation and sets the flag, 60 s after the done report the
            // update starts, and the 23:35 tick clears the flag.
            reconciliationTimer.Interval = 1800000; //30 minutter
            reconciliationTimer.Elapsed += ReconciliationTimer_Elapsed;
            reconciliationTimer.Start();
        }

        /// <summary>
        /// Only stops the timer; the next start disposes of it and creates a new one.
        /// </summary>
        private void StopAutomaticReconciliation()
        {
            DebugLog.Log("Automatic reconciliation stopped", "CreditcardTerminalService.StopAutomaticReconciliation");

            if (reconciliationTimer != null)
            {
                reconciliationTimer.Stop();
            }
        }

        /// <summary>
        /// Runs on a timer thread. Because of the wait in ReconciliateTerminal, a nightly run can
        /// block this thread for up to five minutes.
        /// </summary>
        private void ReconciliationTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            DebugLog.Log("Hour: " + DateTime.Now.Hour.ToString() + " reconciliationDone: " + reconciliationDone.ToString(), "CreditcardTerminalService.ReconciliationTimer_Elapsed");
            if (DateTime.Now.Hour == 23 && reconciliationDone == false)
            {
                DebugLog.Log("Starting automatic reconciliation", "CreditcardTerminalService.ReconciliationTimer_Elapsed");
                ReconciliateTerminal();
                // Set only after ReconciliateTerminal returns, after the done event or the
                // timeout. The update callback checks this flag 60 seconds later, so only the
                // nightly run leads to a software update.
                reconciliationDone = true;
            }
            else
            {
                reconciliationDone = false;
            }
        }

        private void ReconciliateTerminal()
        {
            // Clears any Set left over from an earlier done report, so the wait below lasts until
            // this run's own report or the timeout.
            reconciliationResetEvent.Reset();

            // The terminal singleton stays locked for the request and the whole wait. Other code
            // locking the same object waits with it, and PulseAll then wakes any thread waiting on
            // it through Monitor.Wait.
            lock (CreditCardTerminal.Instance)
            {
                DebugLog.Log("Terminal action set to Reconcilation", "CreditcardTerminalService.ReconciliateTerminal");
                currentAction = TerminalAction.Reconciliation;
                CreditCardTerminal.Instance.Reconciliation();

                // Released by Reconciliaticon_Done, which runs when the terminal reports local
                // mode during a Reconciliation with result 0 or 1, or after the timeout, so an
                // other result or a silent terminal does not keep this thread and the lock.
                reconciliationResetEvent.WaitOne(reconciliationTimeout);

                DebugLog.Log("Terminal action set to None", "CreditcardTerminalService.ReconciliateTerminal");
                // Set to None whether the wait ended by a done report or by the timeout.
                currentAction = TerminalAction.None;

                System.Threading.Monitor.PulseAll(CreditCardTerminal.Instance);
            }
        }

        /// <summary>
        /// Called from the local-mode handler for both nightly and manual reconciliations. It
        /// releases the waiting thread and schedules a single callback 60 seconds later. A period
        /// of -1 means the callback never repeats. Assigning a new timer replaces the reference to
        /// any earlier one.
        /// </summary>
        private void Reconciliaticon_Done()
        {
            DebugLog.Log("Reconcilation Done event triggered", "CreditcardTerminalService.Reconciliation_Done");

            reconciliationResetEvent.Set();
            currentAction = TerminalAction.None;
            updateTimer = new System.Threading.Timer((object state) =>
            {
                if (reconciliationDone)
                {
                    DebugLog.Log("Starting terminal software update", "CreditvardTerminalService.Reconviliation_Done");
                    UpdateTerminalSoftware();
                }
            },
            null,
            1000 * 60,
            -1);
        }

        #endregion automatic reconciliation
    }
}
