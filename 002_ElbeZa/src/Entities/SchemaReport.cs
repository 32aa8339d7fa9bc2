/*
 * Paged JSON wrappers: Reports lists reports by id and name, and ReportResult holds result rows,
 * each a dictionary of string keys to string values. Both start with Start and Total at zero and
 * an empty list, and Add appends without changing Total.
 */
using Newtonsoft.Json;
using System.Xml.Serialization;

namespace ElbeZa.Entities
{
    public class Reports
    {
        [JsonProperty("start")]
        public int Start { get; set; }
        [JsonProperty("total")]
        public int Total { get; set; }
        [JsonProperty("raporty")]
        public List<Report> ReportList { get; set; }

        public Reports()
        {
            Start = 0;
            Total = 0;
            ReportList = new List<Report>();
        }

        public void Add(int id, string name)
        {
            ReportList.Add(new Report(id, name));
        }
    }

    public class ReportResult
    {
        [JsonProperty("start")]
        public int Start { get; set; }
        [JsonProperty("total")]
        public int Total { get; set; }
        [JsonProperty("records")]
        public List<Dictionary<string, string>> Report { get; set; }

        public ReportResult()
        {
            Start = 0;
            Total = 0;
            Report = new List<Dictionary<string, string>>();
        }
    }
}
