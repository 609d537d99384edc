/*
 * Holds the key-box connection settings and keeps them in KeyboxConfig.xml beside the application.
 * LoadConfig writes a default file first if none exists, then reads the file back and copies its
 * values into the single instance. HasConfig becomes true only when the loaded CommunicationType
 * is 0 or higher. For example, a freshly created default file has -1, so HasConfig stays false
 * until the file is edited.
 */
using System;
using System.Xml.Serialization;
using System.IO;


namespace GalneRa.Recover.Classes {
    public class KeyboxConfig {
        private string filePath;

        public int CommunicationType { get; set; }
        public int SerialCommPort { get; set; }
        public string IPAddress { get; set; }
        public Int32 Port { get; set; }
        public Guid KeyBox_GUID { get; set; }
		public int BoxClusters { get; set; }
		private bool _hasconfig;
        public bool HasConfig { get { return _hasconfig; } }

        /// <summary>
        /// These defaults are what SaveConfig writes when it creates the first file.
        /// </summary>
        private KeyboxConfig() {
            _hasconfig = false;
            this.CommunicationType = -1;
            this.BoxClusters = 1;
            this.filePath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "KeyboxConfig.xml");
            this.IPAddress = "0.0.0.0";
        }
        private static KeyboxConfig instance = null;

        public static KeyboxConfig Instance
        {
            get
            {
                if (instance == null)
                    instance = new KeyboxConfig();

                return instance;
            }
        }

		/// <summary>
		/// Returns false only when reading or parsing the file fails. A successful read with
		/// CommunicationType -1 still returns true while leaving HasConfig false. An error while
		/// creating the default file is outside the try, so it propagates to the caller.
		/// </summary>
		public bool LoadConfig() {
			lock (this) {
				if (!ConfigExists()) {
					DebugLog.Log("No config found, creating default", "KeyboxConfig.Loadconfig");
					// SaveConfig locks the same object again, which works because Monitor locks
					// are re-entrant on one thread.
					this.SaveConfig();
				}

				try {
					DebugLog.Log("Loading config", "KeyboxConfig.Loadconfig");
					using (FileStream fileStream = new FileStream(this.filePath, System.IO.FileMode.Open)) {
						XmlSerializer serializer = new XmlSerializer(GetType());
                        // XmlSerializer builds a separate object here, so its fields are copied
                        // into this instance one at a time. HasConfig has no setter, so it is
                        // never read from or written to the file.
                        KeyboxConfig configInstance = (KeyboxConfig)serializer.Deserialize(fileStream);
                        this.IPAddress = configInstance.IPAddress;
                        this.Port = configInstance.Port;
                        this.SerialCommPort = configInstance.SerialCommPort;
                        this.KeyBox_GUID = configInstance.KeyBox_GUID;
                        this.CommunicationType = configInstance.CommunicationType;
                        this.BoxClusters = configInstance.BoxClusters;
					}
                    DebugLog.Log("Done config", "KeyboxConfig.Loadconfig");
					if (this.CommunicationType > -1) {
						this._hasconfig = true;
					}
				}
				catch (Exception) {
					return false;
				}
				return true;

			}
		}

        private bool SaveConfig() {
            lock (this) {

                using (FileStream fileStream = new FileStream(this.filePath, System.IO.FileMode.OpenOrCreate)) {
                    XmlSerializer serializer = new XmlSerializer(GetType());
                    serializer.Serialize(fileStream, this);
                }

                return true;
            }
        }
        private Boolean ConfigExists() {
            return File.Exists(this.filePath);
        }
    }
}
