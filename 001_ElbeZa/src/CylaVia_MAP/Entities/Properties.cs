/*
 * Attribute sets written into each passport feature's "properties" object, with JSON names fixed
 * by JsonProperty, plus a graphic style object nested under "atrybuty_graficzne". The passport id
 * and layer number are nullable. Every style field is nullable too, so a style can set only some
 * of them.
 */
using Newtonsoft.Json;
using ElbeZa.Entities;

namespace CylaVia_MAP.Entities
{
    public class Properties
    {
        [JsonProperty("id_paszportu")]
        public int? passportId { get; set; }

        [JsonProperty("typ_paszportu")]
        public string passportType { get; set; }

        [JsonProperty("nr")]
        public string nr { get; set; }

        [JsonProperty("name")]
        public string name { get; set; }

        [JsonProperty("information")]
        public string information { get; set; }

        [JsonProperty("has_child")]
        public bool hasChild { get; set; }

        [JsonProperty("allow_open")]
        public bool allowOpen { get; set; }

        [JsonProperty("allow_edit")]
        public bool allowEdit { get; set; }

        [JsonProperty("allow_delete")]
        public bool allowDelete { get; set; }

        [JsonProperty("layer_nr")]
        public int? layerNr { get; set; }

        /// <summary>
        /// Serialized under "id_typu_elementu" although the property is named classId.
        /// </summary>
        [JsonProperty("id_typu_elementu")]
        public int classId { get; set; }

        [JsonProperty("typ_elementu")]
        public string paintSymbol { get; set; }

        /// <summary>
        /// Required.DisallowNull makes deserialization reject an explicit null for "xy" while still
        /// allowing the member to be missing.
        /// </summary>
        [JsonProperty("xy", Required = Required.DisallowNull)]
        public PointD? xy { get; set; }
        
        [JsonProperty("atrybuty_graficzne")]
        public GeometryProperty geometryProperty { get; set; }
    }

    public class GeometryProperty
    {
        [JsonProperty("kolor")]
        public string Color { get; set; }

        [JsonProperty("kolor_wypelnienia")]
        public string FillColor { get; set; }

        [JsonProperty("styl_linii")]
        public int? LineStyle { get; set; }

        [JsonProperty("grubosc_linii")]
        public int? LineWidth { get; set; }

        [JsonProperty("obrot")]
        public float? Rotation { get; set; }

        [JsonProperty("id_symbolu")]
        public int? SymbolId { get; set; }

        [JsonProperty("skala_symbolu")]
        public float? SymbolScale { get; set; }

        /// <summary>
        /// Colour, fill colour, line style and line width must be passed; rotation, symbol id and
        /// symbol scale default to null.
        /// </summary>
        public GeometryProperty(string color, string fillColor, int? lineStyle, int? lineWidth, float? rotation = null, int? symbolId = null, float? symbolScale = null)
        {
            Color = color;
            FillColor = fillColor;
            LineStyle = lineStyle;
            LineWidth = lineWidth;
            Rotation = rotation;
            SymbolId = symbolId;
            SymbolScale = symbolScale;
        }
    }
}
