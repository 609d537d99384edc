/*
 * Reports terminal events by mail through a SOAP web service. A lazily created singleton opens a
 * RecoverServiceMail proxy, points it at the RecoverServiceMail.asmx endpoint under the configured
 * scheme and host, and calls one web method per event. Each call passes the country code, the club
 * ID, the credit card terminal's current error code and action as text, and the configured
 * security token. The canceled-transaction call also passes the authorization text. Each returned
 * EmailInfo is logged with its send flag and address, and exceptions are logged instead of
 * reaching the caller.
 */
using System;
using System.Linq;
using GalneRa.Recover.Classes;
using GalneRa.Recover.Services;

namespace GalneRa.Recover.Services
{
    public class MailService
    {

        private static object lockObject = new object();
        private static MailService instance;

        protected MailService() { }

        public static MailService Instance
        {
            get
            {
                // The lock makes the null check and the creation one step, so threads that ask at
                // the same time share a single instance.
                lock (lockObject)
                {
                    if (instance == null)
                    {
                        instance = new MailService();
                        DebugLog.Log("New instance", "MailService.Instance");
                    }
                    return instance;
                }
            }
        }

        public void SendLockedTerminal()
        {

            // The outer try covers building the proxy and reading the configuration for its URL.
            // The inner one covers the web call and the enumeration of its results.
            try
            {
                using (RecoverServiceMail mailService = new RecoverServiceMail())
                {
                    mailService.Url = RecoverConfig.Instance.GetSchema + "://" + RecoverConfig.Instance.Host + "/web/net40/Recover/RecoverServiceMail.asmx";

                    DebugLog.Log("MailService URL = " + mailService.Url, "MailSeervice.SendLockedTerminal");


                    try
                    {
                        // The error code and action are read at the moment of this call, so the
                        // mail reflects the terminal state at that point.
                        foreach (EmailInfo info in mailService.LockedEmail(RecoverConfig.Instance.CountryISOCode,
                            RecoverConfig.Instance.ClubID,
                            CreditcardTerminalService.Instance.ErrorCode.ToString(),
                            CreditcardTerminalService.Instance.CurrentAction.ToString(),
                            ConfigService.Instance.SecurityToken))
                        {
                            DebugLog.Log("Locked mail sent: " + info.EmailSent.ToString() + " Email: " + info.Email, "MailService.SendLockedTerminal");
                        }
                    }
                    catch (Exception e)
                    {
                        LogHandler.Instance.Log(e, "MailService.SendLockedTerminal");
                    }
                }
            }
            catch (Exception e)
            {
                LogHandler.Instance.Log(e, "MailService.SendLockedTerminal");
            }
        }

        public void SendMailCanceledTransaction(string auth)
        {
            try
            {
                using (RecoverServiceMail mailService = new RecoverServiceMail())
                {
                    mailService.Url = RecoverConfig.Instance.GetSchema + "://" + RecoverConfig.Instance.Host + "/web/net40/Recover/RecoverServiceMail.asmx";
                    DebugLog.Log("MailService URL = " + mailService.Url, "MailSeervice.SendMailCanceledTransaction");

                    // A null or empty auth is logged as the fixed text TOM, while the value passed
                    // to the service below is auth as given.
                    DebugLog.Log("Trying to send mail from canceling transaction. Auth: " + (string.IsNullOrEmpty(auth)?"TOM":auth), "MailService.SendMailCanceledTransaction");

                    try
                    {
                        foreach (EmailInfo info in mailService.CanceledEmail(RecoverConfig.Instance.CountryISOCode,
                            RecoverConfig.Instance.ClubID,
                            CreditcardTerminalService.Instance.ErrorCode.ToString(),
                            auth,
                            CreditcardTerminalService.Instance.CurrentAction.ToString(),
                            ConfigService.Instance.SecurityToken))
                        {
                            DebugLog.Log("Canceled mail sent: " + info.EmailSent.ToString() + " Email: " + info.Email, "MailService.SendMailcanceledTransaction");
                        }
                    }
                    catch (Exception e)
                    {
                        LogHandler.Instance.Log(e, "MailService.SendCanceledTransaction");
                    }
                }
            }
            catch (Exception e)
            {
                LogHandler.Instance.Log(e, "MailService.SendMailCanceledTransaction");
            }
        }
    }
}
