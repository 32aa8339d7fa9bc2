/*
 * Named CRS member of GeoJSON output; the Order values make "type" serialize before "properties".
 */
using Newtonsoft.Json;

namespace CylaVia_MAP.Entities
{
    public class Crs
    {
        [JsonProperty("type", Order = 1)]
        public string type { get; set; }

        [JsonProperty("properties", Order = 2)]
        public CrsProperties properties { get; set; }
    }

    public class CrsProperties
    {
        [JsonProperty("name")]
        public string name { get; set; }
    }
}
