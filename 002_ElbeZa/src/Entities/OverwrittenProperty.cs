/*
 * Carries seven nullable flags, each read from or written to the JSON key named in its attribute;
 * a missing or null key leaves its flag null.
 */
using Newtonsoft.Json;

namespace ElbeZa.Entities;

public class OverwrittenProperty
{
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
}
