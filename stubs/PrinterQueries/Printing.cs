// STAND-IN: not the real System.Printing. PrintServer lists the CUPS queues (see CupsQueues.cs);
// each PrintQueue carries its name and a QueueStatus read from the queue's state and state
// reasons at the time of listing.
using System;
using System.Collections.Generic;
using PrinterQueries;

namespace System.Printing
{
    public enum EnumeratedPrintQueueTypes
    {
        Local,
        Connections
    }

    /// <summary>
    /// The queue states the kiosk tells apart. The stand-in reports one value per queue.
    /// </summary>
    public enum PrintQueueStatus
    {
        None,
        Error,
        Offline,
        NotAvailable,
        UserIntervention,
        OutOfMemory,
        PaperOut,
        PaperProblem,
        DoorOpen
    }

    public class PrintServer : IDisposable
    {
        public PrintServer()
        {
        }

        /// <summary>
        /// Every CUPS queue belongs to this host's scheduler, so asking for Local or Connections
        /// (or both) lists each CUPS queue once.
        /// </summary>
        public IEnumerable<PrintQueue> GetPrintQueues(EnumeratedPrintQueueTypes[] enumerationFlag)
        {
            if (enumerationFlag == null)
            {
                throw new ArgumentNullException("enumerationFlag");
            }

            List<PrintQueue> queues = new List<PrintQueue>();
            foreach (CupsQueue queue in CupsQueues.List())
            {
                queues.Add(new PrintQueue(queue.Name, StatusOf(queue)));
            }
            return queues;
        }

        /// <summary>
        /// A stopped queue or the offline reason gives Offline; otherwise door-open gives
        /// DoorOpen, media-empty or media-needed PaperOut, media-jam PaperProblem, and anything
        /// else None.
        /// </summary>
        private static PrintQueueStatus StatusOf(CupsQueue queue)
        {
            if (!queue.Enabled || queue.Reasons.Contains("offline"))
            {
                return PrintQueueStatus.Offline;
            }
            if (queue.Reasons.Contains("door-open"))
            {
                return PrintQueueStatus.DoorOpen;
            }
            if (queue.Reasons.Contains("media-empty") || queue.Reasons.Contains("media-needed"))
            {
                return PrintQueueStatus.PaperOut;
            }
            if (queue.Reasons.Contains("media-jam"))
            {
                return PrintQueueStatus.PaperProblem;
            }
            return PrintQueueStatus.None;
        }

        public void Dispose()
        {
        }
    }

    public class PrintQueue
    {
        internal PrintQueue(string name, PrintQueueStatus queueStatus)
        {
            Name = name;
            QueueStatus = queueStatus;
        }

        public string Name { get; private set; }

        public PrintQueueStatus QueueStatus { get; private set; }
    }
}
