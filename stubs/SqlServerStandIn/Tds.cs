// A stand-in for Microsoft SQL Server, used because none runs here.
// One TDS connection: PRELOGIN, LOGIN7, SQL batches, RPCs and attention, as Mono's System.Data.SqlClient uses them.
using System.Net.Sockets;
using System.Text;

namespace SqlServerStandIn
{
    public sealed class TdsConnection
    {
        const byte PktSqlBatch = 1, PktRpc = 3, PktReply = 4, PktAttention = 6, PktLogin7 = 16, PktPrelogin = 18;
        const int PacketSize = 4096;
        public const string ServerName = "SQLSTANDIN";
        static int nextSpid = 51;

        readonly TcpClient client;
        readonly Stream stream;
        readonly Engine engine;
        readonly int spid = Interlocked.Increment(ref nextSpid);
        Session session;
        uint tdsVersion = 0x74000004;
        string knownDb;
        byte packetId;

        public TdsConnection(TcpClient client, Engine engine)
        {
            this.client = client;
            client.NoDelay = true;
            stream = client.GetStream();
            this.engine = engine;
        }

        public bool V72 => (tdsVersion >> 24) >= 0x72;

        public void Run()
        {
            try
            {
                while (true)
                {
                    byte[] msg = ReadMessage(out byte type, out byte status);
                    if (msg == null) break;
                    if (!Handle(type, status, msg)) break;
                }
            }
            catch (IOException) { }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
            catch (Exception e) { Console.Error.WriteLine("connection " + spid + ": " + e); }
            finally { try { client.Close(); } catch { } }
        }

        // Reads one message (all packets up to EOM); null at end of stream.
        byte[] ReadMessage(out byte type, out byte status)
        {
            type = 0; status = 0;
            var ms = new MemoryStream();
            var hdr = new byte[8];
            bool first = true;
            while (true)
            {
                if (!ReadFull(hdr, 8)) return null;
                int len = (hdr[2] << 8) | hdr[3];
                if (len < 8) throw new InvalidDataException("bad TDS packet length " + len);
                var body = new byte[len - 8];
                if (!ReadFull(body, body.Length)) return null;
                if (first) { type = hdr[0]; status = hdr[1]; first = false; }
                ms.Write(body, 0, body.Length);
                if ((hdr[1] & 0x01) != 0) return ms.ToArray();
            }
        }

        bool ReadFull(byte[] b, int n)
        {
            int got = 0;
            while (got < n)
            {
                int r = stream.Read(b, got, n - got);
                if (r <= 0) return false;
                got += r;
            }
            return true;
        }

        // Sends a whole reply message, split into packets of PacketSize.
        void Send(byte type, byte[] payload)
        {
            int max = PacketSize - 8, off = 0;
            var outMs = new MemoryStream();
            do
            {
                int n = Math.Min(max, payload.Length - off);
                bool last = off + n >= payload.Length;
                outMs.WriteByte(type);
                outMs.WriteByte((byte)(last ? 1 : 0));
                outMs.WriteByte((byte)((n + 8) >> 8)); outMs.WriteByte((byte)((n + 8) & 0xFF));
                outMs.WriteByte((byte)(spid >> 8)); outMs.WriteByte((byte)(spid & 0xFF));
                outMs.WriteByte(++packetId); outMs.WriteByte(0);
                outMs.Write(payload, off, n);
                off += n;
            } while (off < payload.Length);
            outMs.WriteTo(stream);
            stream.Flush();
        }

        bool Handle(byte type, byte status, byte[] msg)
        {
            switch (type)
            {
                case PktPrelogin: Send(PktReply, Prelogin()); return true;
                case PktLogin7: return Login(msg);
                case PktAttention:
                    { var w = new TdsWriter(); WriteDone(w, 0xFD, 0x20, 0); Send(PktReply, w.ToArray()); return true; }
            }
            if (session == null) return false;
            if ((status & 0x18) != 0) session.Reset();
            var sink = new TdsSink(this);
            if (type == PktSqlBatch)
            {
                var r = new TdsReader(msg);
                SkipAllHeaders(r);
                string sql = Encoding.Unicode.GetString(msg, r.Pos, msg.Length - r.Pos);
                // Every failure becomes error 50000 of class 16 carrying the exception's message,
                // where SQL Server reports each error with its own number and severity.
                try { session.ExecuteBatch(sql, sink); }
                catch (Exception e) { sink.Error(50000, Message(e)); }
                sink.FinishBatch();
            }
            else if (type == PktRpc) Rpc(msg, sink);
            else throw new InvalidDataException("unexpected TDS packet type " + type);
            var reply = new TdsWriter();
            if (session.Database != knownDb) { knownDb = session.Database; EnvChange(reply, 1, knownDb, ""); }
            reply.Append(sink.W);
            if (reply.Length == 0) WriteDone(reply, 0xFD, 0, 0);
            Send(PktReply, reply.ToArray());
            return true;
        }

        static string Message(Exception e) => e is AggregateException a && a.InnerException != null ? a.InnerException.Message : e.Message;

        void SkipAllHeaders(TdsReader r)
        {
            if (!V72 || r.Buf.Length < 4) return;
            int total = BitConverter.ToInt32(r.Buf, 0);
            if (total >= 4 && total <= r.Buf.Length) r.Pos = total;
        }

        void Rpc(byte[] msg, TdsSink sink)
        {
            var r = new TdsReader(msg);
            SkipAllHeaders(r);
            while (!r.AtEnd)
            {
                int nameLen = r.UShort();
                string proc = nameLen == 0xFFFF ? ProcName(r.UShort()) : r.Ucs2(nameLen);
                r.UShort(); // option flags
                var ps = new List<RpcParam>();
                var types = new List<TdsType>();
                while (!r.AtEnd && r.Buf[r.Pos] != 0x80 && r.Buf[r.Pos] != 0xFF && r.Buf[r.Pos] != 0xFE)
                {
                    string name = r.BVarChar();
                    byte st = r.Byte();
                    var ti = TdsType.Read(r);
                    object v = ti.ReadValue(r);
                    ps.Add(new RpcParam { Name = name, TypeDecl = ti.Decl(), Value = v, IsOutput = (st & 0x01) != 0, IsDefault = (st & 0x02) != 0 });
                    types.Add(ti);
                }
                bool last = true;
                if (!r.AtEnd) { r.Byte(); last = r.AtEnd; }
                sink.InProc = true;
                try { session.ExecuteRpc(proc, ps, sink); }
                catch (Exception e) { sink.Error(50000, Message(e)); }
                sink.CloseOpenResult();
                var w = sink.W;
                w.Byte(0x79); w.Int(0);
                for (int i = 0; i < ps.Count; i++)
                {
                    if (!ps[i].IsOutput) continue;
                    var ot = types[i].ForOutput();
                    w.Byte(0xAC);
                    w.UShort(i);
                    w.BVarChar(ps[i].Name);
                    w.Byte(0x01);
                    if (V72) w.UInt(0); else w.UShort(0);
                    w.UShort(0x01); // flags: nullable
                    ot.WriteInfo(w);
                    var mark = w.Length;
                    try { ot.WriteValue(w, ps[i].Value); }
                    catch (Exception e)
                    {
                        // Conversion failed: send a typed NULL instead (the error goes to the stand-in's stderr).
                        w.Ms.SetLength(mark); w.Ms.Position = mark;
                        ot.WriteValue(w, null);
                        Console.Error.WriteLine("RETURNVALUE " + ps[i].Name + ": " + e.Message);
                    }
                }
                WriteDone(w, 0xFE, (last ? 0 : 0x01) | (sink.AnyError ? 0x02 : 0), 0);
                sink.EndProc();
            }
        }

        /// <summary>
        /// Any ProcID other than 10 gets an invented name, whereas SQL Server maps each of its
        /// fixed ProcIDs to a particular system procedure, such as sp_prepare.
        /// </summary>
        static string ProcName(int id) => id == 10 ? "sp_executesql" : "sp_proc" + id;   // 10: the only ProcID SqlClient sends here

        byte[] Prelogin()
        {
            // Options: VERSION, ENCRYPTION (NOT_SUP), INSTOPT, THREADID, MARS (off), terminator.
            var opts = new List<(byte, byte[])>
            {
                (0, new byte[] { 16, 0, 0x03, 0xE8, 0, 0 }),
                (1, new byte[] { 2 }),
                (2, new byte[] { 0 }),
                (3, BitConverter.GetBytes(spid)),
                (4, new byte[] { 0 }),
            };
            var w = new TdsWriter();
            int off = opts.Count * 5 + 1;
            foreach (var (tok, data) in opts)
            {
                w.Byte(tok); w.Byte(off >> 8); w.Byte(off & 0xFF); w.Byte(data.Length >> 8); w.Byte(data.Length & 0xFF);
                off += data.Length;
            }
            w.Byte(0xFF);
            foreach (var (_, data) in opts) w.Bytes(data);
            return w.ToArray();
        }

        bool Login(byte[] msg)
        {
            // The user name and password in LOGIN7 are never read, so any login succeeds once the
            // database opens, unlike SQL Server, which authenticates them.
            tdsVersion = BitConverter.ToUInt32(msg, 4);
            if ((tdsVersion >> 24) < 0x70 || (tdsVersion >> 24) > 0x74) tdsVersion = 0x74000004;
            int ibDb = BitConverter.ToUInt16(msg, 68), cchDb = BitConverter.ToUInt16(msg, 70);
            string db = cchDb > 0 ? Encoding.Unicode.GetString(msg, ibDb, cchDb * 2) : "master";
            var w = new TdsWriter();
            try { session = engine.Open(db); }
            catch (Exception e)
            {
                WriteError(w, 4060, "Cannot open database \"" + db + "\" requested by the login. The login failed. (" + Message(e) + ")", 11);
                WriteDone(w, 0xFD, 0x02, 0);
                Send(PktReply, w.ToArray());
                return false;
            }
            knownDb = session.Database ?? db;
            EnvChange(w, 1, knownDb, "master");
            // SQL collation
            w.Byte(0xE3); w.UShort(1 + 1 + 5 + 1); w.Byte(7); w.Byte(5); w.Bytes(TdsType.DefaultCollation); w.Byte(0);
            // The packet size the client requests in LOGIN7 is ignored and 4096 is always
            // announced, while SQL Server agrees on the size the client asks for.
            EnvChange(w, 4, PacketSize.ToString(), PacketSize.ToString());
            // LOGINACK
            string prog = "Microsoft SQL Server";
            w.Byte(0xAD); w.UShort(1 + 4 + 1 + prog.Length * 2 + 4);
            w.Byte(1);
            w.Byte((int)(tdsVersion >> 24)); w.Byte((int)(tdsVersion >> 16) & 0xFF); w.Byte((int)(tdsVersion >> 8) & 0xFF); w.Byte((int)tdsVersion & 0xFF);
            w.BVarChar(prog);
            w.Byte(16); w.Byte(0); w.Byte(0x03); w.Byte(0xE8);
            WriteDone(w, 0xFD, 0, 0);
            Send(PktReply, w.ToArray());
            return true;
        }

        static void EnvChange(TdsWriter w, int type, string nv, string ov)
        {
            w.Byte(0xE3); w.UShort(1 + 1 + nv.Length * 2 + 1 + ov.Length * 2);
            w.Byte(type); w.BVarChar(nv); w.BVarChar(ov);
        }

        // DONE (0xFD), DONEPROC (0xFE) or DONEINPROC (0xFF).
        public void WriteDone(TdsWriter w, byte token, int status, long count)
        {
            w.Byte(token); w.UShort(status); w.UShort(0);
            if (V72) w.Long(count); else w.Int((int)count);
        }

        public void WriteError(TdsWriter w, int number, string message, int cls = 16)
        {
            message ??= "";
            if (message.Length > 4000) message = message.Substring(0, 4000);
            int len = 4 + 1 + 1 + 2 + message.Length * 2 + 1 + ServerName.Length * 2 + 1 + (V72 ? 4 : 2);
            w.Byte(0xAA); w.UShort(len);
            // State and line number are always 1 and the procedure name is empty, while SQL Server
            // fills them in from where the error arose.
            w.Int(number); w.Byte(1); w.Byte(cls);
            w.UsVarChar(message); w.BVarChar(ServerName); w.BVarChar("");
            if (V72) w.Int(1); else w.UShort(1);
        }
    }

    // Turns what the engine produces into TDS tokens.
    public sealed class TdsSink : IResultSink
    {
        readonly TdsConnection conn;
        public readonly TdsWriter W = new TdsWriter();
        public bool InProc;        // statement ends are DONEINPROC inside an RPC
        public bool AnyError;      // an error since the last DONEPROC
        bool pendingError;         // the next DONE carries the error bit
        long openRows = -1;        // rows of a result set not yet closed by a DONE
        long lastDoneStatusPos = -1, lastDoneEnd = -1;

        public TdsSink(TdsConnection conn) { this.conn = conn; }

        public void Rows(IList<Column> columns, IList<object[]> rows)
        {
            if (columns == null || columns.Count == 0) return;
            CloseOpenResult();
            rows ??= new List<object[]>();
            var w = new TdsWriter();
            try
            {
                var types = new TdsType[columns.Count];
                w.Byte(0x81); w.UShort(columns.Count);
                for (int c = 0; c < columns.Count; c++)
                {
                    types[c] = TdsType.ForColumn(columns[c].Type ?? typeof(string), rows, c);
                    if (conn.V72) w.UInt(0); else w.UShort(0);
                    // Every column is flagged nullable, unlike SQL Server, which reports each
                    // column's actual nullability.
                    w.UShort(0x01); // nullable
                    types[c].WriteInfo(w);
                    w.BVarChar(columns[c].Name ?? "");
                }
                foreach (var row in rows)
                {
                    w.Byte(0xD1);
                    for (int c = 0; c < columns.Count; c++) types[c].WriteValue(w, c < row.Length ? row[c] : null);
                }
            }
            catch (Exception e)
            {
                Error(245, "Conversion failed when sending a result value: " + e.Message);
                return;
            }
            W.Append(w);
            openRows = rows.Count;
        }

        public void CloseOpenResult()
        {
            if (openRows >= 0) Done(openRows, true);
        }

        public void Done(long rowCount, bool hasCount)
        {
            openRows = -1;
            int status = 0x01 | (hasCount ? 0x10 : 0) | (pendingError ? 0x02 : 0);
            pendingError = false;
            lastDoneStatusPos = W.Length + 1;
            conn.WriteDone(W, InProc ? (byte)0xFF : (byte)0xFD, status, hasCount ? rowCount : 0);
            lastDoneEnd = W.Length;
        }

        public void Error(int number, string message)
        {
            CloseOpenResult();
            conn.WriteError(W, number, message);
            pendingError = true;
            AnyError = true;
        }

        public void EndProc() { AnyError = false; pendingError = false; InProc = false; openRows = -1; lastDoneEnd = -1; }

        // Ends a SQL batch: the last DONE loses its "more" bit, or a final DONE is added.
        public void FinishBatch()
        {
            if (openRows < 0 && !pendingError && lastDoneEnd == W.Length && lastDoneEnd > 0)
            {
                W.PatchByte(lastDoneStatusPos, (byte)(W.ByteAt(lastDoneStatusPos) & ~0x01));
                return;
            }
            long n = openRows;
            int status = (pendingError ? 0x02 : 0) | (n >= 0 ? 0x10 : 0);
            conn.WriteDone(W, 0xFD, status, n >= 0 ? n : 0);
            openRows = -1; pendingError = false;
        }
    }
}
