using Newtonsoft.Json;

namespace ElbeZa.Entities
{
    /// <summary>
    /// Underlay
    /// </summary>
    public class Underlay
    {
        /// <summary>
        /// Underlay database identifier
        /// </summary>
        [JsonProperty("id")]
        public int Id { get; set; }

        /// <summary>
        /// Underlay name
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// WMS service url
        /// </summary>
        [JsonProperty("url")]
        public string Url { get; set; }

        /// <summary>
        /// List of underlay layers
        /// </summary>
        [JsonProperty("layers")]
        public List<UnderlayLayer> Layers { get; set; }

        /// <summary>
        /// Layers starts as an empty list, so a new underlay serializes "layers" as [] and callers
        /// can add layers without a null check. A JSON "layers": null still replaces it with null.
        /// </summary>
        public Underlay()
        {
            Layers = new List<UnderlayLayer>();
        }
    }

    /// <summary>
    /// Underlay layer
    /// </summary>
    public class UnderlayLayer
    {
        /// <summary>
        /// Underlay layer database identifier
        /// </summary>
        [JsonProperty("id")]
        public int Id { get; set; }

        /// <summary>
        /// Underlay layer name
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// Underlay layer bound box
        /// </summary>
        [JsonProperty("bbox")]
        public Bbox Bbox { get; set; }
    }

    /// <summary>
    /// Underlay attributes
    /// </summary>
    public class UnderlayAttr
    {
        /// <summary>
        /// Underlay database identifier
        /// </summary>
        [JsonProperty("id")]
        public int Id { get; set; }

        /// <summary>
        /// List of layers
        /// </summary>
        [JsonProperty("layerIds")]
        public List<int> LayerIds { get; set; }
    }
}
