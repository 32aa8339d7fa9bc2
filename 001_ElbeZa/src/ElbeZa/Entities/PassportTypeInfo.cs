/*
 * Holds a passport type's geometry type and bounding box as public fields; only typ_geometrii and
 * bbox reach JSON, because Id is ignored.
 */
namespace ElbeZa.Entities
{
    public class PassportTypeInfo
    {
        [Newtonsoft.Json.JsonIgnore]
        public int Id;

        [Newtonsoft.Json.JsonProperty("typ_geometrii")]
        public int GeometryType;

        [Newtonsoft.Json.JsonProperty("bbox")]
        public Bbox Bbox;

        public PassportTypeInfo(int id, int geometryType, Bbox bbox)
        {
            Id = id;
            GeometryType = geometryType;
            Bbox = bbox;
        }
    }
}
