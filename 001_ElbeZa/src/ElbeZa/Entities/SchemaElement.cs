/*
 * Describes one schema element for JSON: its id, optional passport id, passport and element type
 * names, two descriptions, a WKT geometry string and a set of named features. Newtonsoft uses the
 * parameterless constructor when reading JSON. The other constructor builds an element from lists
 * of description lines.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace ElbeZa.Entities
{
    public class SchemaElement
    {
        [JsonProperty("id")]
        public int id { get; set; }

        [JsonProperty("paszport_id")]
        public int? idPaszport { get; set; }

        [JsonProperty("typ_paszportu")]
        public string typPaszportu { get; set; }

        [JsonProperty("typ_elementu")]
        public string typElementu { get; set; }

        [JsonProperty("opis")]
        public string opis { get; set; }

        [JsonProperty("opis_dodatkowy")]
        public string opisDodatkowy { get; set; }

        [JsonProperty("wkt")]
        public string wkt { get; set; }

        [JsonProperty("cechy")]
        public SchemaElementFeatures features { get; set; }

        public SchemaElement() { }
        
        public SchemaElement(int id, int? idPaszport, string typPaszportu, string typElementu, List<string> opis, List<string> opisDodatkowy, string wkt, SchemaElementFeatures schemaElementFeatures)
        {
            this.id = id;
            this.idPaszport = idPaszport;
            this.typPaszportu = typPaszportu;
            this.typElementu = typElementu;
            // Lines are joined with the platform newline, so ["a", "b"] becomes "a\r\nb" on
            // Windows and "a\nb" elsewhere; an empty list gives an empty string.
            this.opis = string.Join(Environment.NewLine, opis);
            this.opisDodatkowy = string.Join(Environment.NewLine, opisDodatkowy);
            this.wkt = wkt;
            this.features = schemaElementFeatures;
        }
    }
}
