// SQL Server stand-in (Microsoft SQL Server cannot be had here; this program takes its place).
// This file: settings, creating the PostgreSQL database from the schema script on first start,
// BACKUP DATABASE through pg_dump, and the TCP listener that gives every client connection
// its own session (Session.cs) and PostgreSQL connection.
//
// Usage: SqlServerStandIn [path to src/App_Data/LorroVikDB.sql]
// Environment (defaults):
//   SQLSTUB_PORT         1433
//   SQLSTUB_PG           Host=127.0.0.1;Port=5432;Username=ricemill;Password=ricemill
//   SQLSTUB_PG_DATABASE  lorrovikdb
//   SQLSTUB_BACKUP_ROOT  .data/backup (under the working directory); D:\X\Y.bak is written to <root>/D/X/Y.bak
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Npgsql;

namespace SqlServerStandIn;

static class Program
{
    static string pgBase, database, backupRoot;

    /// <summary>lower-case → spelling of the names in the schema script.</summary>
    public static readonly Dictionary<string, string> SchemaNames = new();

    static int Main(string[] args)
    {
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        Regex.CacheSize = 64; // the translator's patterns
        AppContext.SetSwitch("Npgsql.EnableSqlRewriting", false); // statements go to PostgreSQL as they are
        int port = int.Parse(Setting("SQLSTUB_PORT", "1433"));
        pgBase = Setting("SQLSTUB_PG", "Host=127.0.0.1;Port=5432;Username=ricemill;Password=ricemill");
        database = Setting("SQLSTUB_PG_DATABASE", "lorrovikdb");
        backupRoot = Path.GetFullPath(Setting("SQLSTUB_BACKUP_ROOT", Path.Combine(".data", "backup")));
        string script = args.Length > 0 ? File.ReadAllText(args[0]) : null;
        try
        {
            if (script != null) Translator.AddNames(script, SchemaNames);
            EnsureDatabase(script);
        }
        catch (Exception e)
        {
            Console.Error.WriteLine("sqlstub: cannot set up the database: " + e.Message);
            return 1;
        }
        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Console.WriteLine($"sqlstub: SQL Server stand-in listening on 127.0.0.1:{port} (PostgreSQL database {database})");
        for (int spid = 51; ; spid++)
        {
            var client = listener.AcceptTcpClient();
            client.NoDelay = true;
            new Thread(new Session(client, spid).Run) { IsBackground = true }.Start();
        }
    }

    static string Setting(string name, string fallback) =>
        Environment.GetEnvironmentVariable(name) is { Length: > 0 } v ? v : fallback;

    public static NpgsqlConnection OpenDatabase(string name = null)
    {
        var c = new NpgsqlConnection($"{pgBase};Database={name ?? database};Pooling=false");
        c.Open();
        return c;
    }

    static void Execute(NpgsqlConnection c, string sql)
    {
        using var cmd = new NpgsqlCommand(sql, c);
        cmd.ExecuteNonQuery();
    }

    /// <summary>Creates the database when it is missing: the '+ (text, text)' operator for T-SQL string
    /// concatenation, the case-insensitive collation of the character columns, then the schema script,
    /// batch by batch (split at GO lines), through the translator.</summary>
    static void EnsureDatabase(string script)
    {
        using (var admin = OpenDatabase("postgres"))
        {
            using var exists = new NpgsqlCommand($"SELECT 1 FROM pg_database WHERE datname = '{database}'", admin);
            if (exists.ExecuteScalar() != null) return;
            Execute(admin, $"CREATE DATABASE \"{database}\"");
        }
        Console.WriteLine($"sqlstub: created PostgreSQL database {database}");
        string current = "";
        try
        {
            using var db = OpenDatabase();
            Execute(db, "CREATE FUNCTION tsql_concat(text, text) RETURNS text LANGUAGE sql IMMUTABLE AS 'SELECT $1 || $2'");
            Execute(db, "CREATE OPERATOR + (LEFTARG = text, RIGHTARG = text, FUNCTION = tsql_concat)");
            Execute(db, "CREATE COLLATION tsql_ci (provider = icu, locale = 'und-u-ks-level2', deterministic = false)");
            if (script == null) return;
            foreach (string batch in Regex.Split(script, @"^[ \t]*GO[ \t]*\r?$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
                foreach (var st in Translator.Translate(batch, null, new Dictionary<string, string>()))
                    if (st.Kind == StmtKind.Sql)
                    {
                        current = st.Text;
                        Execute(db, st.Text);
                    }
        }
        catch (Exception e)
        {
            using (var admin = OpenDatabase("postgres"))
                Execute(admin, $"DROP DATABASE \"{database}\" WITH (FORCE)");
            throw new Exception($"{(e is PostgresException pe ? pe.MessageText : e.Message)}\n  statement: {current}", e);
        }
    }

    /// <summary>BACKUP DATABASE ... TO DISK = 'D:\X\Y.bak' WITH INIT: pg_dump into &lt;root&gt;/D/X/Y.bak.</summary>
    public static void Backup(string path)
    {
        var m = Regex.Match(path, @"^([A-Za-z]):[\\/]*(.*)$");
        string relative = (m.Success ? m.Groups[1].Value.ToUpperInvariant() + "/" + m.Groups[2].Value : path).Replace('\\', '/').TrimStart('/');
        string file = Path.Combine(backupRoot, relative);
        if (!Directory.Exists(Path.GetDirectoryName(file)))
            throw new SqlError(3201, $"Cannot open backup device '{path}'. Operating system error 3(The system cannot find the path specified.).");
        var pgSettings = new NpgsqlConnectionStringBuilder(pgBase);
        var start = new ProcessStartInfo("pg_dump") { RedirectStandardError = true };
        foreach (string a in new[] { "-Fc", "-f", file, "-h", pgSettings.Host, "-p", pgSettings.Port.ToString(), "-U", pgSettings.Username, database })
            start.ArgumentList.Add(a);
        start.Environment["PGPASSWORD"] = pgSettings.Password;
        using var p = Process.Start(start);
        string errors = p.StandardError.ReadToEnd();
        p.WaitForExit();
        if (p.ExitCode != 0)
            throw new SqlError(3013, "BACKUP DATABASE is terminating abnormally. " + errors.Trim());
    }
}
