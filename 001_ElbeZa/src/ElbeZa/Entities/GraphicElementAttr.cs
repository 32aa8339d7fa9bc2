using Newtonsoft.Json;
using ElbeZa.Helpers;
using System.Collections.Generic;

namespace ElbeZa.Entities
{
    /// <summary>
    /// Definicja geometrii obiektu vectora
    /// </summary>
    public class GeometryAttr
    {
        /// <summary>
        /// Parameterless constructor kept for JSON deserialization; Type and Coordinates stay null
        /// until set.
        /// </summary>
        public GeometryAttr()
        {
        }

        /// <summary>
        /// Typ zapisu geometrii
        /// </summary>

        [JsonProperty("type")]
        public DBGeometryType Type { get; set; }
        /// <summary>
        /// Koordynaty XY
        /// </summary>

        [JsonProperty("coordinates")]
        public List<PointD> Coordinates { get; set; }
    }

    /// <summary>
    /// Atrybuty obiektu vectora
    /// </summary>
    public class GraphicElementAttr
    {
        /// <summary>
        /// Parameterless constructor kept for JSON deserialization.
        /// </summary>
        public GraphicElementAttr()
        {
        }

        /// <summary>
        /// ID obiektu w systemie
        /// </summary>
        [JsonProperty("id")]
        public int Id{ get; set; }
    }

    /// <summary>
    /// Atrybuty obiektu vectora rozszerzone
    /// </summary>
    public class GraphicElementAttrEx
    {
        /// <summary>
        /// Parameterless constructor kept for JSON deserialization; PassportId stays 0 until set.
        /// </summary>
        public GraphicElementAttrEx()
        {
        }

        /// <summary>
        /// ID obiektu w systemie
        /// </summary>
        [JsonProperty("id")]
        public int Id { get; set; }

        /// <summary>
        /// ID paszportu, do którego należy obiekt
        /// </summary>
        [JsonProperty("id_paszportu")]
        public int PassportId { get; set; }
    }
}
