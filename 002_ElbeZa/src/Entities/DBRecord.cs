using Newtonsoft.Json;
using System.Collections.Generic;

namespace ElbeZa.Entities
{
    /// <summary>
    /// Page of records serialized as start, total and objects. Start and Total are null when no
    /// paging is used.
    /// </summary>
    public class DBRecordsEx
    {
        [JsonProperty("start")]
        public int? Start { get; set; }

        [JsonProperty("total")]
        public int? Total { get; set; }

        [JsonProperty("objects")]
        public DBRecords DBRecords;

        public DBRecordsEx()
        {
            Start = null;
            Total = null;
            DBRecords = new DBRecords();
        }
    }

    public class DBRecords : List<DBRecord>
    {
        /// <summary>
        /// Replaces the whole contents with the given records. A null list throws.
        /// </summary>
        public void SetList(List<DBRecord> dbRecordList)
        {
            Clear();
            AddRange(dbRecordList);
        }
    }
}
