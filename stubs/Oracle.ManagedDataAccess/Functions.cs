// Stand-in for Oracle's managed client and server (Oracle.ManagedDataAccess), handing statements to SQLite.
// The Oracle built-ins, package functions (PKG.FUNC is called as PKG__FUNC) and MDSYS constructors/operators
// that the statements use, registered as SQLite functions on every connection.
using System.Globalization;
using Microsoft.Data.Sqlite;

namespace Oracle.ManagedDataAccess.Client
{
    internal static class Functions
    {
        private static readonly CultureInfo inv = CultureInfo.InvariantCulture;
        private static bool IsNull(object v) => v is null or DBNull;

        public static string DateText(DateTime d) => d.ToString("yyyy-MM-dd HH:mm:ss.FFFFFFF", inv);
        private static DateTime ToDate(object v) => DateTime.Parse((string)v, inv);

        private static long sessions;

        public static void Register(OracleConnection con)
        {
            var db = con.Sqlite;
            db.CreateFunction("ORA_SYSDATE", () => DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", inv)); // DATE has whole seconds
            db.CreateFunction("ORA_DATEADD", (object d, double days) => IsNull(d) ? null : DateText(ToDate(d).AddDays(days)));
            db.CreateFunction("UPPER", (string s) => s?.ToUpperInvariant(), true);
            db.CreateFunction("LOWER", (string s) => s?.ToLowerInvariant(), true);
            db.CreateFunction("NVL", (object a, object b) => IsNull(a) ? b : a, true);
            // SYS_CONTEXT('USERENV', 'SID'): the session id, one per open connection.
            long sid = Interlocked.Increment(ref sessions);
            db.CreateFunction("SYS_CONTEXT", (string space, string name) => space == "USERENV" && name == "SID" ? sid.ToString(inv) : null);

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
            db.CreateFunction("SDO_FILTER", (string g, string w, string param) =>
            {
                if (g == null || w == null) return "FALSE";
                double[] a = Udt.Bbox(g), b = Udt.Bbox(w);
                return a != null && b != null && a[0] <= b[2] && b[0] <= a[2] && a[1] <= b[3] && b[1] <= a[3] ? "TRUE" : "FALSE";
            }, true);
        }
    }
}
