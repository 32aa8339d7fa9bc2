/*
 * Holds two families of schema types. On the JSON side, a Schema holds elements, each with WKT
 * geometry, description text and a list of name/value string features that typed helpers write and
 * read back by name. On the XML side, classes mapped for XmlSerializer describe element types, SQL
 * entries and a schema type with reports, each carrying PARAMETER entries looked up by name
 * regardless of case. FieldDefs parses a bracketed list of name and description pairs.
 */
using Newtonsoft.Json;
using System.Xml.Serialization;

namespace ElbeZa.Entities
{
    public class Schema
    {
        [JsonIgnore]
        public int id { get; set; }
        [JsonProperty("bbox")]
        public Bbox bbox { get; set; }
        [JsonProperty("elements")]
        public List<SchemaElement> elements { get; set; }

        public Schema()
        {
            // -1 is the default id until one is set; the id is kept out of JSON.
            id = -1;
            elements = new List<SchemaElement>();
        }
    }

    public class SchemaElement
    {
        [JsonProperty("id")]
        public int id { get; set; }
        [JsonProperty("paszport_id")]
        public int? idPaszport { get; set; }
        [JsonProperty("typ_paszportu")]
        public string? typPaszportu { get; set; }
        [JsonProperty("typ_elementu")]
        public string typElementu { get; set; }
        [JsonProperty("opis")]
        public string? opis { get; set; }
        [JsonProperty("opis_dodatkowy")]
        public string? opisDodatkowy { get; set; }
        [JsonProperty("wkt")]
        public string wkt { get; set; }
        [JsonProperty("cechy")]
        public SchemaElementFeatures features { get; set; }

        public SchemaElement() { }

        public SchemaElement(int id, int? idPaszport, string? typPaszportu, string typElementu, List<string> opis,
            List<string> opisDodatkowy, string wkt, SchemaElementFeatures schemaElementFeatures)
        {
            this.id = id;
            this.idPaszport = idPaszport;
            this.typPaszportu = typPaszportu;
            this.typElementu = typElementu;
            // Description lines are joined with the platform newline, so an empty list gives an
            // empty string.
            this.opis = string.Join(Environment.NewLine, opis);
            this.opisDodatkowy = string.Join(Environment.NewLine, opisDodatkowy);
            this.wkt = wkt;
            features = schemaElementFeatures;
        }
    }

    public class SchemaElementFeatures
    {
        [JsonProperty("cecha")]
        public List<SchemaElementFeature> schemaElementFeatureList { get; set; }

        public SchemaElementFeatures()
        {
            schemaElementFeatureList = new List<SchemaElementFeature>();
        }

        /// <summary>
        /// Stored under kolor as the text from ConversionUtils.IntColorToHex; AddFillColor does the
        /// same under kolor_wypelnienia.
        /// </summary>
        public void AddColor(int color)
        {
            schemaElementFeatureList.Add(new SchemaElementFeature()
            {
                name = "kolor",
                value = ElbeZa.Helpers.ConversionUtils.IntColorToHex(color)
            });
        }

        public void AddFillColor(int color)
        {
            schemaElementFeatureList.Add(new SchemaElementFeature()
            {
                name = "kolor_wypelnienia",
                value = ElbeZa.Helpers.ConversionUtils.IntColorToHex(color)
            });
        }

        public void Add(string name, int value)
        {
            schemaElementFeatureList.Add(new SchemaElementFeature()
            {
                name = name,
                value = value.ToString()
            });
        }

        /// <summary>
        /// bool.ToString writes True or False.
        /// </summary>
        public void Add(string name, bool value)
        {
            schemaElementFeatureList.Add(new SchemaElementFeature()
            {
                name = name,
                value = value.ToString()
            });
        }

        public void Add(string name, string value)
        {
            // Trims first, so value must not be null. Blank or whitespace-only values add nothing,
            // and GetValue then reports that name as an empty string.
            value = value.Trim();
            if (string.IsNullOrEmpty(value))
                return;

            schemaElementFeatureList.Add(new SchemaElementFeature()
            {
                name = name,
                value = value
            });
        }

        public void Add(string name, float value)
        {
            // Invariant culture with up to four decimals keeps a dot separator: 1.23456f gives
            // 1.2346 and 2f gives 2.
            schemaElementFeatureList.Add(new SchemaElementFeature()
            {
                name = name,
                value = value.ToString("0.####", System.Globalization.CultureInfo.InvariantCulture)
            });
        }

        /// <summary>
        /// Returns the first feature with exactly this name, so with duplicates the earliest wins;
        /// an absent key gives an empty string.
        /// </summary>
        public string GetValue(string key)
        {
            foreach (var feature in schemaElementFeatureList)
            {
                if (feature.name == key)
                    return feature.value;
            }
            return "";
        }

        /// <summary>
        /// Only the first matching feature is tried. Text that Convert.ToInt32 rejects, such as
        /// abc, yields defaultValue even if a later duplicate is numeric, while 12 yields 12. A
        /// missing key also yields defaultValue.
        /// </summary>
        public int GetValueDef(string key, int defaultValue)
        {
            foreach (var feature in schemaElementFeatureList)
            {
                if (feature.name == key)
                {
                    try
                    {
                        return Convert.ToInt32(feature.value);
                    }
                    catch
                    {
                        return defaultValue;
                    }
                }
            }
            return defaultValue;
        }

        /// <summary>
        /// Uses the same first-match rule, parsing with SKColor.Parse; text it cannot parse yields
        /// defaultValue.
        /// </summary>
        public SkiaSharp.SKColor GetValueDef(string key, SkiaSharp.SKColor defaultValue)
        {
            foreach (var feature in schemaElementFeatureList)
            {
                if (feature.name == key)
                {
                    try
                    {
                        return SkiaSharp.SKColor.Parse(feature.value);
                    }
                    catch
                    {
                        return defaultValue;
                    }
                }
            }
            return defaultValue;
        }
    }

    public class SchemaElementFeature
    {
        [JsonProperty("nazwa")]
        public string name { get; set; }
        [JsonProperty("wartosc")]
        public string value { get; set; }
    }

    [XmlRoot(ElementName = "SCHEMAELEMENTTYPES")]
    public class SchemaElementTypes
    {
        [XmlElement("SCHEMAELEMENTTYPE")]
        public List<SchemaElementType> schemaElementTypeList { get; set; }

        public SchemaElementTypes() { }
    }

    /// <summary>
    /// Carries the inherited PARAMETER entries alongside its own SCHEMASQL children.
    /// </summary>
    public class SchemaElementType : BaseParameterList
    {
        [XmlElement("SCHEMASQL")]
        public List<SchemaSql> schemaSqlList { get; set; }

        public SchemaElementType()
            : base()
        { }
    }

    public class SchemaSql : BaseParameterList
    {
        [XmlAttribute("NAME")]
        public string name { get; set; }

        public SchemaSql()
            : base()
        { }
    }

    [XmlRoot(ElementName = "SCHEMATYPE")]
    public class SchemaType : BaseParameterList
    {
        [XmlElement("SCHEMAREPORT")]
        public List<SchemaReport> schemaReportList { get; set; }

        public SchemaType()
            : base()
        { }
    }

    /// <summary>
    /// Not derived from BaseParameterList, so its PARAMETER list has no lookup helpers.
    /// </summary>
    public class SchemaReport
    {
        [XmlElement("PARAMETER")]
        public List<SchemaParameter> parameterList { get; set; }

        public SchemaReport()
        { }
    }

    public class BaseParameterList
    {
        [XmlElement("PARAMETER")]
        public List<SchemaParameter> parameterList { get; set; }

        /// <summary>
        /// Compares lower-cased names, so COLOR matches color. Returns the VALUE attribute of the
        /// first match, or an empty string when nothing matches.
        /// </summary>
        public string GetParameterValueByName(string name)
        {
            foreach (var par in parameterList)
            {
                if (par.name.ToLower() == name.ToLower())
                    return par.value;
            }
            return string.Empty;
        }

        /// <summary>
        /// Same lookup as GetParameterValueByName, but returns the element's inner text instead of
        /// its VALUE attribute.
        /// </summary>
        public string GetParameterTextByName(string name)
        {
            foreach (var par in parameterList)
            {
                if (par.name.ToLower() == name.ToLower())
                    return par.text;
            }
            return string.Empty;
        }
    }

    public class SchemaParameter
    {
        [XmlAttribute("NAME")]
        public string name { get; set; }
        [XmlAttribute("VALUE")]
        public string value { get; set; }
        [XmlText]
        public string text { get; set; }

        public SchemaParameter()
        { }
    }

    public class FieldDefs
    {
        public List<FieldDef> fieldDefList { get; set; }

        /// <summary>
        /// Splits on '[' and keeps only tokens with exactly one ';'. Example: [A;Name A][B;Name B]
        /// gives the tokens empty, A;Name A] and B;Name B], producing fields A and B with
        /// descriptions Name A and Name B. A description containing ';' drops that field.
        /// </summary>
        public FieldDefs(string encoded)
        {
            fieldDefList = new List<FieldDef>();
            var tokens = encoded.Split('[');
            foreach (var token in tokens)
            {
                var fieldTokens = token.Split(';');
                if (fieldTokens.Count() == 2)
                {
                    fieldDefList.Add(new FieldDef()
                    {
                        fieldName = fieldTokens[0].Trim().Trim('[').Trim(']'),
                        fieldDescription = fieldTokens[1].Trim().Trim('[').Trim(']'),
                    });
                }
            }
        }
    }

    public class FieldDef
    {
        public string fieldName { get; set; }
        public string fieldDescription { get; set; }

        public FieldDef()
        { }
    }
}
