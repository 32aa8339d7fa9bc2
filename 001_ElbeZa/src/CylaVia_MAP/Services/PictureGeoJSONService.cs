/*
 * Fetches the picture groups that lie inside a bounding box from the REST service and returns them
 * as a GeoJSON FeatureCollection. Each group becomes one Point feature placed at the group's
 * center, and the group's pictures are carried in its properties. A non-OK response is raised as
 * an HttpResponseException that carries the response body and status.
 */
using CylaVia_MAP.Entities;
using CylaVia_MAP.Helpers;
using ElbeZa.Entities;
using Newtonsoft.Json;
using System.Net;
using System.Net.NetworkInformation;
using GraphicElement = ElbeZa.Entities.GraphicElement;

namespace CylaVia_MAP.Services
{
    public class PictureGeoJSONService : IPictureGeoJSONService
    {
        private readonly IConfigurationService _configurationService;
        private readonly IUtilsService _utilsService;

        public PictureGeoJSONService(IConfigurationService configurationService, IUtilsService utilsService)
        {
            _configurationService = configurationService;
            _utilsService = utilsService;
        }

        public GeoJSON GetPictureGroupsGeoJSON(string geographicBBox, string authorization)
        {
            // The bounding box string is appended to the query as given, without encoding.
            var restUrl = _configurationService.GetRestUrl() + "picture?bbox=" + geographicBBox;
            return ReadHttpJsonData(restUrl, authorization);
        }

        private GeoJSON ReadHttpJsonData(string url, string authorization)
        {
            var data = _utilsService.ReadHttpJsonData(url, authorization, out HttpStatusCode statusCode);
            if (statusCode == HttpStatusCode.OK)
            {
                var pictureGroupList = JsonConvert.DeserializeObject<List<PictureGroup>>(data);
                return PrepareResultGeoJSON(pictureGroupList);
            }
            else
            {
                // The body returned with an error status, or the error message produced by
                // UtilsService, becomes the exception text.
                throw new HttpResponseException(data, statusCode);
            }
        }

        /// <summary>
        /// All three count fields equal the number of groups. The CRS is labelled EPSG:3857, and
        /// the timestamp uses local time to ten-thousandths of a second.
        /// </summary>
        private GeoJSON PrepareResultGeoJSON(List<PictureGroup> pictureGroups)
        {
            var geoJSON = new GeoJSON();
            geoJSON.type = "FeatureCollection";
            geoJSON.totalFeatures = pictureGroups.Count;
            geoJSON.numberMatched = pictureGroups.Count;
            geoJSON.numberReturned = pictureGroups.Count;
            geoJSON.timeStamp = DateTime.Now.ToString("yyyyMMddHHmmssffff");
            geoJSON.crs = new Crs { type = "name", properties = new CrsProperties { name = "urn:ogc:def:crs:EPSG::3857" } };
            geoJSON.features = new List<Feature>();
            pictureGroups.ForEach(pictureGroup =>
            {
                geoJSON.features.Add(CreateFeature(pictureGroup));
            });
            return geoJSON;
        }

        /// <summary>
        /// The feature id is the group id. The only geometry is a single-point array holding the
        /// group's Center.
        /// </summary>
        private Feature CreateFeature(PictureGroup pictureGroup)
        {
            var geometry = new Geometry("Point", new[] { pictureGroup.Center });
            if (geometry == null)
            {
                return null;
            }
            var feature = new PictureGroupFeature
            {
                type = "Feature",
                id = pictureGroup.Id,
                geometry = geometry,
                pictureGroupProperties = new PictureGroupProperties
                {
                    Pictures = pictureGroup.Pictures
                }
            };
            return feature;
        }
    }
}
