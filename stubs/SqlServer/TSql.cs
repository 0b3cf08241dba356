// Stand-in for the ERP's SQL Server (stubs/SqlServer): rewrites only the T-SQL the project sends into
// PostgreSQL: [..] quoting, dbo., SELECT TOP n, GETDATE(), ISNULL, DATEADD(unit, n, d), DATEDIFF(day, a, b),
// CONVERT(VARCHAR(8), x, 112) and CONVERT(type, x), the "alias = expr" select item, INFORMATION_SCHEMA.COLUMNS
// (upper-case names), DBCC and SET options (ignored), IF EXISTS (SELECT 1 FROM SYS.TYPES ..) DROP TYPE,
// CREATE TYPE .. AS TABLE (a composite type; a table-valued parameter of it becomes a temporary table
// OF that type), @@TRANCOUNT, and @name parameters ($n, or the temporary table of a table-valued one).
using System.Text;
using System.Text.RegularExpressions;

namespace SqlServerStub;

sealed record Translated(string Sql, List<Param> Args, List<(Param Param, string Table)> Tvps);

static class TSql
{
    const RegexOptions I = RegexOptions.IgnoreCase | RegexOptions.Singleline;

    // Last part of a (possibly bracketed, schema- or catalog-qualified) object name.
    public static string Name(string s) => s.Split('.').Last().Trim().Trim('[', ']', '"');

    // Statements of a batch, split at ';' outside literals and parentheses.
    public static List<string> Split(string sql)
    {
        var list = new List<string>();
        int depth = 0, start = 0;
        bool quoted = false;
        for (int i = 0; i < sql.Length; i++)
        {
            char c = sql[i];
            if (c == '\'') quoted = !quoted;
            else if (quoted) continue;
            else if (c == '(') depth++;
            else if (c == ')') depth--;
            else if (c == ';' && depth == 0) { list.Add(sql[start..i]); start = i + 1; }
        }
        list.Add(sql[start..]);
        return list.Where(s => s.Trim().Length > 0).ToList();
    }

    public static Translated? Translate(string stmt, IList<Param> ps, int trancount)
    {
        var literals = new List<string>();
        var s = Regex.Replace(stmt, @"(?:(?<!\w)N)?'(?:[^']|'')*'", m =>
        {
            literals.Add(m.Value.StartsWith('N') ? m.Value[1..] : m.Value);
            return $"\u0001{literals.Count - 1}\u0002";
        });
        s = Regex.Replace(s, @"\[([^\]]*)\]", "$1").Trim();
        if (s.Length == 0 || Regex.IsMatch(s, @"^(DBCC\b|SET\s+(NOCOUNT|FMTONLY|ANSI_\w+|ARITHABORT|XACT_ABORT|QUOTED_IDENTIFIER|TEXTSIZE|DATEFORMAT|LANGUAGE|CONCAT_NULL_YIELDS_NULL|NUMERIC_ROUNDABORT|DEADLOCK_PRIORITY|LOCK_TIMEOUT|TRANSACTION\s+ISOLATION)\b)", I))
            return null;
        s = Regex.Replace(s, @"\bdbo\s*\.\s*", "", I);
        var m = Regex.Match(s, @"^IF\s+EXISTS\s*\(\s*SELECT\s+1\s+FROM\s+SYS\s*\.\s*TYPES\s+WHERE\s+NAME\s*=\s*\u0001\d+\u0002\s*\)\s*DROP\s+TYPE\s+([\w.]+)$", I);
        if (m.Success) s = $"DROP TYPE IF EXISTS {m.Groups[1].Value}";
        m = Regex.Match(s, @"^CREATE\s+TYPE\s+([\w.]+)\s+AS\s+TABLE\s*\((.*)\)$", I);
        if (m.Success) s = $"CREATE TYPE {m.Groups[1].Value} AS ({Types(Regex.Replace(m.Groups[2].Value, @"\b(NOT\s+)?NULL\b", "", I))})";
        s = Regex.Replace(s, @"\bGETDATE\s*\(\s*\)", "LOCALTIMESTAMP", I);
        s = Regex.Replace(s, @"\bISNULL\s*\(", "COALESCE(", I);
        s = Calls(s, "DATEADD", a => a.Count == 3 ? $"(({a[2]}) + ({a[1]}) * INTERVAL '1 {Unit(a[0])}')" : null);
        s = Calls(s, "DATEDIFF", a => a.Count == 3 && Unit(a[0]) == "day" ? $"(({a[2]})::date - ({a[1]})::date)" : null);
        s = Calls(s, "CONVERT", a => a.Count == 3 && a[2].Trim() == "112" ? $"to_char({a[1]}, 'YYYYMMDD')"
            : a.Count == 2 ? $"CAST({a[1]} AS {Types(a[0])})" : null);
        s = SelectAliases(s);
        s = Regex.Replace(s, @"\bINFORMATION_SCHEMA\s*\.\s*COLUMNS\b(\s+(?:AS\s+)?(?!(?:WHERE|ORDER|GROUP|INNER|LEFT|RIGHT|JOIN|ON|UNION)\b)([A-Za-z_]\w*))?",
            x => "(SELECT upper(table_name::text) AS TABLE_NAME, upper(column_name::text) AS COLUMN_NAME, 'dbo' AS TABLE_SCHEMA, ordinal_position AS ORDINAL_POSITION, upper(data_type::text) AS DATA_TYPE " +
                 $"FROM information_schema.columns WHERE table_schema = current_schema()) AS {(x.Groups[2].Success ? x.Groups[2].Value : "COLUMNS")}", I);
        m = Regex.Match(s, @"^SELECT\s+TOP\s*\(?\s*(\d+)\s*\)?", I);
        if (m.Success) s = "SELECT " + s[m.Length..] + " LIMIT " + m.Groups[1].Value;
        s = Regex.Replace(s, @"@@TRANCOUNT\b", trancount.ToString(), I);
        var args = new List<Param>();
        var tvps = new List<(Param, string)>();
        s = Regex.Replace(s, @"@(\w+)", x =>
        {
            var p = ps.FirstOrDefault(q => q.Key == x.Groups[1].Value.ToLowerInvariant())
                ?? throw new StubError(137, $"Must declare the scalar variable \"{x.Value}\".");
            if (p.Rows != null) { var t = "tvp_" + p.Key; tvps.Add((p, t)); return t; }
            if (!args.Contains(p)) args.Add(p);
            return "$" + (args.IndexOf(p) + 1);
        });
        s = Regex.Replace(s, "\u0001(\\d+)\u0002", x => literals[int.Parse(x.Groups[1].Value)]);
        return new(s, args, tvps);
    }

    static string Types(string s)
    {
        s = Regex.Replace(s, @"\bn?varchar\s*\(\s*max\s*\)|\bntext\b", "text", I);
        s = Regex.Replace(s, @"\b(small)?datetime2?\b", "timestamp", I);
        s = Regex.Replace(s, @"\bnvarchar\b", "varchar", I);
        s = Regex.Replace(s, @"\bnchar\b", "char", I);
        s = Regex.Replace(s, @"\bbit\b", "boolean", I);
        s = Regex.Replace(s, @"\btinyint\b", "smallint", I);
        s = Regex.Replace(s, @"\bmoney\b", "numeric(19,4)", I);
        s = Regex.Replace(s, @"\buniqueidentifier\b", "uuid", I);
        return Regex.Replace(s, @"\bvarbinary\s*\([^)]*\)|\bimage\b", "bytea", I);
    }

    static string Unit(string u) => u.Trim().ToLowerInvariant() switch
    {
        "day" or "dd" or "d" => "day", "month" or "mm" or "m" => "month", "year" or "yy" or "yyyy" => "year",
        "hour" or "hh" => "hour", "minute" or "mi" or "n" => "minute", "second" or "ss" or "s" => "second",
        "week" or "wk" or "ww" => "week", var x => x,
    };

    // Replaces calls NAME(args) (innermost first) with what make returns for their arguments (null: keep).
    static string Calls(string s, string name, Func<List<string>, string?> make)
    {
        var starts = Regex.Matches(s, $@"\b{name}\s*\(", I).Select(x => (x.Index, x.Length)).Reverse().ToList();
        foreach (var (at, len) in starts)
        {
            var args = new List<string>();
            int depth = 0, from = at + len, i = from;
            for (; i < s.Length; i++)
            {
                if (s[i] == '(') depth++;
                else if (s[i] == ')' && depth-- == 0) break;
                else if (s[i] == ',' && depth == 0) { args.Add(s[from..i]); from = i + 1; }
            }
            if (i >= s.Length) continue;
            args.Add(s[from..i]);
            var replacement = make(args);
            if (replacement != null) s = s[..at] + replacement + s[(i + 1)..];
        }
        return s;
    }

    // "SELECT a, ALIAS = expr FROM ..." -> "SELECT a, expr AS ALIAS FROM ...", in every (sub)query.
    static string SelectAliases(string s)
    {
        foreach (var sel in Regex.Matches(s, @"\bSELECT\b(\s+DISTINCT\b)?", I).Reverse())
        {
            int start = sel.Index + sel.Length, depth = 0, i = start;
            for (; i < s.Length; i++)
            {
                if (s[i] == '(') depth++;
                else if (s[i] == ')' && depth-- == 0) break;
                else if (depth == 0 && Regex.IsMatch(s.AsSpan(i, Math.Min(6, s.Length - i)).ToString(), @"^FROM\b", I)
                         && (i == 0 || !char.IsLetterOrDigit(s[i - 1]) && s[i - 1] != '_')) break;
            }
            var items = new List<string>();
            int from = start; depth = 0;
            for (int j = start; j < i; j++)
            {
                if (s[j] == '(') depth++;
                else if (s[j] == ')') depth--;
                else if (s[j] == ',' && depth == 0) { items.Add(s[from..j]); from = j + 1; }
            }
            items.Add(s[from..i]);
            var list = string.Join(",", items.Select(x => Regex.Replace(x, @"^(\s*)([A-Za-z_]\w*)\s*=(?![=<>])\s*(.*?)(\s*)$", "$1$3 AS $2$4", RegexOptions.Singleline)));
            s = s[..start] + list + s[i..];
        }
        return s;
    }

    // The result column name as the statement wrote it (PostgreSQL folds unquoted names to lower case);
    // a name not in the statement comes back in upper case, a quoted mixed-case one unchanged.
    public static string ColumnName(string name, string? sql)
    {
        if (name == "?column?") return "";
        if (name != name.ToLowerInvariant()) return name;
        if (sql != null)
        {
            foreach (Match m in Regex.Matches(sql, @"\bAS\s+\[?([A-Za-z_]\w*)", I))
                if (m.Groups[1].Value.Equals(name, StringComparison.OrdinalIgnoreCase)) return m.Groups[1].Value;
            foreach (Match m in Regex.Matches(sql, @"[A-Za-z_]\w*"))
                if (m.Value.Equals(name, StringComparison.OrdinalIgnoreCase)) return m.Value;
        }
        return name.ToUpperInvariant();
    }
}
