/*
 * Models a GeoJSON-style feature collection for Newtonsoft.Json, binding each property to the JSON
 * key of the same name.
 */
using ElbeZa.Entities;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace CylaVia_MAP.Entities
{
    public class GeoJSON
    {
        /// <summary>
        /// Order fixes the sequence of keys when serialized, with type first and crs last.
        /// </summary>
        [JsonProperty("type", Order = 1)]
        public string type { get; set; }
        [JsonProperty("features", Order = 2)]
        public List<Feature>? features { get; set; }
        [JsonProperty("totalFeatures", Order = 3)]
        public int totalFeatures { get; set; }
        [JsonProperty("numberMatched", Order = 4)]
        public int numberMatched { get; set; }
        [JsonProperty("numberReturned", Order = 5)]
        public int numberReturned { get; set; }
        [JsonProperty("timeStamp", Order = 6)]
        public string? timeStamp { get; set; }
        [JsonProperty("crs", Order = 7)]
        public Crs? crs { get; set; }
    }
}
