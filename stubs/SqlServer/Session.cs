// SQL Server stand-in (Microsoft SQL Server cannot be had here; this program takes its place).
// This file: one client connection — PRELOGIN, LOGIN7, SQL batches, sp_executesql RPCs,
// transaction manager requests and attentions — each statement run on this connection's own
// PostgreSQL connection, its results sent back as TDS tokens.
using System.Net.Sockets;
using System.Text;
using Npgsql;

namespace SqlServerStandIn;

sealed class Session(TcpClient client, int spid)
{
    readonly TdsStream io = new(client.GetStream(), spid);
    NpgsqlConnection pg;
    bool inTransaction;
    long transactionId;

    public void Run()
    {
        try
        {
            while (io.ReadMessage() is { } message)
            {
                var (type, status, body) = message;
                // RESETCONNECTION (a pooled connection taken again): drop what the last user left open.
                if ((status & 0x08) != 0 && inTransaction) { Execute("ROLLBACK"); inTransaction = false; }
                switch (type)
                {
                    case 0x12: PreLogin(); break;
                    case 0x10: if (!Login(body)) return; break;
                    case 0x01: { var r = new TdsReader(body); r.SkipAllHeaders(); RunBatch(r.UStr((body.Length - r.Pos) / 2), null, false); break; }
                    case 0x03: Rpc(body); break;
                    case 0x0E: TransactionRequest(body); break;
                    // An attention is only acknowledged with DONE_ATTN in this stub; messages are
                    // read one at a time on this thread, so the batch has already finished,
                    // whereas SQL Server cancels the request that is still running.
                    case 0x06: Reply(w => w.DoneToken(TokenWriter.Done, TokenWriter.DoneAttn, 0, 0)); break;
                    default: Reply(w => { w.Error(4002, $"The incoming TDS message type 0x{type:X2} is not supported by this stand-in."); w.DoneToken(TokenWriter.Done, TokenWriter.DoneError, 0, 0); }); break;
                }
            }
        }
        catch (IOException) { }
        catch (Exception e) { Console.Error.WriteLine($"sqlstub: connection {spid}: {e}"); }
        finally
        {
            pg?.Dispose();
            client.Dispose();
        }
    }

    void Reply(Action<TokenWriter> write)
    {
        var w = new TokenWriter();
        write(w);
        io.Send(0x04, w.ToArray());
    }

    void PreLogin()
    {
        // Options VERSION, ENCRYPTION, INSTOPT, MARS (5 bytes each) + terminator, then their data.
        byte[] reply =
        [
            0x00, 0, 21, 0, 6,
            0x01, 0, 27, 0, 1,
            0x02, 0, 28, 0, 1,
            0x04, 0, 29, 0, 1,
            0xFF,
            12, 0, 0x07, 0xD0, 0, 0, // version 12.0.2000
            0x02,                    // encryption not supported: everything goes in clear
            0x00,                    // instance ok
            0x00,                    // no MARS
        ];
        io.Send(0x04, reply);
    }

    bool Login(byte[] body)
    {
        int packetSize = Math.Clamp(BitConverter.ToInt32(body, 8), 512, 32767);
        int dbOffset = BitConverter.ToUInt16(body, 68), dbLength = BitConverter.ToUInt16(body, 70);
        // The LOGIN7 user name and password are never checked, and the requested database name is
        // only echoed back in ENVCHANGE, because every login opens the same PostgreSQL database;
        // SQL Server authenticates the login and switches to the named database or fails.
        string database = dbLength > 0 ? Encoding.Unicode.GetString(body, dbOffset, dbLength * 2) : "LorroVikDB";
        try
        {
            pg = Program.OpenDatabase();
        }
        catch (Exception e)
        {
            Reply(w => { w.Error(18456, "Login failed: " + e.Message); w.DoneToken(TokenWriter.Done, TokenWriter.DoneError, 0, 0); });
            return false;
        }
        Reply(w =>
        {
            w.EnvChange(1, database, "master");
            w.EnvChangeBytes(7, TokenWriter.Collation, []);
            w.EnvChange(4, packetSize.ToString(), "4096");
            w.LoginAck();
            w.DoneToken(TokenWriter.Done, 0, 0, 0);
        });
        io.PacketSize = packetSize;
        return true;
    }

    void Rpc(byte[] body)
    {
        var r = new TdsReader(body);
        r.SkipAllHeaders();
        int nameLength = r.U16();
        string proc = nameLength == 0xFFFF ? (r.U16() == 10 ? "sp_executesql" : "?") : r.UStr(nameLength);
        r.U16(); // option flags
        string statement = null;
        var parameters = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        try
        {
            // Only sp_executesql runs in this stub, and any other procedure name gets error 2812,
            // whereas SQL Server runs any procedure that exists.
            if (!proc.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
                throw new SqlError(2812, $"Could not find stored procedure '{proc}'.");
            for (int index = 0; !r.AtEnd; index++)
            {
                string name = r.UStr(r.U8());
                r.U8(); // status flags
                object value = r.ReadParamValue(r.U8());
                if (index == 0) statement = (string)value;
                else if (index >= 2) parameters[name.TrimStart('@')] = value; // index 1: the declarations
            }
        }
        catch (SqlError e)
        {
            Reply(w => { w.Error(e.Number, e.Message); w.DoneToken(TokenWriter.DoneProc, TokenWriter.DoneError, 0, 0); });
            return;
        }
        RunBatch(statement ?? "", parameters, true);
    }

    /// <summary>Runs a batch statement by statement; stops at the first error.</summary>
    void RunBatch(string tsql, Dictionary<string, object> parameters, bool rpc)
    {
        var w = new TokenWriter();
        byte doneToken = rpc ? TokenWriter.DoneInProc : TokenWriter.Done;
        bool failed = false;
        string current = tsql;
        try
        {
            var names = new Dictionary<string, string>();
            foreach (var st in Translator.Translate(tsql, parameters, names))
            {
                current = st.Text;
                RunStatement(st, names, w, doneToken);
            }
        }
        catch (Exception e) when (e is not IOException)
        {
            failed = true;
            // PostgreSQL failures are reported as number 50000 with PostgreSQL's message text, not
            // with the error number SQL Server would give.
            int number = e is SqlError se ? se.Number : 50000;
            string message = e is PostgresException pe ? pe.MessageText : e.Message;
            Console.Error.WriteLine($"sqlstub: error {number}: {message}\n  statement: {current}");
            w.Error(number, message);
        }
        if (rpc && !failed) w.ReturnStatus(0);
        w.DoneToken(rpc ? TokenWriter.DoneProc : TokenWriter.Done, failed ? TokenWriter.DoneError : (ushort)0, 0, 0);
        io.Send(0x04, w.ToArray());
    }

    void RunStatement(Stmt st, Dictionary<string, string> names, TokenWriter w, byte doneToken)
    {
        const ushort more = TokenWriter.DoneMore, count = TokenWriter.DoneCount;
        if (st.Kind == StmtKind.Backup) Program.Backup(st.Text);
        if (st.Kind != StmtKind.Sql)
        {
            w.DoneToken(doneToken, more, 0, 0);
            return;
        }
        using var cmd = new NpgsqlCommand(st.Text, pg) { CommandTimeout = 0 };
        using var reader = cmd.ExecuteReader();
        if (reader.FieldCount == 0)
        {
            int n = reader.RecordsAffected;
            w.DoneToken(doneToken, (ushort)(more | (n >= 0 ? count : 0)), 0xC3, Math.Max(n, 0));
            return;
        }
        var cols = new List<Column>();
        for (int i = 0; i < reader.FieldCount; i++)
        {
            string name = reader.GetName(i);
            if (name == name.ToLowerInvariant())
                name = names.GetValueOrDefault(name) ?? Program.SchemaNames.GetValueOrDefault(name) ?? name;
            cols.Add(new Column { Name = name, Kind = KindOf(reader.GetFieldType(i)) });
        }
        var rows = new List<object[]>();
        while (reader.Read())
        {
            var row = new object[cols.Count];
            for (int i = 0; i < cols.Count; i++)
            {
                if (reader.IsDBNull(i)) continue;
                object v = reader.GetValue(i);
                var c = cols[i];
                if (v is DateOnly d) v = d.ToDateTime(TimeOnly.MinValue);
                else if (c.Kind == ColKind.NVarChar && v is not string) v = Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture);
                if (v is string s && s.Length > 4000) c.Kind = ColKind.NVarCharMax;
                if (v is decimal m) c.Scale = (byte)Math.Max(c.Scale, m.Scale);
                row[i] = v;
            }
            rows.Add(row);
        }
        // A decimal goes back with 96 bits at most: keep integer digits + scale within 28.
        for (int i = 0; i < cols.Count; i++)
            if (cols[i].Kind == ColKind.Decimal)
                foreach (var row in rows)
                    if (row[i] is decimal m)
                        cols[i].Scale = (byte)Math.Min(cols[i].Scale, 28 - Math.Truncate(Math.Abs(m)).ToString(System.Globalization.CultureInfo.InvariantCulture).Length);
        w.ColMetadata(cols);
        foreach (var row in rows) w.Row(cols, row);
        w.DoneToken(doneToken, (ushort)(more | count), 0xC1, rows.Count);
    }

    static ColKind KindOf(Type t) =>
        t == typeof(short) ? ColKind.Int2 :
        t == typeof(int) ? ColKind.Int4 :
        t == typeof(long) ? ColKind.Int8 :
        t == typeof(bool) ? ColKind.Bit :
        t == typeof(decimal) ? ColKind.Decimal :
        t == typeof(float) ? ColKind.Float4 :
        t == typeof(double) ? ColKind.Float8 :
        t == typeof(DateTime) || t == typeof(DateOnly) ? ColKind.DateTime :
        ColKind.NVarChar;

    void Execute(string sql)
    {
        using var cmd = new NpgsqlCommand(sql, pg);
        cmd.ExecuteNonQuery();
    }

    /// <summary>Begin (5), commit (7), rollback (8): answered with ENVCHANGE 8/9/10 carrying an 8-byte descriptor.</summary>
    void TransactionRequest(byte[] body)
    {
        var r = new TdsReader(body);
        r.SkipAllHeaders();
        int request = r.U16();
        var descriptor = BitConverter.GetBytes(transactionId);
        try
        {
            switch (request)
            {
                case 5:
                    Execute("BEGIN");
                    inTransaction = true;
                    descriptor = BitConverter.GetBytes(++transactionId);
                    Reply(w => { w.EnvChangeBytes(8, descriptor, []); w.DoneToken(TokenWriter.Done, 0, 0, 0); });
                    break;
                case 7: case 8:
                    inTransaction = false;
                    Execute(request == 7 ? "COMMIT" : "ROLLBACK");
                    Reply(w => { w.EnvChangeBytes((byte)(request == 7 ? 9 : 10), [], descriptor); w.DoneToken(TokenWriter.Done, 0, 0, 0); });
                    break;
                default:
                    // Requests other than begin, commit and rollback get error 4002 in this stub,
                    // whereas SQL Server also serves the other transaction manager requests.
                    throw new SqlError(4002, $"Transaction request {request} is not supported by this stand-in.");
            }
        }
        catch (Exception e) when (e is SqlError or NpgsqlException)
        {
            Reply(w => { w.Error(e is SqlError se ? se.Number : 50000, e is PostgresException pe ? pe.MessageText : e.Message); w.DoneToken(TokenWriter.Done, TokenWriter.DoneError, 0, 0); });
        }
    }
}
