// Stand-in helper for the HTTP devices (Linux face terminal, HQ face gate, parking platform, LCD screen): one HttpListener on a 127.0.0.x address, form and multipart parsing.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace QuameNex.Stubs.Devices
{
    public sealed class UploadedFile
    {
        public string FileName;
        public byte[] Data;
    }

    public sealed class StubRequest
    {
        public string Method, Path, Authorization;
        public System.Collections.Specialized.NameValueCollection Query;
        public byte[] Body;
        public readonly Dictionary<string, string> Form = new Dictionary<string, string>();
        public readonly Dictionary<string, UploadedFile> Files = new Dictionary<string, UploadedFile>();
        public int Status = 200;

        public string Field(string name) { string v; return Form.TryGetValue(name, out v) ? v : null; }
        public JObject Json() { return JsonConvert.DeserializeObject<JObject>(Encoding.UTF8.GetString(Body), new JsonSerializerSettings { DateParseHandling = DateParseHandling.None }); }
    }

    public abstract class HttpStub : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        protected readonly object Sync = new object();
        public string Address { get; }
        public int Port { get; }

        protected HttpStub(string address, int port)
        {
            Address = address;
            Port = port;
        }

        public void Start()
        {
            _listener.Prefixes.Add(string.Format("http://{0}:{1}/", Address, Port));
            _listener.Start();
            Task.Run(Loop);
        }

        public virtual void Dispose()
        {
            try { _listener.Close(); } catch { }
        }

        /// <summary>Answers one request (under Sync) with JSON text; may set req.Status.</summary>
        protected abstract string Handle(StubRequest req);

        private async Task Loop()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = await _listener.GetContextAsync(); }
                catch { return; }
                _ = Task.Run(() => Serve(ctx));
            }
        }

        private void Serve(HttpListenerContext ctx)
        {
            string text;
            int status;
            try
            {
                StubRequest req = Read(ctx.Request);
                lock (Sync) text = Handle(req);
                status = req.Status;
            }
            catch (Exception ex)
            {
                status = 500;
                text = JsonConvert.SerializeObject(new { error = ex.Message });
            }
            try
            {
                byte[] bytes = Encoding.UTF8.GetBytes(text ?? string.Empty);
                ctx.Response.StatusCode = status;
                ctx.Response.ContentType = "application/json; charset=utf-8";
                ctx.Response.ContentLength64 = bytes.Length;
                ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                ctx.Response.Close();
            }
            catch { }
        }

        private static StubRequest Read(HttpListenerRequest r)
        {
            var req = new StubRequest { Method = r.HttpMethod, Path = r.Url.AbsolutePath, Query = r.QueryString, Authorization = r.Headers["Authorization"] };
            using (var ms = new MemoryStream())
            {
                r.InputStream.CopyTo(ms);
                req.Body = ms.ToArray();
            }
            string type = r.ContentType ?? string.Empty;
            if (type.StartsWith("multipart/form-data", StringComparison.OrdinalIgnoreCase))
                ParseMultipart(req, Regex.Match(type, "boundary=\"?([^\";]+)").Groups[1].Value);
            else if (type.StartsWith("application/x-www-form-urlencoded", StringComparison.OrdinalIgnoreCase))
            {
                var nv = HttpUtility.ParseQueryString(Encoding.UTF8.GetString(req.Body), Encoding.UTF8);
                foreach (string k in nv.AllKeys) if (k != null) req.Form[k] = nv[k];
            }
            return req;
        }

        private static void ParseMultipart(StubRequest req, string boundary)
        {
            byte[] body = req.Body;
            byte[] delim = Encoding.ASCII.GetBytes("--" + boundary);
            byte[] headEnd = Encoding.ASCII.GetBytes("\r\n\r\n");
            int pos = body.AsSpan().IndexOf(delim);
            while (pos >= 0)
            {
                int start = pos + delim.Length;
                if (start + 1 >= body.Length || (body[start] == '-' && body[start + 1] == '-')) break;
                start += 2;
                int next = body.AsSpan(start).IndexOf(delim);
                if (next < 0) break;
                next += start;
                int h = body.AsSpan(start, next - start).IndexOf(headEnd);
                if (h < 0) break;
                string headers = Encoding.UTF8.GetString(body, start, h);
                int dataStart = start + h + 4, dataEnd = Math.Max(dataStart, next - 2);
                byte[] data = body.AsSpan(dataStart, dataEnd - dataStart).ToArray();
                Match name = Regex.Match(headers, "[; ]name=\"?([^\";\r\n]*)"), file = Regex.Match(headers, "filename=\"?([^\";\r\n]*)");
                if (file.Success) req.Files[name.Groups[1].Value] = new UploadedFile { FileName = file.Groups[1].Value, Data = data };
                else if (name.Success) req.Form[name.Groups[1].Value] = Encoding.UTF8.GetString(data);
                pos = next;
            }
        }

        /// <summary>JPEG, PNG or BMP by magic bytes: what a terminal can decode.</summary>
        public static bool IsImage(byte[] b)
        {
            if (b == null || b.Length < 4) return false;
            return (b[0] == 0xFF && b[1] == 0xD8) || (b[0] == 0x89 && b[1] == 'P' && b[2] == 'N' && b[3] == 'G') || (b[0] == 'B' && b[1] == 'M');
        }

        /// <summary>A MAC made from the IPv4 address, e.g. 127.0.0.2 → 02:00:7F:00:00:02.</summary>
        public static string MacOf(string ip)
        {
            byte[] a = IPAddress.Parse(ip).GetAddressBytes();
            return string.Format("02:00:{0:X2}:{1:X2}:{2:X2}:{3:X2}", a[0], a[1], a[2], a[3]);
        }
    }
}
