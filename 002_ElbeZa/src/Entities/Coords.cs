/*
 * Named point with optional longitude and latitude, bound to the JSON keys name, lon and lat.
 */
using Newtonsoft.Json;

namespace ElbeZa.Entities
{
    public class Coords
    {
        [JsonProperty("name")]
        public string? Name { get; set; }
        [JsonProperty("lon")]
        public double? Lon { get; set; }
        [JsonProperty("lat")]
        public double? Lat { get; set; }
    }
}
