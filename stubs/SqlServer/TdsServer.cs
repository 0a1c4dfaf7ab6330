// Stand-in for SQL Server: the TDS 7.4 front end that System.Data.SqlClient talks to (no TLS), each connection running its T-SQL on a TSqlEngine.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Numerics;
using System.Text;
using System.Threading;

namespace QuameNex.Stubs.SqlServer
{
    /// <summary>
    /// Accepts TCP connections on the loopback address only, unlike SQL Server, which can also take
    /// remote clients. Each connection gets a Session on its own background thread, with a server
    /// process id counting up from 51. The Session reads whole TDS messages and runs batches, RPCs
    /// and transaction requests on a TSqlEngine over one SQLite file. It then writes the reply
    /// tokens back in packets of the negotiated size. Stop closes the listener and every client
    /// still open.
    /// </summary>
    public sealed class TdsServer : IDisposable
    {
        static TdsServer() { Encoding.RegisterProvider(CodePagesEncodingProvider.Instance); }

        readonly string _db;
        readonly List<TcpClient> _clients = new List<TcpClient>();
        TcpListener _listener;
        int _spid = 50;

        public int Port { get; private set; }

        public TdsServer(string sqliteFile, int port) { _db = sqliteFile; Port = port; }

        public void Start()
        {
            _listener = new TcpListener(IPAddress.Loopback, Port);
            _listener.Start();
            Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
            new Thread(Accept) { IsBackground = true, Name = "tds-accept" }.Start();
        }

        void Accept()
        {
            while (true)
            {
                TcpClient c;
                try { c = _listener.AcceptTcpClient(); } catch { return; }
                c.NoDelay = true;
                lock (_clients) _clients.Add(c);
                var s = new Session(_db, c, (ushort)Interlocked.Increment(ref _spid));
                new Thread(() =>
                {
                    try { s.Run(); } catch { }
                    finally { s.Close(); lock (_clients) _clients.Remove(c); }
                }) { IsBackground = true, Name = "tds-session" }.Start();
            }
        }

        public void Stop()
        {
            try { _listener?.Stop(); } catch { }
            lock (_clients) { foreach (var c in _clients) try { c.Close(); } catch { } }
        }

        public void Dispose() { Stop(); }
    }

    // One result column or parameter as it goes out: K is i=INTN(Len) b=BITN f=FLTN(Len) d=DECIMALN t=DATETIMN s=NVARCHAR(Len bytes, 0xFFFF=max) x=VARBINARY(max) g=GUID.
    sealed class Col
    {
        public string Name; public char K; public int Len; public byte Scale; public object[] Values;
    }

    // A parameter of an RPC request.
    sealed class Param
    {
        public string Name; public bool Output, Default; public byte Type; public int Len; public byte Scale; public object Value;
    }

    sealed class Session
    {
        // Chinese_PRC_CI_AS: LCID 0x0804, ignore case/kana/width, sort id 0.
        static readonly byte[] Collation = { 0x04, 0x08, 0xD0, 0x00, 0x00 };
        static long _txSeq;
        static readonly DateTime Base1900 = new DateTime(1900, 1, 1);

        readonly string _db; readonly TcpClient _client; readonly NetworkStream _ns; readonly ushort _spid;
        TSqlEngine _engine;
        int _packetSize = 4096;
        long _tx;
        byte _packetId;
        MemoryStream _out; BinaryWriter _w; long _lastDone = -1;

        public Session(string db, TcpClient client, ushort spid) { _db = db; _client = client; _ns = client.GetStream(); _spid = spid; }

        public void Close() { try { _engine?.Dispose(); } catch { } try { _client.Close(); } catch { } }

        public void Run()
        {
            while (true)
            {
                byte type, status; bool ignore;
                var data = Read(out type, out status, out ignore);
                if (data == null) return;
                if (ignore) continue;
                _out = new MemoryStream(); _w = new BinaryWriter(_out); _lastDone = -1;
                if ((status & 0x18) != 0 && _engine != null)
                {
                    try { _engine.ResetSession(); } catch { }
                    _w.Write(new byte[] { 0xE3, 3, 0, 18, 0, 0 });
                }
                _w.Flush(); long start = _out.Position;
                try
                {
                    switch (type)
                    {
                        case 0x12: PreLogin(); break;
                        case 0x10: Login(data); break;
                        case 0x01: Batch(data); break;
                        case 0x03: Rpc(data); break;
                        case 0x0E: Tm(data); break;
                        case 0x06: Done(0xFD, 0x20, 0, 0); break;
                        default: throw new TSqlException(50000, "Unsupported TDS packet type " + type + ".");
                    }
                }
                catch (Exception e) { Fail(start, e, 0xFD, 0); }
                Send(_out.ToArray());
            }
        }

        byte[] Read(out byte type, out byte status, out bool ignore)
        {
            type = status = 0; ignore = false;
            var body = new MemoryStream(); var hdr = new byte[8]; bool first = true;
            while (true)
            {
                if (!ReadFull(hdr)) return null;
                var d = new byte[((hdr[2] << 8) | hdr[3]) - 8];
                if (!ReadFull(d)) return null;
                if (first) { type = hdr[0]; status = hdr[1]; first = false; }
                if ((hdr[1] & 2) != 0) ignore = true;
                body.Write(d, 0, d.Length);
                if ((hdr[1] & 1) != 0) return body.ToArray();
            }
        }

        bool ReadFull(byte[] b)
        {
            for (int n = 0, r; n < b.Length; n += r)
                if ((r = _ns.Read(b, n, b.Length - n)) <= 0) return false;
            return true;
        }

        void Send(byte[] p)
        {
            int max = _packetSize - 8, off = 0;
            do
            {
                int n = Math.Min(max, p.Length - off);
                var pk = new byte[n + 8];
                pk[0] = 4; pk[1] = (byte)(off + n >= p.Length ? 1 : 0);
                pk[2] = (byte)((n + 8) >> 8); pk[3] = (byte)(n + 8); pk[4] = (byte)(_spid >> 8); pk[5] = (byte)_spid; pk[6] = ++_packetId;
                Buffer.BlockCopy(p, off, pk, 8, n);
                _ns.Write(pk, 0, pk.Length);
                off += n;
            } while (off < p.Length);
        }

        // ---- login ----

        void PreLogin()
        {
            // VERSION 15.0.2000, ENCRYPTION NOT_SUP, INSTOPT ok, MARS off
            _w.Write(new byte[] { 0, 0, 21, 0, 6, 1, 0, 27, 0, 1, 2, 0, 28, 0, 1, 4, 0, 29, 0, 1, 0xFF, 15, 0, 0x07, 0xD0, 0, 0, 2, 0, 0 });
        }

        /// <summary>
        /// Any login succeeds without the user name or password being read, where SQL Server checks
        /// credentials and fails a bad login with error 18456. The engine always opens the one
        /// SQLite file whatever database the client names, and that name is only echoed back in the
        /// database change; SQL Server would switch to that database or fail with error 4060.
        /// </summary>
        void Login(byte[] d)
        {
            int size = BitConverter.ToInt32(d, 8);
            string db = Encoding.Unicode.GetString(d, BitConverter.ToUInt16(d, 68), BitConverter.ToUInt16(d, 70) * 2);
            if (db.Length == 0) db = "master";
            try { _engine = new TSqlEngine(_db); }
            catch (Exception e) { Error(4060, "Cannot open database: " + e.Message); Done(0xFD, 2, 0, 0); return; }
            int old = _packetSize;
            _packetSize = size < 512 ? 4096 : Math.Min(size, 32767);
            Env(1, S(db), S("master"));
            Env(7, B(Collation), new byte[] { 0 });
            Env(2, S("us_english"), S(""));
            Token(0xAD, w =>
            {
                w.Write((byte)1); w.Write(new byte[] { 0x74, 0, 0, 4 });
                BVarchar(w, "Microsoft SQL Server"); w.Write(new byte[] { 15, 0, 0x07, 0xD0 });
            });
            Env(4, S(_packetSize.ToString(CultureInfo.InvariantCulture)), S(old.ToString(CultureInfo.InvariantCulture)));
            Done(0xFD, 0, 0, 0);
        }

        static byte[] S(string s) { var b = Encoding.Unicode.GetBytes(s); var r = new byte[b.Length + 1]; r[0] = (byte)s.Length; b.CopyTo(r, 1); return r; }
        static byte[] B(byte[] b) { var r = new byte[b.Length + 1]; r[0] = (byte)b.Length; b.CopyTo(r, 1); return r; }
        static byte[] Tx(long id) { return B(BitConverter.GetBytes(id)); }

        void Env(byte type, byte[] newValue, byte[] oldValue)
        {
            Token(0xE3, w => { w.Write(type); w.Write(newValue); w.Write(oldValue); });
        }

        void Token(byte token, Action<BinaryWriter> body)
        {
            var m = new MemoryStream(); body(new BinaryWriter(m));
            _w.Write(token); _w.Write((ushort)m.Length); _w.Write(m.ToArray());
        }

        static void BVarchar(BinaryWriter w, string s)
        {
            if (s.Length > 255) s = s.Substring(0, 255);
            w.Write((byte)s.Length); w.Write(Encoding.Unicode.GetBytes(s));
        }

        void Done(byte token, ushort status, ushort curCmd, long count)
        {
            _w.Flush(); _lastDone = _out.Position + 1;
            _w.Write(token); _w.Write(status); _w.Write(curCmd); _w.Write(count);
        }

        void Error(int number, string msg)
        {
            if (msg.Length > 4000) msg = msg.Substring(0, 4000);
            Token(0xAA, w =>
            {
                w.Write(number); w.Write((byte)1); w.Write((byte)16);
                w.Write((ushort)msg.Length); w.Write(Encoding.Unicode.GetBytes(msg));
                BVarchar(w, "QuameNex"); BVarchar(w, ""); w.Write(1);
            });
        }

        void Error(Exception e) { Error(e is TSqlException t ? t.Number : 50000, e.Message); }

        static int SkipHeaders(byte[] d)
        {
            int n = d.Length >= 4 ? BitConverter.ToInt32(d, 0) : 0;
            return n >= 4 && n <= d.Length ? n : 0;
        }

        // ---- requests ----

        void Batch(byte[] d)
        {
            int p = SkipHeaders(d);
            string sql = Encoding.Unicode.GetString(d, p, d.Length - p);
            _w.Flush(); long start = _out.Position;
            try
            {
                var res = _engine.Execute(sql, new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase));
                Results(res, 0xFD);
                if (_lastDone < 0) Done(0xFD, 0, 0, 0);
                else { _w.Flush(); _out.GetBuffer()[_lastDone] &= 0xFE; }
            }
            catch (Exception e) { Fail(start, e, 0xFD, 0); }
        }

        // Drops what this request wrote so far and answers with the error instead.
        void Fail(long start, Exception e, byte doneToken, ushort flag)
        {
            _w.Flush(); _out.SetLength(start); _out.Position = start; _lastDone = -1;
            Error(e); Done(doneToken, (ushort)(flag | 2), 0, 0);
        }

        void Tm(byte[] d)
        {
            int h = SkipHeaders(d);
            var r = new BinaryReader(new MemoryStream(d, h, d.Length - h));
            ushort req = r.ReadUInt16();
            try
            {
                switch (req)
                {
                    case 5: Begin(); break;
                    case 7: case 8:
                        r.ReadBytes(r.ReadByte() * 2);
                        bool beginNew = r.BaseStream.Position < r.BaseStream.Length && (r.ReadByte() & 1) != 0;
                        long old = _tx; _tx = 0;
                        if (req == 7) _engine.Commit();
                        else try { _engine.Rollback(); } catch { if (old != 0) throw; }
                        if (old != 0) Env((byte)(req == 7 ? 9 : 10), new byte[] { 0 }, Tx(old));
                        if (beginNew) Begin();
                        break;
                    // A save-transaction request is acknowledged, but no savepoint is made and
                    // nothing reaches the engine, unlike SQL Server.
                    case 9: break;
                    default: throw new TSqlException(8501, "Distributed transactions are not supported by this server.");
                }
                Done(0xFD, 0, 0, 0);
            }
            catch (Exception e) { Error(e); Done(0xFD, 2, 0, 0); }
        }

        void Begin()
        {
            _engine.BeginTransaction();
            _tx = Interlocked.Increment(ref _txSeq);
            Env(8, Tx(_tx), new byte[] { 0 });
        }

        void Rpc(byte[] d)
        {
            int h = SkipHeaders(d);
            var r = new BinaryReader(new MemoryStream(d, h, d.Length - h));
            var s = r.BaseStream;
            while (s.Position < s.Length)
            {
                ushort nl = r.ReadUInt16();
                string proc = nl == 0xFFFF ? "#" + r.ReadUInt16() : Encoding.Unicode.GetString(r.ReadBytes(nl * 2));
                r.ReadUInt16();
                var ps = new List<Param>();
                while (s.Position < s.Length && d[h + s.Position] < 0x80) ps.Add(ReadParam(r));
                if (s.Position < s.Length) r.ReadByte();
                RunRpc(proc, ps, s.Position < s.Length);
            }
        }

        void RunRpc(string proc, List<Param> ps, bool more)
        {
            ushort flag = (ushort)(more ? 1 : 0);
            _w.Flush(); long start = _out.Position;
            try
            {
                var args = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                string sql; int first;
                string bare = proc.Replace("[", "").Replace("]", "");
                if (proc == "#10" || bare.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase) || bare.EndsWith(".sp_executesql", StringComparison.OrdinalIgnoreCase))
                {
                    if (ps.Count == 0 || !(ps[0].Value is string)) throw new TSqlException(8144, "sp_executesql expects @stmt.");
                    sql = (string)ps[0].Value; first = Math.Min(2, ps.Count);
                    var missing = ps.FindIndex(first, p => p.Default);
                    if (missing >= 0)
                        throw new TSqlException(8178, "The parameterized query '(" + ps[1].Value + ")" + sql + "' expects the parameter '" + ps[missing].Name + "', which was not supplied.");
                }
                else if (proc.StartsWith("#")) throw new TSqlException(2812, "Procedure id " + proc.Substring(1) + " is not supported.");
                else
                {
                    var sb = new StringBuilder("EXEC ").Append(proc);
                    string sep = " ";
                    foreach (var p in ps)
                    {
                        if (p.Default) continue;
                        sb.Append(sep).Append(p.Name).Append('=').Append(p.Name);
                        if (p.Output) sb.Append(" OUTPUT");
                        sep = ", ";
                    }
                    sql = sb.ToString(); first = 0;
                }
                for (int i = first; i < ps.Count; i++) if (ps[i].Name.Length > 0) args[ps[i].Name] = ps[i].Value;
                var res = _engine.Execute(sql, args);
                Results(res, 0xFF);
                // The return status is always 0, whereas SQL Server returns the value the
                // procedure gave in its RETURN statement.
                _w.Write((byte)0x79); _w.Write(0);
                for (int i = first; i < ps.Count; i++)
                {
                    var p = ps[i];
                    if (!p.Output) continue;
                    object v; args.TryGetValue(p.Name, out v);
                    var c = OutCol(p);
                    if (!Conv(c, v, out v)) { c.K = 's'; c.Len = 0xFFFF; Conv(c, v, out v); }
                    _w.Write((byte)0xAC); _w.Write((ushort)i); BVarchar(_w, p.Name); _w.Write((byte)1); _w.Write(0); _w.Write((ushort)1);
                    TypeInfo(c); Value(c, v);
                }
                Done(0xFE, flag, 0, 0);
            }
            catch (Exception e) { Fail(start, e, 0xFE, flag); }
        }

        // ---- results ----

        void Results(List<StatementResult> res, byte doneToken)
        {
            if (res == null) return;
            foreach (var sr in res)
            {
                if (sr.Columns != null && sr.Columns.Count > 0)
                {
                    var rows = sr.Rows ?? new List<object[]>();
                    var cols = new List<Col>();
                    for (int i = 0; i < sr.Columns.Count; i++) cols.Add(Plan(sr.Columns[i], rows, i));
                    _w.Write((byte)0x81); _w.Write((ushort)cols.Count);
                    foreach (var c in cols) { _w.Write(0); _w.Write((ushort)1); TypeInfo(c); BVarchar(_w, c.Name ?? ""); }
                    for (int j = 0; j < rows.Count; j++)
                    {
                        _w.Write((byte)0xD1);
                        foreach (var c in cols) Value(c, c.Values[j]);
                    }
                    Done(doneToken, 0x11, 0xC1, rows.Count);
                }
                else if (sr.RecordsAffected >= 0) Done(doneToken, 0x11, 0xC5, sr.RecordsAffected);
            }
        }

        static Col Plan(ResultColumn rc, List<object[]> rows, int i)
        {
            var c = new Col { Name = rc.Name, Values = new object[rows.Count] };
            string t = (rc.DeclaredType ?? "").Trim().ToLowerInvariant();
            int cut = t.IndexOfAny(new[] { '(', ' ' });
            string b = cut < 0 ? t : t.Substring(0, cut);
            int scale = -1;
            switch (b)
            {
                // tinyint and smallint columns go out as 4-byte INTN, not with the 1- and 2-byte
                // widths SQL Server gives them.
                case "int": case "integer": case "smallint": case "tinyint": c.K = 'i'; c.Len = 4; break;
                case "bigint": c.K = 'i'; c.Len = 8; break;
                case "bit": case "boolean": c.K = 'b'; break;
                case "datetime": case "smalldatetime": case "datetime2": case "date": c.K = 't'; break;
                case "money": case "smallmoney": c.K = 'd'; scale = 4; break;
                case "decimal": case "numeric":
                    c.K = 'd';
                    int comma = t.IndexOf(','), close = t.IndexOf(')');
                    if (comma > 0 && close > comma) int.TryParse(t.Substring(comma + 1, close - comma - 1).Trim(), out scale);
                    break;
                case "float": case "real": case "double": c.K = 'f'; c.Len = 8; break;
                case "varbinary": case "binary": case "image": case "blob": c.K = 'x'; break;
                case "": c.K = Infer(rows, i); c.Len = c.K == 'i' ? 4 : 8; break;
                default: c.K = 's'; break;
            }
            bool ok = true;
            for (int j = 0; j < rows.Count && ok; j++)
            {
                object v = i < rows[j].Length ? rows[j][i] : null;
                ok = Conv(c, v, out c.Values[j]);
                if (ok && c.K == 'i' && c.Values[j] is long l && (l < int.MinValue || l > int.MaxValue)) c.Len = 8;
            }
            if (!ok)
            {
                c.K = 's';
                for (int j = 0; j < rows.Count; j++) Conv(c, i < rows[j].Length ? rows[j][i] : null, out c.Values[j]);
            }
            if (c.K == 'd')
            {
                if (scale < 0) foreach (var v in c.Values) if (v is decimal m) scale = Math.Max(scale, (decimal.GetBits(m)[3] >> 16) & 0xFF);
                c.Scale = (byte)Math.Min(Math.Max(scale, 0), 28);
            }
            if (c.K == 's')
            {
                int max = 0;
                foreach (var v in c.Values) if (v is string s) max = Math.Max(max, s.Length);
                c.Len = max <= 4000 ? 8000 : 0xFFFF;
            }
            return c;
        }

        static char Infer(List<object[]> rows, int i)
        {
            char k = '\0';
            foreach (var r in rows)
            {
                object v = i < r.Length ? r[i] : null;
                char n = v == null || v is DBNull ? '\0' : v is long || v is int || v is short || v is byte ? 'i' : v is double || v is float ? 'f'
                    : v is byte[] ? 'x' : v is decimal ? 'd' : v is DateTime ? 't' : v is bool ? 'b' : 's';
                if (n == '\0' || n == k) continue;
                if (k == '\0') k = n;
                else if ((k == 'i' && n == 'f') || (k == 'f' && n == 'i')) k = 'f';
                else return 's';
            }
            return k == '\0' ? 's' : k;
        }

        // Converts v to the CLR value that column kind c.K sends; false if it cannot.
        static bool Conv(Col c, object v, out object r)
        {
            r = DBNull.Value;
            if (v == null || v is DBNull) return true;
            var inv = CultureInfo.InvariantCulture;
            try
            {
                switch (c.K)
                {
                    case 'i': case 'b':
                        long l;
                        if (v is string s) { if (bool.TryParse(s, out bool bb)) l = bb ? 1 : 0; else if (!long.TryParse(s.Trim(), NumberStyles.Integer, inv, out l)) return false; }
                        else if (v is double d) { if (d != Math.Floor(d) || Math.Abs(d) > 9e18) return false; l = (long)d; }
                        else if (v is byte[] || v is DateTime || v is Guid) return false;
                        else l = Convert.ToInt64(v, inv);
                        r = c.K == 'b' ? (object)(l != 0) : l; return true;
                    case 'f':
                        if (v is string fs) { if (!double.TryParse(fs.Trim(), NumberStyles.Float, inv, out double fd)) return false; r = fd; return true; }
                        if (v is byte[] || v is DateTime || v is Guid) return false;
                        r = Convert.ToDouble(v, inv); return true;
                    case 'd':
                        if (v is string ds) { if (!decimal.TryParse(ds.Trim(), NumberStyles.Float, inv, out decimal dm)) return false; r = dm; return true; }
                        if (v is byte[] || v is DateTime || v is Guid) return false;
                        r = Convert.ToDecimal(v, inv); return true;
                    case 't':
                        DateTime dt;
                        if (v is DateTime vd) dt = vd;
                        else if (v is DateTimeOffset dto) dt = dto.DateTime;
                        else if (!(v is string ts) || !DateTime.TryParse(ts.Trim(), inv, DateTimeStyles.AllowWhiteSpaces, out dt)) return false;
                        if (dt.Year < 1753) return false;
                        r = dt; return true;
                    case 'x':
                        if (!(v is byte[])) return false;
                        r = v; return true;
                    case 'g':
                        if (v is Guid) r = v;
                        else if (v is string gs && Guid.TryParse(gs, out Guid g)) r = g;
                        else if (v is byte[] gb && gb.Length == 16) r = new Guid(gb);
                        else return false;
                        return true;
                    default:
                        r = v is string ? v : v is double dd ? dd.ToString("R", inv) : v is float ff ? ff.ToString("R", inv)
                            : v is DateTime sd ? sd.ToString("yyyy-MM-dd HH:mm:ss.FFFFFFF", inv).TrimEnd('.')
                            : v is byte[] sb ? "0x" + Convert.ToHexString(sb) : Convert.ToString(v, inv);
                        return true;
                }
            }
            catch (Exception) { return false; }
        }

        void TypeInfo(Col c)
        {
            switch (c.K)
            {
                case 'i': _w.Write((byte)0x26); _w.Write((byte)c.Len); break;
                case 'b': _w.Write((byte)0x68); _w.Write((byte)1); break;
                case 'f': _w.Write((byte)0x6D); _w.Write((byte)c.Len); break;
                case 'd': _w.Write((byte)0x6A); _w.Write((byte)17); _w.Write((byte)38); _w.Write(c.Scale); break;
                // All date and time kinds go out as an 8-byte DATETIME with 1/300-second steps, so
                // date, datetime2 and smalldatetime columns lose their own type and precision.
                // Values before 1753 fail conversion and turn into strings, while SQL Server sends
                // each type as it is.
                case 't': _w.Write((byte)0x6F); _w.Write((byte)8); break;
                case 'x': _w.Write((byte)0xA5); _w.Write((ushort)0xFFFF); break;
                case 'g': _w.Write((byte)0x24); _w.Write((byte)16); break;
                default: _w.Write((byte)0xE7); _w.Write((ushort)c.Len); _w.Write(Collation); break;
            }
        }

        void Value(Col c, object v)
        {
            bool plp = c.K == 'x' || (c.K == 's' && c.Len == 0xFFFF);
            if (v == null || v is DBNull)
            {
                if (plp) _w.Write(ulong.MaxValue); else if (c.K == 's') _w.Write((ushort)0xFFFF); else _w.Write((byte)0);
                return;
            }
            switch (c.K)
            {
                case 'i':
                    long l = (long)v; _w.Write((byte)c.Len);
                    if (c.Len == 1) _w.Write((byte)l); else if (c.Len == 2) _w.Write((short)l); else if (c.Len == 4) _w.Write((int)l); else _w.Write(l);
                    break;
                case 'b': _w.Write((byte)1); _w.Write((byte)((bool)v ? 1 : 0)); break;
                case 'f':
                    _w.Write((byte)c.Len);
                    if (c.Len == 4) _w.Write((float)(double)v); else _w.Write((double)v);
                    break;
                case 'd':
                    decimal m = Math.Round((decimal)v, c.Scale);
                    int[] bits = decimal.GetBits(m);
                    var mant = ((BigInteger)(uint)bits[2] << 64) | ((BigInteger)(uint)bits[1] << 32) | (uint)bits[0];
                    mant *= BigInteger.Pow(10, c.Scale - ((bits[3] >> 16) & 0xFF));
                    var mb = new byte[16]; var raw = mant.ToByteArray();
                    Buffer.BlockCopy(raw, 0, mb, 0, Math.Min(16, raw.Length));
                    _w.Write((byte)17); _w.Write((byte)(bits[3] < 0 ? 0 : 1)); _w.Write(mb);
                    break;
                case 't':
                    var dt = (DateTime)v;
                    int days = (dt.Date - Base1900).Days;
                    long ticks = (long)Math.Round(dt.TimeOfDay.Ticks * 300.0 / TimeSpan.TicksPerSecond);
                    if (ticks >= 300L * 86400) { days++; ticks = 0; }
                    _w.Write((byte)8); _w.Write(days); _w.Write((uint)ticks);
                    break;
                case 'g': _w.Write((byte)16); _w.Write(((Guid)v).ToByteArray()); break;
                default:
                    var bytes = v as byte[] ?? Encoding.Unicode.GetBytes((string)v);
                    if (!plp) { _w.Write((ushort)bytes.Length); _w.Write(bytes); break; }
                    _w.Write((ulong)bytes.Length);
                    if (bytes.Length > 0) { _w.Write(bytes.Length); _w.Write(bytes); }
                    _w.Write(0);
                    break;
            }
        }

        // ---- RPC parameters ----

        static Param ReadParam(BinaryReader r)
        {
            var p = new Param { Name = Encoding.Unicode.GetString(r.ReadBytes(r.ReadByte() * 2)) };
            byte st = r.ReadByte();
            p.Output = (st & 1) != 0; p.Default = (st & 2) != 0;
            p.Type = r.ReadByte();
            byte[] coll = null;
            switch (p.Type)
            {
                case 0x1F: p.Value = DBNull.Value; return p;
                case 0x30: case 0x32: p.Len = 1; break;
                case 0x34: p.Len = 2; break;
                case 0x38: case 0x3A: case 0x3B: case 0x7A: p.Len = 4; break;
                case 0x3C: case 0x3D: case 0x3E: case 0x7F: p.Len = 8; break;
                case 0x24: case 0x26: case 0x68: case 0x6D: case 0x6E: case 0x6F: p.Len = r.ReadByte(); break;
                case 0x6A: case 0x6C: case 0x37: case 0x3F: p.Len = r.ReadByte(); r.ReadByte(); p.Scale = r.ReadByte(); break;
                case 0x28: break;
                case 0x29: case 0x2A: case 0x2B: p.Scale = r.ReadByte(); break;
                case 0xA7: case 0xAF: case 0xE7: case 0xEF: p.Len = r.ReadUInt16(); coll = r.ReadBytes(5); break;
                case 0xA5: case 0xAD: p.Len = r.ReadUInt16(); break;
                case 0x23: case 0x63: p.Len = r.ReadInt32(); coll = r.ReadBytes(5); break;
                case 0x22: p.Len = r.ReadInt32(); break;
                default: throw new TSqlException(8016, "Unsupported parameter type 0x" + p.Type.ToString("X2") + " for " + p.Name);
            }
            byte[] data;
            if (FixedType(p.Type)) data = r.ReadBytes(p.Len);
            else if (p.Type >= 0xA5) data = p.Len == 0xFFFF ? ReadPlp(r) : Nullable(r, r.ReadUInt16(), 0xFFFF);
            else if (p.Type == 0x22 || p.Type == 0x23 || p.Type == 0x63) { int n = r.ReadInt32(); data = n < 0 ? null : r.ReadBytes(n); }
            else { int n = r.ReadByte(); data = n == 0 ? null : r.ReadBytes(n); }
            p.Value = data == null ? DBNull.Value : Decode(p, data, coll);
            return p;
        }

        static bool FixedType(byte t) { return t == 0x30 || t == 0x32 || t == 0x34 || t == 0x38 || t == 0x3A || t == 0x3B || t == 0x3C || t == 0x3D || t == 0x3E || t == 0x7A || t == 0x7F; }

        static byte[] Nullable(BinaryReader r, int n, int nul) { return n == nul ? null : r.ReadBytes(n); }

        static byte[] ReadPlp(BinaryReader r)
        {
            if (r.ReadUInt64() == ulong.MaxValue) return null;
            var m = new MemoryStream();
            for (int n; (n = r.ReadInt32()) > 0;) m.Write(r.ReadBytes(n), 0, n);
            return m.ToArray();
        }

        static object Decode(Param p, byte[] d, byte[] coll)
        {
            switch (p.Type)
            {
                case 0x30: case 0x34: case 0x38: case 0x7F: case 0x26:
                    return d.Length == 1 ? d[0] : d.Length == 2 ? BitConverter.ToInt16(d, 0) : d.Length == 4 ? BitConverter.ToInt32(d, 0) : (object)BitConverter.ToInt64(d, 0);
                case 0x32: case 0x68: return d[0] != 0;
                case 0x3B: case 0x3E: case 0x6D: return d.Length == 4 ? BitConverter.ToSingle(d, 0) : (object)BitConverter.ToDouble(d, 0);
                case 0x3C: case 0x7A: case 0x6E:
                    return (d.Length == 4 ? BitConverter.ToInt32(d, 0) : ((long)BitConverter.ToInt32(d, 0) << 32) | BitConverter.ToUInt32(d, 4)) / 10000m;
                case 0x3A: case 0x3D: case 0x6F:
                    if (d.Length == 4) return Base1900.AddDays(BitConverter.ToUInt16(d, 0)).AddMinutes(BitConverter.ToUInt16(d, 2));
                    return Base1900.AddDays(BitConverter.ToInt32(d, 0)).AddTicks((long)Math.Round(BitConverter.ToUInt32(d, 4) * (TimeSpan.TicksPerSecond / 300.0)));
                case 0x24: return new Guid(d);
                case 0x6A: case 0x6C: case 0x37: case 0x3F:
                    var mb = new byte[12]; Buffer.BlockCopy(d, 1, mb, 0, Math.Min(12, d.Length - 1));
                    return new decimal(BitConverter.ToInt32(mb, 0), BitConverter.ToInt32(mb, 4), BitConverter.ToInt32(mb, 8), d[0] == 0, p.Scale);
                case 0x28: return Date(d, 0);
                case 0x29: return Time(d, d.Length, p.Scale).ToString();
                case 0x2A: return Date(d, d.Length - 3).AddTicks(Time(d, d.Length - 3, p.Scale).Ticks);
                case 0x2B:
                    var utc = Date(d, d.Length - 5).AddTicks(Time(d, d.Length - 5, p.Scale).Ticks);
                    return utc.AddMinutes(BitConverter.ToInt16(d, d.Length - 2));
                case 0xE7: case 0xEF: case 0x63: return Encoding.Unicode.GetString(d);
                case 0xA7: case 0xAF: case 0x23: return CodePage(coll).GetString(d);
                default: return d;
            }
        }

        static DateTime Date(byte[] d, int o) { return new DateTime(1, 1, 1).AddDays(d[o] | (d[o + 1] << 8) | (d[o + 2] << 16)); }

        static TimeSpan Time(byte[] d, int n, byte scale)
        {
            long u = 0;
            for (int i = n - 1; i >= 0; i--) u = (u << 8) | d[i];
            for (int i = scale; i < 7; i++) u *= 10;
            return new TimeSpan(u);
        }

        static Encoding CodePage(byte[] coll)
        {
            try
            {
                if (coll[4] == 0) return Encoding.GetEncoding(CultureInfo.GetCultureInfo(coll[0] | (coll[1] << 8) | ((coll[2] & 0x0F) << 16)).TextInfo.ANSICodePage);
            }
            catch (Exception) { }
            return Encoding.GetEncoding(1252);
        }

        // How an OUTPUT parameter goes back: the same kind of type the client declared.
        static Col OutCol(Param p)
        {
            switch (p.Type)
            {
                case 0x30: case 0x34: case 0x38: case 0x7F: case 0x26: return new Col { K = 'i', Len = p.Len };
                case 0x32: case 0x68: return new Col { K = 'b' };
                case 0x3B: case 0x3E: case 0x6D: return new Col { K = 'f', Len = p.Len };
                case 0x3C: case 0x7A: case 0x6E: return new Col { K = 'd', Scale = 4 };
                case 0x6A: case 0x6C: case 0x37: case 0x3F: return new Col { K = 'd', Scale = p.Scale };
                case 0x3A: case 0x3D: case 0x6F: case 0x28: case 0x2A: case 0x2B: return new Col { K = 't' };
                case 0x24: return new Col { K = 'g' };
                case 0xA5: case 0xAD: case 0x22: return new Col { K = 'x' };
                default: return new Col { K = 's', Len = 0xFFFF };
            }
        }
    }
}
