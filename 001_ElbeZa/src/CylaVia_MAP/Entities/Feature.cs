/*
 * GeoJSON feature with a type, integer id, geometry and properties, which Newtonsoft.Json writes
 * in that order because of the Order values.
 */
using ElbeZa.Entities;
using Newtonsoft.Json;

namespace CylaVia_MAP.Entities
{
    public class Feature
    {
        [JsonProperty("type", Order = 1)]
        public string type { get; set; }

        [JsonProperty("id", Order = 2)]
        public int id { get; set; }

        [JsonProperty("geometry", Order = 3)]
        public Geometry geometry { get; set; }

        [JsonProperty("properties", Order = 4)]
        public Properties properties { get; set; }
    }
}
