/*
 * Keeps this machine known to a web service. A singleton owns a timer that every 60 seconds asks
 * ScriptingService for the profile name, waits half a second and sends a heartbeat. The heartbeat
 * PUT reports the machine GUID, whether the card terminal is open, whether the key box responds,
 * the profile name and whether the browser is visible. When no GUID is stored locally, or the
 * server answers that the GUID does not exist, the machine registers with a POST and saves the
 * returned GUID to RecoverConfig so later pulses use it. Start begins pulsing and Dispose stops
 * the timer.
 */
using GalneRa.Recover.Classes;
using System;
using System.Timers;

namespace GalneRa.Recover.Services
{
    public class HeartBeatService : IDisposable
    {
        // Aquires lockObject
        private static object lockObject = new object();

        //Keeps a single instance of itself running
        private static HeartBeatService instance;

        // Timer that does its job. By default every 60 seconds
        public Timer PulseTimer { get; set; }

        // Overrides current machine manuall
        public string CurrentProfileName { get; set; }

        // GUID of current machine
        public Guid Machine_GUID { get; set; }

        /// <summary>
        /// Constructor, sets up required stuff for heartbeats
        /// </summary>
        private HeartBeatService()
        {
            // The timer is created stopped, so nothing pulses until Start runs. Interval is in
            // milliseconds, so 60000 gives one pulse per minute.
            PulseTimer = new Timer();
            PulseTimer.Interval = 60000;
            PulseTimer.Elapsed += Initialize_Pulse;
        }

        #region helper functions

        /// <summary>
        /// Registers an machine to the current selected clubID
        /// </summary>
        private void RegisterMachine()
        {
            try
            {
                // Registration sends the country, the club, the configured default action as the
                // profile, the Windows machine name and the MAC address. The server answers with a
                // Machine that carries the new GUID.
                string url = "/web/Api/Touch/heartbeat/Machine?" +
                            "Country_ISOCode={0}" +
                            "&Club_ID={1}" +
                            "&MachineProfile={2}" +
                            "&MachineName={3}" +
                            "&MAC_Address={4}";

                url = String.Format(url,
                    RecoverConfig.Instance.CountryISOCode,
                    RecoverConfig.Instance.ClubID,
                    RecoverConfig.Instance.DefaultAction,
                    Environment.MachineName,
                    RecoverConfig.Instance.MacAddress);

                ApiResult<Machine> result = RestConnectionService.GetData<Machine>("https://www.service.example" + url, "POST", "");

                // The GUID is kept in two places. The property goes into Pulse's query. The saved
                // config string is what Pulse and Start test to decide whether the machine is
                // registered. On failure nothing changes, so the next pulse tries to register
                // again.
                if (result.Success)
                {
                    Machine_GUID = result.Data.GUID;
                    RecoverConfig.Instance.Machine_GUID = result.Data.GUID.ToString("D");
                    RecoverConfig.Instance.SaveConfig();
                }
            }
            catch (Exception ex)
            {
                LogHandler.Instance.Log(ex, "HeartBeatService.RegisterMachine");
            }
        }

        /// <summary>
        /// Sends out hearbeats regularly to update status on machine
        /// Is called from the timer
        /// </summary>
        private void Initialize_Pulse(object sender, ElapsedEventArgs e)
        {
            ScriptingService.Instance.requestMachineProfileName();
            
            // Evil hack ;P
            System.Threading.Thread.Sleep(500);

            Pulse();
        }

        /// <summary>
        /// Sends out hearbeats regularly to update status on machine
        /// </summary>
        private void Pulse()
        {
            DebugLog.Log("called", "HeartBeatService.Pulse");

            // First check if registered
            try
            {
                if (!String.IsNullOrWhiteSpace(RecoverConfig.Instance.Machine_GUID))
                {
                    string url = "/web/Api/Touch/heartbeat/pulse?" +
                            "Machine_GUID={0}" +
                            "&TerminalConnectionOpen={1}" +
                            "&FlexBoxConnectionOpen={2}" +
                            "&Machine_Profile={3}" +
                            "&BrowserVisible={4}";

                    url = String.Format(url, Machine_GUID.ToString("D"), CreditcardTerminalService.Instance.TerminalOpen, KeyboxService.Instance.KeyboxResponding, CurrentProfileName, BrowserService.Instance.BrowserVisible);

                    ApiResult<string> result = RestConnectionService.GetData<string>("https://www.service.example" + url, "PUT", "");

                    // Only this exact server message triggers registration. Any other failed pulse
                    // is ignored until the next tick.
                    if (!result.Success && result.Message == "Machine_GUID does not exists")
                    {
                        DebugLog.Log("Machine_GUID not found, trying to register", "HeartBeatService.Pulse");
                        RegisterMachine();
                    }
                }
                else
                {
                    DebugLog.Log("No local machineguid, registering machine", "HeartBeatService.Pulse");
                    RegisterMachine();
                }
            }
            catch (Exception ex)
            {
                LogHandler.Instance.Log(ex, "HeartBeatService.Pulse");
            }
        }

        #endregion

        #region public methods

        // Cleanup function
        public void Dispose()
        {
            PulseTimer.Stop();
        }

        // Starts an pulse and a timer that sends out an pulse every time it elapses
        public void Start()
        {
            DebugLog.Log("called", "HeartBeatService.Start");

            // Checking Enabled makes a second Start call do nothing while the timer runs, so
            // pulses are not doubled. Without a config file nothing starts.
            if (RecoverConfig.Instance.ConfigExists() && !PulseTimer.Enabled)
            {
                if (!String.IsNullOrWhiteSpace(RecoverConfig.Instance.Machine_GUID))
                {
                    // Restores the saved GUID into the property that Pulse sends. Guid.Parse
                    // throws if the saved string is not a GUID.
                    Machine_GUID = Guid.Parse(RecoverConfig.Instance.Machine_GUID);
                }

                DebugLog.Log("Timer started", "HeartBeatService.Start");
                PulseTimer.Start();
                // Sends the first pulse right away on the calling thread instead of waiting a full
                // interval. Unlike timer ticks, this pulse does not first request the profile
                // name.
                Pulse();
            }
        }

        #endregion
        public static HeartBeatService Instance
        {
            get
            {
                // The lock makes sure only one instance is created, even when several threads
                // first read Instance at the same time.
                lock (lockObject)
                {
                    if (instance == null)
                    {
                        instance = new HeartBeatService();
                        DebugLog.Log("New instance", "HeartBeatService.Instance");
                    }

                    return instance;
                }
            }
        }
    }
}
