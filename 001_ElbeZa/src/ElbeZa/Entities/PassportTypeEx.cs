using Newtonsoft.Json;

namespace ElbeZa.Entities
{
    public class PassportTypeEx
    {
        /// <summary>
        /// Order fixes the key sequence in output: type, then geometry, then bbox.
        /// </summary>
        [JsonProperty("passport_type", Order = 1)]
        public PassportType PassportType { get; set; }

        [JsonProperty("typ_geometrii", Order = 2)]
        public int GeometryType { get; set; }
        
        [JsonProperty("bbox", Order = 3)]
        public Bbox Bbox { get; set; }

        public PassportTypeEx() { }
        
        /// <summary>
        /// Geometry 1, 2 or 3 yields a suffixed copy of the type; for example, 2 gives Name +
        /// "_LINESTRING". Any other value keeps the passed instance itself, uncopied.
        /// </summary>
        public PassportTypeEx(PassportType passportType,int geometryType, Bbox bbox)
        {
            string descriptionSuffix = "";
            switch(geometryType)
            {
                case 1:
                    descriptionSuffix = "_POINT";
                    break;
                case 2:
                    descriptionSuffix = "_LINESTRING";
                    break;
                case 3:
                    descriptionSuffix = "_POLYGON";
                    break;
            }
            if(descriptionSuffix != "")
            {
                PassportType = new PassportType(passportType, descriptionSuffix);
            } else
            {
                PassportType = passportType;
            }

            GeometryType = geometryType;
            Bbox = bbox;
        }
    }
}
