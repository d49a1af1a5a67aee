// Stand-in for the Eden home-automation server: a plain replacement on 127.0.0.1 only, speaking the
// frames of the project's own syvelinEdenFrame, for the tests and the examples. Not the real server.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Threading;
using eve;

namespace EdenServer
{
    public class Options
    {
        public int Port = 18000;            // 0: a free port
        public string User = "admin", Password = "password";
        public int MaxClients = 16;         // authenticated connections (an Eve client uses two)
        public string ParametersFile;       // null: parameters.json beside this assembly
        public string DbFile;               // null: eden.db in Folder
        public string Folder;               // null: a new temp folder, deleted by Stop
        public ulong MaxDbBytes = 1 << 20;
        public byte Level = 9;              // client level of the one account
        public string Serial = "EDEN-STANDIN-" + Environment.MachineName;
        public int BlockBytes = 64 * 1024;  // download block size
    }

    class Param { public uint Sid; public string Category, Name, Type; public syvelinEValue Kind; public object Value; }

    class Conn
    {
        public TcpClient Tcp; public NetworkStream Stream; public uint Uid, Relation; public bool Monitor, Authed;
        readonly object writeLock = new object();
        public void Send(syvelinEdenFrame f)
        {
            lock (writeLock)
                try { Stream.Write(f.GetBufferPtr(), 0, (int)f.GetBufferSize()); } catch (Exception) { Close(); }
        }
        public void Close() { try { Tcp.Close(); } catch (Exception) { } }
    }

    public class Server
    {
        readonly Options o;
        readonly object sync = new object();
        readonly List<Conn> conns = new List<Conn>();
        readonly Dictionary<string, string> userUi = new Dictionary<string, string>();
        volatile List<Param> prms = new List<Param>();   // replaced whole on reload, never changed in place
        TcpListener listener;
        uint lastUid;
        string folder, db, paramsFile;
        bool tempFolder, stopped;

        public Server(Options options) { o = options ?? new Options(); }

        public int Start()
        {
            tempFolder = o.Folder == null;
            folder = Path.TrimEndingDirectorySeparator(Path.GetFullPath(o.Folder ?? Path.Combine(Path.GetTempPath(), "EdenServer-" + Guid.NewGuid().ToString("N"))));
            Directory.CreateDirectory(folder);
            db = Path.GetFullPath(o.DbFile ?? Path.Combine(folder, "eden.db"));
            paramsFile = o.ParametersFile ?? Path.Combine(Path.GetDirectoryName(typeof(Server).Assembly.Location), "parameters.json");
            if (o.ParametersFile != null || File.Exists(paramsFile)) LoadParameters();
            listener = new TcpListener(IPAddress.Loopback, o.Port);
            listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            listener.Start();
            new Thread(AcceptLoop) { IsBackground = true, Name = "EdenServer accept" }.Start();
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        public void Stop()
        {
            try { listener?.Stop(); } catch (Exception) { }
            Conn[] all;
            lock (sync) { stopped = true; all = conns.ToArray(); }
            foreach (var c in all) c.Close();
            if (tempFolder) try { Directory.Delete(folder, true); } catch (Exception) { }
        }

        void LoadParameters()
        {
            var list = new List<Param>();
            using (var doc = JsonDocument.Parse(File.ReadAllText(paramsFile)))
                foreach (var e in doc.RootElement.EnumerateArray())
                {
                    var p = new Param
                    {
                        Sid = e.GetProperty("sid").GetUInt32(),
                        Category = Text(e, "category"), Name = Text(e, "name"), Type = Text(e, "type"),
                    };
                    if (p.Sid >= 1000000) throw new InvalidDataException("sid " + p.Sid + " is not below 1000000");
                    p.Kind = syvelinEdenTcpClientEve.EveValueTypeToEdenValueType(p.Type);
                    if (p.Kind == syvelinEValue.UnKnown) p.Kind = syvelinEValue.CharString;
                    p.Value = FromJson(e.GetProperty("value"), p.Kind);
                    list.Add(p);
                }
            prms = list;
        }

        static string Text(JsonElement e, string key) =>
            e.TryGetProperty(key, out var v) ? (v.ValueKind == JsonValueKind.String ? v.GetString() : v.GetRawText()) : "";

        static object FromJson(JsonElement v, syvelinEValue kind)
        {
            if (kind == syvelinEValue.BinaryData) return System.Convert.FromBase64String(v.GetString() ?? "");
            if (v.ValueKind == JsonValueKind.String) return Convert(v.GetString(), kind);
            if (v.ValueKind == JsonValueKind.True || v.ValueKind == JsonValueKind.False) return Convert(v.GetBoolean(), kind);
            return Convert(v.ValueKind == JsonValueKind.Number ? v.GetDouble() : (object)v.GetRawText(), kind);
        }

        static object Convert(object v, syvelinEValue kind)
        {
            var ci = System.Globalization.CultureInfo.InvariantCulture;
            switch (kind)
            {
                case syvelinEValue.UChar: return System.Convert.ToByte(v, ci);
                case syvelinEValue.Float: return System.Convert.ToSingle(v, ci);
                case syvelinEValue.UInt: return System.Convert.ToUInt32(v, ci);
                case syvelinEValue.BinaryData: return v as byte[] ?? throw new InvalidCastException();
                default: return System.Convert.ToString(v, ci);
            }
        }

        static string Json(Param p)
        {
            var ms = new MemoryStream();
            using (var w = new Utf8JsonWriter(ms, new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
            {
                w.WriteStartObject();
                w.WriteNumber("sid", p.Sid);
                w.WriteString("category", p.Category);
                w.WriteString("name", p.Name);
                w.WriteString("type", p.Type);
                switch (p.Value)
                {
                    case byte b: w.WriteNumber("value", b); break;
                    case float f: w.WriteNumber("value", f); break;
                    case uint u: w.WriteNumber("value", u); break;
                    case byte[] d: w.WriteBase64String("value", d); break;
                    default: w.WriteString("value", (string)p.Value); break;
                }
                w.WriteEndObject();
            }
            return Encoding.UTF8.GetString(ms.ToArray());
        }

        static syvelinEdenFrame Make(syvelinEValue kind, object value)
        {
            var f = new syvelinEdenFrame();
            f.SetTypeValue((byte)kind);
            f.SetValueWithCast(value);
            return f;
        }

        static syvelinEdenFrame UChar(bool ok) => Make(syvelinEValue.UChar, (byte)(ok ? 0 : 1));

        static string Md5(byte[] data) => System.Convert.ToHexString(MD5.HashData(data)).ToLowerInvariant();

        void AcceptLoop()
        {
            while (true)
            {
                TcpClient tcp;
                try { tcp = listener.AcceptTcpClient(); } catch (Exception) { return; }
                new Thread(() => Serve(tcp)) { IsBackground = true, Name = "EdenServer connection" }.Start();
            }
        }

        static syvelinEdenFrame Read(Stream s)
        {
            var head = new byte[syvelinEdenFrame.SYVELIN_EDEN_FRAM_HEADER_SIZE];
            if (!Fill(s, head, 0, head.Length)) return null;
            var f = new syvelinEdenFrame();
            bool small = syvelinEdenFrame.IsSmallFrame(syvelinEdenFrame.SYVELIN_EDEN_FRAME_GET_TYPEVALUE(head[0], head[1]));
            if (!small && BitConverter.ToUInt32(head, 4) > (64u << 20)) return null; // refuse absurd sizes
            if (f.SetFromHeader(head) != 0) return null;                              // bad checksum: no way to resync
            if (!small && !Fill(s, f.GetBufferPtr(), (int)f.GetDataPtrIndex(), (int)f.GetDataSize())) return null;
            return f;
        }

        static bool Fill(Stream s, byte[] buf, int at, int count)
        {
            try
            {
                while (count > 0)
                {
                    int n = s.Read(buf, at, count);
                    if (n <= 0) return false;
                    at += n; count -= n;
                }
                return true;
            }
            catch (Exception) { return false; }
        }

        void Serve(TcpClient tcp)
        {
            var c = new Conn { Tcp = tcp, Stream = tcp.GetStream() };
            lock (sync)
                if (stopped) { c.Close(); return; }
                else conns.Add(c);
            try
            {
                var f = Read(c.Stream);
                if (f == null || f.GetTypeValue() != (byte)syvelinEValue.BinaryData) return;
                uint id = f.GetParameterID();
                if (id != (uint)syvelinEEdenSystemParameters.Monitor && id != (uint)syvelinEEdenSystemParameters.Command) return;
                var auth = (byte[])f.GetAsObject();
                for (int i = 0; i < auth.Length; i++) auth[i] ^= 0x37;
                string s = Encoding.UTF8.GetString(auth);
                int bar = s.IndexOf('|');
                byte answer = 3;
                if (bar >= 0 && s.Substring(0, bar) == o.User && s.Substring(bar + 1) == o.Password)
                    lock (sync)
                        if (conns.Count(x => x.Authed) >= o.MaxClients) answer = 2;
                        else { answer = 0; c.Uid = ++lastUid; c.Authed = true; c.Monitor = id == (uint)syvelinEEdenSystemParameters.Monitor; }
                var reply = answer == 0 ? new byte[] { 0 }.Concat(BitConverter.GetBytes(c.Uid)).ToArray() : new[] { answer };
                var r = Make(syvelinEValue.BinaryData, reply);
                r.SetFrameScope((byte)syvelinEProtocolDataFrameScope.Response);
                r.SetParameterID(id);
                c.Send(r);
                if (answer != 0) return;
                while ((f = Read(c.Stream)) != null)
                    if (!c.Monitor)
                        try { Handle(c, f); } catch (Exception e) { Console.Error.WriteLine("[EdenServer] " + f.DumpFrameToString(16) + ": " + e.Message); }
            }
            finally
            {
                c.Close();
                lock (sync) conns.Remove(c);
            }
        }

        Conn[] Monitors() { lock (sync) return conns.Where(x => x.Authed && x.Monitor).ToArray(); }

        void Broadcast(syvelinEdenFrame f) { foreach (var m in Monitors()) m.Send(f); }

        string PathIn(string name)
        {
            string p = Path.GetFullPath(Path.Combine(folder, name));
            if (!p.StartsWith(folder + Path.DirectorySeparatorChar)) throw new UnauthorizedAccessException(p + " is outside " + folder);
            return p;
        }

        static bool Try(Func<bool> action) { try { return action(); } catch (Exception) { return false; } }

        void Handle(Conn c, syvelinEdenFrame f)
        {
            uint id = f.GetParameterID();
            byte scope = f.GetFrameScope();
            Conn monitor;
            lock (sync) monitor = conns.FirstOrDefault(x => x.Authed && x.Monitor && x.Uid == c.Relation);
            void Reply(syvelinEdenFrame r)
            {
                r.SetFrameScope((byte)syvelinEProtocolDataFrameScope.Response);
                r.SetParameterID(id);
                monitor?.Send(r);
            }
            Param Find(uint sid) => prms.FirstOrDefault(p => p.Sid == sid);

            if (id == (uint)syvelinEEdenSystemParameters.Relation) { c.Relation = (uint)f.GetAsULong(); return; }
            if (id < (uint)syvelinEEdenSystemParameters.Application)
            {
                var p = Find(id);
                if (p == null) return;
                if (scope == 0) Reply(Make(p.Kind, p.Value));
                else if (scope == 1 || scope == 3)
                {
                    try { p.Value = Convert(f.GetAsObject(), p.Kind); } catch (Exception) { }
                    Broadcast(f);
                }
                return;
            }
            switch ((syvelinEEveCommand)id)
            {
                case syvelinEEveCommand.CmdQueryParametersUID:
                    Reply(Make(syvelinEValue.BinaryData, prms.SelectMany(p => BitConverter.GetBytes(p.Sid)).ToArray()));
                    break;
                case syvelinEEveCommand.CmdQueryParameterConfiguration:
                case syvelinEEveCommand.CmdQueryParameterUIConfiguration:
                case syvelinEEveCommand.CmdQueryParameterSettings:
                    {
                        var p = Find(f.GetAsUInt());
                        if (p != null) Reply(Make(syvelinEValue.CharString, Json(p)));
                        break;
                    }
                case syvelinEEveCommand.CmdSystemReload:
                    Reply(UChar(Try(() => { LoadParameters(); return true; })));
                    break;
                case syvelinEEveCommand.CmdQueryUserUI:
                    if (scope == 0)
                    {
                        string ui;
                        lock (sync) userUi.TryGetValue(f.GetAsString(), out ui);
                        Reply(Make(syvelinEValue.CharString, ui ?? ""));
                    }
                    else Reply(UChar(Try(() =>
                    {
                        using var doc = JsonDocument.Parse(f.GetAsString());
                        string key = doc.RootElement.GetProperty("key").GetString();
                        string text = Encoding.UTF8.GetString(System.Convert.FromBase64String(doc.RootElement.GetProperty("base64").GetString()));
                        lock (sync) userUi[key] = text;
                        return true;
                    })));
                    break;
                case syvelinEEveCommand.CmdQueryDownloadConfiguration:
                    {
                        if (!File.Exists(db)) { Reply(Make(syvelinEValue.UChar, (byte)2)); break; }
                        byte[] data;
                        try { data = File.ReadAllBytes(db); } catch (Exception) { Reply(Make(syvelinEValue.UChar, (byte)3)); break; }
                        if (Md5(data) == f.GetAsString().Trim().ToLowerInvariant()) { Reply(Make(syvelinEValue.UChar, (byte)1)); break; }
                        Reply(Make(syvelinEValue.ULong, (ulong)data.Length));
                        for (int at = 0; at < data.Length; at += o.BlockBytes)
                            Reply(Make(syvelinEValue.BinaryData, data.AsSpan(at, Math.Min(o.BlockBytes, data.Length - at)).ToArray()));
                        Reply(Make(syvelinEValue.UChar, (byte)0));
                        break;
                    }
                case syvelinEEveCommand.CmdQueryDbMd5:
                    Reply(Make(syvelinEValue.CharString, File.Exists(db) ? Md5(File.ReadAllBytes(db)) : ""));
                    break;
                case syvelinEEveCommand.CmdQueryDbMaxSize:
                    Reply(Make(syvelinEValue.ULong, o.MaxDbBytes));
                    break;
                case syvelinEEveCommand.CmdQueryClientLevel:
                    Reply(Make(syvelinEValue.UChar, o.Level));
                    break;
                case syvelinEEveCommand.CmdQueryFolderDelete:
                    Reply(UChar(Try(() => { var p = PathIn(f.GetAsString()); if (!Directory.Exists(p)) return false; Directory.Delete(p, true); return true; })));
                    break;
                case syvelinEEveCommand.CmdQueryFolderCreate:
                    Reply(UChar(Try(() => Directory.CreateDirectory(PathIn(f.GetAsString())).Exists)));
                    break;
                case syvelinEEveCommand.CmdQueryFileDelete:
                    Reply(UChar(Try(() => { var p = PathIn(f.GetAsString()); if (!File.Exists(p)) return false; File.Delete(p); return true; })));
                    break;
                case syvelinEEveCommand.CmdQueryFileCreate:
                    Reply(UChar(Try(() => { File.Create(PathIn(f.GetAsString())).Dispose(); return true; })));
                    break;
                case syvelinEEveCommand.CmdQueryFileAppendData:
                    Reply(UChar(Try(() =>
                    {
                        var d = (byte[])f.GetAsObject();
                        using var fs = new FileStream(PathIn(Encoding.UTF8.GetString(d, 1, d[0])), FileMode.Open, FileAccess.Write);
                        fs.Seek(0, SeekOrigin.End);
                        fs.Write(d, 1 + d[0], d.Length - 1 - d[0]);
                        return true;
                    })));
                    break;
                case syvelinEEveCommand.CmdQueryFileMd5:
                    {
                        string md5 = "";
                        Try(() => { md5 = Md5(File.ReadAllBytes(PathIn(f.GetAsString()))); return true; });
                        Reply(Make(syvelinEValue.CharString, md5));
                        break;
                    }
                case syvelinEEveCommand.CmdQueryDbChange:
                    Reply(UChar(Try(() =>
                    {
                        using var doc = JsonDocument.Parse(f.GetAsString());
                        string p = PathIn(doc.RootElement.GetProperty("file").GetString());
                        byte[] data = File.ReadAllBytes(p);
                        if ((ulong)data.Length > o.MaxDbBytes || Md5(data) != doc.RootElement.GetProperty("md5").GetString().ToLowerInvariant()) return false;
                        Directory.CreateDirectory(Path.GetDirectoryName(db));
                        File.Move(p, db, true);
                        return true;
                    })));
                    break;
                case syvelinEEveCommand.CmdQueryServerSerial:
                    Reply(Make(syvelinEValue.CharString, o.Serial));
                    break;
                case syvelinEEveCommand.CmdQueryParameterReady:
                    Reply(Make(syvelinEValue.Bool, Find((uint)f.GetAsULong()) != null));
                    break;
                case syvelinEEveCommand.CmdQueryClientsCount:
                    {
                        uint n;
                        lock (sync) n = (uint)conns.Count(x => x.Authed);
                        Reply(Make(syvelinEValue.UInt, n));
                        break;
                    }
                case syvelinEEveCommand.CmdQuerySystemTimeStamp:
                    Reply(Make(syvelinEValue.ULong, (ulong)DateTimeOffset.UtcNow.ToUnixTimeSeconds()));
                    break;
                case syvelinEEveCommand.CmdEdenMessage:
                    Broadcast(f);
                    break;
            }
        }
    }
}
