/*
 * Holds one attribute value of a passport for JSON exchange: its name and value, category, column
 * type, optional dictionary type, owning passport, and the edit, select and add permissions. The
 * nullable ints may arrive as JSON null, while a null for one of the non-nullable ints makes
 * Json.NET fail deserialization.
 */
using Newtonsoft.Json;

namespace ElbeZa.Entities
{
    public class PassportDetail
    {
        [JsonProperty("nazwa")]
        public string name { get; set; }
        [JsonProperty("wartosc")]
        public string value { get; set; }
        [JsonProperty("id_wartosci")]
        public int valueId { get; set; }
        [JsonProperty("id_kategorii")]
        public int categoryId { get; set; }
        [JsonProperty("nazwa_kategorii")]
        public string categoryName { get; set; }
        [JsonProperty("typ_kolumny")]
        public string columnType { get; set; }
        [JsonProperty("typ_slownika")]
        public int? columnDictType { get; set; }
        [JsonProperty("id_cechy_paszportu")]
        public int vgcId { get; set; }
        [JsonProperty("id_paszportu")]
        public int? passportId { get; set; }
        [JsonProperty("typ_paszportu")]
        public string passportType { get; set; }
        [JsonProperty("allow_edit")]
        public bool allowEdit { get; set; }
        [JsonProperty("allow_select")]
        public bool allowSelect { get; set; }
        [JsonProperty("allow_add")]
        public bool allowAdd { get; set; }
    }
}
