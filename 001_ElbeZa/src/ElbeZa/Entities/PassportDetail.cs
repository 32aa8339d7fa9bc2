/*
 * Maps one JSON record with Polish keys onto flat settable properties. Each record is a named
 * value with its value and category ids, column and dictionary type, owning passport feature and
 * passport, and three permission flags.
 */
using Newtonsoft.Json;
using System;

namespace ElbeZa.Entities
{
    public class PassportDetail
    {
        [JsonProperty("nazwa")]
        public string name { get; set; }

        [JsonProperty("wartosc")]
        public string value { get; set; }

        [JsonProperty("id_wartosci")]
        public Int32 valueId { get; set; }

        [JsonProperty("id_kategorii")]
        public Int32 categoryId { get; set; }

        [JsonProperty("nazwa_kategorii")]
        public string categoryName { get; set; }

        [JsonProperty("typ_kolumny")]
        public string columnType { get; set; }

        /// <summary>
        /// Nullable, so a record without a dictionary type reads as null rather than 0.
        /// </summary>
        [JsonProperty("typ_slownika")]
        public Int32? columnDictType { get; set; }

        [JsonProperty("id_cechy_paszportu")]
        public Int32 vgcId { get; set; }

        /// <summary>
        /// Nullable like columnDictType; the non-nullable ids are left at 0 when their key is
        /// absent.
        /// </summary>
        [JsonProperty("id_paszportu")]
        public Int32? passportId { get; set; }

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
