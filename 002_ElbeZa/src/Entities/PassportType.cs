/*
 * Defines passport types and wrappers that pair a type with its geometry code and bounding box.
 * PassportType cannot change after construction: Json.NET builds it through the marked
 * constructor, and a second constructor clones it under a geometry suffix. PassportTypeEx picks
 * that suffix from the geometry code, so one source type can appear as point, line and polygon
 * variants sharing the same Id. Each subtype holds a back reference to its type, which JsonIgnore
 * keeps out of JSON, since the type already lists its subtypes.
 */
using Newtonsoft.Json;

namespace ElbeZa.Entities
{
    public class PassportType
    {
        /// <summary>
        /// There are two constructors and no parameterless one, so this attribute tells Json.NET
        /// which one to call; the get-only properties can be set nowhere else.
        /// </summary>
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
        /// Clones a type for one geometry variant. Name always gains the suffix, but the
        /// descriptions gain text only for the three known suffixes. Example: Name ROAD with
        /// _LINESTRING becomes ROAD_LINESTRING and each description gains _liniowe. Id and flags
        /// are copied unchanged.
        /// </summary>
        public PassportType(PassportType passportType, string suffix)
        {
            string description = "";
            switch (suffix)
            {
                case "_POINT":
                    description = "_punktowe";
                    break;
                case "_LINESTRING":
                    description = "_liniowe";
                    break;
                case "_POLYGON":
                    description = "_obszarowe";
                    break;
            }

            Id = passportType.Id;
            Name = passportType.Name + suffix;
            DescriptionSg = passportType.DescriptionSg + description;
            DescriptionPl = passportType.DescriptionPl + description;
            SchemaTypeId = passportType.SchemaTypeId;
            AllowOpen = passportType.AllowOpen;
            AllowEdit = passportType.AllowEdit;
            AllowAdd = passportType.AllowAdd;
            AllowDelete = passportType.AllowDelete;
            IsLine = passportType.IsLine;
            IsVisible = passportType.IsVisible;
            // The list is new, but the subtype objects are shared with the source, and their
            // PassportType still points at the source type rather than this clone.
            PassportSubtypes = new List<PassportSubtype>();
            PassportSubtypes.AddRange(passportType.PassportSubtypes);
        }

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
        public bool IsVisible { get; }
        [JsonProperty("podtypy")]
        public List<PassportSubtype> PassportSubtypes { get; set; }

        /// <summary>
        /// Creates the subtype with this type as its owner; no check is made for a duplicate
        /// typeId.
        /// </summary>
        public void AddSubtype(int typeId, string name)
        {
            PassportSubtypes.Add(new PassportSubtype(typeId, name, this));
        }

        /// <summary>
        /// Json.NET calls this through the ShouldSerialize naming convention, so the podtypy key is
        /// left out when there are no subtypes.
        /// </summary>
        public bool ShouldSerializePassportSubtypes()
        {
            return PassportSubtypes.Count > 0;
        }
    }

    public class PassportSubtype
    {
        [JsonProperty("id")]
        public int Id { get; set; }
        [JsonProperty("nazwa_typu")]
        public string Name { get; set; }

        [JsonIgnore]
        public PassportType PassportType { get; set; }

        public PassportSubtype(int id, string name, PassportType passportType)
        {
            Id = id;
            Name = name;
            PassportType = passportType;
        }
    }

    /// <summary>
    /// Geometry code and bounding box for a type; Id is kept in memory only and is never written to
    /// JSON.
    /// </summary>
    public class PassportTypeInfo
    {
        [JsonIgnore]
        public int Id;
        [JsonProperty("typ_geometrii")]
        public int GeometryType;
        [JsonProperty("bbox")]
        public Bbox Bbox;

        public PassportTypeInfo(int id, int geometryType, Bbox bbox)
        {
            Id = id;
            GeometryType = geometryType;
            Bbox = bbox;
        }
    }

    /// <summary>
    /// The Order values fix the JSON key order as passport_type, typ_geometrii, bbox; the empty
    /// constructor serves deserialization.
    /// </summary>
    public class PassportTypeEx
    {
        [JsonProperty("passport_type", Order = 1)]
        public PassportType PassportType { get; set; }
        [JsonProperty("typ_geometrii", Order = 2)]
        public int GeometryType { get; set; }
        [JsonProperty("bbox", Order = 3)]
        public Bbox Bbox { get; set; }

        public PassportTypeEx() { }

        /// <summary>
        /// Example: a POINT code yields a copy named Name_POINT. A code matching none of the three
        /// cases keeps the very same PassportType object rather than a copy, so later changes to it
        /// show in both places.
        /// </summary>
        public PassportTypeEx(PassportType passportType, int geometryType, Bbox bbox)
        {
            string suffix = "";
            switch (geometryType)
            {
                case (int)Helpers.DBGeometryType.POINT:
                    suffix = "_POINT";
                    break;
                case (int)Helpers.DBGeometryType.LINESTRING:
                    suffix = "_LINESTRING";
                    break;
                case (int)Helpers.DBGeometryType.POLYGON:
                    suffix = "_POLYGON";
                    break;
            }
            if (suffix != "")
                PassportType = new PassportType(passportType, suffix);
            else
                PassportType = passportType;

            GeometryType = geometryType;
            Bbox = bbox;
        }
    }
}
