// Stand-in for Oracle's managed client and server (Oracle.ManagedDataAccess), handing statements to SQLite.
// OracleCommand and OracleDataReader: each statement is translated (SqlTranslator) and run by SQLite.
using System.Collections;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace Oracle.ManagedDataAccess.Client
{
    public sealed class OracleCommand : DbCommand
    {
        private readonly OracleParameterCollection parameters = new();
        internal OracleDependency Dependency;

        public OracleCommand() { }
        public OracleCommand(string cmdText, OracleConnection conn) { CommandText = cmdText; Connection = conn; }

        public override string CommandText { get; set; } = "";
        /// <summary>
        /// CommandTimeout is stored but never applied in this stub, so a statement runs until
        /// SQLite finishes, unlike Oracle's client, which stops it after that many seconds.
        /// </summary>
        public override int CommandTimeout { get; set; }
        public override CommandType CommandType { get; set; } = CommandType.Text;
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }
        /// <summary>False (Oracle's default): parameters bind by position; true: by name.</summary>
        public bool BindByName { get; set; }
        /// <summary>Asks that change notifications carry the ROWIDs of the changed rows.</summary>
        public bool AddRowid { get; set; }
        public OracleNotificationRequest Notification { get; set; }
        public new OracleConnection Connection { get; set; }
        public new OracleParameterCollection Parameters => parameters;
        public new OracleTransaction Transaction { get; set; }
        protected override DbConnection DbConnection { get => Connection; set => Connection = (OracleConnection)value; }
        protected override DbParameterCollection DbParameterCollection => parameters;
        protected override DbTransaction DbTransaction { get => Transaction; set => Transaction = (OracleTransaction)value; }

        /// <summary>
        /// Cancel does nothing in this stub, whereas Oracle's client asks the server to stop the
        /// running statement.
        /// </summary>
        public override void Cancel() { }
        public override void Prepare() { }
        public new OracleParameter CreateParameter() => new();
        protected override DbParameter CreateDbParameter() => CreateParameter();

        public new OracleDataReader ExecuteReader() => ExecuteReader(CommandBehavior.Default);
        public new OracleDataReader ExecuteReader(CommandBehavior behavior)
        {
            var cmd = Prepare(out _);
            try
            {
                var reader = new OracleDataReader(cmd.ExecuteReader(behavior), Connection, cmd);
                Dependency?.Register(this, cmd.CommandText);
                return reader;
            }
            catch (SqliteException e) { cmd.Dispose(); throw OracleException.From(e); }
        }
        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) => ExecuteReader(behavior);

        public override object ExecuteScalar()
        {
            using var reader = ExecuteReader();
            return reader.Read() ? reader.GetValue(0) : null;
        }

        /// <summary>Runs DML; for "returning X into :X" the output parameters get the returned values.</summary>
        public override int ExecuteNonQuery()
        {
            using var cmd = Prepare(out var into);
            try
            {
                PlSql(cmd);
                int rows;
                if (into.Count == 0)
                    rows = cmd.ExecuteNonQuery();
                else
                {
                    using var r = cmd.ExecuteReader();
                    bool any = r.Read();
                    for (int i = 0; i < into.Count; i++)
                        into[i].FromSqlite(any ? r.GetValue(i) : null, Connection);
                    while (r.Read()) { }
                    r.Close();
                    rows = r.RecordsAffected;
                }
                Dependency?.Register(this, cmd.CommandText);
                return rows;
            }
            catch (SqliteException e) { throw OracleException.From(e); }
        }

        /// <summary>Builds the SQLite command: translated text, bound input values, and the returning-into targets.</summary>
        private SqliteCommand Prepare(out List<OracleParameter> into)
        {
            if (Connection == null || Connection.State != ConnectionState.Open)
                throw new InvalidOperationException("Connection must be open for this operation");
            // Every stored procedure command fails here as an undeclared identifier, whereas
            // Oracle runs the named procedure when it exists.
            if (CommandType == CommandType.StoredProcedure)
                throw OracleException.NotDeclared(CommandText.Trim());
            var t = SqlTranslator.Translate(CommandText, BindByName);
            var cmd = Connection.Sqlite.CreateCommand();
            cmd.CommandText = t.Sql;
            cmd.Transaction = (Transaction ?? Connection.Current)?.Sqlite;
            OracleParameter Find(string name) => BindByName
                ? parameters.IndexOf(name) is int i and >= 0 ? parameters[i] : null
                : int.Parse(name.Substring(SqlTranslator.Positional.Length)) is int p && p < parameters.Count ? parameters[p] : null;
            foreach (var name in t.Binds)
            {
                var p = Find(name) ?? throw new OracleException(1008, "ORA-01008: not all variables bound");
                cmd.Parameters.AddWithValue(":" + name, p.ToSqlite(Connection));
            }
            into = t.Into.Select(n => Find(n) ?? throw new OracleException(1008, "ORA-01008: not all variables bound")).ToList();
            return cmd;
        }

        private static readonly Regex block = new(@"^\s*(?:declare\b.*?)?\bbegin\b(?<body>.*)\bend\s*;\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);

        /// <summary>An anonymous PL/SQL block calls a procedure, and no schema here defines one: it fails as Oracle does.</summary>
        private static void PlSql(SqliteCommand cmd)
        {
            var m = block.Match(cmd.CommandText);
            if (m.Success)
                throw OracleException.NotDeclared(Regex.Match(m.Groups["body"].Value.Trim(), @"^[\w.$#]+").Value.Replace("__", "."));
        }
    }

    /// <summary>Rows as Oracle's client gives them: NUMBER as decimal, DATE as DateTime, object types through their mapped factories, names in upper case.</summary>
    public sealed class OracleDataReader : DbDataReader
    {
        private readonly SqliteDataReader r;
        private readonly OracleConnection con;
        private readonly SqliteCommand cmd;

        internal OracleDataReader(SqliteDataReader reader, OracleConnection connection, SqliteCommand command) { r = reader; con = connection; cmd = command; }

        public override int FieldCount => r.FieldCount;
        public override bool HasRows => r.HasRows;
        public override bool IsClosed => r.IsClosed;
        public override int RecordsAffected => r.RecordsAffected;
        public override int Depth => 0;
        public override object this[int ordinal] => GetValue(ordinal);
        public override object this[string name] => GetValue(GetOrdinal(name));

        public override bool Read() { try { return r.Read(); } catch (SqliteException e) { throw OracleException.From(e); } }
        public override bool NextResult() { try { return r.NextResult(); } catch (SqliteException e) { throw OracleException.From(e); } }
        public override void Close() { r.Close(); cmd.Dispose(); }
        protected override void Dispose(bool disposing) { if (disposing) Close(); base.Dispose(disposing); }

        /// <summary>Unquoted names come back in upper case, as Oracle stores them.</summary>
        public override string GetName(int ordinal)
        {
            string name = r.GetName(ordinal);
            return cmd.CommandText.Contains("\"" + name + "\"") ? name : name.ToUpperInvariant();
        }
        public override int GetOrdinal(string name)
        {
            for (int i = 0; i < FieldCount; i++) if (GetName(i) == name) return i;
            for (int i = 0; i < FieldCount; i++) if (GetName(i).Equals(name, StringComparison.OrdinalIgnoreCase)) return i;
            throw new IndexOutOfRangeException($"Column '{name}' not found");
        }
        public override string GetDataTypeName(int ordinal) => r.GetDataTypeName(ordinal);

        public override Type GetFieldType(int ordinal)
        {
            string t = r.GetDataTypeName(ordinal).ToUpperInvariant();
            if (t.Contains("SDO_")) return typeof(object);
            if (t.Contains("DATE") || t.Contains("TIMESTAMP")) return typeof(DateTime);
            if (Regex.IsMatch(t, "INT|NUM|DEC|REAL|FLOA|DOUB")) return typeof(decimal);
            if (t.Contains("BLOB") || t.Contains("RAW")) return typeof(byte[]);
            return typeof(string);
        }

        public override bool IsDBNull(int ordinal) => r.IsDBNull(ordinal);

        public override object GetValue(int ordinal)
        {
            object v = r.GetValue(ordinal);
            switch (v)
            {
                case long l: return (decimal)l;
                case double d: return double.IsFinite(d) && Math.Abs(d) < 7.9e28 ? (decimal)d : d;
                case string s when Udt.IsObjectText(s):
                    var node = Udt.Parse(s);
                    return Udt.Materialize(node, "MDSYS." + node.Name, con);
                case string s when GetFieldType(ordinal) == typeof(DateTime) || IsDateText(s) && !Regex.IsMatch(r.GetDataTypeName(ordinal), "CHAR|CLOB", RegexOptions.IgnoreCase):
                    return DateTime.Parse(s, CultureInfo.InvariantCulture);
                default: return v;
            }
        }

        /// <summary>A value in the stored DATE form; SQLite keeps no type for expressions such as SYSDATE, so the form tells it.</summary>
        private static bool IsDateText(string s) => s.Length >= 19 && Regex.IsMatch(s, @"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d(\.\d{1,7})?$");

        public override int GetValues(object[] values)
        {
            int n = Math.Min(values.Length, FieldCount);
            for (int i = 0; i < n; i++) values[i] = GetValue(i);
            return n;
        }

        private static readonly CultureInfo inv = CultureInfo.InvariantCulture;
        public override bool GetBoolean(int ordinal) => Convert.ToBoolean(GetValue(ordinal), inv);
        public override byte GetByte(int ordinal) => Convert.ToByte(GetValue(ordinal), inv);
        public override char GetChar(int ordinal) => Convert.ToChar(GetValue(ordinal), inv);
        public override DateTime GetDateTime(int ordinal) => Convert.ToDateTime(GetValue(ordinal), inv);
        public override decimal GetDecimal(int ordinal) => Convert.ToDecimal(GetValue(ordinal), inv);
        public override double GetDouble(int ordinal) => Convert.ToDouble(GetValue(ordinal), inv);
        public override float GetFloat(int ordinal) => Convert.ToSingle(GetValue(ordinal), inv);
        public override Guid GetGuid(int ordinal) => r.GetGuid(ordinal);
        public override short GetInt16(int ordinal) => Convert.ToInt16(GetValue(ordinal), inv);
        public override int GetInt32(int ordinal) => Convert.ToInt32(GetValue(ordinal), inv);
        public override long GetInt64(int ordinal) => Convert.ToInt64(GetValue(ordinal), inv);
        public override string GetString(int ordinal) => Convert.ToString(GetValue(ordinal), inv);
        public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length) => r.GetBytes(ordinal, dataOffset, buffer, bufferOffset, length);
        public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length) => r.GetChars(ordinal, dataOffset, buffer, bufferOffset, length);
        public override IEnumerator GetEnumerator() => new DbEnumerator(this);
    }
}
