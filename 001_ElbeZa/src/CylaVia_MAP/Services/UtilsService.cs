/*
 * Shared helpers for the map services: a blocking JSON GET against the REST service, conversion of
 * a bounding box to WGS84 corners, and the list of passport types. ReadHttpJsonData never throws.
 * Instead it always reports a status code through its out parameter and returns either the body or
 * an error message, so callers branch on that status. The constructor also prepares GDAL for the
 * coordinate work.
 */
using ElbeZa.Entities;
using ElbeZa.Helpers;
using MaxRev.Gdal.Core;
using Newtonsoft.Json;
using OSGeo.GDAL;
using System.Net;
using System.Security.Cryptography.X509Certificates;

namespace CylaVia_MAP.Services
{
    public class UtilsService : IUtilsService
    {
        private readonly IConfigurationService _configurationService;
        public UtilsService(IConfigurationService configurationService)
        {
            _configurationService = configurationService;
            // GDAL setup runs each time a UtilsService is constructed. Turning GDAL_PAM_ENABLED
            // off stops GDAL from writing auxiliary metadata files next to the datasets it
            // touches.
            GdalBase.ConfigureAll();
            Gdal.AllRegister();
            Gdal.SetConfigOption("GDAL_PAM_ENABLED", "NO");
        }

        /// <summary>
        /// Creates a new HttpClient for each call and blocks on the async calls with Result. The
        /// body is returned for any status, including error statuses, together with the actual
        /// status code.
        /// </summary>
        public string ReadHttpJsonData(string url, string authorization, out HttpStatusCode statusCode)
        {
            try
            {
                using (var handler = new HttpClientHandler())
                {
                    using (var httpClient = new HttpClient(handler))
                    {
                        httpClient.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));
                        if (!String.IsNullOrEmpty(authorization))
                        {
                            httpClient.DefaultRequestHeaders.Add("Authorization", authorization);
                        }
                        var response = httpClient.GetAsync(url).Result;
                        statusCode = response.StatusCode;
                        return response.Content.ReadAsStringAsync().Result;
                    };
                }
            }
            catch (Exception ex)
            {
                // Exceptions become a status and a message instead of propagating. An
                // HttpResponseException keeps its own status, and anything else is reported as
                // 500.
                if (ex is HttpResponseException httpResponseException)
                {
                    statusCode = httpResponseException.HttpStatusCode;
                    return Utils.ReadFullErrorMessage(httpResponseException);
                }
                statusCode = HttpStatusCode.InternalServerError;
                return Utils.ReadFullErrorMessage(ex);
            }
        }

        /// <summary>
        /// Parses the bbox in the given EPSG system and transforms both corners to EPSG:4326. It
        /// returns false at the first failing step, in which case the out points may hold parsed
        /// but untransformed values.
        /// </summary>
        public bool BBoxToWgs84BBox(string bbox, string epsg, out PointD leftTop, out PointD rightBottom)
        {
            if (!ConversionUtils.BboxStringToRect(bbox, out leftTop, out rightBottom, epsg))
            {
                return false;
            }
            if (!ConversionUtils.TransformPoint(epsg, "EPSG:4326", leftTop, out leftTop))
            {
                return false;
            }
            if (!ConversionUtils.TransformPoint(epsg, "EPSG:4326", rightBottom, out rightBottom))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns passport types that have a Bbox. When separateByGeometryType is false, only
        /// types whose GeometryType is UNKNOWN are kept. A non-OK response throws
        /// HttpResponseException.
        /// </summary>
        public List<PassportTypeEx> GetPassportTypeExList(string authorization, bool separateByGeometryType)
        {
            var result = new List<PassportTypeEx>();
            var restUrl = _configurationService.GetRestUrl() + "shared_data/passport_types";

            var data = ReadHttpJsonData(restUrl, authorization, out HttpStatusCode statusCode);
            if (statusCode == HttpStatusCode.OK)
            {
                result = JsonConvert.DeserializeObject<List<PassportTypeEx>>(data);

                result = result.FindAll(passportTypeEx => passportTypeEx.Bbox != null);

                if (!separateByGeometryType)
                    result = result.FindAll(passportTypeEx => passportTypeEx.GeometryType == (int)DBGeometryType.UNKNOWN);//tylko pasporty z elementow

                return result;
            }
            else
            {
                throw new HttpResponseException(data, statusCode);
            }
        }
    }
}
