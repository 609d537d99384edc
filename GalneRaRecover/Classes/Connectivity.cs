/*
 * Checks step by step why the kiosk browser may have lost its page and drives the recovery form to
 * match. DoCheck runs the checks in order: whether the browser is still on the configured host,
 * then whether the GalneRa test page answers, then whether google.com answers a ping. Each step
 * posts a translated status message to the form, and a one-second pause keeps the message
 * readable. The outcome either refreshes the browser, sends it back to the front page, or starts
 * the form's countdown for another attempt. A single shared instance is exposed through Instance.
 */
using System;
using System.Net.NetworkInformation;
using System.Net;
using System.Threading;
using Microsoft.Web.WebView2.WinForms;
using System.Net.Sockets;


namespace GalneRa.Recover.Classes
{
    public class Connectivity
	{
        /// <summary>
        /// Lazy&lt;T&gt; with its default mode builds the instance once, even when several threads
        /// read Instance at the same time.
        /// </summary>
        private static readonly Lazy<Connectivity> lazyInstance = new Lazy<Connectivity>(() => new Connectivity());
        public static Connectivity Instance { get { return lazyInstance.Value; } }

        /// <summary>
        /// Pings google.com with a 32-byte payload and a 3-second timeout. It returns true only on
        /// IPStatus.Success, so a timed-out or unreachable reply gives false. Any exception is
        /// logged and also gives false.
        /// </summary>
        private bool CheckForInternetConnection()
        {
            try
            {
                using (Ping myPing = new Ping())
                {
                    string host = "google.com";
                    byte[] buffer = new byte[32];
                    int timeout = 3000;
                    PingOptions pingOptions = new PingOptions();
                    PingReply reply = myPing.Send(host, timeout, buffer, pingOptions);
                    if (reply.Status == IPStatus.Success)
                    {
                        return true;
                    }
                }
            }
            catch (Exception e)
            {
                LogHandler.Instance.Log(e, "Connectivity.CheckForInternetConnection");
            }

            return false;
        }

        /// <summary>
        /// Returns true only when the test page answers with HTTP 200 within 3 seconds. GetResponse
        /// throws for error statuses and timeouts, and the catch turns those into false without
        /// logging.
        /// </summary>
        private bool CheckGBConnection()
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(RecoverConfig.Instance.GetSchema + "://" + RecoverConfig.Instance.Host + "/touch/testConnection.asp");
                request.Timeout = 3000;
                request.Method = "GET";
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    return (response.StatusCode == HttpStatusCode.OK);
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Compares the host part of the browser's current Uri with the configured host by exact
        /// string equality, so the configured value must match the form the Uri reports.
        /// </summary>
        private bool CorrectHost(WebView2 browser)
        {
            if (browser.Source.Host == RecoverConfig.Instance.Host)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Blocks the calling thread for about three to four seconds in total because of the
        /// Thread.Sleep pauses between messages.
        /// </summary>
        public void DoCheck(Recover_form main, WebView2 browser)
        {
            main.setStatusMessage(Classes.TranslateHandler.Instance.Translate("checking_host", "Checking host", "recover_", ""));
            Thread.Sleep(1000);
            if (Connectivity.Instance.CorrectHost(browser))
            {
                main.setStatusMessage(Classes.TranslateHandler.Instance.Translate("host_is_correct", "Host is correct", "recover_", ""));
                Thread.Sleep(1000);
                main.setStatusMessage(Classes.TranslateHandler.Instance.Translate("checking_galnera_server", "Checking GalneRa server", "recover_", "") + "...");
                // The internet ping runs only after the server check has failed, so it serves just
                // to choose which failure message is shown.
                if (this.CheckGBConnection())
                {
                    main.setStatusMessage(Classes.TranslateHandler.Instance.Translate("galnera_responding_refreshing_page", "GalneRa responding, refreshing page...", "recover_", ""));
                    Thread.Sleep(1000);

                    // The browser is shown again before the refresh is requested.
                    main.ShowBrowser();
                    Services.BrowserService.Instance.refresh();
                }
                else
                {
                    main.setStatusMessage(Classes.TranslateHandler.Instance.Translate("galnera_not_responding_trying_to_ping_google_com", "GalneRa not responding, trying to ping google.com", "recover_", ""));
                    Thread.Sleep(1000);

                    if (Connectivity.Instance.CheckForInternetConnection())
                    {
                        main.setStatusMessage(Classes.TranslateHandler.Instance.Translate("internet_connection_is_up_but_galnera_is_not_responding", "Internet connection is up, but GalneRa is not responding", "recover_", "") + "...");
                        // Both failure branches start the same countdown and differ only in their
                        // message.
                        main.StartCountDownTimer();
                    }
                    else
                    {
                        // The retry interval in this message is the literal "20" put in place of
                        // %seconds%, not a value read from the timer.
                        main.setStatusMessage(Classes.TranslateHandler.Instance.Translate("internet_connection_down_retrying_in_xx_seconds", "Internet connection down, retrying in %seconds% seconds", "recover_", "").Replace("%seconds%", "20"));
                        main.StartCountDownTimer();
                    }
                }
            }
            else
            {
                main.setStatusMessage(Classes.TranslateHandler.Instance.Translate("we_seem_to_have_left_the_correct_host_reloading_frontpage", "We seem to have left the correct host, reloading frontpage", "recover_", "") + "...");
                Thread.Sleep(1000);
                // Leaving the host skips the server and internet checks and reloads the start page
                // with the configured club ID and country code as query values.
                Services.BrowserService.Instance.setUrl("/touch/initTouch.asp?club_id=" + RecoverConfig.Instance.ClubID.ToString() + "&samewindow=1&country=" + RecoverConfig.Instance.CountryISOCode);
            }
        }
    }
}
