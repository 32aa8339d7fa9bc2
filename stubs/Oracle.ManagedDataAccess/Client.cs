// Stand-in for Oracle's managed client and server (Oracle.ManagedDataAccess), handing statements to SQLite.
// Oracle.ManagedDataAccess.Client: connection, transaction, command, parameters and the error type.
using System.Collections;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;
using Oracle.ManagedDataAccess.Types;

namespace Oracle.ManagedDataAccess.Client
{
    public enum OracleDbType
    {
        BFile = 101, Blob = 102, Byte = 103, Char = 104, Clob = 105, Date = 106, Decimal = 107, Double = 108, Long = 109,
        LongRaw = 110, Int16 = 111, Int32 = 112, Int64 = 113, IntervalDS = 114, IntervalYM = 115, NClob = 116, NChar = 117,
        NVarchar2 = 119, Raw = 120, RefCursor = 121, Single = 122, TimeStamp = 123, TimeStampLTZ = 124, TimeStampTZ = 125,
        Varchar2 = 126, XmlType = 127, Array = 128, Object = 129, Ref = 130, BinaryDouble = 132, BinaryFloat = 133, Boolean = 134,
    }

    public sealed class OracleException : DbException
    {
        internal OracleException(int number, string message, Exception inner = null) : base(message, inner) { Number = number; }
        public int Number { get; }

        private static readonly (Regex Pattern, int Number, string Text)[] map =
        [
            (new(@"no such table: (\S+)"), 942, "ORA-00942: table or view does not exist"),
            (new(@"no such (?:column|function): ([\w.$#]+)"), 904, "ORA-00904: \"{0}\": invalid identifier"),
            (new(@"UNIQUE constraint failed"), 1, "ORA-00001: unique constraint violated"),
            (new(@"NOT NULL constraint failed: (\S+)"), 1400, "ORA-01400: cannot insert NULL into ({0})"),
            (new(@"FOREIGN KEY constraint failed"), 2291, "ORA-02291: integrity constraint violated - parent key not found"),
            (new(@"syntax error|incomplete input"), 933, "ORA-00933: SQL command not properly ended"),
        ];

        /// <summary>The Oracle error that matches a SQLite error; SQLite's own text is kept after it.</summary>
        internal static OracleException From(SqliteException e)
        {
            foreach (var (pattern, number, text) in map)
            {
                var m = pattern.Match(e.Message);
                if (m.Success)
                    return new OracleException(number, string.Format(text, m.Groups.Count > 1 ? m.Groups[1].Value.ToUpperInvariant() : "") + " (" + e.Message + ")", e);
            }
            return new OracleException(604, "ORA-00604: error occurred at recursive SQL level 1 (" + e.Message + ")", e);
        }

        internal static OracleException NotDeclared(string name) => new(6550,
            $"ORA-06550: line 1, column 7:\nPLS-00201: identifier '{name.ToUpperInvariant()}' must be declared\nORA-06550: line 1, column 7:\nPL/SQL: Statement ignored");
    }

    /// <summary>"Data Source" in the connection string names the SQLite file; the rest (User Id, Password, ...) is accepted and not used.</summary>
    public sealed class OracleConnection : DbConnection
    {
        private string connectionString = "";
        internal SqliteConnection Sqlite;
        internal OracleTransaction Current;

        public OracleConnection() { }
        public OracleConnection(string connectionString) { ConnectionString = connectionString; }

        public override string ConnectionString { get => connectionString; set => connectionString = value ?? ""; }
        public override string Database => "";
        public override string DataSource => new DbConnectionStringBuilder { ConnectionString = connectionString }.TryGetValue("Data Source", out var ds) ? ds.ToString() : "";
        /// <summary>
        /// Reports "SQLite " and the SQLite version, where Oracle's client reports the Oracle
        /// server's version.
        /// </summary>
        public override string ServerVersion => "SQLite " + (Sqlite?.ServerVersion ?? "");
        public override ConnectionState State => Sqlite?.State ?? ConnectionState.Closed;

        public override void Open()
        {
            if (State == ConnectionState.Open) throw new InvalidOperationException("Connection is already open");
            if (DataSource == "") throw new OracleException(12154, "ORA-12154: TNS:could not resolve the connect identifier specified");
            Sqlite = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = DataSource }.ToString());
            try
            {
                Sqlite.Open();
                Functions.Register(this);
                using var cmd = Sqlite.CreateCommand();
                // Oracle's LIKE is case-sensitive and it keeps foreign keys; DUAL is its one-row table;
                // a write waits for another connection's lock, as Oracle's sessions wait, instead of failing
                cmd.CommandText = "pragma case_sensitive_like = on; pragma foreign_keys = on; pragma busy_timeout = 30000; create temp view if not exists DUAL as select 'X' as DUMMY";
                cmd.ExecuteNonQuery();
            }
            catch (SqliteException e) { Sqlite.Dispose(); Sqlite = null; throw OracleException.From(e); }
        }

        public override void Close()
        {
            Current?.Rollback();
            Sqlite?.Dispose();
            Sqlite = null;
        }

        public override void ChangeDatabase(string databaseName) => throw new NotSupportedException();
        public new OracleTransaction BeginTransaction() => BeginTransaction(IsolationLevel.ReadCommitted);
        public new OracleTransaction BeginTransaction(IsolationLevel isolationLevel)
        {
            if (State != ConnectionState.Open) throw new InvalidOperationException("Connection must be open for this operation");
            if (Current != null) throw new InvalidOperationException("Connection is already part of a local or a distributed transaction");
            // The isolation level is only stored and reported back, and the SQLite transaction is
            // begun without it; Oracle's client sets the level it is given on the session.
            return Current = new OracleTransaction(this, Sqlite.BeginTransaction(), isolationLevel);
        }
        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) => BeginTransaction(isolationLevel);
        public new OracleCommand CreateCommand() => new OracleCommand { Connection = this };
        protected override DbCommand CreateDbCommand() => CreateCommand();

        protected override void Dispose(bool disposing)
        {
            if (disposing) Close();
            base.Dispose(disposing);
        }
    }

    public sealed class OracleTransaction : DbTransaction
    {
        private readonly OracleConnection connection;
        private readonly IsolationLevel isolationLevel;
        internal SqliteTransaction Sqlite;

        internal OracleTransaction(OracleConnection connection, SqliteTransaction sqlite, IsolationLevel isolationLevel)
        {
            this.connection = connection; Sqlite = sqlite; this.isolationLevel = isolationLevel;
        }

        public new OracleConnection Connection => Sqlite == null ? null : connection;
        protected override DbConnection DbConnection => Connection;
        public override IsolationLevel IsolationLevel => isolationLevel;
        public override void Commit() => End(t => t.Commit());
        public override void Rollback() => End(t => t.Rollback());

        private void End(Action<SqliteTransaction> action)
        {
            if (Sqlite == null) throw new InvalidOperationException("Transaction has already been completed");
            try { action(Sqlite); }
            catch (SqliteException e) { throw OracleException.From(e); }
            finally { Sqlite.Dispose(); Sqlite = null; connection.Current = null; }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && Sqlite != null) Rollback();
            base.Dispose(disposing);
        }
    }

    public sealed class OracleParameter : DbParameter
    {
        private OracleDbType? dbType;
        private string name = "";

        public OracleParameter() { }
        public OracleParameter(string parameterName, object obj) { ParameterName = parameterName; Value = obj; }
        public OracleParameter(string parameterName, OracleDbType oraType) { ParameterName = parameterName; dbType = oraType; }
        public OracleParameter(string parameterName, OracleDbType oraType, ParameterDirection direction) : this(parameterName, oraType) { Direction = direction; }
        public OracleParameter(string parameterName, OracleDbType oraType, object obj, ParameterDirection direction) : this(parameterName, oraType, direction) { Value = obj; }

        /// <summary>When not set, taken from the value's type as Oracle's client does.</summary>
        public OracleDbType OracleDbType
        {
            get => dbType ?? Value switch
            {
                short => OracleDbType.Int16, int => OracleDbType.Int32, long => OracleDbType.Int64, decimal => OracleDbType.Decimal,
                double => OracleDbType.Double, float => OracleDbType.Single, byte => OracleDbType.Byte, bool => OracleDbType.Boolean,
                DateTime => OracleDbType.TimeStamp, TimeSpan => OracleDbType.IntervalDS, byte[] => OracleDbType.Raw,
                IOracleCustomType => OracleDbType.Object, _ => OracleDbType.Varchar2,
            };
            set => dbType = value;
        }

        public override DbType DbType
        {
            get => OracleDbType switch
            {
                OracleDbType.Int16 => DbType.Int16, OracleDbType.Int32 => DbType.Int32, OracleDbType.Int64 => DbType.Int64,
                OracleDbType.Decimal => DbType.Decimal, OracleDbType.Double or OracleDbType.BinaryDouble => DbType.Double,
                OracleDbType.Single or OracleDbType.BinaryFloat => DbType.Single, OracleDbType.Byte => DbType.Byte,
                OracleDbType.Boolean => DbType.Boolean, OracleDbType.Date => DbType.Date,
                OracleDbType.TimeStamp or OracleDbType.TimeStampLTZ or OracleDbType.TimeStampTZ => DbType.DateTime,
                OracleDbType.Blob or OracleDbType.Raw or OracleDbType.LongRaw => DbType.Binary, OracleDbType.IntervalDS => DbType.Object,
                OracleDbType.Object or OracleDbType.Array or OracleDbType.RefCursor => DbType.Object, _ => DbType.String,
            };
            set => dbType = value switch
            {
                DbType.Int16 => OracleDbType.Int16, DbType.Int32 => OracleDbType.Int32, DbType.Int64 => OracleDbType.Int64,
                DbType.Decimal or DbType.VarNumeric => OracleDbType.Decimal, DbType.Double => OracleDbType.Double,
                DbType.Single => OracleDbType.Single, DbType.Byte => OracleDbType.Byte, DbType.Boolean => OracleDbType.Boolean,
                DbType.Date => OracleDbType.Date, DbType.DateTime or DbType.DateTime2 => OracleDbType.TimeStamp,
                DbType.Binary => OracleDbType.Raw, DbType.Object => OracleDbType.Object, _ => OracleDbType.Varchar2,
            };
        }

        public override ParameterDirection Direction { get; set; } = ParameterDirection.Input;
        public override bool IsNullable { get; set; }
        public override string ParameterName { get => name; set => name = (value ?? "").TrimStart(':'); }
        /// <summary>
        /// Size is kept but used neither when binding nor when reading values back. Oracle's client
        /// uses it as the maximum length of variable-length output values.
        /// </summary>
        public override int Size { get; set; }
        public override string SourceColumn { get; set; } = "";
        public override bool SourceColumnNullMapping { get; set; }
        public override object Value { get; set; }
        public string UdtTypeName { get; set; } = "";
        public override void ResetDbType() => dbType = null;

        /// <summary>The value as SQLite stores it: numbers, text (dates as 'yyyy-MM-dd HH:mm:ss'), blobs, object types as their constructor text.</summary>
        internal object ToSqlite(OracleConnection con)
        {
            object v = Value;
            if (v == null || v is DBNull || v is INullable { IsNull: true }) return DBNull.Value;
            var inv = CultureInfo.InvariantCulture;
            switch (OracleDbType)
            {
                case OracleDbType.Object:
                    if (string.IsNullOrEmpty(UdtTypeName)) throw new InvalidOperationException($"OracleParameter.UdtTypeName is not set for parameter '{ParameterName}'");
                    return Udt.ToText(v, UdtTypeName, con);
                case OracleDbType.Int16: case OracleDbType.Int32: case OracleDbType.Int64: case OracleDbType.Byte:
                    return Convert.ToInt64(v is bool b1 ? (b1 ? 1 : 0) : v, inv);
                case OracleDbType.Decimal: case OracleDbType.Double: case OracleDbType.Single: case OracleDbType.BinaryDouble: case OracleDbType.BinaryFloat:
                    var d = Convert.ToDecimal(v is bool b2 ? (b2 ? 1 : 0) : v, inv);
                    return d == decimal.Truncate(d) && Math.Abs(d) < long.MaxValue ? (object)(long)d : (double)d;
                case OracleDbType.Boolean:
                    return Convert.ToBoolean(v, inv) ? 1L : 0L;
                case OracleDbType.Date: case OracleDbType.TimeStamp: case OracleDbType.TimeStampLTZ: case OracleDbType.TimeStampTZ:
                    return Functions.DateText(Convert.ToDateTime(v, inv));
                case OracleDbType.Blob: case OracleDbType.Raw: case OracleDbType.LongRaw: case OracleDbType.BFile:
                    return v as byte[] ?? throw new InvalidCastException($"Parameter '{ParameterName}' needs a byte[] value");
                default: // Oracle keeps an empty string as NULL
                    string text = v is IFormattable f ? f.ToString(null, inv) : v.ToString();
                    return text.Length == 0 ? DBNull.Value : text;
            }
        }

        /// <summary>Sets Value of an output parameter from what SQLite returned, as the .NET type of OracleDbType.</summary>
        internal void FromSqlite(object v, OracleConnection con)
        {
            var inv = CultureInfo.InvariantCulture;
            Value = v == null || v is DBNull ? DBNull.Value : OracleDbType switch
            {
                OracleDbType.Int16 => Convert.ToInt16(v, inv), OracleDbType.Int32 => Convert.ToInt32(v, inv), OracleDbType.Int64 => Convert.ToInt64(v, inv),
                OracleDbType.Byte => Convert.ToByte(v, inv), OracleDbType.Decimal => Convert.ToDecimal(v, inv),
                OracleDbType.Double or OracleDbType.BinaryDouble => Convert.ToDouble(v, inv), OracleDbType.Single or OracleDbType.BinaryFloat => Convert.ToSingle(v, inv),
                OracleDbType.Boolean => Convert.ToInt64(v, inv) != 0,
                OracleDbType.Date or OracleDbType.TimeStamp or OracleDbType.TimeStampLTZ or OracleDbType.TimeStampTZ => Convert.ToDateTime(v, inv),
                OracleDbType.Object => Udt.Materialize(Udt.Parse((string)v), UdtTypeName, con),
                OracleDbType.Blob or OracleDbType.Raw or OracleDbType.LongRaw => (byte[])v,
                _ => Convert.ToString(v, inv),
            };
        }
    }

    public sealed class OracleParameterCollection : DbParameterCollection
    {
        private readonly List<OracleParameter> list = new();

        public OracleParameter Add(OracleParameter paramObj) { list.Add(paramObj); return paramObj; }
        public OracleParameter Add(string name, object val) => Add(new OracleParameter(name, val));
        public OracleParameter Add(string name, OracleDbType dbType, ParameterDirection direction) => Add(new OracleParameter(name, dbType, direction));
        public OracleParameter Add(string name, OracleDbType dbType, object val, ParameterDirection dir) => Add(new OracleParameter(name, dbType, val, dir));

        public new OracleParameter this[int index] { get => list[index]; set => list[index] = value; }
        public new OracleParameter this[string parameterName] { get => list[IndexOrThrow(parameterName)]; set => list[IndexOrThrow(parameterName)] = value; }

        public override int Count => list.Count;
        public override object SyncRoot => ((ICollection)list).SyncRoot;
        public override int Add(object value) { Add((OracleParameter)value); return list.Count - 1; }
        public override void AddRange(Array values) { foreach (OracleParameter p in values) Add(p); }
        public override void Clear() => list.Clear();
        public override bool Contains(object value) => list.Contains(value as OracleParameter);
        public override bool Contains(string value) => IndexOf(value) >= 0;
        public override void CopyTo(Array array, int index) => ((ICollection)list).CopyTo(array, index);
        public override IEnumerator GetEnumerator() => list.GetEnumerator();
        public override int IndexOf(object value) => list.IndexOf(value as OracleParameter);
        public override int IndexOf(string parameterName) => list.FindIndex(p => p.ParameterName.Equals((parameterName ?? "").TrimStart(':'), StringComparison.OrdinalIgnoreCase));
        public override void Insert(int index, object value) => list.Insert(index, (OracleParameter)value);
        public override void Remove(object value) => list.Remove(value as OracleParameter);
        public override void RemoveAt(int index) => list.RemoveAt(index);
        public override void RemoveAt(string parameterName) => list.RemoveAt(IndexOrThrow(parameterName));
        protected override DbParameter GetParameter(int index) => list[index];
        protected override DbParameter GetParameter(string parameterName) => this[parameterName];
        protected override void SetParameter(int index, DbParameter value) => list[index] = (OracleParameter)value;
        protected override void SetParameter(string parameterName, DbParameter value) => this[parameterName] = (OracleParameter)value;

        private int IndexOrThrow(string name) => IndexOf(name) is int i and >= 0 ? i : throw new IndexOutOfRangeException($"Parameter '{name}' not found");
    }
}
