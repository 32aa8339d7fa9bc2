/*
 * Holds a named location whose lon and lat may be null, mapped to the JSON keys name, lon and lat.
 */
using Newtonsoft.Json;

namespace ElbeZa.Entities
{
    public class Coords
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("lon")]
        public double? Lon { get; set; }

        [JsonProperty("lat")]
        public double? Lat { get; set; }
    }
}
