// Stand-in for Oracle's managed client and server (Oracle.ManagedDataAccess), handing statements to SQLite.
// Object types (MDSYS.SDO_GEOMETRY and its parts): their attributes, how they are stored in SQLite and
// how they are turned into the classes marked [OracleCustomTypeMapping] and back.
// Stored form: the constructor text Oracle itself prints, e.g.
//   SDO_GEOMETRY(2001, 4326, SDO_POINT_TYPE(20.5, 52.1, NULL), NULL, NULL)
//   SDO_GEOMETRY(2003, 4326, NULL, SDO_ELEM_INFO_ARRAY(1, 1003, 3), SDO_ORDINATE_ARRAY(14, 49, 24, 55))
using System.Collections.Concurrent;
using System.Globalization;
using System.Reflection;
using System.Text;
using Oracle.ManagedDataAccess.Types;

namespace Oracle.ManagedDataAccess.Client
{
    /// <summary>An object or collection type as the data dictionary describes it; a null attribute type is NUMBER.</summary>
    internal sealed class UdtType
    {
        public string Name;
        public bool IsArray;
        public (string Name, string Type)[] Attributes = [];

        /// <summary>
        /// Only these four MDSYS types exist here, and Find throws ORA-04043 for any other name,
        /// unlike Oracle, which also finds object types created in the schema.
        /// </summary>
        public static readonly Dictionary<string, UdtType> All = new(StringComparer.OrdinalIgnoreCase)
        {
            ["MDSYS.SDO_GEOMETRY"] = new() { Name = "MDSYS.SDO_GEOMETRY", Attributes = [("SDO_GTYPE", null), ("SDO_SRID", null),
                ("SDO_POINT", "MDSYS.SDO_POINT_TYPE"), ("SDO_ELEM_INFO", "MDSYS.SDO_ELEM_INFO_ARRAY"), ("SDO_ORDINATES", "MDSYS.SDO_ORDINATE_ARRAY")] },
            ["MDSYS.SDO_POINT_TYPE"] = new() { Name = "MDSYS.SDO_POINT_TYPE", Attributes = [("X", null), ("Y", null), ("Z", null)] },
            ["MDSYS.SDO_ELEM_INFO_ARRAY"] = new() { Name = "MDSYS.SDO_ELEM_INFO_ARRAY", IsArray = true },
            ["MDSYS.SDO_ORDINATE_ARRAY"] = new() { Name = "MDSYS.SDO_ORDINATE_ARRAY", IsArray = true },
        };

        public static UdtType Find(string name) =>
            name != null && (All.TryGetValue(name, out var t) || All.TryGetValue("MDSYS." + name, out t)) ? t
            : throw new OracleException(4043, $"ORA-04043: object {name} does not exist");

        public string ShortName => Name.Substring(Name.IndexOf('.') + 1);
    }

    /// <summary>The value handed to IOracleCustomType.FromCustomObject/ToCustomObject as "udt".</summary>
    internal sealed class UdtValue
    {
        public readonly UdtType Type;
        public readonly Dictionary<string, object> Values = new(StringComparer.OrdinalIgnoreCase);
        public UdtValue(UdtType type) { Type = type; }

        private string Check(string name) => Array.Exists(Type.Attributes, a => a.Name.Equals(name, StringComparison.OrdinalIgnoreCase)) ? name
            : throw new ArgumentException($"Attribute '{name}' does not exist in type {Type.Name}");
        public object Get(string name) => Values.TryGetValue(Check(name), out var v) ? v : null;
        public void Set(string name, object value) => Values[Check(name)] = value is DBNull ? null : value;
    }

    /// <summary>A parsed constructor text: type name and arguments (decimal, null or nested Node).</summary>
    internal sealed record Node(string Name, List<object> Args);

    internal static class Udt
    {
        public static string Num(object v) => v switch
        {
            null or DBNull => "NULL",
            double d => d.ToString("R", CultureInfo.InvariantCulture),
            float f => f.ToString("R", CultureInfo.InvariantCulture),
            string s => decimal.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture),
            _ => Convert.ToDecimal(v, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture),
        };

        public static string Ctor(string name, IEnumerable<string> args) => name + "(" + string.Join(", ", args) + ")";

        public static bool IsObjectText(object v) => v is string s && (s.StartsWith("SDO_GEOMETRY(", StringComparison.OrdinalIgnoreCase)
            || s.StartsWith("MDSYS.SDO_GEOMETRY(", StringComparison.OrdinalIgnoreCase));

        /// <summary>Stored text of a bound value: an IOracleCustomType written through FromCustomObject.</summary>
        public static string ToText(object value, string typeName, OracleConnection con)
        {
            if (value == null || value is DBNull || value is INullable { IsNull: true }) return "NULL";
            var type = UdtType.Find(typeName);
            if (type.IsArray)
                return Ctor(type.ShortName, ((System.Collections.IEnumerable)value).Cast<object>().Select(Num));
            var udt = value as UdtValue;
            if (udt == null)
            {
                if (value is not IOracleCustomType custom)
                    throw new InvalidCastException($"Value of type {value.GetType().Name} cannot be bound as {type.Name}");
                udt = new UdtValue(type);
                custom.FromCustomObject(con, udt);
            }
            return Ctor(type.ShortName, type.Attributes.Select(a => a.Type == null ? Num(udt.Get(a.Name)) : ToText(udt.Get(a.Name), a.Type, con)));
        }

        public static Node Parse(string text)
        {
            int pos = 0;
            object result = ParseValue(text, ref pos);
            return result as Node ?? throw new FormatException("Not an object constructor: " + text);
        }

        private static object ParseValue(string s, ref int pos)
        {
            while (pos < s.Length && char.IsWhiteSpace(s[pos])) pos++;
            int start = pos;
            while (pos < s.Length && (char.IsLetterOrDigit(s[pos]) || "._-+$".Contains(s[pos]))) pos++;
            string word = s.Substring(start, pos - start);
            while (pos < s.Length && char.IsWhiteSpace(s[pos])) pos++;
            if (pos < s.Length && s[pos] == '(')
            {
                var node = new Node(word.Substring(word.IndexOf('.') + 1).ToUpperInvariant(), new List<object>());
                pos++;
                while (true)
                {
                    while (pos < s.Length && char.IsWhiteSpace(s[pos])) pos++;
                    if (pos < s.Length && s[pos] == ')') { pos++; return node; }
                    node.Args.Add(ParseValue(s, ref pos));
                    while (pos < s.Length && char.IsWhiteSpace(s[pos])) pos++;
                    if (pos >= s.Length) throw new FormatException("Unclosed object constructor: " + s);
                    if (s[pos] == ',') pos++;
                }
            }
            if (word.Equals("NULL", StringComparison.OrdinalIgnoreCase)) return null;
            return decimal.Parse(word, NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        private static readonly ConcurrentDictionary<string, Type> factories = new(StringComparer.OrdinalIgnoreCase);

        /// <summary>The class marked [OracleCustomTypeMapping(typeName)] in the loaded assemblies, or null.</summary>
        public static object Factory(string typeName)
        {
            var type = factories.GetOrAdd(typeName, name =>
            {
                string shortName = name.Substring(name.IndexOf('.') + 1);
                foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
                {
                    if (asm != typeof(Udt).Assembly && !asm.GetReferencedAssemblies().Any(r => r.Name == typeof(Udt).Assembly.GetName().Name)) continue;
                    Type[] types;
                    try { types = asm.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                    foreach (var t in types)
                    {
                        string mapped = t.GetCustomAttribute<OracleCustomTypeMappingAttribute>()?.UdtTypeName;
                        if (mapped != null && (mapped.Equals(name, StringComparison.OrdinalIgnoreCase) || mapped.Equals(shortName, StringComparison.OrdinalIgnoreCase)))
                            return t;
                    }
                }
                return null;
            });
            return type == null ? null : Activator.CreateInstance(type);
        }

        /// <summary>Builds the mapped .NET object for a stored value through its factory and ToCustomObject.</summary>
        public static object Materialize(Node node, string typeName, OracleConnection con)
        {
            if (node == null) return null;
            var type = UdtType.Find(typeName);
            if (!node.Name.Equals(type.ShortName, StringComparison.OrdinalIgnoreCase))
                throw new OracleException(932, $"ORA-00932: inconsistent datatypes: expected {type.Name} got MDSYS.{node.Name}");
            if (type.IsArray)
            {
                Array array = (Factory(typeName) as IOracleArrayTypeFactory)?.CreateArray(node.Args.Count) ?? new decimal[node.Args.Count];
                var elem = Nullable.GetUnderlyingType(array.GetType().GetElementType()) ?? array.GetType().GetElementType();
                for (int i = 0; i < node.Args.Count; i++)
                    array.SetValue(node.Args[i] == null ? null : elem == typeof(object) ? node.Args[i] : Convert.ChangeType(node.Args[i], elem, CultureInfo.InvariantCulture), i);
                return array;
            }
            var factory = Factory(typeName) as IOracleCustomTypeFactory
                ?? throw new InvalidOperationException($"Custom type mapping for '{type.Name}' is not specified or is invalid");
            var udt = new UdtValue(type);
            for (int i = 0; i < type.Attributes.Length; i++)
            {
                object arg = i < node.Args.Count ? node.Args[i] : null;
                var (name, attrType) = type.Attributes[i];
                udt.Set(name, attrType == null ? arg : Materialize(arg as Node, attrType, con));
            }
            var obj = factory.CreateObject();
            obj.ToCustomObject(con, udt);
            return obj;
        }

        // ---- MDSYS geometry helpers on the stored text ----

        /// <summary>Bounding box (minX, minY, maxX, maxY) of a stored geometry, or null.</summary>
        public static double[] Bbox(string text)
        {
            var pts = Points(Parse(text)).ToList();
            if (pts.Count == 0) return null;
            return [pts.Min(p => p.X), pts.Min(p => p.Y), pts.Max(p => p.X), pts.Max(p => p.Y)];
        }

        private static int Dims(Node g) => g.Args[0] is decimal gtype && gtype >= 1000 ? (int)(gtype / 1000) : 2;

        private static IEnumerable<(double X, double Y)> Points(Node g)
        {
            if (g.Args.Count > 2 && g.Args[2] is Node p && p.Args[0] is decimal px && p.Args[1] is decimal py)
                yield return ((double)px, (double)py);
            if (g.Args.Count > 4 && g.Args[4] is Node ords)
                for (int d = Dims(g), i = 0; i + 1 < ords.Args.Count; i += d)
                    yield return (Convert.ToDouble(ords.Args[i]), Convert.ToDouble(ords.Args[i + 1]));
        }

        /// <summary>WKT of a stored geometry, as SDO_UTIL.TO_WKTGEOMETRY writes it.</summary>
        public static string Wkt(string text)
        {
            var g = Parse(text);
            int gtype = g.Args[0] is decimal t ? (int)t % 100 : 0, d = Dims(g);
            string P(double x, double y) => x.ToString("R", CultureInfo.InvariantCulture) + " " + y.ToString("R", CultureInfo.InvariantCulture);
            if (g.Args.Count > 2 && g.Args[2] is Node pt && gtype == 1)
                return "POINT (" + P(Convert.ToDouble(pt.Args[0]), Convert.ToDouble(pt.Args[1])) + ")";
            var info = (g.Args.Count > 3 ? g.Args[3] as Node : null)?.Args.Select(Convert.ToInt32).ToList() ?? [];
            var ords = (g.Args.Count > 4 ? g.Args[4] as Node : null)?.Args.Select(Convert.ToDouble).ToList() ?? [];
            // one part per element-info triplet (offset, etype, interpretation)
            var parts = new List<(int Etype, string Text)>();
            for (int e = 0; e + 2 < info.Count; e += 3)
            {
                int from = info[e] - 1, to = e + 3 < info.Count ? info[e + 3] - 1 : ords.Count;
                var xy = new List<string>();
                for (int i = from; i + 1 < to; i += d) xy.Add(P(ords[i], ords[i + 1]));
                if (info[e + 2] == 3 && xy.Count == 2) // optimized rectangle: lower-left and upper-right corners
                    xy = [P(ords[from], ords[from + 1]), P(ords[from + d], ords[from + 1]), P(ords[from + d], ords[from + d + 1]), P(ords[from], ords[from + d + 1]), P(ords[from], ords[from + 1])];
                parts.Add((info[e + 1], "(" + string.Join(", ", xy) + ")"));
            }
            // an exterior ring (1003) starts each polygon, interior rings (2003) follow it
            var polys = new List<List<string>>();
            foreach (var (etype, ring) in parts)
                if (etype == 2003 && polys.Count > 0) polys[^1].Add(ring); else polys.Add([ring]);
            var polyTexts = polys.Select(p => "(" + string.Join(", ", p) + ")").ToList();
            // Only geometry types 1, 2, 3, 5, 6 and 7 are written. Any other, such as a collection
            // (2004), throws ORA-13199 here, unlike SDO_UTIL.TO_WKTGEOMETRY, which writes a
            // collection as GEOMETRYCOLLECTION.
            return gtype switch
            {
                1 => "POINT " + parts[0].Text,
                2 => "LINESTRING " + parts[0].Text,
                3 => "POLYGON " + polyTexts[0],
                5 => "MULTIPOINT (" + string.Join(", ", parts.SelectMany(p => p.Text.Trim('(', ')').Split(", ")).Select(x => "(" + x + ")")) + ")",
                6 => "MULTILINESTRING (" + string.Join(", ", parts.Select(p => p.Text)) + ")",
                7 => "MULTIPOLYGON (" + string.Join(", ", polyTexts) + ")",
                _ => throw new OracleException(13199, $"ORA-13199: unsupported geometry type {g.Args[0]}"),
            };
        }
    }
}
