// SQL Server stand-in (Microsoft SQL Server cannot be had here; this program takes its place).
// This file: turns the T-SQL that this application (and its schema script) sends into
// PostgreSQL — parameters inlined as literals, ISNULL/GETDATE/LIKE/[names], OUTPUT INSERTED,
// STUFF(... FOR XML PATH('')), IF EXISTS ... BEGIN ... END, BACKUP DATABASE, and the DDL types —
// and remembers how the statement spells its names, so result columns go back as spelled.
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace SqlServerStandIn;

enum StmtKind { Sql, Backup, Skip }

/// <summary>One statement to run: PostgreSQL text, or a backup (Text = the target path), or nothing to do.</summary>
record Stmt(StmtKind Kind, string Text);

static class Translator
{
    const RegexOptions IC = RegexOptions.IgnoreCase | RegexOptions.Singleline;
    const string Lit = @"\x01\d+\x02"; // a masked literal

    /// <summary>Translates a T-SQL batch. parameters: name without '@' → value (null, long, bool, decimal,
    /// double, DateTime or string). names receives lower-case → original spelling of the batch's identifiers.</summary>
    public static List<Stmt> Translate(string tsql, IDictionary<string, object> parameters, Dictionary<string, string> names)
    {
        var literals = new List<string>();
        string masked = Mask(tsql, literals, parameters, names);
        AddNames(masked, names);
        var result = new List<Stmt>();
        foreach (var part in Split(masked))
            if (!string.IsNullOrWhiteSpace(part))
                result.Add(TranslateOne(part.Trim(), literals));
        return result;
    }

    /// <summary>Adds lower → original spelling for every identifier of the text (first one wins).</summary>
    public static void AddNames(string text, Dictionary<string, string> names)
    {
        foreach (Match m in Regex.Matches(text, @"\b[A-Za-z_][A-Za-z0-9_]*\b"))
            names.TryAdd(m.Value.ToLowerInvariant(), m.Value);
    }

    /// <summary>Replaces string literals and parameters by placeholders \x01n\x02, drops comments,
    /// and turns [Name] / "Name" into "name" (lower case, as PostgreSQL folds unquoted names).</summary>
    static string Mask(string s, List<string> literals, IDictionary<string, object> parameters, Dictionary<string, string> names)
    {
        var sb = new StringBuilder();
        string Placeholder(string literal) { literals.Add(literal); return "\x01" + (literals.Count - 1) + "\x02"; }
        for (int i = 0; i < s.Length; i++)
        {
            char c = s[i];
            if (c == '\'' || ((c == 'N' || c == 'n') && i + 1 < s.Length && s[i + 1] == '\'' && (i == 0 || !IsWord(s[i - 1]))))
            {
                if (c != '\'') i++;
                int start = i++;
                while (i < s.Length && !(s[i] == '\'' && (i + 1 >= s.Length || s[i + 1] != '\''))) i += s[i] == '\'' ? 2 : 1;
                sb.Append(Placeholder(s.Substring(start, Math.Min(i, s.Length - 1) - start + 1)));
            }
            else if (c == '-' && i + 1 < s.Length && s[i + 1] == '-')
            {
                while (i < s.Length && s[i] != '\n') i++;
                sb.Append('\n');
            }
            else if (c == '/' && i + 1 < s.Length && s[i + 1] == '*')
            {
                int end = s.IndexOf("*/", i + 2, StringComparison.Ordinal);
                i = end < 0 ? s.Length : end + 1;
                sb.Append(' ');
            }
            else if (c == '[' || c == '"')
            {
                int end = s.IndexOf(c == '[' ? ']' : '"', i + 1);
                if (end < 0) end = s.Length;
                string name = s.Substring(i + 1, end - i - 1);
                names.TryAdd(name.ToLowerInvariant(), name);
                sb.Append('"').Append(name.ToLowerInvariant()).Append('"');
                i = end;
            }
            else if (c == '@' && i + 1 < s.Length && (char.IsLetter(s[i + 1]) || s[i + 1] == '_'))
            {
                int start = ++i;
                while (i < s.Length && (IsWord(s[i]) || s[i] == '@' || s[i] == '#' || s[i] == '$')) i++;
                string name = s.Substring(start, i - start);
                i--;
                if (parameters == null || !parameters.TryGetValue(name, out var value))
                    throw new SqlError(137, $"Must declare the scalar variable \"@{name}\".");
                sb.Append(Placeholder(Literal(value)));
            }
            else sb.Append(c);
        }
        return sb.ToString();
    }

    static bool IsWord(char c) => char.IsLetterOrDigit(c) || c == '_';

    /// <summary>A parameter value as a PostgreSQL literal: numbers bare, dates typed, the rest quoted.</summary>
    static string Literal(object v)
    {
        string Num(string n) => n.StartsWith('-') ? "(" + n + ")" : n;
        return v switch
        {
            null => "NULL",
            bool b => b ? "1" : "0",
            DateTime d => "'" + d.ToString("yyyy-MM-dd HH:mm:ss.ffffff", CultureInfo.InvariantCulture) + "'::timestamp",
            double or float => "'" + ((IFormattable)v).ToString("R", CultureInfo.InvariantCulture) + "'::float8",
            IFormattable n => Num(n.ToString(null, CultureInfo.InvariantCulture)),
            _ => "'" + v.ToString().Replace("'", "''") + "'",
        };
    }

    /// <summary>Splits on ';' outside BEGIN ... END and CASE ... END.</summary>
    static List<string> Split(string s)
    {
        var parts = new List<string>();
        int depth = 0, start = 0;
        foreach (Match m in Regex.Matches(s, @";|\b(BEGIN(?!\s+TRAN)|CASE|END)\b", RegexOptions.IgnoreCase))
        {
            if (m.Value == ";")
            {
                if (depth > 0) continue;
                parts.Add(s[start..m.Index]);
                start = m.Index + 1;
            }
            else depth += m.Value.Equals("END", StringComparison.OrdinalIgnoreCase) ? -1 : 1;
        }
        parts.Add(s[start..]);
        return parts;
    }

    static readonly (string Pattern, string Replacement)[] Rewrites =
    [
        // STUFF((SELECT ', ' + x FROM ... FOR XML PATH('')[, TYPE).value('.', 'NVARCHAR(MAX)')]), 1, 2, '') → the same list joined by string_agg
        (@"\bSTUFF\s*\(\s*\(\s*SELECT\s+(?<sep>" + Lit + @")\s*\+\s*(?<expr>.+?)\s+FROM\s+(?<from>.+?)\s+FOR\s+XML\s+PATH\s*\(\s*" + Lit + @"\s*\)(\s*,\s*TYPE\s*\)\s*\.\s*value\s*\(\s*" + Lit + @"\s*,\s*" + Lit + @")?\s*\)\s*,\s*1\s*,\s*\d+\s*,\s*" + Lit + @"\s*\)", null),
        (@"\bISNULL\s*\(", "COALESCE("),
        (@"\bGETDATE\s*\(\s*\)", "LOCALTIMESTAMP"),
        // LIKE is refused on the case-insensitive collation (below): its left side takes the deterministic one
        (@"\bLIKE\b", "COLLATE \"default\" ILIKE"),
        (@"\bCOUNT\s*\(\s*\*\s*\)", "CAST(COUNT(*) AS int)"),
        (@"(\bdbo|""dbo"")\s*\.\s*", ""),
        // DDL types; character columns compare and sort as SQL_Latin1_General_CP1_CI_AS (tsql_ci, made with the database)
        (@"\bN?VARCHAR\s*\(\s*MAX\s*\)", "text"),
        (@"\bNVARCHAR\s*(\(\s*\d+\s*\))", "varchar$1 COLLATE tsql_ci"),
        (@"\bNVARCHAR\b", "varchar"),
        (@"\bNCHAR\b", "char"),
        (@"\bNTEXT\b", "text"),
        (@"\b(SMALL)?DATETIME2?\b", "timestamp"),
        (@"\b(BIT|TINYINT)\b", "smallint"),
        (@"\bIDENTITY\s*\(\s*(\d+)\s*,\s*(\d+)\s*\)", "GENERATED BY DEFAULT AS IDENTITY (START WITH $1 INCREMENT BY $2)"),
    ];

    static Stmt TranslateOne(string s, List<string> literals)
    {
        // These statements are skipped here. SQL Server would run them: switching or creating a
        // database, or setting session options.
        if (Regex.IsMatch(s, @"^(USE\s|CREATE\s+DATABASE\s|SET\s+(NOCOUNT|ANSI_\w+|QUOTED_IDENTIFIER|ARITHABORT)\b)", IC))
            return new Stmt(StmtKind.Skip, s);
        var backup = Regex.Match(s, @"^BACKUP\s+DATABASE\s+\S+\s+TO\s+DISK\s*=\s*\x01(\d+)\x02", IC);
        if (backup.Success)
        {
            string lit = literals[int.Parse(backup.Groups[1].Value)];
            return new Stmt(StmtKind.Backup, lit[1..^1].Replace("''", "'"));
        }
        foreach (var (pattern, replacement) in Rewrites)
            s = replacement != null ? Regex.Replace(s, pattern, replacement, IC) : Regex.Replace(s, pattern, StringAgg, IC);

        var output = Regex.Match(s, @"\bOUTPUT\s+(INSERTED\.\w+(\s*,\s*INSERTED\.\w+)*)\s*", IC);
        if (output.Success)
            s = s.Remove(output.Index, output.Length).TrimEnd() + " RETURNING " + Regex.Replace(output.Groups[1].Value, @"INSERTED\.", "", IC);

        if (Regex.IsMatch(s, @"^IF\b", IC)) s = IfToDo(s);
        return new Stmt(StmtKind.Sql, Regex.Replace(s, @"\x01(\d+)\x02", m => literals[int.Parse(m.Groups[1].Value)]));
    }

    static string StringAgg(Match m)
    {
        string from = m.Groups["from"].Value;
        // Without an ORDER BY the values are joined sorted by value. SQL Server's FOR XML PATH
        // gives no order it promises.
        string order = Regex.IsMatch(from, @"\bORDER\s+BY\b", IC) ? "" : " ORDER BY _sx._v";
        return $"(SELECT string_agg(CAST(_sx._v AS text), {m.Groups["sep"].Value}{order}) FROM (SELECT {m.Groups["expr"].Value} AS _v FROM {from}) _sx)";
    }

    /// <summary>IF [NOT] EXISTS (...) body [ELSE body] → a PL/pgSQL DO block; a body is BEGIN ... END or one statement.</summary>
    static string IfToDo(string s)
    {
        var m = Regex.Match(s, @"^IF\s+((NOT\s+)?EXISTS\s*)\(", IC);
        // Only IF [NOT] EXISTS is accepted here. SQL Server takes any boolean condition after IF.
        if (!m.Success) throw new SqlError(102, "Only IF [NOT] EXISTS (...) is supported by this stand-in.");
        int close = MatchingParen(s, m.Index + m.Length - 1);
        string cond = s[m.Groups[1].Index..(close + 1)];
        var (then, rest) = TakeBody(s[(close + 1)..].Trim());
        string els = "";
        if (Regex.IsMatch(rest, @"^ELSE\b", IC))
        {
            (els, rest) = TakeBody(rest[4..].Trim());
            els = " ELSE " + els;
        }
        if (rest.Trim().Length > 0) throw new SqlError(102, "Incorrect syntax near '" + rest.Trim() + "'.");
        return $"DO $stub$ BEGIN IF {cond} THEN {then}{els} END IF; END $stub$";
    }

    static int MatchingParen(string s, int open)
    {
        int depth = 0;
        for (int i = open; i < s.Length; i++)
            if (s[i] == '(') depth++;
            else if (s[i] == ')' && --depth == 0) return i;
        throw new SqlError(102, "Incorrect syntax: missing ')'.");
    }

    /// <summary>Takes "BEGIN ... END" or a single statement (up to a top-level ELSE) off the front of s.</summary>
    static (string Body, string Remainder) TakeBody(string s)
    {
        bool block = Regex.IsMatch(s, @"^BEGIN\b", IC);
        int depth = 0;
        foreach (Match m in Regex.Matches(s, @"\b(BEGIN|CASE|END|ELSE)\b", RegexOptions.IgnoreCase))
        {
            string w = m.Value.ToUpperInvariant();
            if (w == "ELSE") { if (depth == 0 && !block) return (Terminate(s[..m.Index]), s[m.Index..]); continue; }
            depth += w == "END" ? -1 : 1;
            if (block && depth == 0) return (Terminate(s[5..m.Index]), s[(m.Index + 3)..].Trim());
        }
        return (Terminate(s), "");
    }

    static string Terminate(string body)
    {
        body = body.Trim();
        return body.EndsWith(';') ? body : body + ";";
    }
}
