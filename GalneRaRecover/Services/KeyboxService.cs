/*
 * Drives a key box unit through KeyboxConnector and keeps its jobs in step with a web service,
 * using three timers that Start sets running. Every 2.5 seconds FetchQueue posts the cached lock
 * and used state and adds new open-box jobs to OpenBoxQueue. Every 250 ms SendCommand steps a
 * state machine held in CurrentAssignmet. It reopens a closed connection or polls one cluster per
 * tick in turn. For the job at the head of the queue it polls that job's cluster, so that
 * StatusCallback then opens the box. Opened jobs move to BoxQueueCompleted, which
 * UploadCompletedQueue reports one per 100 ms tick.
 */
using GalneRa.Recover.Classes;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Timers;

namespace GalneRa.Recover.Services
{
    public class KeyboxService : IDisposable
    {
        //The different statuses availible.
        public enum Assignment
        {
            /// <summary>
            /// The values are powers of two, but CurrentAssignmet always holds exactly one of them
            /// and is compared with ==, never combined as flags.
            /// </summary>
            Idle = 1, Working = 2, GettingStatus = 4, OpeningBox = 8,
            ResettingCommunication = 16, OpeningCommunication = 32, Closed = 64, Busy = 128
        }
        /// <summary>
        /// Return codes shared with KeyboxConnector. Codes 1 to 4 each make GetStatus and
        /// StatusCallback mark the connection Closed, which the next SendCommand tick reopens.
        /// </summary>
        public const int KeyboxStatus_Success = 0;
        public const int KeyboxStatus_CommunicationError = 1;
        public const int KeyboxStatus_CommunicationTimeout = 2;
        /// <summary>
        /// KeyboxConnector returns this code when it is not connected.
        /// </summary>
        public const int KeyboxStatus_CommunicationClosed = 3;
        public const int KeyboxStatus_UnabletoSendRequest = 4;
        /// <summary>
        /// Values of KeyboxConfig.CommunicationType. The constructor uses it to choose between the
        /// IP address and port and the serial port number.
        /// </summary>
        public const int Keybox_CommunicationSerial = 0;
        public const int Keybox_CommunicationIP = 1;

        public delegate void InvokeGetStatus(short iLockAdr);//inform other thread that "iReturn" gotten.
        public delegate void InvokeOpenConnection();
        public delegate void InvokeOpenBox(short iLockAdr);
        public delegate void InvokeCloseConnection();
        public delegate void InvokeStatusCallback(int iRet, int iController, int ALockStatus, int AUsedStatus);

        private static KeyboxService instance;
        private static object lockObject = new object();

        /// <summary>
        /// Starts Closed. SendCommand turns Closed into OpeningCommunication and calls
        /// OpenConnection, so ticks open the connection before any polling.
        /// </summary>
        private int CurrentAssignmet = (int)Assignment.Closed;          //current operation
        private int commType;                                           //com type, COM or Network

        //If Network connection
        private string ipAddress;                                       //Flexbox server ipaddress
        private int port;                                               //Flexbox server port

        private Guid Keybox_GUID;                                       //The current machine GUID
        /// <summary>
        /// Number of 8-box clusters. It sizes the state lists at 8 entries per cluster and bounds
        /// both BoxNumberToController and SwitchBoxCluster.
        /// </summary>
        private int ConnectedBoxeClusters;                              //How many clusters the unit has (given by machine)
        /// <summary>
        /// One-based cluster to poll next. SendCommand passes CurrentBoxCluster - 1 because the
        /// connector takes a zero-based cluster index.
        /// </summary>
        private int CurrentBoxCluster;                                  //Whichc cluster to start with
        /// <summary>
        /// Milliseconds computed from DateTime ticks and set by RecordSuccessCall. SendCommand
        /// resets the connection once this is more than 5000 ms old.
        /// </summary>
        private long LastSuccessCall;                                   //Last time the Flexbox has responded sucessfully
        /// <summary>
        /// Time the last status was stored, sent with each FetchQueue post. It stays
        /// DateTime.MinValue until SetStatusResult first runs.
        /// </summary>
        private DateTime StatusResponse;                                //Last time status was requested
        /// <summary>
        /// Set true by a successful status reply. Set false when OpenConnection fails, when a call
        /// marks the connection Closed, or when a close succeeds. HeartBeatService reports it in
        /// each pulse.
        /// </summary>
        public bool KeyboxResponding;                                   //If flexbox is responding

        // Used when calling invoke()
        public ISynchronizeInvoke SynchronizationObject { get; set; }
        
        // Timer that checks BoxQueue for new stuff to process
        public Timer QueueTimer { get; set; }

        // Timer that requests new statuses from Flexboxdevice
        public Timer KeyboxRequestTimer { get; set; }

        // Timer that uploads completed jobs to webserver
        public Timer KeyboxCompletedTimer { get; set; }

        // True if a queue fetch is in progres (makes sure multiple threads is not uploading aswell)
        public bool IsFetchQueueRunning { get; set; }

        // True if a queue upload is in progres (makes sure multiple threads is not uploading aswell)
        public bool IsUploadQueueRunning { get; set; }

        // Queue to open boxes, gets filled by QueueTimer
        public Queue OpenBoxQueue { get; set; }

        // Queue that is completed
        public Queue BoxQueueCompleted { get; set; }

        // Keeps track on which status we recieve from Flexbox, only used for resending to website
        public List<int> ArrayBoxLockedState { get; set; }

        // Keeps track on which status we recieve from Flexbox, only used for resending to website
        public List<int> ArrayBoxUsedState { get; set; }

        // Keyboxconnector, connection to the Flexbox
        public KeyboxConnector Connector { get; set; }

        #region constructor

        // Defaults
        private KeyboxService()
        {
            // The connector and the success time are set first, so the five-second watchdog in
            // SendCommand counts from construction.
            Connector = new KeyboxConnector();
            RecordSuccessCall();

            DebugLog.Log("Starting up service", "KeyboxService");

            IsUploadQueueRunning = false;
            IsFetchQueueRunning = false;
            StatusResponse = DateTime.MinValue;
            OpenBoxQueue = new Queue();
            BoxQueueCompleted = new Queue();
            //inital the parameters
            commType = KeyboxConfig.Instance.CommunicationType;
            Keybox_GUID = KeyboxConfig.Instance.KeyBox_GUID;
            ConnectedBoxeClusters = KeyboxConfig.Instance.BoxClusters;
            CurrentBoxCluster = 1;

            ArrayBoxLockedState = new List<int>();
            ArrayBoxUsedState = new List<int>();
            // Both lists get 8 entries per cluster, all set to 1 until a status reply overwrites
            // that cluster's 8 entries. With 2 clusters that is 16 entries, for boxes 1 to 16.
            for (int iCount = 0; iCount < 8 * ConnectedBoxeClusters; ++iCount)
            {
                ArrayBoxLockedState.Add(1);
                ArrayBoxUsedState.Add(1);
            }

            // For serial, the port field carries the serial port number, the address is empty, and
            // both go to the same OpenComm call. Any other type leaves the address null and the
            // port 0.
            if (commType == Keybox_CommunicationIP)
            {
                port = KeyboxConfig.Instance.Port;
                ipAddress = KeyboxConfig.Instance.IPAddress;
            }
            else if (commType == Keybox_CommunicationSerial)
            {
                port = KeyboxConfig.Instance.SerialCommPort;
                ipAddress = "";
            }

            // Status replies from the connector go to StatusCallback, which uses CurrentAssignmet
            // to decide whether to store them or open a box.
            Connector.RecieveStatusEvent += StatusCallback;

            // Sets up timers and the subscribed events
            QueueTimer = new Timer(2500);
            // All three timers are created stopped and only run after Start. The intervals are
            // 2500 ms for fetching jobs, 250 ms for device commands and 100 ms for uploading
            // finished jobs.
            QueueTimer.Elapsed += FetchQueue;
            KeyboxRequestTimer = new Timer(250);
            KeyboxRequestTimer.Elapsed += SendCommand;
            KeyboxCompletedTimer = new Timer(100);
            KeyboxCompletedTimer.Elapsed += UploadCompletedQueue;

            DebugLog.Log("Startup service completed", "KeyboxService");
            
        }

        // Clean up date when exiting.
        public void Dispose()
        {
            // Only stops the timers. The connector and its connection are left as they are.
            KeyboxCompletedTimer.Stop();
            KeyboxRequestTimer.Stop();
            QueueTimer.Stop();
        }

        // Start all required timers
        /// <summary>
        /// Start all required timers
        /// </summary>
        public void Start()
        {
            DebugLog.Log("Timers started", "KeyboxService.Start");
            
            // Starts timers
            KeyboxRequestTimer.Start();
            QueueTimer.Start();
            KeyboxCompletedTimer.Start();
        }

        // Sets up one instance of the service
        public static KeyboxService Instance
        {
            get
            {
                // The lock makes sure only one instance, and one connector, is created even under
                // concurrent first access.
                lock (lockObject)
                {
                    if (instance == null)
                    {
                        instance = new KeyboxService();
                        DebugLog.Log("Making a new instance", "KeyboxService.Instance");
                    }
                    return instance;
                }
            }
        }
        #endregion

        #region Timers

        /// <summary>
        /// Switches current box cluster
        /// </summary>
        /// <returns>The current selected </returns>
        private int SwitchBoxCluster()
        {
            // Round-robin over clusters 1 to ConnectedBoxeClusters. With 3 clusters the sequence
            // is 1, 2, 3, 1.
            if (CurrentBoxCluster == ConnectedBoxeClusters)
            {
                CurrentBoxCluster = 1;
            }
            else
            {
                CurrentBoxCluster++;
            }

            return CurrentBoxCluster;
        }

        /// <summary>
        /// Returns which cluster a box is in depending on boxnumber
        /// </summary>
        /// <param name="boxNumber">The boxnumber requested</param>
        /// <returns>Controller number or 0 if not found</returns>
        private int BoxNumberToController(int boxNumber)
        {
            DebugLog.Log("BoxNumerToOpen: " + boxNumber.ToString(), "BoxNumberToController");
            // Box numbers are one-based with 8 per cluster, so box 11 gives 2 and box 8 gives 1.
            // Numbers above 8 x ConnectedBoxeClusters give 0, which SendCommand treats as an
            // unknown box. Numbers at or below 8, zero included, give 1.
            if (boxNumber > (8 * ConnectedBoxeClusters))
            {
                return 0;
            }
            else if (boxNumber <= 8)
            {
                return 1;
            }
            else if (boxNumber <= 16)
            {
                return 2;
            }
            else if (boxNumber <= 24)
            {
                return 3;
            }
            else if (boxNumber <= 32)
            {
                return 4;
            }
            else if (boxNumber <= 40)
            {
                return 5;
            }
            else if (boxNumber <= 48)
            {
                return 6;
            }
            else if (boxNumber <= 56)
            {
                return 7;
            }
            else
            {
                return 8;
            }
        }

        #endregion

        #region public methods

        /// <summary>
        /// Opens a connection with the Flexbox
        /// </summary>
        public void OpenConnection()
        {
            // Acts only when SendCommand has just set OpeningCommunication. A call in any other
            // state does nothing.
            if (CurrentAssignmet == (int)Assignment.OpeningCommunication)
            {
                int iReturn = 0;

                DebugLog.Log("Opening connection type: " + commType.ToString() + ", Address: " + ipAddress + ":" + port.ToString(), "KeyboxService.OpenConnection");
                iReturn = Connector.OpenComm(ipAddress, port);
                DebugLog.Log("Opening connection result: " + iReturn.ToString(), "KeyboxService.OpenConnection");

                // On success the service goes Idle, so the next tick starts polling. On failure it
                // is Closed again and the next tick retries.
                if (iReturn == KeyboxStatus_Success)
                {
                    CurrentAssignmet = (int)Assignment.Idle;
                }
                else
                {
                    CurrentAssignmet = (int)Assignment.Closed;
                    KeyboxResponding = false;
                }
            }
        }

        /// <summary>
        /// Closes the connection with the Flexbox
        /// </summary>
        public void CloseConnection()
        {
            DebugLog.Log("CloseConnection", "KeyboxService.CloseConnection");
            int iReturn = 0;

            // A successful close refreshes LastSuccessCall, which keeps the watchdog in
            // SendCommand from firing again right after a reset.
            iReturn = Connector.CloseComm();
            if (iReturn == KeyboxStatus_Success)
            {
                RecordSuccessCall();
                KeyboxResponding = false;
            }
            else
            {
                DebugLog.Log("Failed to close connection with response: " + iReturn.ToString(), "KeyboxService.CloseConnection");
            }

            // Closed whatever the result, so the next SendCommand tick reopens the connection.
            CurrentAssignmet = (int)Assignment.Closed;
        }

        /// <summary>
        /// Opens the specified lock.
        /// would be better to call this only when the status of the lock is closed
        /// </summary>
        public void OpenBox(short iLockAdr)
        {
            DebugLog.Log("BoxNumber before offset: " + iLockAdr.ToString(), "KeyboxService.OpenBox");

            // iLockAdr is a zero-based box index; each cluster holds 8 locks and starts at lock
            // address 16 x cluster. For example, index 10 becomes 18 and index 24 becomes 48.
            iLockAdr = Convert.ToInt16(16 * (iLockAdr / 8) + iLockAdr % 8);

            DebugLog.Log("BoxNumber: " + iLockAdr.ToString(), "KeyboxService.OpenBox");
            int iReturn = 0;

            // OpenLock sends its command without waiting for a reply from the device.
            iReturn = Connector.OpenLock(iLockAdr);

            DebugLog.Log("OpenBox result: " + iReturn.ToString(), "OpenBox");

            if (iReturn == KeyboxStatus_Success)
            {
                DebugLog.Log("Called OpenLock: Success!", "KeyboxService.OpenBox");
                // The head job is the one being opened. StatusCallback peeked it, and it is
                // removed only here, so a failed open leaves it queued. When StatusCallback calls
                // this method it already holds the OpenBoxQueue lock. Monitor locks are reentrant,
                // so taking it again does not block.
                if (CurrentAssignmet == (int)Assignment.OpeningBox)
                {
                    BoxQueue jobDone;
                    lock (OpenBoxQueue.SyncRoot)
                    {
                        jobDone = (BoxQueue)OpenBoxQueue.Dequeue();
                    }
                    lock (BoxQueueCompleted.SyncRoot)
                    {
                        BoxQueueCompleted.Enqueue(jobDone);
                    }
                    CurrentAssignmet = (int)Assignment.Idle;
                    DebugLog.Log("Moving queue item to completed.", "KeyboxService.StatusCallback");
                }
            }
            else if (iReturn == KeyboxStatus_CommunicationClosed)
            {
                // The job stays at the head of the queue and is tried again once the connection
                // has been reopened.
                DebugLog.Log("Error calling openBox, com closed", "KeyboxService.OpenBox");
                CurrentAssignmet = (int)Assignment.Closed;
                KeyboxResponding = false;
            }
            else if (iReturn == KeyboxStatus_UnabletoSendRequest)
            {
                DebugLog.Log("Error calling openBox, Device connect params issue.", "KeyboxService.OpenBox");
                CurrentAssignmet = (int)Assignment.Closed;
                KeyboxResponding = false;
            }
        }

        /// <summary>
        /// Gets the status of the selected cluster
        /// </summary>
        /// <param name="ChannelNumber">Cluster number (address)</param>
        public void GetStatus(short ChannelNumber)
        {
            int iReturn = 0;

            // ChannelNumber is the zero-based cluster index that the connector maps to a cluster
            // address, so 1 sends address 16. The status values themselves arrive later through
            // StatusCallback.
            iReturn = Connector.GetLockStat(ChannelNumber);
            if (iReturn != KeyboxStatus_Success)
            {
                if (iReturn == KeyboxStatus_CommunicationClosed)
                {
                    CurrentAssignmet = (int)Assignment.Closed;
                    DebugLog.Log("Return value: " + iReturn.ToString(), "KeyboxService.GetStatus");
                    KeyboxResponding = false;
                }
                else if (iReturn == KeyboxStatus_UnabletoSendRequest)
                {
                    CurrentAssignmet = (int)Assignment.Closed;
                    DebugLog.Log("Return value: " + iReturn.ToString(), "KeyboxService.GetStatus");
                    KeyboxResponding = false;
                }
                else if (iReturn == KeyboxStatus_CommunicationError)
                {
                    CurrentAssignmet = (int)Assignment.Closed;
                    DebugLog.Log("Return value: " + iReturn.ToString(), "KeyboxService.GetStatus");
                    KeyboxResponding = false;
                }
                else if (iReturn == KeyboxStatus_CommunicationTimeout)
                {
                    CurrentAssignmet = (int)Assignment.Closed;
                    DebugLog.Log("Return value: " + iReturn.ToString(), "KeyboxService.GetStatus");
                    KeyboxResponding = false;
                }
            }
        }

        /// <summary>
        /// Status callback for COM connector or IP connector
        /// </summary>
        private void StatusCallback(int iRet, int iController, int ALockStatus, int AUsedStatus)
        {
            // Replies in any other state, such as Idle, Working or Closed, are logged and ignored.
            if (CurrentAssignmet == (int)Assignment.GettingStatus || CurrentAssignmet == (int)Assignment.OpeningBox)
            {
                if (iRet == KeyboxStatus_Success)
                {
                    KeyboxResponding = true;
                    RecordSuccessCall();

                    // While a box is being opened, the reply only shows that the device answers.
                    // It triggers the open of the job at the head of the queue and returns without
                    // storing the status.
                    if (CurrentAssignmet == (int)Assignment.OpeningBox)
                    {
                        lock (OpenBoxQueue.SyncRoot)
                        {
                            if (OpenBoxQueue.Count > 0)
                            {
                                CurrentAssignmet = (int)Assignment.OpeningBox;
                                BoxQueue job = (BoxQueue)OpenBoxQueue.Peek();
                                OpenBox((short)(job.BoxNumber - 1)); //FlexBox use zero-based addressing!
                                return;
                            }
                            else
                            {
                                // If the queue has emptied, the service returns to Idle and the
                                // status is stored as for a normal poll.
                                CurrentAssignmet = (int)Assignment.Idle;
                            }
                        }
                    }
                    else
                    {
                        CurrentAssignmet = (int)Assignment.Idle;
                    }

                    SetStatusResult(iController, ALockStatus, AUsedStatus);
                }
                else
                {
                    // Any of these failures marks the connection Closed, so the next SendCommand
                    // tick reopens it.
                    if (iRet == KeyboxStatus_CommunicationError)
                    {
                        CurrentAssignmet = (int)Assignment.Closed;
                        KeyboxResponding = false;
                    }
                    else if (iRet == KeyboxStatus_CommunicationTimeout)
                    {
                        CurrentAssignmet = (int)Assignment.Closed;
                        KeyboxResponding = false;
                    }
                    else if (iRet == KeyboxStatus_CommunicationClosed)
                    {
                        CurrentAssignmet = (int)Assignment.Closed;
                        KeyboxResponding = false;
                    }
                    else if (iRet == KeyboxStatus_UnabletoSendRequest)
                    {
                        CurrentAssignmet = (int)Assignment.Closed;
                        KeyboxResponding = false;
                    }
                }
            }
            else
            {
                DebugLog.Log("Skipping status callback as assignment is incorrect, CurrentAssignment: " + CurrentAssignmet.ToString(), "KeyboxService.StatusCallback");
            }
        }


        /// <summary>
        /// Sets the status in internal array depending on returned bytes
        /// </summary>
        /// <param name="iController">Cluster number</param>
        /// <param name="iLockStat">Packed byte with statuses for lock</param>
        /// <param name="iUsedStat">Packed byte with statuses for used</param>
        public void SetStatusResult(int iController, int iLockStat, int iUsedStat)
        {
            List<int> ArrayStatus = new List<int>();
            List<int> ArrayUsed = new List<int>();
            int iBase, iCount;

            // Unpacks each value bit by bit, lowest bit first, 16 bits each. Only the first 8 are
            // stored, one per box of the cluster. For example, lock value 5 (binary 101) marks
            // boxes 1 and 3 of the cluster as 1 and the other six as 0.
            for (iCount = 0; iCount < 16; iCount++)
            {
                ArrayStatus.Add(iLockStat % 2);
                ArrayUsed.Add(iUsedStat % 2);

                iLockStat /= 2;
                iUsedStat /= 2;
            }

            // Cluster 1 fills entries 0 to 7 and cluster 2 fills entries 8 to 15. A controller
            // below 1 or past the end of the lists is logged and dropped.
            iBase = (iController - 1) * 8;
            if (iController < 1 || iBase + 8 > ArrayBoxLockedState.Count || iBase + 8 > ArrayBoxUsedState.Count)
            {
                DebugLog.Log("Status for unknown controller: " + iController.ToString(), "KeyboxService.SetStatusResult");
                return;
            }

            // The lists are locked on the list objects themselves, matching FetchQueue, which
            // copies them under the same locks.
            lock (ArrayBoxLockedState)
            {
                List<int> clusterLockedState = ArrayStatus.GetRange(0, 8);
                for (int box = 0; box < 8; box++)
                {
                    ArrayBoxLockedState[box + iBase] = clusterLockedState[box];
                }
            }
            lock (ArrayBoxUsedState)
            {
                List<int> clusterUsedState = ArrayUsed.GetRange(0, 8);
                for (int box = 0; box < 8; box++)
                {
                    ArrayBoxUsedState[box + iBase] = clusterUsedState[box];
                }
            }

            // Updated only when a status was actually stored.
            StatusResponse = DateTime.Now;
        }

        /// <summary>
        /// Fetches new queue jobs and sends to webserver
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void FetchQueue(object sender, ElapsedEventArgs e)
        {
            // The flag skips a tick that fires while an earlier fetch still runs. The finally
            // block clears it even when the request throws.
            if (!IsFetchQueueRunning)
            {
                try
                {
                    IsFetchQueueRunning = true;
                    // The lists are copied under their locks, so the posted snapshot cannot change
                    // while it is serialized.
                    KeyboxStatus status = new KeyboxStatus();

                    lock (ArrayBoxLockedState)
                    {
                        status.BoxLockedState = new List<int>(ArrayBoxLockedState);
                    }

                    lock (ArrayBoxUsedState)
                    {
                        status.BoxUsedState = new List<int>(ArrayBoxUsedState);
                    }

                    status.KeyboxIsResponding = KeyboxResponding;
                    status.KeyboxID = Keybox_GUID;
                    status.LastStatusResult = StatusResponse;

                    string JsonBody = JsonSerializer.SerializeToJson(status);

                    string url = "/web/Api/Keybox/api/keybox/Queue?" +
                                "KioskID={0}";

                    url = String.Format(url, Keybox_GUID.ToString("D"));

                    // One POST both reports the device state and returns the pending jobs for this
                    // kiosk. A failure or an empty list adds nothing.
                    ApiResult<List<BoxQueue>> result = RestConnectionService.GetData<List<BoxQueue>>("https://www.service.example" + url, "POST", JsonBody);

                    if (result.Success && result.Data.Count > 0)
                    {
                        // The lock order is OpenBoxQueue, then BoxQueueCompleted, the same order
                        // used when StatusCallback calls OpenBox.
                        lock (OpenBoxQueue.SyncRoot)
                        {
                            // Drops jobs whose ID is already queued, or opened and waiting to be
                            // reported, so a job the server returns again is not added twice.
                            foreach (BoxQueue job in OpenBoxQueue)
                            {
                                result.Data.RemoveAll(o => o.ID == job.ID);
                            }
                            lock (BoxQueueCompleted.SyncRoot)
                            {
                                foreach (BoxQueue job in BoxQueueCompleted)
                                {
                                    result.Data.RemoveAll(o => o.ID == job.ID);
                                }
                            }

                            if (result.Data.Count > 0)
                            {
                                DebugLog.Log("New jobs added: " + result.Data.Count.ToString(), "KeyboxService.FetchQueue");
                                foreach (BoxQueue job in result.Data)
                                {
                                    OpenBoxQueue.Enqueue(job);
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogHandler.Instance.Log(ex, "KeyboxService.FetchQueue");
                }
                finally
                {
                    IsFetchQueueRunning = false;
                }
            }
        }

        /// <summary>
        /// Sends of the nescesary commands depending on current status
        /// </summary>
        private void SendCommand(object sender, ElapsedEventArgs e)
        {
            // Uses the same millisecond units as RecordSuccessCall. The reset runs when more than
            // 5000 ms have passed without a success and no reset or Busy state is under way.
            long currentTicks = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
            if (currentTicks - LastSuccessCall > 5000 && (CurrentAssignmet != (int)Assignment.ResettingCommunication && CurrentAssignmet != (int)Assignment.Busy))
            {
                DebugLog.Log("Reset connection.", "KeyboxService.Reset");
                CurrentAssignmet = (int)Assignment.ResettingCommunication;

                // Stopping the timer keeps new ticks from starting during the 3-second wait, which
                // blocks this thread.
                KeyboxRequestTimer.Stop();
                DebugLog.Log("Elapsed time: " + (currentTicks - LastSuccessCall).ToString(), "KeyboxService.Reset");
                // After CloseConnection the state is Closed, so the Closed branch below reopens
                // the connection in this same tick.
                CurrentBoxCluster = 1;
                CloseConnection();

                Stopwatch sw = new Stopwatch();
                TimeSpan timeout = new TimeSpan(0, 0, 0, 0, 3000);

                sw.Start();
                DebugLog.Log("Wait 3 sec", "KeyboxService.Reset");

                while (sw.Elapsed < timeout)
                {
                    System.Threading.Thread.Sleep(10);
                }

                KeyboxRequestTimer.Start();
                DebugLog.Log("Done waiting", "KeyboxService.Reset");
            }

            if (CurrentAssignmet == (int)Assignment.Idle)
            {
                try
                {
                    // Working marks this tick as in progress, so an overlapping tick does not
                    // enter the Idle branch.
                    CurrentAssignmet = (int)Assignment.Working;
                    lock (OpenBoxQueue.SyncRoot)
                    {
                        if (OpenBoxQueue.Count > 0)
                        {
                            CurrentAssignmet = (int)Assignment.OpeningBox;
                            BoxQueue job = (BoxQueue)OpenBoxQueue.Peek();
                            // A pending job first polls the cluster holding its box. The open is
                            // sent from StatusCallback when that reply arrives. A box number the
                            // clusters cannot hold gives controller 0: that job is dropped, so it
                            // does not block the queue.
                            CurrentBoxCluster = BoxNumberToController(job.BoxNumber);
                            if (CurrentBoxCluster == 0)
                            {
                                DebugLog.Log("Dropping job for unknown box: " + job.BoxNumber.ToString(), "KeyboxService.SendCommand");
                                OpenBoxQueue.Dequeue();
                                CurrentBoxCluster = 1;
                                CurrentAssignmet = (int)Assignment.Idle;
                                return;
                            }
                            GetStatus(Convert.ToInt16(CurrentBoxCluster - 1)); //FlexBox use zero-based addressing!

                            // Advances past the job's cluster, so once the job is done the
                            // round-robin poll continues with the next cluster. For example, box
                            // 11 polls index 1 and the next poll targets cluster 3.
                            SwitchBoxCluster();
                            return;
                        }
                    }

                    // With no job pending, polls the current cluster and then advances, so each
                    // tick covers the next cluster.
                    CurrentAssignmet = (int)Assignment.GettingStatus;
                    GetStatus(Convert.ToInt16(CurrentBoxCluster - 1));

                    SwitchBoxCluster();
                }
                catch (Exception ex)
                {
                    // An exception is only logged, and CurrentAssignmet keeps whatever value it
                    // had reached.
                    LogHandler.Instance.Log(ex, "KeyboxService.SendCommand");
                }
            }
            else if (CurrentAssignmet == (int)Assignment.Closed)
            {
                // Reopening goes through OpeningCommunication because OpenConnection acts only in
                // that state.
                CurrentAssignmet = (int)Assignment.OpeningCommunication;
                OpenConnection();
            }
        }

        /// <summary>
        /// Uploads completed queue to webserver
        /// </summary>
        private void UploadCompletedQueue(object sender, ElapsedEventArgs e)
        {
            // One job per tick, oldest first. The flag is tested and set under the queue's lock, so
            // overlapping ticks cannot both upload and dequeue.
            bool running;
            lock (BoxQueueCompleted.SyncRoot)
            {
                running = IsUploadQueueRunning;
                IsUploadQueueRunning = true;
            }
            if (!running)
            {
                try
                {
                    BoxQueue job = null;
                    lock (BoxQueueCompleted.SyncRoot)
                    {
                        if (BoxQueueCompleted.Count > 0)
                        {
                            job = (BoxQueue)BoxQueueCompleted.Peek();
                        }
                    }
                    if (job != null)
                    {
                        string url = "/web/Api/Keybox/api/keybox/Queue?" +
                                "QueueID={0}" +
                                "&Status={1}";

                        // Every finished job is reported with Status 1.
                        url = String.Format(url, job.ID.ToString("D"), 1);

                        ApiResult<BoxQueue> result = RestConnectionService.GetData<BoxQueue>("https://www.service.example" + url, "PUT", "");

                        // The job is removed only after the server accepts it. On failure or an
                        // exception it stays at the head and is retried next tick. This is the
                        // only method that removes from BoxQueueCompleted, so the peeked job is
                        // still the head here.
                        if (result.Success)
                        {
                            lock (BoxQueueCompleted.SyncRoot)
                            {
                                BoxQueueCompleted.Dequeue();
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogHandler.Instance.Log(ex, "KeyboxService.UploadCompletedQueue");
                }
                finally
                {
                    IsUploadQueueRunning = false;
                }
            }
        }

        /// <summary>
        /// Updates the latest successfull time with flexboxdevice
        /// </summary>
        public void RecordSuccessCall()
        {
            // Called at construction, after a successful close and on each successful status
            // reply. These are the points the five-second watchdog measures from.
            LastSuccessCall = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
        }
        #endregion
    }
}
