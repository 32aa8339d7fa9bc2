/*
 * Lists report definitions stored in RAPORT and runs a report's stored SQL text. GetReport pages
 * the result by wrapping the text in an outer select. GetReportBlob runs the text unchanged and
 * returns every row. Each row becomes a dictionary from column name to string value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using ElbeZa.Entities;
using ElbeZa.Services;

namespace ElbeZa.Repositories
{
    public class ReportService : IReportService
    {
        #region Services

        private readonly IDBService _dbService;

        public ReportService(IDBService dbService)
        {
            _dbService = dbService;
        }

        #endregion

        #region Public methods

        /// <summary>
        /// The DB service applies start and limit and fills totalReports by reference. A null ID
        /// becomes -1 and a missing name becomes an empty string.
        /// </summary>
        public Reports GetReports(int start, int limit)
        {
            Reports result = new Reports();

            int? totalReports = 0;
            DBRecords dbRecords = _dbService.ExecuteQuery("select ID, NAZWA from RAPORT", null, null, null, start, limit, ref totalReports);
            dbRecords.ForEach(record => result.Add(record.GetInt("ID", -1), record.GetString("NAZWA", "")));

            result.Start = start;
            result.Total = totalReports.Value;

            return result;
        }

        public ReportResult GetReport(int id, int start, int limit)
        {
            ReportResult result = new ReportResult();

            string sql = "";
            // An id with no row gives NotFound. An empty SQL text returns an empty result with
            // Start and Total left unset.
            DBRecords dbRecords = _dbService.ExecuteQuery(string.Concat("select SQL from RAPORT where ID = ", id));
            if (dbRecords.Count < 1)
                throw new HttpResponseException(string.Concat("Nie znaleziono raportu o ID = ", id), HttpStatusCode.NotFound);
            else
                sql = dbRecords[0].GetString("SQL", "");


            if (string.IsNullOrEmpty(sql))
                return result;

            // Wrapping the stored text as subquery v lets the DB service apply paging to any
            // report text.
            sql = "select v.* from ( " + sql + " ) v";
            int? total = 0;
            dbRecords = _dbService.ExecuteQuery(sql, null, null, null, start, limit, ref total);
            dbRecords.ForEach(record =>
            {
                Dictionary<string, string> dict = new Dictionary<string, string>();
                List<string> keys = record.Keys.ToList();
                // The column named RNUM is removed from the output. List.Remove does nothing when
                // no such column exists.
                keys.Remove("RNUM");
                keys.ForEach(name => dict.Add(name, record.GetString(name, "")));
                result.Report.Add(dict);
            });

            result.Start = start;
            result.Total = total.Value;

            return result;
        }

        /// <summary>
        /// Same lookup and NotFound rule as GetReport, but the text runs unwrapped and unpaged,
        /// every column is kept, and Start and Total stay unset.
        /// </summary>
        public ReportResult GetReportBlob(int id)
        {
            ReportResult result = new ReportResult();

            string sql = "";
            DBRecords dbRecords = _dbService.ExecuteQuery(string.Concat("select SQL from RAPORT where ID = ", id));
            if (dbRecords.Count < 1)
                throw new HttpResponseException(string.Concat("Nie znaleziono raportu o ID = ", id), HttpStatusCode.NotFound);
            else
                sql = dbRecords[0].GetString("SQL", "");

            if (string.IsNullOrEmpty(sql))
                return result;

            dbRecords = _dbService.ExecuteQuery(sql);
            dbRecords.ForEach(record =>
            {
                Dictionary<string, string> dict = new Dictionary<string, string>();
                List<string> keys = record.Keys.ToList();
                keys.ForEach(name => dict.Add(name, record.GetString(name, "")));
                result.Report.Add(dict);
            });

            return result;
        }
        
        #endregion
    }
}
