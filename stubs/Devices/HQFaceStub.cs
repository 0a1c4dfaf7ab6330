// Stand-in for the HQ face gate ("HQFace"): HTTP POST /action/<Op> with Basic auth admin:<password>, keeping persons, settings and its clock.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace QuameNex.Stubs.Devices
{
    public sealed class HQFaceStub : HttpStub
    {
        public const int MaxPersons = 10000;
        public string Password { get; private set; }
        public int DeviceId { get; }
        public string Version = "HQ-stub-1.0";
        /// <summary>CustomizeID → the person's info (plus "picinfo" bytes in Pictures).</summary>
        public readonly Dictionary<string, JObject> Persons = new Dictionary<string, JObject>();
        public readonly Dictionary<string, byte[]> Pictures = new Dictionary<string, byte[]>();
        /// <summary>Settings group (NetParam, Sound, DoorCondition, FaceParam, SysCfg, GeneralParam) → what Set* stored.</summary>
        public readonly Dictionary<string, JObject> Settings = new Dictionary<string, JObject>();
        private readonly string _initialPassword;
        private TimeSpan _clockOffset;

        public HQFaceStub(string address, int port, string password = "admin", int deviceId = 1) : base(address, port)
        {
            Password = _initialPassword = password;
            DeviceId = deviceId;
        }

        private JObject Defaults(string group)
        {
            switch (group)
            {
                case "NetParam": return new JObject { ["IPAddr"] = Address, ["Submask"] = "255.0.0.0", ["Gateway"] = "127.0.0.1", ["ListenPort"] = 5000, ["WebPort"] = Port };
                case "FaceParam": return new JObject { ["recDistance"] = "0" };
                default: return new JObject();
            }
        }

        private static string Reply(string op, string result, string detail, JObject info = null)
        {
            info = info ?? new JObject { ["Result"] = result, ["Detail"] = detail };
            return new JObject { ["operator"] = op, ["code"] = 200, ["info"] = info }.ToString(Formatting.None);
        }

        private static string Fail(string op, int code) { return Reply(op, "Fail", code.ToString()); }

        private bool Authorized(string header)
        {
            if (header == null || !header.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase)) return false;
            try { return Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6).Trim())) == "admin:" + Password; }
            catch (FormatException) { return false; }
        }

        protected override string Handle(StubRequest req)
        {
            if (!req.Path.StartsWith("/action/")) { req.Status = 404; return "{}"; }
            string op = req.Path.Substring(8);
            if (!Authorized(req.Authorization)) { req.Status = 401; return Reply(op, "Fail", "Unauthorized"); }
            JObject body = req.Body.Length == 0 ? new JObject() : req.Json();
            JObject info = body["info"] as JObject;
            int? devId = (int?)(info?["DeviceID"] ?? body["DeviceID"]);
            if (devId.HasValue && devId != DeviceId) return Fail(op, 463);
            switch (op)
            {
                case "GetSysTime":
                    {
                        DateTime t = DateTime.Now + _clockOffset;
                        return Reply(op, null, null, new JObject { ["Year"] = t.Year, ["Month"] = t.Month, ["Day"] = t.Day, ["Hour"] = t.Hour, ["Minute"] = t.Minute, ["Second"] = t.Second });
                    }
                case "GetSysParam":
                    return Reply(op, null, null, new JObject { ["DeviceID"] = DeviceId, ["Version"] = Version });
                case "SearchPersonNum":
                    return Reply(op, null, null, new JObject { ["MaxListsNum"] = MaxPersons, ["PersonNum"] = Persons.Count });
                case "RebootDevice":
                    // Answers OK without restarting anything: persons, settings, password and
                    // clock offset all stay as they were, unlike a real reboot.
                    return Reply(op, "OK", "");
            }
            if (op.StartsWith("Get"))
            {
                string group = op.Substring(3);
                if (group == "Sound" || group == "NetParam" || group == "DoorCondition" || group == "FaceParam" || group == "SysCfg" || group == "GeneralParam")
                {
                    JObject v = Defaults(group);
                    JObject set;
                    if (Settings.TryGetValue(group, out set)) v.Merge(set);
                    return Reply(op, null, null, v);
                }
                return Fail(op, 461);
            }
            if (info == null) return Fail(op, 462);
            switch (op)
            {
                case "SetUserPwd":
                    if ((string)info["User"] != "admin" || string.IsNullOrEmpty((string)info["Pwd"])) return Fail(op, 462);
                    Password = (string)info["Pwd"];
                    return Reply(op, "OK", "");
                case "SetSysTime":
                    try
                    {
                        var t = new DateTime((int)info["Year"], (int)info["Month"], (int)info["Day"], (int)info["Hour"], (int)info["Minute"], (int)info["Second"]);
                        _clockOffset = t - DateTime.Now;
                        return Reply(op, "OK", "");
                    }
                    catch (Exception) { return Fail(op, 462); }
                case "EditPersonNew":
                    {
                        string id = (string)info["CustomizeID"];
                        if (string.IsNullOrEmpty(id)) return Fail(op, 464);
                        if (info["IdType"] == null) return Fail(op, 467);
                        string pic = (string)body["picinfo"];
                        if (string.IsNullOrEmpty(pic)) return Fail(op, 481);
                        byte[] bytes;
                        try { bytes = Convert.FromBase64String(pic); } catch (FormatException) { return Fail(op, 468); }
                        if (!IsImage(bytes)) return Fail(op, 477);
                        string card = (string)info["MjCardNo"];
                        if (!string.IsNullOrEmpty(card) && Persons.Any(p => p.Key != id && (string)p.Value["MjCardNo"] == card)) return Fail(op, 473);
                        if (!Persons.ContainsKey(id) && Persons.Count >= MaxPersons) return Fail(op, 482);
                        Persons[id] = (JObject)info.DeepClone();
                        Pictures[id] = bytes;
                        return Reply(op, "OK", "");
                    }
                case "DeletePerson":
                    {
                        var ids = ((string)info["CustomizeID"] ?? "").Trim('[', ']').Split(',').Select(x => x.Trim()).Where(x => x.Length > 0).ToList();
                        if (ids.Count == 0 || ids.Any(x => !Persons.ContainsKey(x))) return Fail(op, 464);
                        foreach (string id in ids) { Persons.Remove(id); Pictures.Remove(id); }
                        return Reply(op, "OK", "");
                    }
                case "DeleteAllPerson":
                    if ((int?)info["DeleteAllPersonCheck"] != 1) return Fail(op, 462);
                    Persons.Clear(); Pictures.Clear();
                    return Reply(op, "OK", "");
                case "SetFactoryDefault":
                    {
                        Func<string, bool> on = k => (int?)info[k] == 1;
                        if (on("DefaltPerson")) { Persons.Clear(); Pictures.Clear(); }
                        if (on("DefaltNetPar")) Settings.Remove("NetParam");
                        if (on("DefaltSoundSet")) Settings.Remove("Sound");
                        if (on("DefaltDoorSet")) Settings.Remove("DoorCondition");
                        if (on("DefaltCapture")) Settings.Remove("FaceParam");
                        if (on("DefaltSystemSettings")) { Settings.Remove("SysCfg"); Password = _initialPassword; _clockOffset = TimeSpan.Zero; }
                        if (on("DefaltServerBasicPara")) Settings.Remove("GeneralParam");
                        return Reply(op, "OK", "");
                    }
            }
            if (op.StartsWith("Set"))
            {
                string group = op.Substring(3);
                if (group == "Sound" || group == "NetParam" || group == "DoorCondition" || group == "FaceParam" || group == "SysCfg" || group == "GeneralParam")
                {
                    var v = (JObject)info.DeepClone();
                    v.Remove("password");
                    JObject old;
                    if (Settings.TryGetValue(group, out old)) { old.Merge(v); v = old; }
                    Settings[group] = v;
                    return Reply(op, "OK", "");
                }
            }
            return Fail(op, 461);
        }
    }
}
