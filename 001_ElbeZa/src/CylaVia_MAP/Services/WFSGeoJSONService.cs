/*
 * Bridges the map client and the REST service for passport graphic elements. It reads them by
 * bounding box or by id, creates them with a POST, and changes their coordinates with a PUT. Every
 * path ends in PrepareResultGeoJSON, which wraps the returned passports in a GeoJSON
 * FeatureCollection with one feature per passport. The features are built from each element's
 * geometry and passport metadata. Failures surface as HttpResponseException with the HTTP status.
 */
using CylaVia_MAP.Entities;
using CylaVia_MAP.Helpers;
using ElbeZa.Entities;
using Newtonsoft.Json;
using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace CylaVia_MAP.Services
{
    public class WFSGeoJSONService : IWFSGeoJSONService
    {
        private readonly IConfigurationService _configurationService;
        private readonly IUtilsService _utilsService;

        public WFSGeoJSONService(IConfigurationService configurationService, IUtilsService utilsService)
        {
            _configurationService = configurationService; 
            _utilsService = utilsService;
        }
        /// <summary>
        /// The bbox already opens the query string, so the optional viewId and subtype parameters
        /// are joined with an ampersand. Subtype is added whenever it is not the empty string,
        /// including when it is null. Example: viewId 5 and subtype "x" give
        /// "...?bbox=B&amp;viewId=5&amp;subtype=x".
        /// </summary>
        public GeoJSON GetWFSGeoJSON(string passportType, int? viewId, string passportSubtype, string geographicBBox, string authorization)
        {
            var viewIdParam = "";
            if (viewId != null)
            {
                viewIdParam = "&viewId=" + viewId;
            }
            if (passportSubtype != "")
            {
                viewIdParam += "&subtype=" + passportSubtype;
            }
            var restUrl = _configurationService.GetRestUrl() + "elementy_graficzne/" + passportType + "?bbox=" + geographicBBox + viewIdParam;
            return ReadHttpJsonData(restUrl, passportType, authorization);
        }

        /// <summary>
        /// Here viewId is the only query parameter, so it starts with a question mark.
        /// </summary>
        public GeoJSON GetWFSGeoJSON(string passportType, int id, int? viewId, string authorization)
        {
            var viewIdParam = "";
            if (viewId != null)
            {
                viewIdParam = "?viewId=" + viewId;
            }
            var restUrl = _configurationService.GetRestUrl() + $"elementy_graficzne/{passportType}/{id}" + viewIdParam;
            return ReadHttpJsonData(restUrl, passportType, authorization);
        }

        /// <summary>
        /// Posts the serialized geometryAttr to create a passport of the given type, then returns
        /// the created passport as a single-feature collection.
        /// </summary>
        public async Task<GeoJSON> AddPassport(string passportType, int? viewId, GeometryAttr geometryAttr, string authorization) {
            var viewIdParam = "";
            if (viewId != null)
            {
                viewIdParam = "?viewId=" + viewId;
            }
            var restUrl = _configurationService.GetRestUrl() + "elementy_graficzne/" + passportType + viewIdParam;

            var content = new StringContent(JsonConvert.SerializeObject(geometryAttr), System.Text.Encoding.UTF8, "application/json");
            using (var handler = new HttpClientHandler())
            {
                using (var httpClient = new HttpClient(handler))
                {
                    if (!String.IsNullOrEmpty(authorization))
                    {
                        httpClient.DefaultRequestHeaders.Add("Authorization", authorization);
                    }
                    using (var response = await httpClient.PostAsync(restUrl, content))
                    {
                        var apiResponse = "";
                        try
                        {
                            // The body is read before the status check so that an error message
                            // can include it. If reading fails, the body stays empty.
                            apiResponse = response.Content.ReadAsStringAsync().Result;
                        }
                        catch
                        {
                        }
                        try
                        {
                            response.EnsureSuccessStatusCode();
                        }
                        catch (Exception ex)
                        {
                            // The error text joins the HTTP error message, the request URL and the
                            // response body on separate lines.
                            throw new HttpResponseException(ElbeZa.Helpers.Utils.ReadFullErrorMessage(ex) + $" {Environment.NewLine} ({restUrl}) {Environment.NewLine} {apiResponse}", response.StatusCode);
                        }

                        var passportList = new List<Passport>();
                        passportList.Add(JsonConvert.DeserializeObject<Passport>(apiResponse));

                        return PrepareResultGeoJSON(passportList, passportType);
                    };
                }
            }
        }


        /// <summary>
        /// Sends the new coordinate list with a PUT and returns the updated passport as a
        /// single-feature collection. Unlike AddPassport, the error text includes only the URL, not
        /// the response body.
        /// </summary>
        public async Task<GeoJSON> UpdateCoordinates(string passportType, int id, int? viewId, List<PointD> coordinates, string authorization)
        {
            var viewIdParam = "";
            if (viewId != null)
            {
                viewIdParam = "?viewId=" + viewId;

            }
            var restUrl = _configurationService.GetRestUrl() + $"elementy_graficzne/{passportType}/{id}{viewIdParam}";

            var content = new StringContent(JsonConvert.SerializeObject(coordinates), System.Text.Encoding.UTF8, "application/json");
            using (var handler = new HttpClientHandler())
            {
                using (var httpClient = new HttpClient(handler))
                {
                    if (!String.IsNullOrEmpty(authorization))
                    {
                        httpClient.DefaultRequestHeaders.Add("Authorization", authorization);
                    }
                    using (var response = await httpClient.PutAsync(restUrl, content))
                    {
                        try
                        {
                            response.EnsureSuccessStatusCode();
                        }
                        catch (Exception ex)
                        {
                            throw new HttpResponseException(ElbeZa.Helpers.Utils.ReadFullErrorMessage(ex) + " (" + restUrl + ")", response.StatusCode);
                        }
                        var apiResponse = response.Content.ReadAsStringAsync().Result;
                        var passportList = new List<Passport>();
                        passportList.Add(JsonConvert.DeserializeObject<Passport>(apiResponse));
                        return PrepareResultGeoJSON(passportList, passportType);
                    };
                }
            }
        }

        /// <summary>
        /// The counts reflect the number of passports, including any whose feature comes out as
        /// null.
        /// </summary>
        private GeoJSON PrepareResultGeoJSON(List<Passport> passports, string passportType)
        {
            var geoJSON = new GeoJSON();
            geoJSON.type = "FeatureCollection";
            geoJSON.totalFeatures = passports.Count;
            geoJSON.numberMatched = passports.Count;
            geoJSON.numberReturned = passports.Count;
            geoJSON.timeStamp = DateTime.Now.ToString("yyyyMMddHHmmssffff");
            geoJSON.crs = new Crs { type="name", properties=new CrsProperties { name= "urn:ogc:def:crs:EPSG::3857" } };
            geoJSON.features = new List<Feature>();
            passports.ForEach(passport =>
            {
                geoJSON.features.Add(CreateFeatureByPaszport(passportType, passport));
            });
            return geoJSON;
        }
        /// <summary>
        /// Returns null when the element has no usable geometry, and that null is still added to
        /// the feature list. The feature id is the graphic element's id, while passportId holds the
        /// passport's own id.
        /// </summary>
        private Feature CreateFeatureByPaszport(string passportType, Passport passport)
        {
            var geometry = MapUtils.CreateGeometryFromGraphicElement(passport.GraphicElement);
            if (geometry == null)
            {
                return null;
            }
            PointD? xy = null;
            // For a vector symbol, the first coordinate is also exposed as xy so the client can
            // place the symbol.
            if (passport.GraphicElement is GraphicVectorSymbol)
            {
                xy = passport.GraphicElement.Coordinates[0];
            }
            var feature = new Feature
            {
                type = "Feature",
                id = passport.GraphicElement.Id,
                geometry = geometry,
                properties = new Properties
                {
                    passportType = passportType,
                    passportId = passport.Id,
                    nr = passport.Nr,
                    name = passport.Name,
                    information = passport.Information,
                    hasChild = passport.HasChild,
                    allowOpen = passport.AllowOpen,
                    allowEdit = passport.AllowEdit,
                    allowDelete = passport.AllowDelete,
                    layerNr = passport.GraphicElement.LayerNr,
                    classId = passport.GraphicElement.GetClassId(),
                    paintSymbol = passport.GraphicElement.GetPaintSymbol(),
                    xy = xy,
                    geometryProperty = MapUtils.GetGeometryProperty(passport.GraphicElement)
                }
            };
            return feature;
        }
        /// <summary>
        /// Expects a JSON array of passports on OK. Any other status throws with the returned text
        /// and status.
        /// </summary>
        private GeoJSON ReadHttpJsonData(string url, string passportType, string authorization)
        {
            var data = _utilsService.ReadHttpJsonData(url, authorization, out HttpStatusCode statusCode);
            if (statusCode == HttpStatusCode.OK)
            {
                var passportList = JsonConvert.DeserializeObject<List<Passport>>(data);
                return PrepareResultGeoJSON(passportList, passportType);
            }
            else
            {
                throw new HttpResponseException(data, statusCode);
            }
        }
    }
}
