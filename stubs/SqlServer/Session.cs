// Stand-in for SQL Server for this project's tests and start: one TDS client session, served by one
// PostgreSQL connection. Handles PRELOGIN, LOGIN7, SQL batches, RPC (sp_executesql and procedures by
// name), transaction-manager requests and attention.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using Npgsql;
using NpgsqlTypes;

namespace SqlServerStandIn
{
    /// <summary>
    /// Run reads one TDS message at a time, dispatches it by type and writes the whole reply as one
    /// message before it reads the next. Login opens the PostgreSQL connection that every later
    /// request in the session uses, and _descriptor ties the TDS transaction to the PostgreSQL one.
    /// </summary>
    class Session
    {
        const byte Done = 0xFD, DoneProc = 0xFE, DoneInProc = 0xFF;
        static readonly bool Trace = Environment.GetEnvironmentVariable("SQLSTANDIN_TRACE") == "1";
        static long _lastDescriptor;

        readonly TcpClient _client;
        readonly string _pgConnectionString;
        TdsStream _tds;
        NpgsqlConnection _pg;
        long _descriptor; // current transaction descriptor, 0 when none
        int _requestedPacketSize = 4096;

        public Session(TcpClient client, string pgConnectionString)
        {
            _client = client;
            _pgConnectionString = pgConnectionString;
        }

        public void Run()
        {
            try
            {
                using (_client)
                {
                    _tds = new TdsStream(_client.GetStream());
                    while (_tds.Read(out var type, out var status, out var payload))
                    {
                        // Status bit 0x08 is the reset-connection flag. SQL Server then resets the
                        // whole session state; here only an open transaction is rolled back, so
                        // SET options, temporary tables and the like stay as they were.
                        if ((status & 0x08) != 0 && _descriptor != 0) EndTransaction("ROLLBACK");
                        var w = new TokenWriter();
                        try
                        {
                            switch (type)
                            {
                                case 0x12: w.PreLoginResponse(); break;
                                case 0x10: Login(w, payload); break;
                                case 0x01: SqlBatch(w, payload); break;
                                case 0x03: Rpc(w, payload); break;
                                case 0x0E: TransactionRequest(w, payload); break;
                                // SQL Server answers an attention by cancelling the running
                                // request. Here each request runs to completion before the next
                                // message is read, so this only sends the acknowledging DONE.
                                case 0x06: w.Done(Done, TokenWriter.DoneAttn, 0, 0); break;
                                default: throw new NotSupportedException("TDS message type " + type + " is not handled by the stand-in");
                            }
                        }
                        catch (NotSupportedException e)
                        {
                            w = new TokenWriter();
                            Fail(w, Done, e.Message);
                        }
                        _tds.Write(0x04, w.ToArray());
                        if (type == 0x10) _tds.PacketSize = _requestedPacketSize;
                    }
                }
            }
            catch (Exception e) when (e is IOException || e is SocketException || e is ObjectDisposedException)
            {
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("session ended: " + e);
            }
            finally
            {
                _pg?.Dispose();
            }
        }

        void Login(TokenWriter w, byte[] payload)
        {
            // The user name, password and database in LOGIN7 are never read. Any login succeeds
            // once PostgreSQL opens, and the database is always reported as zentara. SQL Server
            // instead checks the credentials and switches to the requested database.
            var r = new TdsReader(payload, 8);
            _requestedPacketSize = Math.Max(512, Math.Min(32767, r.I32()));
            try
            {
                _pg = new NpgsqlConnection(_pgConnectionString);
                _pg.Open();
                using (var cmd = new NpgsqlCommand("SET search_path TO dbo, public", _pg)) cmd.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                w.Error(18456, 1, 14, "Login failed: PostgreSQL behind the stand-in is not reachable: " + e.Message);
                w.Done(Done, TokenWriter.DoneError, 0, 0);
                return;
            }
            w.EnvChange(1, "zentara", "master");
            w.EnvChangeCollation();
            w.LoginAck();
            w.EnvChange(4, _requestedPacketSize.ToString(), "4096");
            w.Done(Done, 0, 0, 0);
        }

        void SqlBatch(TokenWriter w, byte[] payload)
        {
            var r = new TdsReader(payload);
            r.SkipAllHeaders();
            var sql = r.Ucs2((payload.Length - r.Pos) / 2);
            RunBatch(w, sql, new List<NpgsqlParameter>(), Done);
        }

        void Rpc(TokenWriter w, byte[] payload)
        {
            var r = new TdsReader(payload);
            r.SkipAllHeaders();
            var nameLength = r.U16();
            // A length of 0xFFFF means a numeric procedure ID follows. ID 10 is sp_executesql, so
            // it becomes "#10" and is caught below.
            var name = nameLength == 0xFFFF ? "#" + r.U16() : r.Ucs2(nameLength);
            r.U16(); // option flags
            var names = new List<string>();
            var values = new List<object>();
            var types = new List<byte>();
            while (!r.AtEnd)
            {
                var len = r.U8();
                names.Add(r.Ucs2(len).TrimStart('@'));
                r.U8(); // status flags (output parameters are not returned)
                values.Add(r.ParamValue(out var type));
                types.Add(type);
            }

            var ok = true;
            if (name == "#10" || name.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
            {
                var ps = new List<NpgsqlParameter>();
                for (var i = 2; i < values.Count; i++) ps.Add(Parameter(names[i], values[i], types[i], false));
                ok = RunBatch(w, values[0] as string ?? "", ps, DoneInProc);
            }
            else
            {
                var proc = name.Split('.').Last().Trim('[', ']').ToLowerInvariant();
                if (proc == "executesql") ok = ExecuteSqlProcedure(w, names, values);
                else ok = CallFunction(w, proc, names, values, types);
            }
            if (!ok) { w.Done(DoneProc, TokenWriter.DoneError, 0, 0); return; }
            // The return status is always 0, whatever the PostgreSQL function did. SQL Server
            // instead returns the procedure's RETURN value.
            w.ReturnStatus(0);
            w.Done(DoneProc, 0, 0xE0, 0);
        }

        /// <summary>ExecuteSQL(@SQL): DBCC and SET statements are no-ops; the rest runs through dbo.executesql.</summary>
        bool ExecuteSqlProcedure(TokenWriter w, List<string> names, List<object> values)
        {
            var index = names.FindIndex(n => n.Equals("SQL", StringComparison.OrdinalIgnoreCase));
            var sql = index >= 0 ? values[index] as string : null;
            var statements = SqlRewriter.Rewrite(sql ?? "").Where(s => s.Kind != StatementKind.NoOp).ToList();
            if (sql != null && statements.Count == 0) return true;
            var text = sql == null ? null : string.Join(";\n", statements.Select(s => s.Text));
            var p = new NpgsqlParameter("sql", NpgsqlDbType.Text) { Value = (object)text ?? DBNull.Value };
            return Execute(w, "SELECT * FROM dbo.executesql(sql => @sql)", new List<NpgsqlParameter> { p }, DoneInProc, true, "SELECT");
        }

        /// <summary>A procedure called by name runs the PostgreSQL function dbo.name(param => value, ...).</summary>
        bool CallFunction(TokenWriter w, string proc, List<string> names, List<object> values, List<byte> types)
        {
            var ps = new List<NpgsqlParameter>();
            for (var i = 0; i < names.Count; i++) ps.Add(Parameter(names[i], values[i], types[i], true));
            var args = string.Join(", ", ps.Select(p => p.ParameterName + " => @" + p.ParameterName));
            return Execute(w, "SELECT * FROM dbo." + proc + "(" + args + ")", ps, DoneInProc, true, "SELECT");
        }

        static NpgsqlParameter Parameter(string name, object value, byte tdsType, bool untypedStrings)
        {
            var p = new NpgsqlParameter { ParameterName = name, Value = value };
            switch (value)
            {
                case string _: p.NpgsqlDbType = untypedStrings ? NpgsqlDbType.Unknown : NpgsqlDbType.Text; break;
                case DBNull _:
                    switch (tdsType)
                    {
                        case 0x26: case 0x38: p.NpgsqlDbType = NpgsqlDbType.Integer; break;
                        case 0x7F: p.NpgsqlDbType = NpgsqlDbType.Bigint; break;
                        case 0x68: case 0x32: p.NpgsqlDbType = NpgsqlDbType.Boolean; break;
                        case 0x6A: case 0x6C: p.NpgsqlDbType = NpgsqlDbType.Numeric; break;
                        case 0x6D: p.NpgsqlDbType = NpgsqlDbType.Double; break;
                        case 0x6F: case 0x2A: p.NpgsqlDbType = NpgsqlDbType.Timestamp; break;
                        case 0x28: p.NpgsqlDbType = NpgsqlDbType.Date; break;
                        case 0xA5: case 0xAD: case 0x22: p.NpgsqlDbType = NpgsqlDbType.Bytea; break;
                        default: p.NpgsqlDbType = untypedStrings ? NpgsqlDbType.Unknown : NpgsqlDbType.Text; break;
                    }
                    break;
                case DateTime _: p.NpgsqlDbType = tdsType == 0x28 ? NpgsqlDbType.Date : NpgsqlDbType.Timestamp; break;
            }
            return p;
        }

        /// <summary>Runs a T-SQL batch statement by statement; returns false after an error.</summary>
        bool RunBatch(TokenWriter w, string sql, List<NpgsqlParameter> ps, byte doneToken)
        {
            List<Statement> statements;
            try { statements = SqlRewriter.Rewrite(sql); }
            catch (Exception e) { return Fail(w, doneToken, e.Message); }
            if (statements.Count == 0 && doneToken == Done) w.Done(Done, 0, 0, 0);
            for (var i = 0; i < statements.Count; i++)
            {
                var st = statements[i];
                var more = doneToken != Done || i < statements.Count - 1;
                var status = more ? TokenWriter.DoneMore : (ushort)0;
                if (Trace) Console.Error.WriteLine("[" + st.Kind + "] " + st.Text);
                switch (st.Kind)
                {
                    case StatementKind.NoOp: w.Done(doneToken, status, 0, 0); break;
                    case StatementKind.Begin:
                        if (!Try(w, doneToken, () => BeginTransaction(w, 0))) return false;
                        w.Done(doneToken, status, 0, 0);
                        break;
                    case StatementKind.Commit:
                    case StatementKind.Rollback:
                        var commit = st.Kind == StatementKind.Commit;
                        if (!Try(w, doneToken, () => w.EnvChangeTransaction(commit ? (byte)9 : (byte)10, EndTransaction(commit ? "COMMIT" : "ROLLBACK")))) return false;
                        w.Done(doneToken, status, 0, 0);
                        break;
                    default:
                        if (!Execute(w, st.Text, ps, doneToken, more, st.Verb)) return false;
                        break;
                }
            }
            return true;
        }

        /// <summary>Runs one PostgreSQL statement and writes its result set (if any) and DONE.</summary>
        bool Execute(TokenWriter w, string sql, List<NpgsqlParameter> ps, byte doneToken, bool more, string verb)
        {
            if (Trace && doneToken != Done) Console.Error.WriteLine("  " + sql + " | " + string.Join(", ", ps.Select(p => p.ParameterName + "=" + p.Value)));
            var status = more ? TokenWriter.DoneMore : (ushort)0;
            return Try(w, doneToken, () =>
            {
                using (var cmd = new NpgsqlCommand(sql, _pg))
                {
                    foreach (var p in ps) cmd.Parameters.Add(p.Clone());
                    using (var reader = cmd.ExecuteReader())
                    {
                        if (reader.FieldCount > 0 && !(reader.FieldCount == 1 && reader.GetDataTypeName(0) == "void"))
                        {
                            var rows = new List<object[]>();
                            while (reader.Read())
                            {
                                var row = new object[reader.FieldCount];
                                reader.GetValues(row);
                                rows.Add(row);
                            }
                            var columns = Columns(reader, rows);
                            w.ColMetadata(columns);
                            foreach (var row in rows) w.Row(columns, row);
                            w.Done(doneToken, (ushort)(status | TokenWriter.DoneCount), TokenWriter.CmdSelect, rows.Count);
                            return;
                        }
                        while (reader.Read()) { }
                        reader.Close();
                        ushort cmdCode = verb == "INSERT" ? TokenWriter.CmdInsert : verb == "UPDATE" ? TokenWriter.CmdUpdate : verb == "DELETE" ? TokenWriter.CmdDelete : (ushort)0;
                        if (cmdCode != 0) w.Done(doneToken, (ushort)(status | TokenWriter.DoneCount), cmdCode, reader.RecordsAffected);
                        else w.Done(doneToken, status, 0, 0);
                    }
                }
            });
        }

        /// <summary>TDS columns for a buffered PostgreSQL result set.</summary>
        static List<Column> Columns(NpgsqlDataReader reader, List<object[]> rows)
        {
            var schema = reader.GetColumnSchema();
            var columns = new List<Column>();
            for (var i = 0; i < reader.FieldCount; i++)
            {
                var name = reader.GetName(i);
                var c = new Column { Name = name == "?column?" ? "" : name, Kind = ColKind.NVarChar };
                var type = reader.GetFieldType(i);
                var values = rows.Select(r => r[i]).Where(v => !(v is DBNull)).ToList();
                if (type == typeof(short)) { c.Kind = ColKind.Int; c.Size = 2; }
                else if (type == typeof(int)) { c.Kind = ColKind.Int; c.Size = 4; }
                else if (type == typeof(long))
                {
                    // Computed bigints (COUNT, SUM of int) go back as int when they fit: EF expects Int32 there.
                    var computed = schema[i].TableOID == 0;
                    c.Kind = ColKind.Int;
                    c.Size = computed && values.All(v => (long)v >= int.MinValue && (long)v <= int.MaxValue) ? 4 : 8;
                }
                else if (type == typeof(bool)) c.Kind = ColKind.Bit;
                else if (type == typeof(decimal))
                {
                    c.Kind = ColKind.Decimal;
                    c.Scale = schema[i].NumericScale ?? (values.Count == 0 ? 0 : values.Max(v => (decimal.GetBits((decimal)v)[3] >> 16) & 0xFF));
                    c.Precision = schema[i].NumericPrecision ?? 38;
                }
                else if (type == typeof(double) || type == typeof(float)) c.Kind = ColKind.Float;
                else if (type == typeof(DateTime)) c.Kind = ColKind.DateTime;
                else if (type == typeof(byte[])) c.Kind = ColKind.VarBinary;
                columns.Add(c);
            }
            return columns;
        }

        void TransactionRequest(TokenWriter w, byte[] payload)
        {
            var r = new TdsReader(payload);
            r.SkipAllHeaders();
            var request = r.U16();
            if (Trace) Console.Error.WriteLine("[transaction request " + request + "]");
            var ok = Try(w, Done, () =>
            {
                if (request == 5)
                {
                    var isolation = r.U8();
                    BeginTransaction(w, isolation);
                }
                else if (request == 7 || request == 8)
                {
                    r.Ucs2(r.U8());
                    var flags = r.AtEnd ? 0 : r.U8();
                    var old = EndTransaction(request == 7 ? "COMMIT" : "ROLLBACK");
                    w.EnvChangeTransaction(request == 7 ? (byte)9 : (byte)10, old);
                    if ((flags & 1) != 0)
                    {
                        var isolation = r.U8();
                        BeginTransaction(w, isolation);
                    }
                }
                else throw new NotSupportedException("transaction request " + request + " is not handled by the stand-in");
            });
            if (ok) w.Done(Done, 0, 0, 0);
        }

        void BeginTransaction(TokenWriter w, byte isolation)
        {
            // TDS isolation 5 is snapshot, and it runs here as SERIALIZABLE. PostgreSQL also runs
            // READ UNCOMMITTED as READ COMMITTED, so neither level behaves as it does under SQL
            // Server.
            var level = isolation == 1 ? "READ UNCOMMITTED" : isolation == 3 ? "REPEATABLE READ" : isolation == 4 || isolation == 5 ? "SERIALIZABLE" : "READ COMMITTED";
            using (var cmd = new NpgsqlCommand("BEGIN ISOLATION LEVEL " + level, _pg)) cmd.ExecuteNonQuery();
            _descriptor = System.Threading.Interlocked.Increment(ref _lastDescriptor);
            w.EnvChangeTransaction(8, _descriptor);
        }

        /// <summary>Commits or rolls back on PostgreSQL; returns the descriptor that ended.</summary>
        long EndTransaction(string verb)
        {
            using (var cmd = new NpgsqlCommand(verb, _pg)) cmd.ExecuteNonQuery();
            var old = _descriptor;
            _descriptor = 0;
            return old;
        }

        /// <summary>Runs an action; a failure goes back as ERROR + DONE(error) and returns false.</summary>
        bool Try(TokenWriter w, byte doneToken, Action action)
        {
            try
            {
                action();
                return true;
            }
            catch (PostgresException e)
            {
                return Fail(w, doneToken, e.MessageText + (e.Detail != null ? " (" + e.Detail + ")" : ""));
            }
            catch (Exception e) when (!(e is IOException) && _pg.State == ConnectionState.Open)
            {
                return Fail(w, doneToken, e.Message);
            }
        }

        static bool Fail(TokenWriter w, byte doneToken, string message)
        {
            if (Trace) Console.Error.WriteLine("  error: " + message);
            // Every error goes back as number 50000 with severity 16, unlike SQL Server's own
            // numbers, such as 2627 for a duplicate key. Callers that branch on
            // SqlException.Number therefore only ever see 50000.
            w.Error(50000, 1, 16, message);
            if (doneToken != DoneProc) w.Done(doneToken, TokenWriter.DoneError, 0, 0);
            return false;
        }
    }
}
