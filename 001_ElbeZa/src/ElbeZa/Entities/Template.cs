using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace ElbeZa.Entities
{
    /// <summary>
    /// Definicja szablonu
    /// </summary>
    public class PaintTemplate
    {
        /// <summary>
        /// Parametry szablonu
        /// </summary>
        [JsonProperty("parametry_szablonu")]
        public List<TemplateParams> TemplateParamsList { get; set; }

        public PaintTemplate()
        {
            TemplateParamsList = new List<TemplateParams>();
        }

        /// <summary>
        /// Passport type is matched without regard to case, but paintSymbol is compared to a
        /// lowercased template value, so it must be given in lower case. A null PassportTypeName or
        /// PaintSymbol in any entry throws.
        /// </summary>
        public TemplateParams GetTemplateParamsWithoutScale(string passportTypeName, string paintSymbol)
        {
            return TemplateParamsList.Find(templateParam => 
            templateParam.PassportTypeName.ToLower() == passportTypeName.ToLower() &&
            templateParam.ScaleFrom == null && 
            templateParam.ScaleTo == null && 
            templateParam.PaintSymbol.ToLower() == paintSymbol);
        }
        /// <summary>
        /// Returns the entries that have at least one scale limit, so entries with both limits null
        /// are left out.
        /// </summary>
        public List<TemplateParams> GetTemplateParamsListWithScale(string passportTypeName)
        {
            return TemplateParamsList.FindAll(templateParam =>
            templateParam.PassportTypeName.ToLower() == passportTypeName.ToLower() &&
            (templateParam.ScaleFrom != null ||
            templateParam.ScaleTo != null));
        }
        /// <summary>
        /// Returns every entry of the passport type, with or without scale limits; an empty list
        /// when none match.
        /// </summary>
        public List<TemplateParams> GetTemplateParamsList(string passportTypeName)
        {
            return TemplateParamsList.FindAll(templateParam =>
            templateParam.PassportTypeName.ToLower() == passportTypeName.ToLower());
        }
    }

    /// <summary>
    /// Parametry szablonu
    /// </summary>
    public class TemplateParams
    {
        /// <summary>
        /// Typ paszportu [doc_typ.nazwa]
        /// </summary>
        [JsonProperty("typ_paszportu")]
        public string PassportTypeName { get; set; }

        /// <summary>
        /// Numer warstwy, do której przypisane są dane parametry
        /// </summary>
        [JsonProperty("nr_warstwy")]
        public int LayerNr { get; set; }

        /// <summary>
        /// Symbol graficzny [symb. gr. - 'symbol rastrowy', 'symbol wektorowy', 'polilinia', 'poligon', 'elipsa', 'łuk', 'polilinia', 'tekst', 'punkt']
        /// </summary>
        [JsonProperty("symbol_graficzny")]
        public string PaintSymbol { get; set; }

        /// <summary>
        /// Kolor
        /// </summary>
        [JsonProperty("kolor")]
        public string Color { get; set; }

        /// <summary>
        /// Kolor wypełnienia
        /// </summary>
        [JsonProperty("kolor_wypelnienia")]
        public string FillColor { get; set; }

        /// <summary>
        /// Styl linii
        /// </summary>
        [JsonProperty("styl_linii")]
        public int? LineStyle { get; set; }

        /// <summary>
        /// Grubość linii
        /// </summary>
        [JsonProperty("grubosc_linii")]
        public int? LineWidth { get; set; }

        /// <summary>
        /// Orientacja w stopniach
        /// </summary>
        [JsonProperty("obrot")]
        public float? Rotation { get; set; }

        /// <summary>
        /// Id symbolu graficznego [symb. gr. - id z tbl_html_symbol_rastrowy, symb. wyz. - id z tbl_symbol_wektorowy]
        /// </summary>
        [JsonProperty("id_symbolu")]
        public int? IdSymbol { get; set; }

        /// <summary>
        /// Skala
        /// </summary>
        [JsonProperty("skala")]
        public int? Scale { get; set; }

        /// <summary>
        /// Wielkość czcionki
        /// </summary>
        [JsonProperty("wielkosc")]
        public int? Height { get; set; }

        /// <summary>
        /// Szerokość
        /// </summary>
        [JsonProperty("rozmiar")]
        public int? Width { get; set; }

        /// <summary>
        /// Wyrównanie
        /// </summary>
        [JsonProperty("wyrownanie")]
        public int? Align { get; set; }

        /// <summary>
        /// Nazwa czcionki
        /// </summary>
        [JsonProperty("czcionka")]
        public string FontName { get; set; }

        /// <summary>
        /// Czy pogrubienie
        /// </summary>
        [JsonProperty("pogrubienie")]
        public bool? Bold { get; set; }

        /// <summary>
        /// Czy podkreślenie
        /// </summary>
        [JsonProperty("podkreslenie")]
        public bool? Underline { get; set; }

        /// <summary>
        /// Czy kursywa
        /// </summary>
        [JsonProperty("kursywa")]
        public bool? Italic { get; set; }

        /// <summary>
        /// Czy przekreślenie
        /// </summary>
        [JsonProperty("przekreslenie")]
        public bool? Strikeout { get; set; }

        /// <summary>
        /// Minimal scale on which the object is rendered is bigger than or equal to the ScaleFrom
        /// </summary>
        [JsonProperty("skala_od")]
        public int? ScaleFrom { get; set; }

        /// <summary>
        /// Maximum scale on which the object is rendered is lower than or equal to the ScaleTo
        /// </summary>
        [JsonProperty("skala_do")]
        public int? ScaleTo { get; set; }

        /// <summary>
        /// A null layer number is stored as -1.
        /// </summary>
        public TemplateParams(string passportTypeName, int? layerNr = null)
        {
            PassportTypeName = passportTypeName;
            // LayerNr is not nullable, so -1 stands for no layer.
            LayerNr = layerNr == null ? -1 : layerNr.Value;
        }
    }
}
