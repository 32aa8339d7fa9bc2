/*
 * Pairs a passport type with a geometry type code and a bounding box, serialized in that fixed
 * order. When the code is point, line string or polygon, the stored type is a renamed copy;
 * otherwise it is the caller's instance itself.
 */
using Newtonsoft.Json;

namespace ElbeZa.Entities
{
    public class PassportTypeEx
    {
        [JsonProperty("passport_type", Order = 1)]
        public PassportType PassportType { get; set; }

        [JsonProperty("typ_geometrii", Order = 2)]
        public int GeometryType { get; set; }
        
        [JsonProperty("bbox", Order = 3)]
        public Bbox Bbox { get; set; }

        public PassportTypeEx() { }
        
        public PassportTypeEx(PassportType passportType,int geometryType, Bbox bbox)
        {
            string suffix = "";
            switch(geometryType)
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
            // For any other code no copy is made, so later changes to PassportType here also
            // change the caller's object.
            if(suffix != "")
            {
                PassportType = new PassportType(passportType, suffix);
            } else
            {
                PassportType = passportType;
            }

            GeometryType = geometryType;
            Bbox = bbox;
        }
    }
}
