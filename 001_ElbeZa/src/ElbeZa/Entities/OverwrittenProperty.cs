/*
 * Holds seven nullable flags that Newtonsoft.Json maps to fixed JSON keys, so a flag can be true,
 * false or null.
 */
using Newtonsoft.Json;

namespace ElbeZa.Entities
{
    public class OverwrittenProperty
    {
        /// <summary>
        /// Serialization matches on this key rather than on the property name, so changing it
        /// changes which key is read and written.
        /// </summary>
        [JsonProperty("kolor")]
        public bool? Color { get; set; }
        [JsonProperty("kolor_wypelnienia")]
        public bool? FillColor { get; set; }
        [JsonProperty("styl_linii")]
        public bool? LineStyle { get; set; }
        [JsonProperty("grubosc_linii")]
        public bool? LineWidth { get; set; }
        [JsonProperty("obrot")]
        public bool? Rotation { get; set; }
        [JsonProperty("id_symbolu")]
        public bool? SymbolId { get; set; }
        [JsonProperty("skala_symbolu")]
        public bool? Scale { get; set; }

        /// <summary>
        /// Every flag starts null, so a key absent from the JSON stays null after deserialization.
        /// </summary>
        public OverwrittenProperty()
        {
            Color = null;
            FillColor = null;
            LineStyle = null;
            LineWidth = null;
            Rotation = null;
            SymbolId = null;
            Scale = null;
        }
    }
}
