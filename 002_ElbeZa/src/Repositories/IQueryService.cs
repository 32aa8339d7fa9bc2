/*
 * Contract for running named queries. One form takes string parameters with sorting and optional
 * paging, and the other takes JSON data.
 */
using ElbeZa.Entities;
using Newtonsoft.Json.Linq;
using System.Data.SqlTypes;

namespace ElbeZa.Repositories
{
    public interface IQueryService
    {
        DBRecordsEx GetQueryResult(string queryName, string paramIn, string sort_column, string sort_type, int? start, int? limit);
        DBRecords GetQueryResult(string queryName, JToken data);
    }
}
