/*
 * Serves WMS behind basic authentication. GetCapabilities returns the service's XML. GetMap
 * validates layers, image size, CRS and bbox, then renders a bitmap through the injected WMS
 * service and returns it as PNG. Any other REQUEST value gets a 400, and each validation failure
 * stops the request before rendering starts.
 */
using CylaVia_MAP.Helpers;
using CylaVia_MAP.Services;
using ElbeZa.Entities;
using ElbeZa.Helpers;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using SkiaSharp;
using System.IO;
using System.Net;
using System.Text;

namespace CylaVia_MAP.Controllers
{
    [Authorize(AuthenticationSchemes = "BasicAuthentication")]
    [Route("wms")]
    public class WMSController : Controller
    {
        private readonly IWMSService _wmsService;
        private readonly IUtilsService _utilsService;

        public WMSController(IWMSService wmsService, IUtilsService utilsService)
        {
            _wmsService = wmsService;
            _utilsService = utilsService;
        }

        [HttpGet]
        public IActionResult Get([FromQuery]string version, [FromQuery, BindRequired]string request, [FromQuery]string layers, 
            [FromQuery]int width, [FromQuery] int height, [FromQuery]string crs, [FromQuery]string bbox)
        {
            if (version == "")
            {
                version = "1.3.0";
            }

            // Only a null REQUEST falls back to GetCapabilities; an empty string is not null and
            // gets the 400 below.
            if (request == null)
            {
                request = "getcapabilities";
            }

            if (request.ToLower() == "getcapabilities")
            {
                string wms = _wmsService.PrepareGetCapabilities(this.Request);

                var stream = new MemoryStream(Encoding.UTF8.GetBytes(wms));
                stream.Seek(0, SeekOrigin.Begin);
                return File(stream, "text/xml");
            }
            else if (request.ToLower() != "getmap")
            {
                throw new HttpResponseException("Niepoprawna wartość parametru REQUEST: " + request, HttpStatusCode.BadRequest);
            }

            if (string.IsNullOrEmpty(layers))
            {
                throw new HttpResponseException("Brak parametru LAYERS", HttpStatusCode.BadRequest);
            }

            // Maksymalnie obslugujemy 5000 x 5000 px
            if (width < 1 || width > 5000 || height < 1 || height > 5000)
            {
                throw new HttpResponseException($"Niepoprawny rozmiar obrazka: { width } x { height }", HttpStatusCode.BadRequest);
            }

            // The CRS must appear as given in the supported EPSG list; unlike the WFS controller,
            // no SRS-to-EPSG conversion is applied first.
            if (!MapUtils.GetEPSGList().Contains(crs))
            {
                throw new HttpResponseException("Niepoprawna wartość parametru CRS: " + crs, HttpStatusCode.BadRequest);
            }

            // The bbox, given in the request CRS, is converted to WGS84 corner points; a false
            // return means it could not be parsed or converted.
            if (!_utilsService.BBoxToWgs84BBox(bbox, crs, out PointD leftTop, out PointD rightBottom))
            {
                throw new HttpResponseException("Niepoprawny obszar bbox: " + bbox, HttpStatusCode.BadRequest);
            }

            string authorization = this.Request.Headers["Authorization"];

            using SKBitmap result = _wmsService.GetWms(layers, width, height, leftTop, rightBottom, authorization);

            using SKImage image = SKImage.FromBitmap(result);
            // AsStream(true) lets the returned stream own the encoded data, so it stays readable
            // after the bitmap and image are disposed at the end of the method.
            var pngStream = image.Encode(SKEncodedImageFormat.Png, 100).AsStream(true);
            return File(pngStream, "image/png");
        }
    }
}
