// Stand-in for the parking LCD screen: HTTP on <ip>:8090 (/textAdvert, /videoAdvert, /videoAdvertAdd, /setConfig) and the UDP FFFFFFFF probe answered with FFFFFFFF{"ip","mac","port","gateway","mask"}.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace QuameNex.Stubs.Devices
{
    public sealed class LcdStub : HttpStub
    {
        public const int MaxVideos = 3;
        public string Password { get; }
        public readonly string[] Texts = new string[4];
        /// <summary>File name → bytes of the videos/pictures on the screen.</summary>
        public readonly Dictionary<string, byte[]> Videos = new Dictionary<string, byte[]>();
        public JObject Config;
        private UdpClient _probe;

        public LcdStub(string address, string password = "12345678", int port = 8090) : base(address, port)
        {
            Password = password;
        }

        /// <summary>
        /// Answers the 4-byte FF FF FF FF probe received on listenAddress:probePort, to the sender's endpoint.
        /// The real screen listens on 30078, which LCDHelper itself holds on every address of this machine.
        /// </summary>
        public void StartProbe(string listenAddress, int probePort)
        {
            _probe = new UdpClient(new IPEndPoint(IPAddress.Parse(listenAddress), probePort));
            Task.Run(async () =>
            {
                while (true)
                {
                    UdpReceiveResult r;
                    try { r = await _probe.ReceiveAsync(); } catch { return; }
                    if (r.Buffer.Length != 4 || r.Buffer.Any(b => b != 0xFF)) continue;
                    string json = new JObject { ["ip"] = Address, ["mac"] = MacOf(Address), ["port"] = Port.ToString(), ["gateway"] = "127.0.0.1", ["mask"] = "255.0.0.0" }.ToString(Formatting.None);
                    byte[] reply = new byte[] { 0xFF, 0xFF, 0xFF, 0xFF }.Concat(Encoding.UTF8.GetBytes(json)).ToArray();
                    try { _probe.Send(reply, reply.Length, r.RemoteEndPoint); } catch (SocketException) { }
                }
            });
        }

        public override void Dispose()
        {
            base.Dispose();
            _probe?.Dispose();
        }

        private static string Reply(bool ok, string msg, JToken data = null)
        {
            return new JObject { ["success"] = ok, ["result"] = ok ? 0 : -1, ["msg"] = msg, ["data"] = data }.ToString(Formatting.None);
        }

        private JArray VideoList() { return new JArray(Videos.Keys.OrderBy(k => k, StringComparer.Ordinal)); }

        protected override string Handle(StubRequest req)
        {
            switch (req.Path)
            {
                case "/textAdvert":
                    for (int i = 0; i < 4; i++) Texts[i] = req.Query["text" + (i + 1)] ?? string.Empty;
                    return Reply(true, "", new JArray(Texts));
                case "/videoAdvert":
                    {
                        string type = req.Query["type"];
                        if (type == "clear") { Videos.Clear(); return Reply(true, "", VideoList()); }
                        if (type == "delete")
                            return Videos.Remove(req.Query["photoName"] ?? "") ? Reply(true, "", VideoList()) : Reply(false, "文件不存在");
                        return Reply(false, "type参数错误");
                    }
                case "/videoAdvertAdd":
                    {
                        if (req.Files.Count == 0) return Reply(false, "没有文件");
                        var names = req.Files.Values.Select(f => f.FileName).Union(Videos.Keys).Distinct().Count();
                        if (names > MaxVideos) return Reply(false, "最多" + MaxVideos + "个视频");
                        foreach (var f in req.Files.Values) Videos[f.FileName] = f.Data;
                        return Reply(true, "", VideoList());
                    }
                case "/setConfig":
                    {
                        if (req.Field("pass") != Password) return Reply(false, "密码错误");
                        JObject cfg;
                        try { cfg = JsonConvert.DeserializeObject<JObject>(req.Field("config") ?? ""); }
                        catch (JsonException) { cfg = null; }
                        if (cfg == null) return Reply(false, "config参数错误");
                        Config = cfg;
                        return Reply(true, "", cfg);
                    }
            }
            req.Status = 404;
            return Reply(false, "not found");
        }
    }
}
