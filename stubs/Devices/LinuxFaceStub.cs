// Stand-in for the Linux face terminal ("FaceL"): multipart HTTP on <ip>:8090 under /v1/device, /v1/people and /v1/device/records, keeping people, fingerprints, pictures, ID cards, black lists, records and settings.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace QuameNex.Stubs.Devices
{
    public sealed class LinuxFacePerson
    {
        public string Uuid, Name, CardNo, Type, UserType, UserPassword, Validity;
        public byte[] Image, ShowPic;
        public long Time;
        public readonly List<KeyValuePair<string, bool>> Fingers = new List<KeyValuePair<string, bool>>();
    }

    public sealed class LinuxFaceRecord
    {
        public string Kind, Uuid, Name, CardNo, AlarmCode, Operation;
        public long Time;
        public int Temperature;
        public byte[] Image;
    }

    public sealed class LinuxFaceStub : HttpStub
    {
        public const string DefaultPassword = "12345678";
        public const int MaxPeople = 30000, MaxRecords = 100000, MaxFingers = 10;
        public string Password { get; private set; }
        public readonly Dictionary<string, LinuxFacePerson> People = new Dictionary<string, LinuxFacePerson>();
        public readonly List<LinuxFaceRecord> Records = new List<LinuxFaceRecord>();
        public readonly HashSet<string> BlackUsers = new HashSet<string>(), BlackCards = new HashSet<string>();
        public readonly Dictionary<string, JObject> IdCards = new Dictionary<string, JObject>();
        public readonly Dictionary<string, string> Config = new Dictionary<string, string>();
        private readonly string _initialPassword;
        private string _firmware = "1.0.0";
        private long _clockOffset;
        private int _captures;

        public LinuxFaceStub(string address, string password = DefaultPassword, int port = 8090) : base(address, port)
        {
            Password = _initialPassword = password;
            Config["dev_name"] = "FaceL-" + address;
            Config["temp_alarm_threshold"] = "373";
        }

        private long Now { get { return DateTimeOffset.Now.ToUnixTimeSeconds() + _clockOffset; } }

        /// <summary>A person passes the terminal (what the camera would log); unknown ids give an alarm record.</summary>
        public void Recognize(string uuid, int temperature = 365)
        {
            lock (Sync)
            {
                LinuxFacePerson p;
                People.TryGetValue(uuid, out p);
                bool black = p != null && (BlackUsers.Contains(uuid) || BlackCards.Contains(p.CardNo ?? ""));
                Records.Add(new LinuxFaceRecord
                {
                    Kind = p == null || black ? "alarm" : "user", Uuid = uuid, Name = p?.Name, CardNo = p?.CardNo, Time = Now,
                    Temperature = temperature, Image = p?.Image, AlarmCode = p == null ? "1" : black ? "2" : null
                });
            }
        }

        private static string Reply(int result, JToken data = null, int? count = null, Action<JObject> more = null)
        {
            var o = new JObject { ["success"] = result == 0 ? "1" : "0", ["result"] = result.ToString(), ["message"] = "" };
            if (data != null) o["data"] = data;
            if (count.HasValue) o["count"] = count.Value;
            more?.Invoke(o);
            return o.ToString(Formatting.None);
        }

        protected override string Handle(StubRequest req)
        {
            string op = req.Path.StartsWith("/v1/") ? req.Path.Substring(4).TrimEnd('/') : null;
            if (op == null || req.Method != "POST") { req.Status = 404; return Reply(-1); }
            if (op == "device/password/update")
            {
                if (req.Field("old_password") != Password) return Reply(-2);
                if (string.IsNullOrEmpty(req.Field("new_password"))) return Reply(-3);
                Password = req.Field("new_password");
                return Reply(0);
            }
            if (req.Field("password") != Password) return Reply(-2);
            string uuid = req.Field("person_uuid");
            LinuxFacePerson person = null;
            if (!string.IsNullOrEmpty(uuid)) People.TryGetValue(uuid, out person);
            switch (op)
            {
                case "people/add":
                    {
                        if (string.IsNullOrEmpty(uuid)) return Reply(-27);
                        UploadedFile img;
                        if (!req.Files.TryGetValue("image", out img) || img.Data.Length == 0) return Reply(-3);
                        if (!IsImage(img.Data)) return Reply(-5);
                        if (person == null && People.Count >= MaxPeople) return Reply(-13);
                        person = person ?? new LinuxFacePerson { Uuid = uuid };
                        person.Name = req.Field("name"); person.CardNo = req.Field("card_no"); person.Type = req.Field("type");
                        person.UserType = req.Field("user_type"); person.UserPassword = req.Field("user_password"); person.Validity = req.Field("user_validity");
                        person.Image = img.Data; person.Time = Now;
                        People[uuid] = person;
                        return Oper("add", uuid);
                    }
                case "people/add_show_pic":
                    {
                        if (person == null) return Reply(-27);
                        UploadedFile img;
                        if (!req.Files.TryGetValue("image", out img) || !IsImage(img.Data)) return Reply(-5);
                        person.ShowPic = img.Data;
                        return Oper("add_show_pic", uuid);
                    }
                case "people/del_show_pic":
                    if (person == null) return Reply(-27);
                    person.ShowPic = null;
                    return Oper("del_show_pic", uuid);
                case "people/delete":
                    if (person == null) return Reply(-28);
                    People.Remove(uuid);
                    return Oper("delete", uuid);
                case "people/delete_all":
                    People.Clear();
                    return Oper("delete_all", null);
                case "people/get_by_uuid":
                    return person == null ? Reply(-28) : Reply(0, PersonJson(person));
                case "people/get_all":
                    return Page(req, People.Values.OrderBy(p => p.Time).ThenBy(p => p.Uuid).Select(PersonJson));
                case "people/get_all_by_time":
                    {
                        long from = ParseTime(req.Field("start_time"), long.MinValue), to = ParseTime(req.Field("end_time"), long.MaxValue);
                        return Page(req, People.Values.Where(p => p.Time >= from && p.Time <= to).OrderBy(p => p.Time).Select(PersonJson));
                    }
                case "people/get_all_by_name":
                    {
                        string name = req.Field("name") ?? "";
                        return Page(req, People.Values.Where(p => (p.Name ?? "").Contains(name)).OrderBy(p => p.Time).Select(PersonJson));
                    }
                case "people/update_black_user":
                    if (person == null) return Reply(-27);
                    if (req.Field("operation") == "1") BlackUsers.Add(uuid); else BlackUsers.Remove(uuid);
                    return Oper("update_black_user", uuid);
                case "people/update_black_card":
                    if (string.IsNullOrEmpty(req.Field("card_no"))) return Reply(-3);
                    if (req.Field("operation") == "1") BlackCards.Add(req.Field("card_no")); else BlackCards.Remove(req.Field("card_no"));
                    return Oper("update_black_card", null);
                case "people/add_idcard":
                    if (string.IsNullOrEmpty(req.Field("id_number"))) return Reply(-3);
                    IdCards[req.Field("id_number")] = new JObject { ["idCard"] = req.Field("id_number"), ["name"] = req.Field("name"), ["validity"] = req.Field("validity_time"), ["time"] = Now.ToString() };
                    return Oper("add_idcard", null);
                case "people/select_idcard":
                    {
                        string id = req.Field("id_number");
                        return Page(req, IdCards.Values.Where(c => string.IsNullOrEmpty(id) || (string)c["idCard"] == id));
                    }
                case "people/delete_idcard":
                    if (!IdCards.Remove(req.Field("id_number") ?? "")) return Reply(-28);
                    return Oper("delete_idcard", null);
                case "people/add_fingerprint":
                    if (person == null) return Reply(-27);
                    if (string.IsNullOrEmpty(req.Field("finger_data"))) return Reply(-3);
                    if (person.Fingers.Count >= MaxFingers) return Reply(-50);
                    person.Fingers.Add(new KeyValuePair<string, bool>(req.Field("finger_data"), req.Field("is_alarm_finger") == "1"));
                    return Oper("add_fingerprint", uuid);
                case "people/delete_fingerprint":
                    if (person == null) return Reply(-27);
                    person.Fingers.Clear();
                    return Oper("delete_fingerprint", uuid);

                case "device/take_photo":
                    _captures++;
                    return Reply(0);
                case "device/last_verify_photo":
                    {
                        var last = Records.LastOrDefault(r => r.Image != null);
                        return last == null ? Reply(-105) : Reply(0, more: o => o["imageData"] = Convert.ToBase64String(last.Image));
                    }
                case "device/get_temperature":
                    {
                        var last = Records.LastOrDefault(r => r.Kind == "user" || r.Kind == "alarm");
                        if (last == null) return Reply(-105);
                        int limit = int.Parse(Config["temp_alarm_threshold"], CultureInfo.InvariantCulture);
                        return Reply(0, more: o => { o["TemperatureValue"] = last.Temperature; o["AbnormalStat"] = last.Temperature > limit ? 1 : 0; });
                    }
                case "device/net_config":
                case "device/threshold":
                case "device/dev_config":
                    foreach (var kv in req.Form) if (kv.Key != "password") Config[kv.Key] = kv.Value;
                    return Oper(op.Substring(7), null);
                case "device/get_system_param":
                    return Reply(0, more: o => { foreach (var kv in Config) o[kv.Key] = ConfigValue(kv.Value); });
                case "device/clear_data":
                    {
                        // level is a bit set: 1 people, 2 recognition records, 4 alarm records, 8 operation records;
                        // person_uuid and start/end time narrow it when given.
                        int level = int.Parse(req.Field("level") ?? "0", CultureInfo.InvariantCulture);
                        if (level < 0 || level > 1023) return Reply(-3);
                        long from = ParseTime(req.Field("start_time"), long.MinValue), to = ParseTime(req.Field("end_time"), long.MaxValue);
                        Func<string, long, bool> hit = (u, t) => (string.IsNullOrEmpty(uuid) || u == uuid) && t >= from && t <= to;
                        if ((level & 1) != 0) foreach (var p in People.Values.Where(p => hit(p.Uuid, p.Time)).ToList()) People.Remove(p.Uuid);
                        Records.RemoveAll(r => hit(r.Uuid, r.Time) && (((level & 2) != 0 && r.Kind == "user") || ((level & 4) != 0 && r.Kind == "alarm") || ((level & 8) != 0 && r.Kind == "oper")));
                        return Reply(0);
                    }
                case "device/restart":
                    return Reply(0);
                case "device/reset_factory_settings":
                    People.Clear(); Records.Clear(); BlackUsers.Clear(); BlackCards.Clear(); IdCards.Clear();
                    Config.Clear(); Config["dev_name"] = "FaceL-" + Address; Config["temp_alarm_threshold"] = "373";
                    Password = _initialPassword; _clockOffset = 0; _captures = 0;
                    return Reply(0);
                case "device/timesync":
                    {
                        if (req.Field("ntp") == "1") { _clockOffset = 0; return Reply(0); }
                        DateTime t;
                        if (!DateTime.TryParseExact(req.Field("time") ?? "", "yyyyMMddHHmmss", CultureInfo.InvariantCulture, DateTimeStyles.None, out t)) return Reply(-21);
                        _clockOffset = new DateTimeOffset(t).ToUnixTimeSeconds() - DateTimeOffset.Now.ToUnixTimeSeconds();
                        return Reply(0);
                    }
                case "device/update":
                    {
                        UploadedFile f;
                        if (!req.Files.TryGetValue("File", out f)) return Reply(-11);
                        if (req.Field("FileSize") != f.Data.Length.ToString()) return Reply(-11);
                        string md5 = Convert.ToHexString(MD5.HashData(f.Data));
                        if (!string.Equals(md5, req.Field("Md5"), StringComparison.OrdinalIgnoreCase)) return Reply(-12);
                        _firmware = req.Field("NewVersion");
                        return Oper("update", null);
                    }
                case "device/get_firmware_version":
                    return Reply(0, more: o => { o["Appfs_Ver"] = _firmware; o["Model_Ver"] = "stub"; o["mac"] = MacOf(Address); o["time"] = DateTimeOffset.FromUnixTimeSeconds(Now).ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss"); });
                case "device/get_status":
                    return Reply(0, more: o =>
                    {
                        o["UserCount"] = People.Count; o["MaxUserCount"] = MaxPeople;
                        o["FaceCount"] = People.Values.Count(p => p.Image != null); o["MaxFaceCount"] = MaxPeople;
                        o["CardCount"] = People.Values.Count(p => !string.IsNullOrEmpty(p.CardNo)); o["MaxCardCount"] = MaxPeople;
                        o["UserRecCount"] = Records.Count(r => r.Kind == "user"); o["MaxUserRecCount"] = MaxRecords;
                        o["AlarmRecCount"] = Records.Count(r => r.Kind == "alarm"); o["MaxAlarmRecCount"] = MaxRecords;
                        o["OperRecCount"] = Records.Count(r => r.Kind == "oper"); o["MaxOperRecCount"] = MaxRecords;
                        o["BlackUserCount"] = BlackUsers.Count; o["MaxBlackUserCount"] = MaxPeople;
                        o["BlackCardCount"] = BlackCards.Count; o["MaxBlackCardCount"] = MaxPeople;
                        o["CaptureFileCount"] = _captures; o["MaxCaptureFileCount"] = MaxRecords;
                    });

                case "device/records/delete_all": return DeleteRecords("user", r => true);
                case "device/records/select": return SelectRecords(req, "user", RecordFilter(req));
                case "device/records/delete": return DeleteRecords("user", RecordFilter(req));
                case "device/records/delete_all_alarm": return DeleteRecords("alarm", r => true);
                case "device/records/select_alarm": return SelectRecords(req, "alarm", AlarmFilter(req));
                case "device/records/delete_alarm": return DeleteRecords("alarm", AlarmFilter(req));
                case "device/records/delete_all_oper": return DeleteRecords("oper", r => true);
                case "device/records/select_oper": return SelectRecords(req, "oper", RecordFilter(req));
                case "device/records/delete_oper": return DeleteRecords("oper", RecordFilter(req));
                case "device/records/select_witness": return SelectRecords(req, "witness", r => true);
            }
            return Reply(-1);
        }

        private string Oper(string operation, string uuid)
        {
            Records.Add(new LinuxFaceRecord { Kind = "oper", Operation = operation, Uuid = uuid, Time = Now });
            return Reply(0);
        }

        private static JToken ConfigValue(string v)
        {
            long n;
            return long.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out n) ? (JToken)n : v;
        }

        private static JObject PersonJson(LinuxFacePerson p)
        {
            return new JObject
            {
                ["person_uuid"] = p.Uuid, ["name"] = p.Name, ["card_no"] = p.CardNo, ["time"] = p.Time.ToString(),
                ["validity"] = p.Validity, ["imageData"] = p.Image == null ? null : Convert.ToBase64String(p.Image)
            };
        }

        private static JObject RecordJson(LinuxFaceRecord r)
        {
            return new JObject
            {
                ["person_uuid"] = r.Uuid, ["name"] = r.Name, ["card_no"] = r.CardNo, ["time"] = r.Time.ToString(),
                ["operation"] = r.Operation ?? r.AlarmCode, ["imageData"] = r.Image == null ? null : Convert.ToBase64String(r.Image)
            };
        }

        private Func<LinuxFaceRecord, bool> RecordFilter(StubRequest req)
        {
            string name = req.Field("name"), uuid = req.Field("person_uuid");
            long from = ParseTime(req.Field("start_time"), long.MinValue), to = ParseTime(req.Field("end_time"), long.MaxValue);
            return r => (name == null || (r.Name ?? "").Contains(name)) && (uuid == null || r.Uuid == uuid) && r.Time >= from && r.Time <= to;
        }

        private Func<LinuxFaceRecord, bool> AlarmFilter(StubRequest req)
        {
            string code = req.Field("AlarmCode");
            Func<LinuxFaceRecord, bool> time = RecordFilter(req);
            return r => (string.IsNullOrEmpty(code) || r.AlarmCode == code) && time(r);
        }

        private string SelectRecords(StubRequest req, string kind, Func<LinuxFaceRecord, bool> filter)
        {
            return Page(req, Records.Where(r => r.Kind == kind && filter(r)).Select(RecordJson));
        }

        private string DeleteRecords(string kind, Func<LinuxFaceRecord, bool> filter)
        {
            int n = Records.RemoveAll(r => r.Kind == kind && filter(r));
            return Reply(0, count: n);
        }

        private static string Page(StubRequest req, IEnumerable<JObject> items)
        {
            var all = items.ToList();
            int page, size;
            int.TryParse(req.Field("page"), out page);
            if (!int.TryParse(req.Field("per_page"), out size) || size <= 0) size = Math.Max(all.Count, 1);
            var rows = all.Skip(Math.Max(page - 1, 0) * size).Take(size);
            return Reply(0, new JArray(rows), all.Count);
        }

        /// <summary>Unix seconds, or a date text such as "2024-05-01 08:00:00".</summary>
        private static long ParseTime(string s, long fallback)
        {
            long n;
            DateTime t;
            if (string.IsNullOrEmpty(s)) return fallback;
            if (long.TryParse(s, out n)) return n;
            return DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.None, out t) ? new DateTimeOffset(t).ToUnixTimeSeconds() : fallback;
        }
    }
}
