/*
 * Runs SQL text, named stored queries and stored procedures against Oracle and turns the results
 * into DBRecords of column name to value. Every path builds its command through CreateCommand,
 * which turns each DBParameter into an OracleParameter bound by name. Every query goes through the
 * one ExecuteQuery that can wrap it with sorting and paging; the shorter overloads only fill in
 * defaults and open a connection. After a command runs, ReadOutput copies output and in-out values
 * back into the caller's DBParameters, so callers read results from the objects they passed in.
 * Before a write, SaveSessionId can record the Oracle session of the connection against the
 * request's user.
 */
using System.Data;
using System.Net;
using System.Text.RegularExpressions;
using ElbeZa.Entities;
using ElbeZa.Helpers;
using Oracle.ManagedDataAccess.Client;
using Oracle.ManagedDataAccess.Types;

namespace ElbeZa.Services
{
    /// <summary>
    /// Database access on the Oracle server through Oracle.ManagedDataAccess. Each call opens its own
    /// connection, except the overload that runs on the caller's connection and transaction; parameters
    /// bind by name, output and in-out values are written back into the DBParameters.
    /// </summary>
    public class DBService : IDBService
    {
        private readonly IConfigurationService _configurationService;
        private readonly ILicenceService _licenceService;
        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly IConnectedUserService _connectedUserService;
        /// <summary>
        /// Built in the constructor rather than injected; GetStoredSQL and ExecuteQueryByName only
        /// forward names to it.
        /// </summary>
        private readonly StoredSQL _storedSQL;

        public DBService(IConfigurationService configurationService, ILicenceService licenceService, ICacheService cacheService, IHttpContextAccessor httpContextAccessor, IConnectedUserService connectedUserService)
        {
            _configurationService = configurationService;
            _licenceService = licenceService;
            _httpContextAccessor = httpContextAccessor;
            _connectedUserService = connectedUserService;
            // The cache service is used only here: it goes to StoredSQL together with this
            // instance and is not kept as a field.
            _storedSQL = new StoredSQL(this, cacheService, licenceService);
        }

        public void ReadAdmLicence()
        {
            // Reads every row of ADM_LICENCJA, just these two columns, on a fresh connection and
            // hands the whole DBRecords to the licence service.
            _licenceService.ReadAdmLicence(ExecuteQuery("select KEY_REST, DATA_REST from ADM_LICENCJA"));
        }

        public DBRecords ExecuteQuery(string sql, DBParameters dbParameters = null, string sortColumn = null, string sortType = null, int? start = null, int? limit = null)
        {
            int? totalCount = null;
            // totalCount is dropped here; with no paging it would only equal the number of
            // returned rows.
            return ExecuteQuery(sql, dbParameters, sortColumn, sortType, start, limit, ref totalCount);
        }

        public DBRecords ExecuteQuery(string sql, DBParameters dbParameters, string sortColumn, string sortType, int? start, int? limit, ref int? totalCount)
        {
            // The connection is disposed once the rows have been copied into DBRecords, so the
            // result stays usable after it closes.
            using var connection = OpenConnection();
            return ExecuteQuery(connection, null, sql, dbParameters, sortColumn, sortType, start, limit, ref totalCount);
        }

        /// <summary>
        /// Sorting and paging wrap the query (start is the number of rows skipped); with paging
        /// totalCount is the count of all rows, without it the count of rows read.
        /// </summary>
        public DBRecords ExecuteQuery(OracleConnection oracleConnection, OracleTransaction oracleTransaction, string sql, DBParameters dbParameters, string sortColumn, string sortType, int? start, int? limit, ref int? totalCount)
        {
            // Paging is on if either bound is given: start alone skips rows and returns the rest,
            // and limit alone returns the first rows.
            bool paged = start.HasValue || limit.HasValue;
            if (paged)
            {
                // The count wraps the caller's SQL, before any sort or page is added, with the
                // same parameters, so totalCount counts every matching row: for example 137 even
                // when only 10 come back.
                using var countCommand = CreateCommand(oracleConnection, oracleTransaction, $"select count(*) as CNT from ({sql})", dbParameters);
                totalCount = Convert.ToInt32(countCommand.ExecuteScalar());
            }

            // For start 20 and limit 10 this gives " offset :ROW_OFFSET rows fetch next :ROW_LIMIT
            // rows only", so rows 21 to 30 come back; the two numbers are bound, never written
            // into the text.
            string page = (start.HasValue ? " offset :ROW_OFFSET rows" : "") + (limit.HasValue ? " fetch next :ROW_LIMIT rows only" : "");
            if (!string.IsNullOrEmpty(sortColumn))
            {
                // Names cannot be bound, so only a plain column name and asc/desc are let in.
                if (!Regex.IsMatch(sortColumn, @"^\w+$") || !Regex.IsMatch(sortType ?? "", "^(asc|desc)?$", RegexOptions.IgnoreCase))
                    throw new HttpResponseException($"Niepoprawne sortowanie: {sortColumn} {sortType}");
                // With sortColumn NAME, sortType desc and the page above, the text becomes select
                // * from (sql) order by NAME desc offset :ROW_OFFSET rows fetch next :ROW_LIMIT
                // rows only; an empty sortType leaves Oracle's default ascending order.
                sql = $"select * from ({sql}) order by {sortColumn} {sortType}{page}";
            }
            else if (paged)
                sql = $"select * from ({sql}){page}";

            // The paging numbers are appended after the caller's parameters; because the command
            // binds by name, their place in the collection does not matter.
            using var command = CreateCommand(oracleConnection, oracleTransaction, sql, dbParameters);
            if (start.HasValue) command.Parameters.Add("ROW_OFFSET", OracleDbType.Int32, start.Value, ParameterDirection.Input);
            if (limit.HasValue) command.Parameters.Add("ROW_LIMIT", OracleDbType.Int32, limit.Value, ParameterDirection.Input);

            var records = new DBRecords();
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    var record = new DBRecord();
                    for (int i = 0; i < reader.FieldCount; i++)
                        record[reader.GetName(i)] = reader.GetValue(i);
                    records.Add(record);
                }
            }
            if (!paged) totalCount = records.Count;
            return records;
        }

        public DBRecords ExecuteQueryByName(string queryName, DBParameters dbParameters = null)
        {
            int? totalCount = null;
            return ExecuteQueryByName(queryName, dbParameters, null, null, null, null, ref totalCount);
        }

        public DBRecords ExecuteQueryByName(string queryName, DBParameters dbParameters, string sortColumn, string sortType, int? start, int? limit, ref int? totalCount)
        {
            string sql = GetStoredSQL(queryName);
            // A name with no stored SQL, or with an empty text, is reported as a server error
            // (500), not a client one.
            if (string.IsNullOrEmpty(sql))
                throw new HttpResponseException("Brak definicji zapytania: " + queryName, HttpStatusCode.InternalServerError);
            // Named queries go through the same ExecuteQuery, so they get the same sort check,
            // paging and totalCount rules.
            return ExecuteQuery(sql, dbParameters, sortColumn, sortType, start, limit, ref totalCount);
        }

        public string GetStoredSQL(string queryName)
        {
            return _storedSQL.GetStoredSQL(queryName);
        }

        public int ExecuteNonQuery(string sql)
        {
            // No parameters and no session id; the result is the number of rows the statement
            // changed.
            return ExecuteNonQuery(sql, null);
        }

        public int ExecuteNonQuery(string sql, DBParameters dbParameters, bool saveSessionId = false)
        {
            // No result parameter is asked for, so the out value is discarded.
            return ExecuteNonQuery(sql, dbParameters, saveSessionId, null, out _);
        }

        public int ExecuteNonQuery(string sql, DBParameters dbParameters, bool saveSessionId, string resultFieldName, out int? resultValue)
        {
            using var connection = OpenConnection();
            // The session id is read on this same connection before the statement runs, so it
            // names the session that makes the change.
            if (saveSessionId) SaveSessionId(connection);
            using var command = CreateCommand(connection, null, sql, dbParameters);
            OracleParameter result = null;
            // If the caller already passed a parameter of that name, that one is read. Otherwise
            // an Int32 output is added that is not in dbParameters, so ReadOutput leaves it alone
            // and only resultValue carries it.
            if (!string.IsNullOrEmpty(resultFieldName))
                result = command.Parameters.IndexOf(resultFieldName) >= 0 ? command.Parameters[resultFieldName]
                    : command.Parameters.Add(resultFieldName, OracleDbType.Int32, ParameterDirection.Output);
            int rows = command.ExecuteNonQuery();
            ReadOutput(command, dbParameters, null);
            // The value goes through ToString first so that Oracle's own number type, which the
            // conversion cannot take directly, still converts; a NULL result gives null, not 0.
            resultValue = result == null || IsNull(result.Value) ? null : Convert.ToInt32(result.Value.ToString());
            return rows;
        }

        public DBRecord ExecuteProcedure(string procedureName, DBParameters dbParameters = null, bool saveSessionId = false)
        {
            using var connection = OpenConnection();
            // Runs with no transaction of its own; the record holds only the output and in-out
            // values, and is empty when there are none.
            if (saveSessionId) SaveSessionId(connection);
            return RunProcedure(connection, null, procedureName, dbParameters);
        }

        /// <summary>
        /// All runs share one transaction: either every parameter set is applied or none.
        /// </summary>
        public DBRecords ExecuteProcedure(string procedureName, List<DBParameters> dbParametersList = null)
        {
            var records = new DBRecords();
            using var connection = OpenConnection();
            using var transaction = connection.BeginTransaction();
            // A null list runs nothing and commits an empty transaction, giving empty DBRecords;
            // otherwise there is one record per parameter set, in list order.
            foreach (var dbParameters in dbParametersList ?? new List<DBParameters>())
                records.Add(RunProcedure(connection, transaction, procedureName, dbParameters));
            // Reached only when every run returned; an exception skips it, and the using disposes
            // the transaction uncommitted.
            transaction.Commit();
            return records;
        }

        public DBRecords ExecuteProcedureAndQuery(string procedureName, DBParameters procedureDBParameters, string querySql, DBParameters queryDBParameters)
        {
            int? totalCount = null;
            return ExecuteProcedureAndQuery(procedureName, procedureDBParameters, querySql, queryDBParameters, null, null, null, null, ref totalCount);
        }

        /// <summary>
        /// Both run on one connection, so the query sees what the procedure prepared in the session.
        /// </summary>
        public DBRecords ExecuteProcedureAndQuery(string procedureName, DBParameters procedureDBParameters, string querySql, DBParameters queryDBParameters, string sortColumn, string sortType, int? start, int? limit, ref int? totalCount)
        {
            using var connection = OpenConnection();
            // Outputs of the procedure are written back into procedureDBParameters, but its record
            // is dropped; only the query's rows are returned.
            RunProcedure(connection, null, procedureName, procedureDBParameters);
            // totalCount follows ExecuteQuery's rules, counted on this connection after the
            // procedure ran.
            return ExecuteQuery(connection, null, querySql, queryDBParameters, sortColumn, sortType, start, limit, ref totalCount);
        }

        private OracleConnection OpenConnection()
        {
            // Each call opens a fresh connection from the configured string; the caller owns it
            // and must dispose it, as every using in this class does.
            var connection = new OracleConnection(_configurationService.GetConnectionString());
            connection.Open();
            return connection;
        }

        private static OracleCommand CreateCommand(OracleConnection connection, OracleTransaction transaction, string sql, DBParameters dbParameters)
        {
            // ODP.NET binds parameters by position unless BindByName is set. The count query, the
            // appended paging parameters and ReadOutput's lookups all rely on matching by name.
            var command = new OracleCommand(sql, connection) { BindByName = true };
            // Set only by the transactional calls; all others pass null and run on the bare
            // connection.
            if (transaction != null) command.Transaction = transaction;
            // A null DBParameters adds nothing, leaving the command without parameters.
            dbParameters?.ForEach(dbParameter => command.Parameters.Add(CreateParameter(dbParameter)));
            return command;
        }

        private static OracleParameter CreateParameter(DBParameter dbParameter)
        {
            var parameter = new OracleParameter { ParameterName = dbParameter.Name, Direction = dbParameter.Direction };
            // Object values skip the Type switch: an SdoPoint binds as MDSYS.SDO_POINT_TYPE and
            // every other IOracleCustomType as MDSYS.SDO_GEOMETRY, whatever Type says. Types the
            // switch does not list, strings included, fall to Varchar2.
            if (dbParameter.Value is IOracleCustomType)
            {
                parameter.OracleDbType = OracleDbType.Object;
                parameter.UdtTypeName = dbParameter.Value is SdoPoint ? "MDSYS.SDO_POINT_TYPE" : "MDSYS.SDO_GEOMETRY";
            }
            else
                parameter.OracleDbType = dbParameter.Type switch
                {
                    DBParameterType.INTEGER => OracleDbType.Int64,
                    DBParameterType.FLOAT => OracleDbType.Double,
                    DBParameterType.CLOB => OracleDbType.Clob,
                    DBParameterType.BLOB => OracleDbType.Blob,
                    DBParameterType.DATETIME => OracleDbType.Date,
                    DBParameterType.TIMESPAN => OracleDbType.IntervalDS,
                    DBParameterType.BOOLEAN => OracleDbType.Int16, // Oracle's SQL has no boolean: 1 or 0
                    _ => OracleDbType.Varchar2,
                };
            // A bool becomes 1 or 0 to match the Int16 chosen for BOOLEAN, and a null value binds
            // as DBNull so Oracle sees SQL NULL.
            parameter.Value = dbParameter.Value is bool boolValue ? (boolValue ? 1 : 0) : dbParameter.Value ?? DBNull.Value;
            // Size is set only when the DBParameter gives one, leaving the client's default
            // otherwise.
            if (dbParameter.Size.HasValue) parameter.Size = dbParameter.Size.Value;
            return parameter;
        }

        private static DBRecord RunProcedure(OracleConnection connection, OracleTransaction transaction, string procedureName, DBParameters dbParameters)
        {
            using var command = CreateCommand(connection, transaction, procedureName, dbParameters);
            // With StoredProcedure the command text is the procedure's name, and its arguments are
            // matched to the bound parameters by name.
            command.CommandType = CommandType.StoredProcedure;
            command.ExecuteNonQuery();
            var record = new DBRecord();
            ReadOutput(command, dbParameters, record);
            return record;
        }

        /// <summary>
        /// Output and in-out values go back into their DBParameter (and the record, if given) as plain
        /// .NET values; the client's own types (OracleDecimal, OracleString) as their text.
        /// </summary>
        private static void ReadOutput(OracleCommand command, DBParameters dbParameters, DBRecord record)
        {
            // Each value is looked up in command.Parameters by the DBParameter's name, so a name
            // must match what was bound.
            dbParameters?.FindAll(dbParameter => dbParameter.Direction != ParameterDirection.Input).ForEach(dbParameter =>
            {
                object value = command.Parameters[dbParameter.Name].Value;
                dbParameter.Value = IsNull(value) ? null : value is IConvertible || value is byte[] || value is IOracleCustomType ? value : value.ToString();
                // The record gets the same converted value, keyed by the parameter name.
                if (record != null) record[dbParameter.Name] = dbParameter.Value;
            });
        }

        /// <summary>
        /// Covers plain null, database NULL, and Oracle's own value types that report IsNull, such
        /// as a null OracleDecimal.
        /// </summary>
        private static bool IsNull(object value) => value == null || value is DBNull || value is INullable { IsNull: true };

        /// <summary>
        /// Stores the Oracle session id of the connection against the user of the request
        /// (IConnectedUserService), so a change made in that session can be traced back to the user.
        /// </summary>
        private void SaveSessionId(OracleConnection connection)
        {
            var user = _httpContextAccessor.HttpContext?.User;
            // Outside a request, or with no user, nothing is recorded and the statement still
            // runs.
            if (user == null) return;
            using var command = new OracleCommand("select SYS_CONTEXT('USERENV', 'SID') from DUAL", connection);
            // SYS_CONTEXT('USERENV', 'SID') gives the session id of this connection, read here as
            // a number.
            _connectedUserService.AddOracleSessionId(user, Convert.ToInt32(command.ExecuteScalar()));
        }
    }
}
