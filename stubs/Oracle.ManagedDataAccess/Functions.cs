// Stand-in for Oracle's managed client and server (Oracle.ManagedDataAccess), handing statements to SQLite.
// The Oracle built-ins, package functions (PKG.FUNC is called as PKG__FUNC) and MDSYS constructors/operators
// that the statements use, registered as SQLite functions on every connection.
using System.Globalization;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace Oracle.ManagedDataAccess.Client
{
    internal static class Functions
    {
        private static readonly CultureInfo inv = CultureInfo.InvariantCulture;
        private static bool IsNull(object v) => v is null or DBNull;

        public static string DateText(DateTime d) => d.ToString("yyyy-MM-dd HH:mm:ss.FFFFFFF", inv);
        private static DateTime ToDate(object v) => v is string s ? DateTime.Parse(s, inv) : DateTime.FromOADate(Convert.ToDouble(v, inv) - 2415018.5);

        /// <summary>Oracle date format (YYYY-MM-DD HH24:MI:SS) as a .NET one.</summary>
        private static string NetFormat(string f) => Regex.Replace(f, "YYYY|YY|MM|DD|HH24|HH12|HH|MI|SS|FF", m => m.Value.ToUpperInvariant() switch
        {
            "YYYY" => "yyyy", "YY" => "yy", "MM" => "MM", "DD" => "dd", "HH24" => "HH", "MI" => "mm", "SS" => "ss", "FF" => "fffffff", _ => "hh",
        }, RegexOptions.IgnoreCase);

        private static long sessions;

        private static object Number(decimal d) => d == decimal.Truncate(d) ? (object)(long)d : (double)d;

        public static void Register(OracleConnection con)
        {
            var db = con.Sqlite;
            db.CreateFunction("ORA_SYSDATE", () => DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", inv)); // DATE has whole seconds
            db.CreateFunction("ORA_DATEADD", (object d, double days) => IsNull(d) ? null : DateText(ToDate(d).AddDays(days)));
            db.CreateFunction("UPPER", (string s) => s?.ToUpperInvariant(), true);
            db.CreateFunction("LOWER", (string s) => s?.ToLowerInvariant(), true);
            db.CreateFunction("NVL", (object a, object b) => IsNull(a) ? b : a, true);
            db.CreateFunction("NVL2", (object a, object b, object c) => IsNull(a) ? c : b, true);
            db.CreateFunction("DECODE", (object[] a) =>
            {
                for (int i = 1; i + 1 < a.Length; i += 2)
                    if (IsNull(a[0]) ? IsNull(a[i]) : !IsNull(a[i]) && Convert.ToString(a[0], inv) == Convert.ToString(a[i], inv)) return a[i + 1];
                return a.Length % 2 == 0 ? a[^1] : null;
            }, true);
            db.CreateFunction("TO_NUMBER", (object v) => IsNull(v) ? null : Number(decimal.Parse(Convert.ToString(v, inv), NumberStyles.Float, inv)), true);
            db.CreateFunction("TO_CHAR", (object v) => IsNull(v) ? null : Convert.ToString(v, inv), true);
            db.CreateFunction("TO_CHAR", (object v, string f) => IsNull(v) ? null : v is string s ? DateTime.Parse(s, inv).ToString(NetFormat(f), inv) : Convert.ToString(v, inv), true);
            db.CreateFunction("TO_DATE", (string s, string f) => s == null ? null : DateText(DateTime.ParseExact(s, NetFormat(f), inv)), true);
            db.CreateFunction("CHR", (long n) => ((char)n).ToString(), true);
            // SYS_CONTEXT('USERENV', 'SID'): the session id, one per open connection.
            long sid = Interlocked.Increment(ref sessions);
            db.CreateFunction("SYS_CONTEXT", (string space, string name) => space == "USERENV" && name == "SID" ? sid.ToString(inv) : null);
            db.CreateFunction("REGEXP_SUBSTR", (string s, string p) => s == null ? null : Regex.Match(s, p) is { Success: true } m ? m.Value : null, true);

            // REST.GETRESTINFO(name): the value stored under that name (table REST_INFO), NULL when none is stored.
            db.CreateFunction("REST__GETRESTINFO", (string name) =>
            {
                using var cmd = db.CreateCommand();
                cmd.Transaction = con.Current?.Sqlite;
                cmd.CommandText = "select VALUE from REST_INFO where NAME = $name";
                cmd.Parameters.AddWithValue("$name", (object)name ?? DBNull.Value);
                return cmd.ExecuteScalar() is string value ? value : null;
            });
            db.CreateFunction("FAST_GEOM__TO_WKTGEOMETRY", (string g) => g == null ? null : Udt.Wkt(g), true);

            // MDSYS constructors give the stored constructor text; SDO_FILTER compares bounding boxes.
            db.CreateFunction("SDO_POINT_TYPE", (object x, object y, object z) => Udt.Ctor("SDO_POINT_TYPE", [Udt.Num(x), Udt.Num(y), Udt.Num(z)]), true);
            db.CreateFunction("SDO_ELEM_INFO_ARRAY", (object[] a) => Udt.Ctor("SDO_ELEM_INFO_ARRAY", a.Select(Udt.Num)), true);
            db.CreateFunction("SDO_ORDINATE_ARRAY", (object[] a) => Udt.Ctor("SDO_ORDINATE_ARRAY", a.Select(Udt.Num)), true);
            db.CreateFunction("SDO_GEOMETRY", (object gtype, object srid, string point, string info, string ords) =>
                Udt.Ctor("SDO_GEOMETRY", [Udt.Num(gtype), Udt.Num(srid), point ?? "NULL", info ?? "NULL", ords ?? "NULL"]), true);
            Func<string, string, string> filter = (g, w) =>
            {
                if (g == null || w == null) return "FALSE";
                double[] a = Udt.Bbox(g), b = Udt.Bbox(w);
                return a != null && b != null && a[0] <= b[2] && b[0] <= a[2] && a[1] <= b[3] && b[1] <= a[3] ? "TRUE" : "FALSE";
            };
            db.CreateFunction("SDO_FILTER", filter, true);
            db.CreateFunction("SDO_FILTER", (string g, string w, string param) => filter(g, w), true);
        }
    }
}
