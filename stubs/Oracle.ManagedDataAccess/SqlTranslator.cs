// Stand-in for Oracle's managed client and server (Oracle.ManagedDataAccess), handing statements to SQLite.
// Rewrites the Oracle forms SQLite lacks into SQLite's own; string literals are set aside first so no rule touches them.
using System.Text.RegularExpressions;

namespace Oracle.ManagedDataAccess.Client
{
    internal sealed record Translation(string Sql, List<string> Binds, List<string> Into);

    internal static class SqlTranslator
    {
        public const string Positional = "__B";
        private const RegexOptions O = RegexOptions.IgnoreCase | RegexOptions.Singleline;
        private static readonly Regex literal = new(@"'(?:[^']|'')*'"), masked = new("\u0001(\\d+)\u0002");
        private static readonly Regex bind = new(@"(?<![:\w]):(\w+)");

        public static Translation Translate(string sql, bool bindByName)
        {
            var literals = new List<string>();
            string s = literal.Replace(sql.Trim(), m => { literals.Add(m.Value); return "\u0001" + (literals.Count - 1) + "\u0002"; });
            bool isBlock = Regex.IsMatch(s, @"^(begin|declare)\b", O);
            if (!isBlock && s.EndsWith(';')) throw new OracleException(911, "ORA-00911: invalid character");

            int position = 0;
            if (!bindByName) s = bind.Replace(s, m => ":" + Positional + position++);

            var into = new List<string>();
            s = Regex.Replace(s, @"\s+returning\s+(.+?)\s+into\s+(.+?)$", m =>
            {
                into.AddRange(m.Groups[2].Value.Split(',').Select(n => n.Trim().TrimStart(':')));
                return " returning " + m.Groups[1].Value;
            }, O);

            s = Regex.Replace(s, @"\bMDSYS\.", "", O);
            s = Regex.Replace(s, @"\b([A-Za-z]\w*)\.([A-Za-z]\w*)(\s*\((?!\+\)))", "$1__$2$3");                  // PKG.FUNC( -> PKG__FUNC(
            s = Regex.Replace(s, @"\bSYSDATE\s*([-+])\s*(\([^()]*\)|\d+(?:\.\d+)?)", "ORA_DATEADD(SYSDATE, $1$2)", O);
            s = Regex.Replace(s, @"\bSYSDATE\b", "ORA_SYSDATE()", O);
            // Only an integer literal before a slash gets .0, so 7 / 2 becomes 7.0 / 2 and gives
            // 3.5 as in Oracle. When a column or bind is on the left and both sides are integers,
            // SQLite still truncates, unlike Oracle.
            s = Regex.Replace(s, @"(?<![\w.])(\d+)(\s*/)", "$1.0$2");                                      // Oracle divides exactly
            s = Regex.Replace(s, @"\boffset\s+(\S+)\s+rows?\s+fetch\s+(?:first|next)\s+(\S+)\s+rows?\s+only\b", "limit $2 offset $1", O);
            s = Regex.Replace(s, @"\bfetch\s+(?:first|next)\s+(\S+)\s+rows?\s+only\b", "limit $1", O);
            s = Regex.Replace(s, @"\boffset\s+(\S+)\s+rows?\b", "limit -1 offset $1", O);
            s = ConnectBy(s);
            if (s.Contains("(+)")) s = OuterJoin(s);
            s = RowNum(s);

            var binds = bind.Matches(s).Select(m => m.Groups[1].Value).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
            s = masked.Replace(s, m => literals[int.Parse(m.Groups[1].Value)]);
            return new Translation(s, binds, into);
        }

        /// <summary>Splits text on top-level "and" (not inside parentheses).</summary>
        private static List<string> SplitAnd(string s)
        {
            var parts = new List<string>();
            var and = new Regex(@"\G\s+and\s+", RegexOptions.IgnoreCase);
            int depth = 0, start = 0;
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] == '(') depth++;
                else if (s[i] == ')') depth--;
                else if (depth == 0 && and.Match(s, i) is { Success: true } m) { parts.Add(s[start..i]); start = i + m.Length; i = start - 1; }
            }
            parts.Add(s[start..]);
            return parts.Select(p => p.Trim()).ToList();
        }

        /// <summary>"from a x, b y where x.ID = y.ID (+)" becomes "from a x left join b y on x.ID = y.ID".</summary>
        private static string OuterJoin(string s)
        {
            var m = Regex.Match(s, @"^(?<head>.*?\bfrom\s+)(?<from>.+?)\s+where\s+(?<where>.+?)(?<tail>\s+(?:group\s+by|order\s+by|limit)\b.*)?$", O);
            // ORA-01417 here only means the statement does not fit the from ... where shape,
            // unlike Oracle, where it means a table is outer-joined to more than one other table.
            if (!m.Success) throw new OracleException(1417, "ORA-01417: a table may be outer joined to at most one other table");
            var items = m.Groups["from"].Value.Split(',').Select(i => i.Trim()).ToList();
            string Alias(string item) => item.Split(' ', StringSplitOptions.RemoveEmptyEntries)[^1];
            var joins = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
            var rest = new List<string>();
            foreach (var cond in SplitAnd(m.Groups["where"].Value))
            {
                var opt = Regex.Match(cond, @"(\w+)\.\w+\s*\(\+\)");
                if (!cond.Contains("(+)")) { rest.Add(cond); continue; }
                if (!opt.Success) throw new OracleException(1416, "ORA-01416: two tables cannot be outer-joined to each other");
                if (!joins.TryGetValue(opt.Groups[1].Value, out var list)) joins[opt.Groups[1].Value] = list = new();
                list.Add(Regex.Replace(cond, @"\s*\(\+\)", ""));
            }
            var from = string.Join(", ", items.Where(i => !joins.ContainsKey(Alias(i))));
            foreach (var item in items.Where(i => joins.ContainsKey(Alias(i))))
                from += " left join " + item + " on " + string.Join(" and ", joins[Alias(item)]);
            return m.Groups["head"].Value + from + (rest.Count > 0 ? " where " + string.Join(" and ", rest) : "") + m.Groups["tail"].Value;
        }

        /// <summary>"where ... and ROWNUM = 1" (or &lt;= n, &lt; n) becomes "limit n" at the end.</summary>
        private static string RowNum(string s)
        {
            var m = Regex.Match(s, @"(?<kw>\bwhere|\s+and)\s+rownum\s*(?<op><=|<|=)\s*(?<n>\d+)(?<and>\s+and\b)?", O);
            if (!m.Success) return s;
            int n = int.Parse(m.Groups["n"].Value);
            n = m.Groups["op"].Value switch { "<" => n - 1, "=" => n == 1 ? 1 : 0, _ => n };
            string keep = m.Groups["kw"].Value.Trim().Equals("where", StringComparison.OrdinalIgnoreCase) && m.Groups["and"].Success ? "where" : "";
            // The limit goes at the very end, after ORDER BY, unlike Oracle, which numbers rows
            // before sorting them. Here 'where rownum <= 5 order by NAME' gives the first five
            // names in order.
            return (s[..m.Index] + " " + keep + s[(m.Index + m.Length)..]).TrimEnd() + " limit " + Math.Max(n, 0);
        }

        private static readonly Regex hierarchical = new(@"^\s*select\s+(?<distinct>distinct\s+)?(?<cols>.+?)\s+from\s+(?<table>\w+)(?:\s+(?!where\b|start\b|connect\b)(?<alias>\w+))?" +
            @"(?:\s+where\s+(?<where>.+?))?\s+(?<h1>start\s+with|connect\s+by)\s+(?<c1>.+?)\s+(?<h2>start\s+with|connect\s+by)\s+(?<c2>.+?)" +
            @"(?:\s+order\s+(?<siblings>siblings\s+)?by\s+(?<order>.+?))?\s*$", O);

        /// <summary>A one-table hierarchical query (START WITH / CONNECT BY PRIOR, LEVEL, ORDER SIBLINGS BY) as a recursive CTE walked depth first.</summary>
        private static string ConnectBy(string s)
        {
            var m = hierarchical.Match(s);
            if (!m.Success) return s;
            bool startFirst = m.Groups["h1"].Value.StartsWith("start", StringComparison.OrdinalIgnoreCase);
            string start = m.Groups[startFirst ? "c1" : "c2"].Value, connect = m.Groups[startFirst ? "c2" : "c1"].Value;
            string table = m.Groups["table"].Value, alias = m.Groups["alias"].Success ? m.Groups["alias"].Value : table;
            var sides = Regex.Replace(connect, @"^nocycle\s+", "", O).Split('=').Select(x => x.Trim()).ToArray();
            // ORA-01436 here means the CONNECT BY condition is not a single equality, unlike
            // Oracle, which raises it when it finds a cycle in the data.
            if (sides.Length != 2) throw new OracleException(1436, "ORA-01436: CONNECT BY loop in user data");
            int prior = Regex.IsMatch(sides[0], @"^prior\s", O) ? 0 : 1;
            string parentCol = Regex.Replace(sides[prior], @"^prior\s+(\w+\.)?", "", O), childCol = sides[1 - prior].Contains('.') ? sides[1 - prior] : alias + "." + sides[1 - prior];
            string key = m.Groups["siblings"].Success ? $"coalesce({alias}.{m.Groups["order"].Value}, '') || char(2) || " : "";
            key += $"printf('%012d', {alias}.rowid)";
            string order = m.Groups["order"].Success && !m.Groups["siblings"].Success ? m.Groups["order"].Value : "__PATH";
            return $"with recursive __H as (select {alias}.*, 1 as LEVEL, {key} as __PATH from {table} {alias} where {start} " +
                   $"union all select {alias}.*, __H.LEVEL + 1, __H.__PATH || char(1) || {key} from {table} {alias} join __H on {childCol} = __H.{parentCol}) " +
                   $"select {m.Groups["distinct"].Value}{m.Groups["cols"].Value} from __H {alias}" + (m.Groups["where"].Success ? " where " + m.Groups["where"].Value : "") + " order by " + order;
        }
    }
}
