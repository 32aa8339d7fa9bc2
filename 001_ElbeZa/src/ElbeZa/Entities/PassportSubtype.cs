/*
 * Pairs a subtype id and name with its owning PassportType; the constructor sets all three, and
 * they stay writable afterwards.
 */
using Newtonsoft.Json;

namespace ElbeZa.Entities
{
    public class PassportSubtype
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("nazwa_typu")]
        public string Name { get; set; }

        /// <summary>
        /// Excluded from JSON, so only id and nazwa_typu are written.
        /// </summary>
        [JsonIgnore]
        public PassportType PassportType { get; set; }

        public PassportSubtype(int id, string name, PassportType passportType)
        {
            Id = id;
            Name = name;
            PassportType = passportType;
        }
    }
}
