/*
 * Resolves a named query definition from an XML configuration that is read from the database and
 * kept by the cache service, then runs it either as a stored procedure or as a generated select.
 * The definition's parametersIn list decides which incoming keys are accepted and how each value
 * is typed. PrepareParameters turns matching keys into bound input parameters plus a where clause
 * that compares lowercased values. Procedure definitions get output parameters added from
 * parametersOut. Select definitions use parametersOut as the column list, can run a companion
 * procedure first, and are sorted and paged by the DB service. The JToken overload runs one
 * procedure once per parameter set taken from JSON.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Linq;
using System.Net;
using System.Web;
using System.Xml.Serialization;
using ElbeZa.Entities;
using ElbeZa.Helpers;
using ElbeZa.Services;
using Newtonsoft.Json.Linq;

namespace ElbeZa.Repositories
{
    public class QueryService : IQueryService
    {
        #region Services

        private readonly IDBService _dbService;
        /// <summary>
        /// Holds the parsed configuration; GetConfigInfo passes LoadConfigInfo as the loader the
        /// cache uses when it needs to build it.
        /// </summary>
        private readonly ICacheService _cacheService;
        private readonly IUtilsService _utilsService;

        public QueryService(IDBService dbService, ICacheService cacheService, IUtilsService utilsService)
        {
            _dbService = dbService;
            _cacheService = cacheService;
            _utilsService = utilsService;
        }

        #endregion

        #region Public methods

        /// <summary>
        /// paramIn is parsed by the utils service into name/value pairs, and null or empty means no
        /// parameters. sort_column, sort_type, start and limit only affect the select path. The
        /// procedure path returns a single record and leaves Start and Total unset.
        /// </summary>
        DBRecordsEx IQueryService.GetQueryResult(string queryName, string paramIn, string sort_column, string sort_type, int? start, int? limit)
        {
            DBRecordsEx dbRecordsEx = new DBRecordsEx();
            NameValueCollection nameValueCollectionIn = new NameValueCollection();
            // A parse failure becomes a BadRequest before any lookup or database work happens.
            if (!string.IsNullOrEmpty(paramIn))
                if (!_utilsService.GetParametersInFromQueryString(paramIn, out nameValueCollectionIn))
                    throw new HttpResponseException("Nieprawidłowy parametr in", HttpStatusCode.BadRequest);

            DBParameters procedureDBParameters = null;
            DBParameters queryDBParameters = new DBParameters();
            // Matches by name or alias, ignoring case; an unknown name becomes a BadRequest.
            QueryInfo queryInfo = GetQueryInfo(queryName);
            if (queryInfo == null)
                throw new HttpResponseException("Brak definicji zapytania", HttpStatusCode.BadRequest);

            // The type is compared case-insensitively, and a null type falls through to the select
            // path.
            if (queryInfo.type != null && queryInfo.type.ToLower() == "procedure")
            {
                string sqlWhere;
                // When parametersIn is null, PrepareParameters returns no parameters and rejects
                // nothing, so every incoming key is ignored. Otherwise any key not declared there
                // throws a BadRequest.
                queryDBParameters = PrepareParameters(queryInfo.parametersIn, nameValueCollectionIn, out sqlWhere);

                // Type "int" maps to INTEGER, "float" to FLOAT, and anything else to STRING with
                // size 2000. If an input of the same name already exists, it is switched to
                // InputOutput rather than added a second time.
                if (queryInfo.parametersOut != null)
                    queryInfo.parametersOut.parameterList.ForEach(parameterOut =>
                    {
                        DBParameterType dbParameterType = DBParameterType.STRING;
                        if (parameterOut.type == "int")
                            dbParameterType = DBParameterType.INTEGER;
                        else
                            if (parameterOut.type == "float")
                            dbParameterType = DBParameterType.FLOAT;

                        DBParameter dbParameter = queryDBParameters.Find(parameterOut.name);
                        if (dbParameter == null)
                        {
                            int? size = null;
                            if (dbParameterType == DBParameterType.STRING)
                                size = 2000;
                            queryDBParameters.AddOut(parameterOut.name, dbParameterType, size);
                        }
                        else
                            dbParameter.Direction = ParameterDirection.InputOutput;
                    });

                DBRecord dbRecord = _dbService.ExecuteProcedure(queryInfo.name, queryDBParameters, false);

                // Wrapped so both paths return the same DBRecords shape.
                dbRecordsEx.DBRecords = new DBRecords { dbRecord };
            }
            else
            {
                // parametersOut is required here because it supplies the selected columns.
                if (queryInfo.parametersOut == null)
                    throw new HttpResponseException("Niepoprawna definicja zapytania - brak parametrów OUT", HttpStatusCode.BadRequest);

                NameValueCollection procedureNameValueCollection = new NameValueCollection();
                NameValueCollection queryNameValueCollection = new NameValueCollection();
                // Each incoming key is copied into the procedure set, the query set, or both,
                // depending on where it is declared. Keys declared in neither list are dropped
                // here and so do not trigger the BadRequest in PrepareParameters.
                for (int i = 0; i < nameValueCollectionIn.AllKeys.Length; i++)
                {
                    if (queryInfo.procedure != null)
                        if (queryInfo.procedure.parametersIn?.parameterList.Find(parameter => parameter.name.Equals(nameValueCollectionIn.AllKeys[i], StringComparison.OrdinalIgnoreCase)) != null)
                            procedureNameValueCollection.Add(nameValueCollectionIn.AllKeys[i], nameValueCollectionIn.Get(i));

                    if (queryInfo.parametersIn?.parameterList.Find(parameter => parameter.name.Equals(nameValueCollectionIn.AllKeys[i], StringComparison.OrdinalIgnoreCase)) != null)
                        queryNameValueCollection.Add(nameValueCollectionIn.AllKeys[i], nameValueCollectionIn.Get(i));

                }

                string sqlWhere = "";
                // If parametersIn is null, queryDBParameters stays empty and the statement has no
                // where clause.
                if (queryInfo.parametersIn != null)
                    queryDBParameters = PrepareParameters(queryInfo.parametersIn, queryNameValueCollection, out sqlWhere);

                if (!string.IsNullOrEmpty(sqlWhere))
                    sqlWhere = "where " + sqlWhere;

                string sqlOrderBy = "";
                if (!string.IsNullOrEmpty(queryInfo.orderBy))
                    sqlOrderBy = "order by " + queryInfo.orderBy;

                // Example: outputs ID and NAME on a definition named V_X, with input name=abc,
                // give "select ID,NAME from V_X where Lower(name) = Lower(:name)", followed by
                // "order by ..." when orderBy is set. The bind name keeps the spelling of the
                // incoming key.
                string columns = string.Join(",", queryInfo.parametersOut.parameterList.Select(parameter => parameter.name));
                string sql = string.Format("select {0} from {1} {2} {3}", columns, queryInfo.name, sqlWhere, sqlOrderBy);

                // total is filled by reference by the DB service and is copied into the result
                // below.
                int? total = 0;
                DBRecords dbRecords = null;
                // The companion procedure gets its own bound parameters and runs in the same DB
                // service call as the select.
                if (queryInfo.procedure != null)
                {
                    string procedureSqlWhere = "";
                    procedureDBParameters = PrepareParameters(queryInfo.procedure.parametersIn, procedureNameValueCollection, out procedureSqlWhere);
                    dbRecords = _dbService.ExecuteProcedureAndQuery(queryInfo.procedure.name, procedureDBParameters, sql, queryDBParameters, sort_column, sort_type, start, limit, ref total);
                }
                else
                    dbRecords = _dbService.ExecuteQuery(sql, queryDBParameters, sort_column, sort_type, start, limit, ref total);


                // Start echoes the request, and Total is the count the DB service reported.
                dbRecordsEx.Start = start;
                dbRecordsEx.Total = total;
                dbRecordsEx.DBRecords = dbRecords;
            }

            return dbRecordsEx;
        }

        /// <summary>
        /// Batch form for procedure definitions only. Each name/value set extracted from the JSON
        /// is validated and typed through PrepareParameters, gets the same output parameters, and
        /// all the sets go to ExecuteProcedure in a single call.
        /// </summary>
        DBRecords IQueryService.GetQueryResult(string queryName, JToken data)
        {
            QueryInfo queryInfo = GetQueryInfo(queryName);
            if (queryInfo == null)
                throw new HttpResponseException("Brak definicji zapytania", HttpStatusCode.BadRequest);

            if (queryInfo.type == null || queryInfo.type.ToLower() != "procedure")
                throw new HttpResponseException("Brak definicji procedury w zapytaniu", HttpStatusCode.BadRequest);

            List<NameValueCollection> listParameters = new List<NameValueCollection>();
            // ExtractValues fills listParameters from the JSON; each collection it yields becomes
            // one parameter set for the procedure.
            Utils.ExtractValues(data, ref listParameters);

            List<DBParameters> paramsList = new List<DBParameters>();
            foreach (NameValueCollection nameValueCollection in listParameters)
            {
                string sqlWhere;
                DBParameters queryDBParameters = PrepareParameters(queryInfo.parametersIn, nameValueCollection, out sqlWhere);

                // Same output-parameter rules as the single-call overload: int, float, or STRING
                // of size 2000, and an existing input of that name becomes InputOutput.
                if (queryInfo.parametersOut != null)
                    queryInfo.parametersOut.parameterList.ForEach(parameterOut =>
                    {
                        DBParameterType dbParameterType = DBParameterType.STRING;
                        if (parameterOut.type == "int")
                            dbParameterType = DBParameterType.INTEGER;
                        else
                if (parameterOut.type == "float")
                            dbParameterType = DBParameterType.FLOAT;

                        DBParameter dbParameter = queryDBParameters.Find(parameterOut.name);
                        if (dbParameter == null)
                        {
                            int? size = null;
                            if (dbParameterType == DBParameterType.STRING)
                                size = 2000;
                            queryDBParameters.AddOut(parameterOut.name, dbParameterType, size);
                        }
                        else
                            dbParameter.Direction = ParameterDirection.InputOutput;
                    });

                paramsList.Add(queryDBParameters);
            }

            return _dbService.ExecuteProcedure(queryInfo.name, paramsList);
        }

        #endregion




        #region Private methods

        /// <summary>
        /// Linear scan in configuration order. For each entry the name is checked before the alias,
        /// so the first entry matching either one wins. Returns null when nothing matches. The
        /// configuration is fetched through the cache on every call.
        /// </summary>
        private QueryInfo GetQueryInfo(string queryName)
        {
            foreach (QueryInfo queryInfo in GetConfigInfo().querysInfo.queryInfoList)
            {
                if (queryInfo.name.Equals(queryName, StringComparison.OrdinalIgnoreCase))
                    return queryInfo;

                if (queryInfo.alias != null && queryInfo.alias.Equals(queryName, StringComparison.OrdinalIgnoreCase))
                    return queryInfo;
            }
            return null;
        }

        /// <summary>
        /// Builds input parameters and a where fragment. For each declared parameter, in definition
        /// order, the first incoming key equal to its name (ignoring case) becomes a bound
        /// parameter named with that key's spelling, and adds one condition. Returns empty results
        /// when parameters is null.
        /// </summary>
        private DBParameters PrepareParameters(Parameters parameters, NameValueCollection nameValueCollection, out string sqlWhere)
        {
            DBParameters dbParameters = new DBParameters();

            sqlWhere = "";
            if (parameters != null)
            {
                foreach (Parameter parameter in parameters.parameterList)
                {
                    for (int i = 0; i < nameValueCollection.AllKeys.Length; i++)
                    {
                        if (parameter.name.Equals(nameValueCollection.AllKeys[i], StringComparison.OrdinalIgnoreCase))
                        {
                            // Example: declared name (string) and city (search), with name=Ab and
                            // city=%war%, give "Lower(name) = Lower(:name) and Lower(city) like
                            // Lower(:city)". No wildcards are added, so the like pattern is
                            // whatever the value contains.
                            if (!string.IsNullOrEmpty(sqlWhere))
                                sqlWhere += " and ";

                            if (parameter.type == "search")
                                sqlWhere += string.Format("Lower({0}) like Lower(:{0})", nameValueCollection.AllKeys[i]);
                            else
                                sqlWhere += string.Format("Lower({0}) = Lower(:{0})", nameValueCollection.AllKeys[i]);

                            // "int" and "float" go through ConversionUtils. Every other type,
                            // including "search", is URL-decoded and trimmed as a string.
                            Object value;
                            if (parameter.type == "int")
                                value = ConversionUtils.StringToInt(nameValueCollection.Get(i));
                            else
                            if (parameter.type == "float")
                                value = ConversionUtils.StringToDouble(nameValueCollection.Get(nameValueCollection.AllKeys[i]));
                            else
                                value = HttpUtility.UrlDecode(nameValueCollection.Get(i)).Trim();

                            dbParameters.AddIn(nameValueCollection.AllKeys[i], value);

                            // Stops at the first matching key, so each declared parameter is bound
                            // at most once.
                            break;
                        }
                    }
                }

                // Runs after binding: any incoming key that is not declared throws a BadRequest
                // naming that key, so no partial result is returned.
                for (int i = 0; i < nameValueCollection.AllKeys.Length; i++)
                {
                    if (parameters.parameterList.Find(parameter => parameter.name.Equals(nameValueCollection.AllKeys[i], StringComparison.OrdinalIgnoreCase)) == null)
                        throw new HttpResponseException("Nieprawidłowy parametr in: " + nameValueCollection.AllKeys[i], HttpStatusCode.BadRequest);
                }

            }

            return dbParameters;

        }

        private ConfigInfo GetConfigInfo()
        {
            return _cacheService.GetConfigInfo(LoadConfigInfo);
        }

        /// <summary>
        /// Reads CONFIG_BODY from the first row whose CONFIG_TYPE, uppercased, is REST, and
        /// XML-deserializes it into ConfigInfo. With no row it returns a ConfigInfo holding a newly
        /// created QuerysInfo.
        /// </summary>
        private ConfigInfo LoadConfigInfo()
        {
            ConfigInfo configInfo = new ConfigInfo();
            configInfo.querysInfo = new QuerysInfo();

            DBRecords dbRecords = _dbService.ExecuteQuery("select CONFIG_BODY from FAST_XML where Upper(CONFIG_TYPE) = 'REST'");
            DBRecord dbRecord = dbRecords.FirstOrDefault();
            if (dbRecord != null)
            {
                // A null CONFIG_BODY is read as an empty string.
                string configBody = dbRecord.GetString("CONFIG_BODY", "");
                XmlSerializer serializer = new XmlSerializer(typeof(ConfigInfo));
                using (System.IO.StringReader reader = new System.IO.StringReader(configBody))
                {
                    configInfo = (ConfigInfo)serializer.Deserialize(reader);
                }
            }

            return configInfo;
        }

        #endregion




    }
}
