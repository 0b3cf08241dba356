// Stand-in for the ERP's SQL Server (stubs/SqlServer); not product code.
// A TDS 7.4 listener on 127.0.0.1:$SQLSTUB_PORT (default 41433) handing every statement to the machine's
// PostgreSQL through Npgsql ($SQLSTUB_PG, default Host=127.0.0.1;Port=5432;Username=sqlstub;Password=sqlstub).
// - Prelogin answers "encryption not supported", so clients log in without TLS. Any user/password is
//   accepted; Initial Catalog names the PostgreSQL database (lower case); an unknown one is refused (18456).
// - Serves SQL batches, RPC sp_executesql (typed parameters, table-valued parameters), stored procedures by
//   name, transaction requests, attention, and SqlBulkCopy (its metadata query, INSERT BULK, the bulk load).
// - Stored procedures: [dbo.]NAME runs the PostgreSQL function lower(NAME); RPC parameters bind by name
//   (@X -> argument x, cast to the argument's type; a missing or default-flagged one uses the argument's
//   DEFAULT). A set-returning function gives one result set. Otherwise its single row is read: the column
//   return_value is the RETURN status (0 when absent) and a column named like an OUTPUT parameter is sent
//   back as that parameter's value.
// - Results: bool->bit, int2/4/8->smallint/int/bigint, numeric->decimal, float8->float, timestamp->datetime,
//   date->date, varchar(n)->nvarchar(n) (max over 4000), other text->nvarchar(max), bytea->varbinary(max).
//   Column names keep the case the statement wrote them in, else upper case. String parameters reach
//   PostgreSQL untyped, like literals, so it converts them from context. T-SQL rewriting: TSql.cs.
// - A failing statement answers ERROR (PostgreSQL's message) + DONE(error); the connection stays usable.
// SQLSTUB_TRACE=1 logs every translated statement.
using System.Data;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Npgsql;
using SqlServerStub;

// Accepts loopback connections in an endless loop and gives each one its own Session, running on a
// thread-pool task, so a slow or failing session does not hold up the accept loop. Session ids are
// taken from a shared counter that starts above 50 and is stepped atomically, then cut to a
// ushort. Each Session keeps its own PostgreSQL connection, transaction and pending bulk-load
// table in instance fields, and only its own Run task uses them.
var port = int.TryParse(Environment.GetEnvironmentVariable("SQLSTUB_PORT"), out var p) ? p : 41433;
var pgBase = Environment.GetEnvironmentVariable("SQLSTUB_PG") ?? "Host=127.0.0.1;Port=5432;Username=sqlstub;Password=sqlstub";
var listener = new TcpListener(IPAddress.Loopback, port);
listener.Start();
Console.WriteLine($"{DateTime.Now:s} SQL Server stand-in listening on 127.0.0.1:{port}");
int spid = 50;
while (true)
{
    var client = await listener.AcceptTcpClientAsync();
    var session = new Session(client, pgBase, (ushort)Interlocked.Increment(ref spid));
    _ = Task.Run(session.Run);
}

namespace SqlServerStub
{
    sealed class StubError(int number, string message) : Exception(message) { public int Number => number; }

    sealed class Session(TcpClient client, string pgBase, ushort spid)
    {
        const int DONE = 0xFD, DONEPROC = 0xFE, DONEINPROC = 0xFF;
        static readonly bool Trace = Environment.GetEnvironmentVariable("SQLSTUB_TRACE") == "1";
        readonly NetworkStream net = client.GetStream();
        NpgsqlConnection? pg;
        NpgsqlTransaction? tx;
        string connString = "", user = "";
        int packetSize = 4096;
        byte packetId;
        long tranId;
        string? bulkTable;

        public void Run()
        {
            try
            {
                client.NoDelay = true;
                while (ReadMessage() is var (type, status, data) && type >= 0)
                {
                    if ((status & 0x18) != 0) Reset();   // RESETCONNECTION: the client reuses a pooled connection
                    var w = new Tds();
                    switch (type)
                    {
                        case 0x12: PreLogin(w); break;
                        case 0x10: if (!Login(w, data)) { Send(w); return; } break;
                        case 0x01: Batch(w, data); break;
                        case 0x03: Rpc(w, data); break;
                        case 0x0E: TransactionRequest(w, data); break;
                        case 0x07: BulkLoad(w, data); break;
                        // A message is served to the end before the next one is read, so an
                        // attention that arrives here has nothing left to cancel and only gets its
                        // acknowledging DONE. SQL Server would stop the request that is still
                        // running.
                        case 0x06: w.Done(DONE, 0x20, 0, 0); break;   // attention: acknowledge
                        default: Error(w, new StubError(50000, $"TDS message type {type} is not served")); w.Done(DONE, 2, 0, 0); break;
                    }
                    Send(w);
                }
            }
            catch (Exception e) when (e is IOException or SocketException or ObjectDisposedException) { }
            catch (Exception e) { Console.Error.WriteLine($"{DateTime.Now:s} session {spid}: {e}"); }
            finally { pg?.Dispose(); client.Dispose(); }
        }

        (int type, int status, byte[] data) ReadMessage()
        {
            var body = new MemoryStream();
            var h = new byte[8];
            int type = -1, first = -1, status;
            do
            {
                if (!ReadFull(h)) return (-1, 0, []);
                type = h[0]; status = h[1];
                if (first < 0) first = status;
                var part = new byte[((h[2] << 8) | h[3]) - 8];
                if (!ReadFull(part)) return (-1, 0, []);
                body.Write(part);
            } while ((status & 1) == 0);
            return (type, first, body.ToArray());
        }

        bool ReadFull(byte[] b)
        {
            for (int n = 0, r; n < b.Length; n += r)
                if ((r = net.Read(b, n, b.Length - n)) == 0) return false;
            return true;
        }

        void Send(Tds w)
        {
            var data = w.ToArray();
            int max = packetSize - 8, off = 0;
            do
            {
                int n = Math.Min(max, data.Length - off);
                var pkt = new byte[n + 8];
                pkt[0] = 4; pkt[1] = (byte)(off + n >= data.Length ? 1 : 0);
                pkt[2] = (byte)((n + 8) >> 8); pkt[3] = (byte)(n + 8);
                pkt[4] = (byte)(spid >> 8); pkt[5] = (byte)spid; pkt[6] = ++packetId;
                Buffer.BlockCopy(data, off, pkt, 8, n);
                net.Write(pkt);
                off += n;
            } while (off < data.Length);
        }

        void Reset()
        {
            bulkTable = null;
            if (tx == null) return;
            try { tx.Rollback(); } catch (Exception) { }
            tx = null;
        }

        NpgsqlConnection Pg
        {
            get
            {
                if (pg is { FullState: ConnectionState.Open }) return pg;
                pg?.Dispose(); tx = null;   // a broken connection (e.g. the database was re-created) is replaced
                pg = new NpgsqlConnection(connString);
                pg.Open();
                return pg;
            }
        }

        // ---- login ----
        void PreLogin(Tds w)
        {
            byte[][] options = [[15, 0, 0x07, 0xD0, 0, 0], [2], [0], [], [0]];   // VERSION, ENCRYPTION=NOT_SUP, INSTOPT, THREADID, MARS
            int off = options.Length * 5 + 1;
            for (int i = 0; i < options.Length; i++) { w.U8(i); w.U16BE(off); w.U16BE(options[i].Length); off += options[i].Length; }
            w.U8(0xFF);
            foreach (var o in options) w.Bytes(o);
        }

        bool Login(Tds w, byte[] d)
        {
            string Field(int at) => Encoding.Unicode.GetString(d, BitConverter.ToUInt16(d, at), BitConverter.ToUInt16(d, at + 2) * 2);
            packetSize = Math.Clamp(BitConverter.ToInt32(d, 8), 512, 32767);
            user = Field(40);
            var catalog = Field(68);
            var b = new NpgsqlConnectionStringBuilder(pgBase)
            {
                Database = catalog.ToLowerInvariant(), Timezone = TimeZoneInfo.Local.Id, Pooling = false,
                ApplicationName = "sqlstub " + Field(48),
            };
            connString = b.ConnectionString;
            try
            {
                if (catalog.Length == 0) throw new StubError(4060, "No Initial Catalog given.");
                _ = Pg;
            }
            catch (Exception e)
            {
                var unknown = e is StubError or PostgresException { SqlState: "3D000" };
                Console.WriteLine($"{DateTime.Now:s} login refused for '{user}' to '{catalog}': {e.Message}");
                // One 18456 error: SqlClient retries a 4060 (transient) after 10 s, past the installers' 5 s wait.
                var reason = unknown ? $"Cannot open database \"{catalog}\" requested by the login." : e.Message;
                Error(w, new StubError(18456, $"{reason} Login failed for user '{user}'."), 14);
                w.Done(DONE, 2, 0, 0);
                return false;
            }
            EnvChange(w, 1, catalog, "master");
            EnvChangeBytes(w, 7, Tds.Collation, []);
            EnvChange(w, 4, packetSize.ToString(), "4096");
            var at = w.Begin(0xAD);   // LOGINACK, TDS 7.4
            w.U8(1); w.Bytes([0x74, 0, 0, 4]); w.BVar("Microsoft SQL Server"); w.Bytes([15, 0, 0x07, 0xD0]);
            w.End(at);
            w.Done(DONE, 0, 0, 0);
            Console.WriteLine($"{DateTime.Now:s} session {spid}: '{user}' logged into {catalog}");
            return true;
        }

        static void EnvChange(Tds w, int type, string now, string old)
        {
            var at = w.Begin(0xE3); w.U8(type); w.BVar(now); w.BVar(old); w.End(at);
        }

        static void EnvChangeBytes(Tds w, int type, byte[] now, byte[] old)
        {
            var at = w.Begin(0xE3); w.U8(type); w.U8(now.Length); w.Bytes(now); w.U8(old.Length); w.Bytes(old); w.End(at);
        }

        static void Error(Tds w, Exception e, int severity = 16)
        {
            // Only five PostgreSQL SQLSTATEs map to the matching SQL Server numbers: 208 invalid
            // object, 207 invalid column, 2627 unique key, 515 NULL not allowed and 2812 procedure
            // not found. Every other failure is reported as 50000, where SQL Server would give its
            // own specific number.
            var (number, message) = e switch
            {
                StubError s => (s.Number, s.Message),
                PostgresException pe => (pe.SqlState switch { "42P01" => 208, "42703" => 207, "23505" => 2627, "23502" => 515, "42883" => 2812, _ => 50000 }, pe.MessageText),
                _ => (50000, e.Message),
            };
            if (message.Length > 4000) message = message[..4000];
            var at = w.Begin(0xAA);
            // The state and the line number are always 1, the server name is fixed and no
            // procedure name is sent. SQL Server reports its own name, the failing procedure and
            // the real line.
            w.I32(number); w.U8(1); w.U8(severity); w.UsVar(message); w.BVar("SQLSTUB"); w.BVar(""); w.I32(1);
            w.End(at);
        }

        // ---- requests ----
        static void SkipHeaders(Rd r)   // ALL_HEADERS of TDS 7.2+
        {
            int total = r.I32();
            r.P = total >= 4 && total <= r.Length ? total : 0;
        }

        void Batch(Tds w, byte[] d)
        {
            var r = new Rd(d);
            SkipHeaders(r);
            bool ok = Exec(w, r.Str((d.Length - r.P) / 2), [], DONE);
            w.Done(DONE, ok ? 0 : 2, 0, 0);
        }

        void Rpc(Tds w, byte[] d)
        {
            var r = new Rd(d);
            SkipHeaders(r);
            bool ok = true;
            while (!r.End)
            {
                int len = r.U16();
                string name = len == 0xFFFF ? (r.U16() == 10 ? "sp_executesql" : "unsupported procedure id") : r.Str(len);
                r.U16();   // option flags
                var ps = new List<Param>();
                try
                {
                    while (!r.End && r.Peek != 0xFF && r.Peek != 0x80) ps.Add(Param.Read(r, ps.Count));
                }
                catch (Exception e) { Error(w, e); w.Done(DONEPROC, 2, 0, 0); return; }
                if (!r.End) r.U8();   // batch separator between RPCs
                if (!ok) continue;
                if (name.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
                {
                    ok = Exec(w, ps.Count > 0 ? ps[0].Value as string ?? "" : "", ps.Skip(2).ToList(), DONEINPROC);
                    if (ok) ReturnStatus(w, 0);
                }
                else ok = Procedure(w, name, ps);
                w.Done(DONEPROC, ok ? 0 : 2, 0, 0);
            }
        }

        // Runs a batch of T-SQL statements; each ends with a DONE/DONEINPROC (more); false after an error.
        bool Exec(Tds w, string sql, List<Param> ps, int doneToken)
        {
            string? current = null;
            try
            {
                if (Regex.IsMatch(sql, @"\bsp_tablecollations", RegexOptions.IgnoreCase)) { BulkMetadata(w, sql, doneToken); return true; }
                var bulk = Regex.Match(sql, @"^\s*insert\s+bulk\s+(.+?)\s*\(", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                if (bulk.Success) { bulkTable = TSql.Name(bulk.Groups[1].Value); w.Done(doneToken, 1, 0, 0); return true; }
                foreach (var stmt in TSql.Split(sql))
                {
                    current = stmt;
                    var t = TSql.Translate(stmt, ps, tx != null ? 1 : 0);
                    if (t == null) { w.Done(doneToken, 1, 0, 0); continue; }
                    current = t.Sql;
                    if (Trace) Console.WriteLine($"{DateTime.Now:s} [{spid}] {t.Sql}");
                    for (int attempt = 0; ; attempt++)
                    {
                        try { Statement(w, t, stmt, doneToken); break; }
                        // the connection broke (e.g. start re-created the database): once more on a new one
                        catch (Exception) when (attempt == 0 && tx == null && pg is not { FullState: ConnectionState.Open }) { }
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                Console.WriteLine($"{DateTime.Now:s} [{spid}] error: {e.Message}\n    in: {current ?? sql}");
                Error(w, e);
                return false;
            }
        }

        void Statement(Tds w, Translated t, string stmt, int doneToken)
        {
            foreach (var (p, table) in t.Tvps)
            {
                NonQuery($"CREATE TEMP TABLE {table} OF {TSql.Name(p.TvpType!)}");
                InsertRows(table, null, p.Rows!);
            }
            try
            {
                using var cmd = Command(t.Sql, t.Args.Select(a => a.Value));
                using var rd = cmd.ExecuteReader();
                if (rd.FieldCount > 0) WriteResult(w, rd, stmt, doneToken);
                else w.Done(doneToken, rd.RecordsAffected >= 0 ? 0x11 : 1, CurCmd(t.Sql), Math.Max(0, rd.RecordsAffected));
            }
            finally
            {
                foreach (var (_, table) in t.Tvps) NonQuery($"DROP TABLE IF EXISTS {table}");
            }
        }

        static int CurCmd(string sql) => Regex.Match(sql, @"^\s*(\w+)").Groups[1].Value.ToUpperInvariant() switch
        {
            "SELECT" => 0xC1, "INSERT" => 0xC3, "DELETE" => 0xC4, "UPDATE" => 0xC5, _ => 0,
        };

        NpgsqlCommand Command(string sql, IEnumerable<object?> args)
        {
            var cmd = new NpgsqlCommand(sql, Pg) { Transaction = tx };
            foreach (var a in args) cmd.Parameters.Add(Arg(a));
            return cmd;
        }

        // Strings go untyped, so PostgreSQL converts them as it would a literal ('20240131' to a timestamp).
        static NpgsqlParameter Arg(object? v) => v is null or string
            ? new NpgsqlParameter { Value = v ?? DBNull.Value, NpgsqlDbType = NpgsqlTypes.NpgsqlDbType.Unknown }
            : new NpgsqlParameter { Value = v };

        void NonQuery(string sql)
        {
            using var cmd = Command(sql, []);
            cmd.ExecuteNonQuery();
        }

        void InsertRows(string table, string[]? columns, List<object?[]> rows)
        {
            if (rows.Count == 0) return;
            var cols = columns == null ? "" : "(" + string.Join(", ", columns.Select(c => "\"" + c.ToLowerInvariant() + "\"")) + ")";
            var local = tx == null ? Pg.BeginTransaction() : null;
            using (var batch = new NpgsqlBatch(Pg) { Transaction = tx ?? local })
            {
                foreach (var row in rows)
                {
                    var c = new NpgsqlBatchCommand($"INSERT INTO {table} {cols} VALUES ({string.Join(", ", row.Select((_, i) => "$" + (i + 1)))})");
                    foreach (var v in row) c.Parameters.Add(Arg(v));
                    batch.BatchCommands.Add(c);
                }
                batch.ExecuteNonQuery();
            }
            local?.Commit();
        }

        // Buffers the rows (decimal scale and string sizes depend on them), then COLMETADATA, ROWs, DONE.
        static Col[] WriteResult(Tds w, NpgsqlDataReader rd, string? sql, int doneToken)
        {
            var rows = new List<object?[]>();
            while (rd.Read())
            {
                var row = new object?[rd.FieldCount];
                for (int i = 0; i < row.Length; i++) row[i] = rd.GetDataTypeName(i) == "void" || rd.IsDBNull(i) ? null : rd.GetValue(i);
                rows.Add(row);
            }
            var cols = new Col[rd.FieldCount];
            for (int i = 0; i < cols.Length; i++)
                cols[i] = Col.FromPostgres(rd.GetDataTypeName(i), rows.Select(r => r[i])) with { Name = TSql.ColumnName(rd.GetName(i), sql) };
            Tds.ColMetadata(w, cols);
            foreach (var row in rows) Tds.Row(w, cols, row);
            w.Done(doneToken, 0x11, 0xC1, rows.Count);
            return cols;
        }

        static void ReturnStatus(Tds w, int status) { w.U8(0x79); w.I32(status); }

        const string ProcInfo = """
            SELECT p.proretset, p.pronargdefaults, a.name, a.mode::text, format_type(a.type, NULL)
            FROM pg_proc p JOIN pg_namespace n ON n.oid = p.pronamespace
            LEFT JOIN LATERAL unnest(coalesce(p.proallargtypes, p.proargtypes::oid[]), p.proargnames,
                coalesce(p.proargmodes, array_fill('i'::"char", ARRAY[p.pronargs]))) WITH ORDINALITY AS a(type, name, mode, ord) ON true
            WHERE p.proname = $1 AND n.nspname = current_schema() ORDER BY a.ord
            """;

        bool Procedure(Tds w, string name, List<Param> ps)
        {
            var fn = TSql.Name(name).ToLowerInvariant();
            try
            {
                bool found = false, set = false;
                int defaults = 0;
                var inArgs = new List<(string Name, string Type)>();
                using (var info = Command(ProcInfo, [fn]))
                using (var rd = info.ExecuteReader())
                    while (rd.Read())
                    {
                        found = true; set = rd.GetBoolean(0); defaults = rd.GetInt16(1);
                        if (!rd.IsDBNull(2) && rd.GetString(3) is "i" or "b") inArgs.Add((rd.GetString(2), rd.GetString(4)));
                    }
                if (!found) throw new StubError(2812, $"Could not find stored procedure '{name}'.");
                var unknown = ps.FirstOrDefault(p => !p.Output && !inArgs.Any(a => a.Name == p.Key));
                if (unknown != null) throw new StubError(8145, $"{unknown.Name} is not a parameter for procedure {name}.");
                var call = new List<string>();
                var values = new List<object?>();
                for (int i = 0; i < inArgs.Count; i++)
                {
                    var p = ps.FirstOrDefault(x => x.Key == inArgs[i].Name);
                    if (p == null || p.IsDefault)
                    {
                        if (i >= inArgs.Count - defaults) continue;
                        throw new StubError(201, $"Procedure or function '{name}' expects parameter '@{inArgs[i].Name.ToUpperInvariant()}', which was not supplied.");
                    }
                    values.Add(p.Value);
                    call.Add($"{inArgs[i].Name} => ${values.Count}::{inArgs[i].Type}");
                }
                var sql = $"SELECT * FROM {fn}({string.Join(", ", call)})";
                if (Trace) Console.WriteLine($"{DateTime.Now:s} [{spid}] {sql}");
                int status = 0;
                var outputs = new Dictionary<string, object?>();
                using (var cmd = Command(sql, values))
                using (var rd = cmd.ExecuteReader())
                {
                    if (set) WriteResult(w, rd, null, DONEINPROC);
                    else if (rd.Read())
                        for (int i = 0; i < rd.FieldCount; i++)
                        {
                            if (rd.GetDataTypeName(i) == "void") continue;
                            var v = rd.IsDBNull(i) ? null : rd.GetValue(i);
                            if (rd.GetName(i) == "return_value") status = v == null ? 0 : Convert.ToInt32(v);
                            else outputs[rd.GetName(i).ToLowerInvariant()] = v;
                        }
                }
                ReturnStatus(w, status);
                foreach (var p in ps.Where(p => p.Output))
                {
                    w.U8(0xAC); w.U16(p.Ordinal); w.BVar(p.Name); w.U8(1); w.I32(0); w.U16(0);
                    var col = p.Type.Writable ? p.Type : new Col(0xE7, 0xFFFF);
                    Tds.TypeInfo(w, col);
                    Tds.Value(w, col, outputs.TryGetValue(p.Key, out var v) ? v : p.Value);
                }
                return true;
            }
            catch (Exception e)
            {
                Console.WriteLine($"{DateTime.Now:s} [{spid}] error in {fn}: {e.Message}");
                Error(w, e);
                return false;
            }
        }

        void TransactionRequest(Tds w, byte[] d)
        {
            var r = new Rd(d);
            SkipHeaders(r);
            int request = r.U16();
            var id = BitConverter.GetBytes(tranId);
            try
            {
                switch (request)
                {
                    case 5:   // begin
                        tx ??= Pg.BeginTransaction();
                        EnvChangeBytes(w, 8, BitConverter.GetBytes(++tranId), []);
                        break;
                    case 7:   // commit
                        tx?.Commit(); tx = null;
                        EnvChangeBytes(w, 9, [], id);
                        break;
                    case 8:   // rollback
                        tx?.Rollback(); tx = null;
                        EnvChangeBytes(w, 10, [], id);
                        break;
                    // Only begin, commit and rollback are served. Save points and
                    // distributed-transaction requests, which SQL Server accepts, are refused here
                    // with 50000.
                    default: throw new StubError(50000, $"transaction request {request} is not served");
                }
                w.Done(DONE, 0, 0, 0);
            }
            catch (Exception e) { tx = null; Error(w, e); w.Done(DONE, 2, 0, 0); }
        }

        // SqlBulkCopy's first batch: @@trancount, the destination's columns (no rows), their collations.
        void BulkMetadata(Tds w, string sql, int doneToken)
        {
            var table = TSql.Name(Regex.Match(sql, @"select\s+\*\s+from\s+(.+?)\s+SET\s+FMTONLY\s+OFF", RegexOptions.IgnoreCase).Groups[1].Value);
            Col[] one = [new(0x26, 4)];
            Tds.ColMetadata(w, one);
            // @@trancount is only ever 0 or 1 here, because a begin inside an open transaction
            // reuses that transaction and does not nest it.
            Tds.Row(w, one, [tx != null ? 1 : 0]);
            w.Done(doneToken, 0x11, 0xC1, 1);
            Col[] cols;
            using (var cmd = Command($"SELECT * FROM {table} LIMIT 0", []))
            using (var rd = cmd.ExecuteReader()) cols = WriteResult(w, rd, null, doneToken);
            Col[] meta = [new(0x26, 4) { Name = "colid" }, new(0xE7, 256) { Name = "name" }, new(0xA5, 5) { Name = "tds_collation_100" }, new(0xE7, 256) { Name = "collation_100" }];
            Tds.ColMetadata(w, meta);
            for (int i = 0; i < cols.Length; i++)
            {
                bool text = cols[i].Type == 0xE7;
                // Every text column reports the same fixed collation, whatever the destination
                // column uses. SQL Server reports each column's own collation.
                Tds.Row(w, meta, [i + 1, cols[i].Name, text ? Tds.Collation : null, text ? "SQL_Latin1_General_CP1_CI_AS" : null]);
            }
            w.Done(doneToken, 0x11, 0xC1, cols.Length);
        }

        // The bulk load that follows INSERT BULK: COLMETADATA, ROW tokens, DONE.
        void BulkLoad(Tds w, byte[] d)
        {
            try
            {
                var table = bulkTable ?? throw new StubError(4804, "Bulk load data was sent without INSERT BULK.");
                var r = new Rd(d);
                if (r.U8() != 0x81) throw new StubError(4804, "Bulk load data does not start with COLMETADATA.");
                var cols = new Col[r.U16()];
                for (int i = 0; i < cols.Length; i++)
                {
                    r.I32(); r.U16();
                    var c = Col.Read(r);
                    cols[i] = c with { Name = r.BVar() };
                }
                var rows = new List<object?[]>();
                while (!r.End && r.U8() == 0xD1) rows.Add(cols.Select(c => Col.ReadValue(r, c)).ToArray());
                InsertRows(table, cols.Select(c => c.Name).ToArray(), rows);
                w.Done(DONE, 0x10, 0, rows.Count);
            }
            catch (Exception e)
            {
                Console.WriteLine($"{DateTime.Now:s} [{spid}] bulk load error: {e.Message}");
                Error(w, e);
                w.Done(DONE, 2, 0, 0);
            }
            bulkTable = null;
        }
    }
}
