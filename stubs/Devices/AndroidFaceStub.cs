// Stand-in for the Android ("AD") face terminal: UDP JSON on <ip>:22334, reading import/delete sheets and photos from the FTP server's root folder and keeping the enrolled users.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NPOI.SS.UserModel;

namespace QuameNex.Stubs.Devices
{
    public sealed class AndroidFaceUser
    {
        public string Id, Name, Card, Type, PhotoFile, Finger;
        public bool Visitor;
    }

    public sealed class AndroidFaceStub : IDisposable
    {
        public const int Port = 22334, Capacity = 50000;
        public string Address { get; }
        public string FtpRoot { get; }
        /// <summary>Pause before answering a command: add_visitor writes its task row only after sending.</summary>
        public int ReplyDelayMs = 200;
        public readonly Dictionary<string, AndroidFaceUser> Users = new Dictionary<string, AndroidFaceUser>();
        private readonly BlockingCollection<KeyValuePair<IPEndPoint, JObject>> _jobs = new BlockingCollection<KeyValuePair<IPEndPoint, JObject>>();
        private UdpClient _udp;

        static AndroidFaceStub() { Encoding.RegisterProvider(CodePagesEncodingProvider.Instance); }

        public AndroidFaceStub(string address, string ftpRoot)
        {
            Address = address;
            FtpRoot = ftpRoot;
        }

        public void Start()
        {
            _udp = new UdpClient(new IPEndPoint(IPAddress.Parse(Address), Port));
            Task.Run(async () =>
            {
                while (true)
                {
                    UdpReceiveResult r;
                    try { r = await _udp.ReceiveAsync(); } catch (ObjectDisposedException) { return; } catch (SocketException) { continue; }
                    JObject msg = null;
                    try { msg = JsonConvert.DeserializeObject<JObject>(Decode(r.Buffer)); } catch (JsonException) { }
                    if (msg != null) _jobs.Add(new KeyValuePair<IPEndPoint, JObject>(r.RemoteEndPoint, msg));
                }
            });
            new Thread(() =>
            {
                foreach (var job in _jobs.GetConsumingEnumerable())
                    try { Process(job.Key, job.Value); } catch (Exception ex) { Console.Error.WriteLine("AD stand-in: " + ex.Message); }
            }) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            _udp?.Dispose();
            _jobs.CompleteAdding();
        }

        /// <summary>
        /// Text of a datagram. On .NET Core the project sends UTF8(GBK.GetString(UTF8(json))) (Encoding.Default is UTF-8);
        /// that is undone when it round-trips. Plain UTF-8 and plain GBK (Windows) are read too: the first reading made
        /// only of ASCII and CJK characters wins.
        /// </summary>
        public static string Decode(byte[] data)
        {
            var utf8 = new UTF8Encoding(false, true);
            var gbk = Encoding.GetEncoding("GBK", EncoderFallback.ExceptionFallback, DecoderFallback.ExceptionFallback);
            Func<Func<string>, string> attempt = f => { try { return f(); } catch (ArgumentException) { return null; } };
            string s = attempt(() => utf8.GetString(data));
            string undone = s == null ? null : attempt(() => utf8.GetString(gbk.GetBytes(s)));
            string g = attempt(() => gbk.GetString(data));
            foreach (string c in new[] { undone, s, g })
                if (c != null && c.All(ch => ch < 128 || (ch >= 0x4E00 && ch <= 0x9FFF) || (ch >= 0x3000 && ch <= 0x303F) || (ch >= 0xFF00 && ch <= 0xFFEF)))
                    return c;
            return s ?? Encoding.GetEncoding("GBK").GetString(data);
        }

        private void Send(IPEndPoint to, JToken data, JToken msgid)
        {
            byte[] b = Encoding.UTF8.GetBytes(new JObject { ["cmd"] = "reply", ["data"] = data, ["msgid"] = msgid }.ToString(Formatting.None));
            _udp.Send(b, b.Length, to);
        }

        private static JObject Result(string action, string userId, string error, JObject extra = null)
        {
            var o = new JObject { ["action"] = action };
            if (userId != null) o["user_id"] = userId;
            if (extra != null) o.Merge(extra);
            o["ret"] = error == null ? "ok" : "fail";
            if (error != null) o["error_code"] = error;
            return o;
        }

        private void Process(IPEndPoint from, JObject msg)
        {
            JToken msgid = msg["msgid"] ?? 0;
            JObject data = msg["data"] as JObject ?? new JObject();
            string action = (string)data["action"];
            Func<string, string> f = k => (string)data[k] ?? string.Empty;
            Thread.Sleep(ReplyDelayMs);
            if ((string)msg["cmd"] == "dispatch")
                Send(from, "ok", msgid);
            else if ((string)msg["cmd"] != "request")
                return;
            lock (Users)
            {
                switch (action)
                {
                    case "import_employee":
                        {
                            string folder = Path.Combine(FtpRoot, f("path").Trim('/'));
                            var rows = ReadSheet(Path.Combine(folder, f("file_name")));
                            if (rows == null) { Send(from, Result(action, null, "file_not_exits"), msgid); return; }
                            foreach (var row in rows)
                            {
                                string id = Cell(row, "编号"), photo = Path.Combine(folder, Cell(row, "照片"));
                                string err = Enrol(new AndroidFaceUser { Id = id, Name = Cell(row, "姓名"), Card = Cell(row, "卡号"), Type = Cell(row, "用户类型"), Finger = Cell(row, "指纹"), PhotoFile = photo });
                                Send(from, Result(action, id, err), msgid);
                            }
                            Send(from, Result(action, null, null), msgid);
                            return;
                        }
                    case "delete_user_task":
                        {
                            var rows = ReadSheet(Path.Combine(FtpRoot, f("path").Trim('/'), f("file_name")));
                            if (rows == null) { Send(from, Result(action, null, "file_not_exits"), msgid); return; }
                            foreach (var row in rows)
                            {
                                string id = Cell(row, "user_id");
                                Send(from, Result(action, id, Users.Remove(id) ? null : "id_not_exits"), msgid);
                            }
                            Send(from, Result(action, null, null), msgid);
                            return;
                        }
                    case "delete_user_info":
                        Send(from, Result(action, f("user_id"), Users.Remove(f("user_id")) ? null : "id_not_exits"), msgid);
                        return;
                    case "add_visitor":
                        {
                            var user = new AndroidFaceUser { Id = f("user_id"), Name = f("user_name"), Card = f("user_card"), PhotoFile = Path.Combine(FtpRoot, f("img_path")), Visitor = true };
                            Send(from, Result(action, user.Id, Enrol(user)), msgid);
                            return;
                        }
                    case "authenticate_log":
                        Send(from, Result(action, null, null, new JObject { ["recordId"] = msgid, ["user_count"] = Users.Count }), msgid);
                        return;
                    case "verification_log":
                        {
                            var user = Users.Values.FirstOrDefault(u => f("user_card").Length > 0 ? u.Card == f("user_card") : u.Name == f("user_name"));
                            if (user == null) { Send(from, Result(action, null, "id_not_exits"), msgid); return; }
                            // The capture is put where the request says, under the FTP root, named after the card.
                            string dir = Path.Combine(FtpRoot, f("path")), name = (user.Card.Length > 0 ? user.Card : user.Id) + ".jpg";
                            Directory.CreateDirectory(dir);
                            // The returned picture is a copy of the enrolled photo, not a fresh
                            // camera capture as a real terminal would take.
                            File.Copy(user.PhotoFile, Path.Combine(dir, name), true);
                            Send(from, Result(action, null, null, new JObject { ["user_name"] = user.Name, ["user_card"] = user.Card, ["path"] = f("path") + "/" + name }), msgid);
                            return;
                        }
                    case "temperature_log":
                        {
                            AndroidFaceUser user;
                            Users.TryGetValue(f("user_id"), out user);
                            var extra = new JObject { ["recordId"] = f("recordId"), ["user_card"] = f("user_card") };
                            // The temperature is always a fixed 36.5 for any known user, where a
                            // real terminal reports the value it measured.
                            if (user != null) extra["temperature"] = "36.5";
                            Send(from, Result(action, f("user_id"), user == null ? "id_not_exits" : null, extra), msgid);
                            return;
                        }
                    default:
                        Send(from, Result(action, null, "error_undefine"), msgid);
                        return;
                }
            }
        }

        /// <summary>Adds or replaces a user whose photo is on the FTP root; returns the terminal's error_code or null.</summary>
        private string Enrol(AndroidFaceUser u)
        {
            if (string.IsNullOrEmpty(u.Id)) return "id_not_exits";
            if (!File.Exists(u.PhotoFile)) return "file_not_exits";
            if (!HttpStub.IsImage(File.ReadAllBytes(u.PhotoFile))) return "no_face";
            if (!Users.ContainsKey(u.Id) && Users.Count >= Capacity) return "max_user";
            Users[u.Id] = u;
            return null;
        }

        private static string Cell(Dictionary<string, string> row, string name)
        {
            string v;
            return row.TryGetValue(name, out v) ? v : string.Empty;
        }

        /// <summary>Rows of the first sheet keyed by the header row (.xls or .xlsx, whatever the name says); null if unreadable.</summary>
        private static List<Dictionary<string, string>> ReadSheet(string file)
        {
            if (!File.Exists(file)) return null;
            try
            {
                using (var fs = File.OpenRead(file))
                {
                    ISheet sheet = WorkbookFactory.Create(fs).GetSheetAt(0);
                    var fmt = new DataFormatter();
                    IRow head = sheet.GetRow(sheet.FirstRowNum);
                    var rows = new List<Dictionary<string, string>>();
                    for (int i = sheet.FirstRowNum + 1; i <= sheet.LastRowNum; i++)
                    {
                        IRow r = sheet.GetRow(i);
                        if (r == null) continue;
                        var row = new Dictionary<string, string>();
                        for (int c = 0; c < head.LastCellNum; c++)
                            row[fmt.FormatCellValue(head.GetCell(c))] = fmt.FormatCellValue(r.GetCell(c));
                        rows.Add(row);
                    }
                    return rows;
                }
            }
            catch (Exception) { return null; }
        }
    }
}
