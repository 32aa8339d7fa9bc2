/*
 * GeoJSON geometry that stores longitude/latitude points, but whose serialized "coordinates"
 * member is computed in Web Mercator on each read and shaped by the geometry type.
 */
using ElbeZa.Entities;
using ElbeZa.Helpers;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace CylaVia_MAP.Entities
{
    public class Geometry
    {
        [JsonProperty("type", Order = 1)]
        public string type { get; set; }

        /// <summary>
        /// Raw lon/lat points, never written to JSON directly.
        /// </summary>
        [JsonIgnore]
        public List<PointD> coordinates { get; set; }

        [JsonProperty("geometries", Order = 2)]
        public List<Geometry> geometries { get; set; }

        [JsonProperty("coordinates", Order = 3)]
        public object webMercatorCoordinates
        {
            get
            {
                if (coordinates == null)
                {
                    return null;
                }
                else
                {
                    return GetWebMercatorCoordinates();
                }
            }
        }

        /// <summary>
        /// Copies the given points into a new list and leaves geometries null.
        /// </summary>
        public Geometry(string type, PointD[] pts)
        {
            this.type = type;
            this.coordinates = new List<PointD>(pts);
            this.geometries = null;
        }

        private object GetWebMercatorCoordinates()
        {
            var mercatorCoordinates = coordinates.Select(coord =>
            {
                return ConversionUtils.LonLatToWebMercator(coord.X, coord.Y).ToArray();
            });

            // Type matching ignores case. Polygons are wrapped in one outer list, giving a single
            // ring. A point returns only the first converted pair, or null when there are none.
            // Other types, such as a line, return the flat list of pairs.
            if (type.ToLower() == "polygon")
            {
                List<IEnumerable<double[]>> result = new List<IEnumerable<double[]>>();
                result.Add(mercatorCoordinates);
                return result;
            } 
            else if(type.ToLower() == "point")
            {
                if (mercatorCoordinates.Count() > 0)
                {
                    return mercatorCoordinates.ToList()[0];
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return mercatorCoordinates;
            }
        }
    }
}
