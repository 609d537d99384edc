/*
 * Wraps a TouchPayment client in a lazily created, process-wide single instance whose endpoint
 * comes from RecoverConfig. Callers set TouchPaymentGuid first, then call the start, status,
 * commit or abort methods. Each of these forwards that Guid and the fixed tokenGuid to the
 * matching TouchPayment call and returns its result unchanged.
 */
using GalneRa.Recover.Classes;
using GalneRa.Recover.Payment;
using System;

namespace GalneRa.Recover.Services
{
    class TouchPaymentService : IDisposable
    {
        private static TouchPaymentService instance;
        private static Object lockObject = new Object();

        private TouchPayment touchPayment;
        /// <summary>
        /// Never reassigned here, so every call sends the same token.
        /// </summary>
        private Guid tokenGuid = new Guid("00000000-0000-0000-0000-000000000000");

        private TouchPaymentService()
        {
            touchPayment = new TouchPayment();
            string host = RecoverConfig.Instance.Host;
            // A null or empty configured host falls back to a built-in default, so the URL is
            // always formed.
            if (string.IsNullOrEmpty(host))
            {
                host = "www.teetime-booking.example";
            }

            touchPayment.Url = RecoverConfig.Instance.GetSchema + "://" + host + "/web/net40/Booking/TouchPayment.asmx";
            DebugLog.Log("TouchPaymentService instantiated! URL: " + touchPayment.Url, "TouchPaymentService.TouchPaymentService()");
        }

        public static TouchPaymentService Instance
        {
            get
            {
                // The lock makes the null check and creation atomic, so concurrent first callers
                // share one instance and the constructor runs once.
                lock (lockObject)
                {
                    if (instance == null)
                    {
                        instance = new TouchPaymentService();
                        DebugLog.Log("New instance", "TouchPaymentService.Instance");
                    }
                    return instance;
                }
            }
        }

        public Guid TouchPaymentGuid { get; set; }


        public int StartPayment()
        {
            try
            {
                return touchPayment.StartPayment(tokenGuid, TouchPaymentGuid);
            }
            catch (Exception ex)
            {
                // Failures are logged before being rethrown to the caller.
                DebugLog.Log(ex.ToString(), "StartPayment");
                throw ex;
            }
        }

        public void AbortPayment()
        {
            touchPayment.AbortPayment(tokenGuid, TouchPaymentGuid);
        }

        public string CommitPayment(string cardType, string refNumber)
        {
            return touchPayment.CommitPayment(tokenGuid, TouchPaymentGuid, cardType, refNumber);
        }

        public int GetPaymentStatus()
        {
            return touchPayment.CheckPaymentStatus(tokenGuid, TouchPaymentGuid);
        }

        public void Dispose()
        {
        }
    }
}
