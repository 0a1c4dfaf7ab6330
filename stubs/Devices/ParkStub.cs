// Stand-in for the parking platform (zld): HTTP JSON on 127.0.0.1:<port>, checking each request's MD5 sign with the lot's ukey and keeping lots, channels, authorised cars and visitor cars.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace QuameNex.Stubs.Devices
{
    public sealed class ParkLot
    {
        public string ParkId, Ukey, Name, Address = "", Manager = "", Mobile = "";
        public int TotalLots, ParkType;
        public readonly List<JObject> Channels = new List<JObject>();
        /// <summary>carnum → the docarauth parameters last accepted for it.</summary>
        public readonly Dictionary<string, JObject> Cars = new Dictionary<string, JObject>();
        public readonly List<JObject> VisitorCars = new List<JObject>();
        public readonly List<JObject> DoorOperations = new List<JObject>();
    }

    public sealed class ParkStub : HttpStub
    {
        public readonly Dictionary<string, ParkLot> Lots = new Dictionary<string, ParkLot>();

        public ParkStub(int port, string address = "127.0.0.1") : base(address, port) { }

        public ParkLot AddLot(string parkId, string ukey, string name = null, int totalLots = 100)
        {
            lock (Sync) return Lots[parkId] = new ParkLot { ParkId = parkId, Ukey = ukey, Name = name ?? "Park " + parkId, TotalLots = totalLots };
        }

        public void AddChannel(string parkId, string channelId, string name, string channelNo = null, string lcd = "", string iosign = "0")
        {
            lock (Sync) Lots[parkId].Channels.Add(new JObject { ["channelid"] = channelId, ["channelname"] = name, ["channelno"] = channelNo ?? channelId, ["lcd"] = lcd, ["iosign"] = iosign });
        }

        public void AddCar(string parkId, string carNum)
        {
            lock (Sync) Lots[parkId].Cars[carNum] = new JObject { ["carnum"] = carNum, ["parkid"] = parkId };
        }

        private static string Reply(string state, string errmsg, JToken data = null, Action<JObject> more = null)
        {
            var o = new JObject { ["state"] = state, ["errmsg"] = errmsg, ["data"] = data ?? new JArray() };
            more?.Invoke(o);
            return o.ToString(Formatting.None);
        }

        /// <summary>InterfaceHelper.GetSign: params (without sign) sorted by key, "k=v&amp;…", ukey appended, lower-cased, MD5 hex.</summary>
        public static string Sign(IEnumerable<KeyValuePair<string, object>> ps, string ukey, bool ordinal = false)
        {
            var sorted = ordinal ? ps.OrderBy(x => x.Key, StringComparer.Ordinal) : ps.OrderBy(x => x.Key);
            string text = string.Join("&", sorted.Select(x => x.Key + "=" + x.Value)) + ukey;
            return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(text.ToLower()))).ToLowerInvariant();
        }

        protected override string Handle(StubRequest req)
        {
            JObject body = req.Json() ?? new JObject();
            var ps = body.Properties().Where(p => p.Name != "sign")
                .Select(p => new KeyValuePair<string, object>(p.Name, p.Value is JValue v ? v.Value : p.Value.ToString(Formatting.None))).ToList();
            string parkId = (string)body["parkid"];
            ParkLot lot;
            if (parkId == null || !Lots.TryGetValue(parkId, out lot)) return Reply("0", "车场不存在");
            string sign = (string)body["sign"] ?? "";
            if (!sign.Equals(Sign(ps, lot.Ukey), StringComparison.OrdinalIgnoreCase) && !sign.Equals(Sign(ps, lot.Ukey, true), StringComparison.OrdinalIgnoreCase))
                return Reply("0", "签名错误");
            switch (req.Path)
            {
                case "/monitor/heart":
                    return Reply("1", "");
                case "/zld/parkapi/syncParkInfo":
                    return Reply("1", "", null, o =>
                    {
                        o["parkid"] = lot.ParkId; o["park_name"] = lot.Name; o["total_lots"] = lot.TotalLots;
                        o["empty_lots"] = Math.Max(lot.TotalLots - lot.Cars.Count, 0); o["park_type"] = lot.ParkType;
                        o["park_address"] = lot.Address; o["park_manager"] = lot.Manager; o["mobile"] = lot.Mobile;
                    });
                case "/zld/parkapi/parkchannel":
                    return Reply("1", "", new JArray(lot.Channels.Select(c => c.DeepClone())));
                case "/zld/parkapi/openDoor":
                    {
                        string id = (string)body["channelid"];
                        if (!lot.Channels.Any(c => (string)c["channelid"] == id)) return Reply("0", "通道不存在");
                        lot.DoorOperations.Add((JObject)body.DeepClone());
                        return Reply("1", "");
                    }
                case "/zld/parkapi/docarauth":
                    {
                        string car = (string)body["carnum"];
                        int opt = (int?)body["opt_type"] ?? 0;
                        if (string.IsNullOrEmpty(car)) return Reply("0", "车牌号不能为空");
                        if (opt != 3 && (double?)body["begin_time"] > (double?)body["end_time"]) return Reply("0", "开始时间需小于等于截止时间");
                        bool known = lot.Cars.ContainsKey(car);
                        if (opt == 1) { if (known) return Reply("0", "车辆已存在"); lot.Cars[car] = (JObject)body.DeepClone(); }
                        else if (opt == 2) { if (!known) return Reply("0", "车辆不存在"); lot.Cars[car] = (JObject)body.DeepClone(); }
                        else if (opt == 3) { if (!known) return Reply("0", "车辆不存在"); lot.Cars.Remove(car); }
                        else return Reply("0", "操作类型错误");
                        return Reply("1", "");
                    }
                case "/zld/visitor/visitor":
                    if ((double?)body["startTime"] > (double?)body["endTime"]) return Reply("0", "开始时间需小于等于结束时间");
                    lot.VisitorCars.Add((JObject)body.DeepClone());
                    return Reply("1", "");
            }
            req.Status = 404;
            return Reply("0", "not found");
        }
    }
}
