// Stand-in for the vendor's REST API the kiosk calls on www.service.example: the heartbeat
// (machine registration and pulses) and the key locker queue (status upload, open-box jobs,
// completed jobs). It is a stand-in, not the real API: machines live in memory (restored from
// pulses.log at start), jobs come from KEYBOX_QUEUE_FILE, and everything is logged for a run to
// read. Answers are ApiResult JSON: Success, Message, Data.
using System.Collections.Concurrent;
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace VendorServer
{
    public static class Api
    {
        private sealed class MachineRecord
        {
            public Guid GUID { get; set; }
            public Guid Club_GUID { get; set; }
            public string Name { get; set; }
            public string CustomName { get; set; }
            public DateTime? LastContact { get; set; }
            public string MAC_Address { get; set; }
        }

        public sealed class BoxQueue
        {
            public int BoxNumber { get; set; }
            public Guid ID { get; set; }
            public Guid KioskID { get; set; }
            public Guid BoxInventoryID { get; set; }
            public bool IsOpen { get; set; }
            public int Status { get; set; }
            public DateTime? JobDate { get; set; }
            public int RequestType { get; set; }
            public DateTime Created { get; set; }
        }

        private static readonly ConcurrentDictionary<Guid, MachineRecord> Machines = new ConcurrentDictionary<Guid, MachineRecord>();

        // Status reported for a job by the kiosk, by job ID.
        private static readonly ConcurrentDictionary<Guid, int> Reported = new ConcurrentDictionary<Guid, int>();

        private static readonly object QueueGate = new object();
        private static DateTime queueFileTime = DateTime.MinValue;
        private static List<BoxQueue> queueJobs = new List<BoxQueue>();

        public static void Map(WebApplication app)
        {
            Restore();
            app.MapPost("/web/Api/Touch/heartbeat/Machine", RegisterMachine);
            app.MapPut("/web/Api/Touch/heartbeat/pulse", Pulse);
            app.MapPost("/web/Api/Keybox/api/keybox/Queue", PostStatus);
            app.MapPut("/web/Api/Keybox/api/keybox/Queue", CompleteJob);
        }

        private static IResult Answer(bool success, string message, object data)
        {
            string json = JsonSerializer.Serialize(new { Success = success, Message = message, Data = data }, Json.WriteOptions);
            return Results.Content(json, "application/json; charset=utf-8");
        }

        /// <summary>
        /// Machines registered and jobs completed before a restart, read back from the logs.
        /// </summary>
        private static void Restore()
        {
            foreach (string line in ReadLines("pulses.log"))
            {
                string[] parts = line.Split(' ');
                Guid guid;
                if (parts.Length > 2 && parts[1] == "REGISTER" && Guid.TryParse(parts[2], out guid))
                {
                    Machines[guid] = new MachineRecord { GUID = guid };
                }
            }
            foreach (string line in ReadLines("keybox.log"))
            {
                string[] parts = line.Split(' ');
                Guid guid;
                int status;
                if (parts.Length > 3 && parts[1] == "DONE" && Guid.TryParse(parts[2], out guid)
                    && parts[3].StartsWith("Status=") && int.TryParse(parts[3].Substring(7), out status))
                {
                    Reported[guid] = status;
                }
            }
        }

        private static IEnumerable<string> ReadLines(string fileName)
        {
            string path = Path.Combine(Settings.LogDir, fileName);
            return File.Exists(path) ? File.ReadAllLines(path) : Array.Empty<string>();
        }

        private static IResult RegisterMachine(HttpRequest request)
        {
            string country = request.Query["Country_ISOCode"];
            int clubId;
            int.TryParse(request.Query["Club_ID"], NumberStyles.Integer, CultureInfo.InvariantCulture, out clubId);
            Club club = Clubs.Find(country ?? "", clubId);

            MachineRecord machine = new MachineRecord
            {
                GUID = Guid.NewGuid(),
                Club_GUID = club?.Club_GUID ?? Guid.Empty,
                Name = request.Query["MachineName"],
                CustomName = request.Query["MachineProfile"],
                LastContact = DateTime.Now,
                MAC_Address = request.Query["MAC_Address"]
            };
            Machines[machine.GUID] = machine;
            Log.Write("pulses.log", "REGISTER " + machine.GUID.ToString("D") + " Country_ISOCode=" + country + " Club_ID=" + clubId.ToString(CultureInfo.InvariantCulture)
                + " MachineProfile=" + machine.CustomName + " MachineName=" + machine.Name + " MAC_Address=" + machine.MAC_Address);
            return Answer(true, "", machine);
        }

        private static IResult Pulse(HttpRequest request)
        {
            Guid guid;
            MachineRecord machine;
            if (!Guid.TryParse(request.Query["Machine_GUID"], out guid) || !Machines.TryGetValue(guid, out machine))
            {
                Log.Write("pulses.log", "UNKNOWN " + request.Query["Machine_GUID"]);
                return Answer(false, "Machine_GUID does not exists", null);
            }
            machine.LastContact = DateTime.Now;
            Log.Write("pulses.log", "PULSE " + guid.ToString("D") + " TerminalConnectionOpen=" + request.Query["TerminalConnectionOpen"]
                + " FlexBoxConnectionOpen=" + request.Query["FlexBoxConnectionOpen"] + " Machine_Profile=" + request.Query["Machine_Profile"]
                + " BrowserVisible=" + request.Query["BrowserVisible"]);
            return Answer(true, "", null);
        }

        /// <summary>
        /// The jobs of the queue file, read again whenever its modification time changes.
        /// </summary>
        private static List<BoxQueue> Jobs()
        {
            lock (QueueGate)
            {
                DateTime time = File.Exists(Settings.KeyboxQueueFile) ? File.GetLastWriteTimeUtc(Settings.KeyboxQueueFile) : DateTime.MinValue;
                if (time != queueFileTime)
                {
                    queueJobs = time == DateTime.MinValue
                        ? new List<BoxQueue>()
                        : JsonSerializer.Deserialize<List<BoxQueue>>(File.ReadAllText(Settings.KeyboxQueueFile), Json.ReadOptions) ?? new List<BoxQueue>();
                    queueFileTime = time;
                }
                return queueJobs;
            }
        }

        /// <summary>
        /// Stores the kiosk's posted KeyboxStatus (as keybox-status-KIOSKID.json) and answers the
        /// kiosk's jobs that are still open.
        /// </summary>
        private static async Task<IResult> PostStatus(HttpRequest request)
        {
            Guid kiosk;
            if (!Guid.TryParse(request.Query["KioskID"], out kiosk))
            {
                return Answer(false, "KioskID is missing or not a GUID", null);
            }
            string body = await new StreamReader(request.Body).ReadToEndAsync();
            try
            {
                using (JsonDocument status = JsonDocument.Parse(body))
                {
                    if (status.RootElement.ValueKind != JsonValueKind.Object)
                    {
                        return Answer(false, "The body is not a KeyboxStatus", null);
                    }
                }
            }
            catch (JsonException)
            {
                return Answer(false, "The body is not a KeyboxStatus", null);
            }
            string file = Path.Combine(Settings.LogDir, "keybox-status-" + kiosk.ToString("D") + ".json");
            File.WriteAllText(file + ".tmp", body);
            File.Move(file + ".tmp", file, true);

            List<BoxQueue> open;
            try
            {
                open = Jobs().Where(j => j.KioskID == kiosk && j.Status == 0 && !Reported.ContainsKey(j.ID)).ToList();
            }
            catch (Exception ex)
            {
                return Answer(false, "The queue file cannot be read: " + ex.Message, null);
            }
            return Answer(true, "", open);
        }

        private static IResult CompleteJob(HttpRequest request)
        {
            Guid id;
            int status;
            if (!Guid.TryParse(request.Query["QueueID"], out id) || !int.TryParse(request.Query["Status"], NumberStyles.Integer, CultureInfo.InvariantCulture, out status))
            {
                return Answer(false, "QueueID and Status are required", null);
            }
            BoxQueue job = Jobs().FirstOrDefault(j => j.ID == id);
            if (job == null)
            {
                Log.Write("keybox.log", "UNKNOWN " + id.ToString("D") + " Status=" + status.ToString(CultureInfo.InvariantCulture));
                return Answer(false, "QueueID does not exist", null);
            }
            Reported[id] = status;
            Log.Write("keybox.log", "DONE " + id.ToString("D") + " Status=" + status.ToString(CultureInfo.InvariantCulture)
                + " KioskID=" + job.KioskID.ToString("D") + " BoxNumber=" + job.BoxNumber.ToString(CultureInfo.InvariantCulture));
            BoxQueue answer = JsonSerializer.Deserialize<BoxQueue>(JsonSerializer.Serialize(job, Json.WriteOptions), Json.ReadOptions);
            answer.Status = status;
            return Answer(true, "", answer);
        }
    }

    /// <summary>
    /// The JSON forms the kiosk reads and writes: dates as yyyy-MM-ddTHH:mm:ss, GUIDs as "D",
    /// property names as they are. Reading is lenient about case and date forms.
    /// </summary>
    public static class Json
    {
        public static readonly JsonSerializerOptions WriteOptions = new JsonSerializerOptions
        {
            Converters = { new DateConverter() }
        };

        public static readonly JsonSerializerOptions ReadOptions = new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true,
            ReadCommentHandling = JsonCommentHandling.Skip,
            AllowTrailingCommas = true,
            NumberHandling = JsonNumberHandling.AllowReadingFromString,
            Converters = { new DateConverter() }
        };

        private sealed class DateConverter : JsonConverter<DateTime>
        {
            public override DateTime Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
            {
                return DateTime.Parse(reader.GetString(), CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces);
            }

            public override void Write(Utf8JsonWriter writer, DateTime value, JsonSerializerOptions options)
            {
                writer.WriteStringValue(value.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture));
            }
        }
    }
}
