/*
 * Holds the kiosk settings in one instance, created on first use, whose public read-write
 * properties also give the XML shape of RecoverConfig.xml beside the executable. LoadConfig reads
 * a fresh object from the file with XmlSerializer and copies every stored property onto the
 * existing instance, so code holding Instance sees the new values. SaveConfig serializes the
 * instance back over the file. The get-only properties (schema, MAC address, updater and Windows
 * versions) are worked out on each read and are not written to the file, because XmlSerializer
 * skips properties without a setter.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Xml.Serialization;

namespace GalneRa.Recover.Classes
{
    /// <summary>
    /// The kiosk's settings, kept in RecoverConfig.xml next to the executable. The file is written
    /// at installation with the host; the club, country and printer are added from the config
    /// panel.
    /// </summary>
    public class RecoverConfig
    {
        /// <summary>
        /// Private, so XmlSerializer leaves it out; it is set only in the constructor.
        /// </summary>
        private string filePath;

        public string Host { get; set; }
        public bool UseHttps { get; set; }
        public int ClubID { get; set; }
        public string CountryISOCode { get; set; }
        public string TerminalPrinter { get; set; }
        public string MerchantName { get; set; }
        public string MerchantAddress { get; set; }
        public string MerchantPostAddress { get; set; }
        public string MerchantPhoneNo { get; set; }
        public string MerchantCVRNo { get; set; }
        public string SecurityToken { get; set; }
        public bool CancelLastTransaction { get; set; }
        public bool AutoInitializeOnce { get; set; }
        public string DefaultAction { get; set; }
        public string Machine_GUID { get; set; }
        public string ClearCacheTime { get; set; }

        public string GetSchema { get { return UseHttps ? "https" : "http"; } }

        /// <summary>
        /// The physical address of the first network adapter that has one, read each time.
        /// </summary>
        public string MacAddress
        {
            get
            {
                // Adapters without a physical address give an empty string and are skipped. With
                // none at all the result is "" instead of null. The order is the order
                // GetAllNetworkInterfaces returns.
                return NetworkInterface.GetAllNetworkInterfaces()
                    .Select(nic => nic.GetPhysicalAddress().ToString())
                    .FirstOrDefault(address => !String.IsNullOrEmpty(address)) ?? "";
            }
        }

        public decimal UpdaterVersion
        {
            get
            {
                Version version = Assembly.GetExecutingAssembly().GetName().Version;
                // Only major and minor are used, parsed with the invariant culture so a comma
                // decimal separator in the machine's culture cannot break it. Version 2.15 gives
                // 2.15m and 2.5 gives 2.5m, so 2.5 compares as greater than 2.15.
                return decimal.Parse(version.Major + "." + version.Minor, System.Globalization.CultureInfo.InvariantCulture);
            }
        }

        public string WindowsVersion { get { return Environment.OSVersion.VersionString; } }

        private RecoverConfig()
        {
            this.filePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "RecoverConfig.xml");
        }
        private static RecoverConfig instance = null;

        public static RecoverConfig Instance
        {
            get
            {
                if (instance == null)
                    instance = new RecoverConfig();

                return instance;
            }
        }

        public bool LoadConfig()
        {
            // Locks on the instance itself so that a load and a save never interleave.
            lock (this)
            {
                try
                {
                    using (FileStream fileStream = new FileStream(this.filePath, FileMode.Open))
                    {
                        XmlSerializer serializer = new XmlSerializer(GetType());
                        // Copying from a separate deserialized object means the instance is never
                        // half-updated. Elements missing from the file keep that object's defaults
                        // (null, 0, false), and these still overwrite the values held.
                        RecoverConfig configInstance = (RecoverConfig)serializer.Deserialize(fileStream);
                        this.Host = configInstance.Host;
                        this.UseHttps = configInstance.UseHttps;
                        this.ClubID = configInstance.ClubID;
                        this.CountryISOCode = configInstance.CountryISOCode;
                        this.TerminalPrinter = configInstance.TerminalPrinter;
                        this.MerchantName = configInstance.MerchantName;
                        this.MerchantAddress = configInstance.MerchantAddress;
                        this.MerchantPostAddress = configInstance.MerchantPostAddress;
                        this.MerchantPhoneNo = configInstance.MerchantPhoneNo;
                        this.MerchantCVRNo = configInstance.MerchantCVRNo;
                        this.SecurityToken = configInstance.SecurityToken;
                        this.CancelLastTransaction = configInstance.CancelLastTransaction;
                        this.AutoInitializeOnce = configInstance.AutoInitializeOnce;
                        this.DefaultAction = configInstance.DefaultAction;
                        this.Machine_GUID = configInstance.Machine_GUID;
                        this.ClearCacheTime = configInstance.ClearCacheTime;
                    }
                }
                catch (Exception ex)
                {
                    // A missing or unreadable file keeps the values already held.
                    LogHandler.Instance.Log(ex, "RecoverConfig.LoadConfig");
                    return false;
                }
                return true;
            }
        }

        public bool SaveConfig()
        {
            lock (this)
            {
                // FileMode.Create truncates any existing file. Nothing is caught here, so an I/O
                // or serialization error reaches the caller instead of a false result.
                using (FileStream fileStream = new FileStream(this.filePath, FileMode.Create))
                {
                    XmlSerializer serializer = new XmlSerializer(GetType());
                    serializer.Serialize(fileStream, this);
                }

                return true;
            }
        }

        /// <summary>
        /// True once a club number is stored.
        /// </summary>
        public bool ConfigExists()
        {
            // A file with no ClubID element, or with zero or a negative number, counts as no
            // configuration, e.g. one that holds only the host.
            return ClubID > 0;
        }
    }
}
