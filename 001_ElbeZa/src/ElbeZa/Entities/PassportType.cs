/*
 * Describes a passport type as read from JSON: name, singular and plural descriptions, schema
 * type, permission flags and a list of subtypes. Most properties are get-only and filled by the
 * marked constructor. A second constructor clones a type under a geometry-specific name, and
 * subtypes are added afterwards with AddSubtype.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ElbeZa.Entities
{
    public class PassportType
    {
        [JsonProperty("id")]
        public int Id { get; }

        [JsonProperty("nazwa")]
        public string Name { get; }

        [JsonProperty("opis_lp")]
        public string DescriptionSg { get; }

        [JsonProperty("opis_lm")]
        public string DescriptionPl { get; }

        [JsonProperty("typ_schematu")]
        public int? SchemaTypeId { get; }

        [JsonProperty("allow_open")]
        public bool AllowOpen { get; }

        [JsonProperty("allow_edit")]
        public bool AllowEdit { get; }

        [JsonProperty("allow_add")]
        public bool AllowAdd { get; }

        [JsonProperty("allow_delete")]
        public bool AllowDelete { get; }

        [JsonProperty("element_liniowy")]
        public bool IsLine { get; }

        [JsonProperty("is_visible")]
        public bool IsVisible { get;}

        /// <summary>
        /// Always a fresh, empty list after either constructor, so AddSubtype and
        /// ShouldSerializePassportSubtypes can rely on it being non-null unless it is reassigned.
        /// </summary>
        [JsonProperty("podtypy")]
        public List<PassportSubtype> PassportSubtypes { get; set; }

        [JsonConstructor]
        public PassportType(int id, string name, string descriptionSg, string descriptionPl, int? schemaTypeId,
            bool allowOpen, bool allowEdit, bool allowAdd, bool allowDelete, bool isLine, bool isVisible)
        {
            Id = id;
            Name = name;
            DescriptionSg = descriptionSg;
            DescriptionPl = descriptionPl;
            SchemaTypeId = schemaTypeId;
            AllowOpen = allowOpen;
            AllowEdit = allowEdit;
            AllowAdd = allowAdd;
            AllowDelete = allowDelete;
            IsLine = isLine;
            IsVisible = isVisible;
            PassportSubtypes = new List<PassportSubtype>();
            
        }

        /// <summary>
        /// Copies every field but extends the name with suffix and both descriptions with a
        /// matching word. For example, suffix "_POINT" on name "X" gives "X_POINT", and both
        /// descriptions gain "_punktowe". An unrecognised suffix still goes on the name but adds
        /// nothing to the descriptions, and Id always stays that of the source.
        /// </summary>
        public PassportType(PassportType passportType, string suffix)
        {
            string descriptionSuffix = "";
            switch (suffix)
            {
                case "_POINT":
                    descriptionSuffix = "_punktowe";
                    break;
                case "_LINESTRING":
                    descriptionSuffix = "_liniowe";
                    break;
                case "_POLYGON":
                    descriptionSuffix = "_obszarowe";
                    break;
            }
            Id = passportType.Id;
            Name = passportType.Name + suffix;
            DescriptionSg = passportType.DescriptionSg + descriptionSuffix;
            DescriptionPl = passportType.DescriptionPl + descriptionSuffix;
            SchemaTypeId = passportType.SchemaTypeId;
            AllowOpen = passportType.AllowOpen;
            AllowEdit = passportType.AllowEdit;
            AllowAdd = passportType.AllowAdd;
            AllowDelete = passportType.AllowDelete;
            IsLine = passportType.IsLine;
            IsVisible = passportType.IsVisible;
            PassportSubtypes = new List<PassportSubtype>();
            // The list is new, but its subtype objects are the source's own, each created with the
            // source type as its owner argument.
            PassportSubtypes.AddRange(passportType.PassportSubtypes);
        }

        public void AddSubtype(int typeId, string name)
        {
            PassportSubtypes.Add(new PassportSubtype(typeId, name, this));
        }

        /// <summary>
        /// Newtonsoft.Json calls ShouldSerialize{Property} before writing a property; returning
        /// false leaves "podtypy" out of the output when there are no subtypes.
        /// </summary>
        public bool ShouldSerializePassportSubtypes()
        {
            return PassportSubtypes.Count > 0;
        }
    }
}
