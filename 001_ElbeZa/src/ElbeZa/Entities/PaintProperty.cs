using Newtonsoft.Json;

namespace ElbeZa.Entities
{
    /// <summary>
    /// Param/Atr obiektu
    /// </summary>
    public class PaintProperty
    {
        /// <summary>
        /// Skala od
        /// </summary>
        [JsonProperty("skala_od")]
        public int? ScaleFrom { get; set; }

        /// <summary>
        /// Skala do
        /// </summary>
        [JsonProperty("skala_do")]
        public int? ScaleTo { get; set; }

        /// <summary>
        /// Kolor linii
        /// </summary>
        [JsonProperty("kolor")]
        public string Color { get; set; }

        /// <summary>
        /// Kolor wypełnienia
        /// </summary>
        [JsonProperty("kolor_wypelnienia")]
        public string FillColor { get; set; }

        /// <summary>
        /// Grubość linii
        /// </summary>
        [JsonProperty("grubosc_linii")]
        public int? LineWidth { get; set; }

        /// <summary>
        /// Styl linii
        /// </summary>
        [JsonProperty("styl_linii")]
        public int? LineStyle { get; set; }

        /// <summary>
        /// Obrócenie [dotyczy znaków wektora, symboli wektora, figur (elipsa, prostokąt, trójkąt), punktów, tekstu]
        /// </summary>
        [JsonProperty("obrot")]
        public float? Rotation { get; set; }

        /// <summary>
        /// Argument order differs from the property order: lineStyle comes before lineWidth.
        /// </summary>
        public PaintProperty(int? scaleFrom, int? scaleTo, string color, string fillColor, int? lineStyle, int? lineWidth, float? rotation)
        {
            ScaleFrom = scaleFrom;
            ScaleTo = scaleTo;
            Color = color;
            FillColor = fillColor;
            LineStyle = lineStyle;
            LineWidth = lineWidth;
            Rotation = rotation;
        }
    }
}
