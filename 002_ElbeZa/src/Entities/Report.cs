using Newtonsoft.Json;

namespace ElbeZa.Entities
{
    /// <summary>
    /// One entry of a report list.
    /// </summary>
    public class Report
    {
        [JsonProperty("id")]
        public int Id { get; set; }
        [JsonProperty("nazwa")]
        public string Name { get; set; }

        public Report(int id, string name)
        {
            Id = id;
            Name = name;
        }
    }
}
