/*
 * Oracle data-access contract for running SQL or a stored query by name, non-query statements,
 * procedure calls, and a combined procedure-then-query call. Sorting and paging arrive as optional
 * sortColumn, sortType, start and limit arguments. Overloads with a ref totalCount let the call
 * write a total back alongside the records. One overload accepts an existing OracleConnection and
 * OracleTransaction, so queries can run inside a caller's transaction.
 */
namespace ElbeZa.Services
{
    using ElbeZa.Entities;
    using Oracle.ManagedDataAccess.Client;
    using System.Collections.Generic;

    public interface IDBService
    {
        void ReadAdmLicence();
        DBRecords ExecuteQuery(string sql, DBParameters dbParameters = null, string sortColumn = null, string sortType = null, int? start = null, int? limit = null);
        DBRecords ExecuteQuery(string sql, DBParameters dbParameters, string sortColumn, string sortType, int? start, int? limit, ref int? totalCount);
        DBRecords ExecuteQuery(OracleConnection oracleConnection, OracleTransaction oracleTransaction, string sql, DBParameters dbParameters, string sortColumn, string sortType, int? start, int? limit, ref int? totalCount);
        /// <summary>
        /// queryName names stored SQL, the same kind of name GetStoredSQL resolves.
        /// </summary>
        DBRecords ExecuteQueryByName(string queryName, DBParameters dbParameters = null);
        DBRecords ExecuteQueryByName(string queryName, DBParameters dbParameters, string sortColumn, string sortType, int? start, int? limit, ref int? totalCount);
        int ExecuteNonQuery(string sql);
        int ExecuteNonQuery(string sql, DBParameters dbParameters, bool saveSessionId = false);
        /// <summary>
        /// Besides the int result, this overload hands back a nullable out resultValue associated
        /// with resultFieldName.
        /// </summary>
        int ExecuteNonQuery(string sql, DBParameters dbParameters, bool saveSessionId, string resultFieldName, out int? resultValue);
        DBRecord ExecuteProcedure(string procedureName, DBParameters dbParameters = null, bool saveSessionId = false);
        /// <summary>
        /// This overload takes a list of parameter sets and returns DBRecords, while the single-set
        /// overload returns one DBRecord.
        /// </summary>
        DBRecords ExecuteProcedure(string procedureName, List<DBParameters> dbParametersList = null);
        DBRecords ExecuteProcedureAndQuery(string procedureName, DBParameters procedureDBParameters, string querySql, DBParameters queryDBParameters);
        DBRecords ExecuteProcedureAndQuery(string procedureName, DBParameters procedureDBParameters, string querySql, DBParameters queryDBParameters, string sortColumn, string sortType, int? start, int? limit, ref int? totalCount);
        string GetStoredSQL(string queryName);
    }
}
