/*
 * Renders an underlay image for the underlay with the route id. It parses the comma-separated
 * layer ids, checks image size and zoom level, and converts the Web Mercator bbox to both a
 * geographic string and corner points. Everything then goes, with the Authorization header, to the
 * injected service, and the resulting bitmap is returned as PNG.
 */
using CylaVia_MAP.Helpers;
using CylaVia_MAP.Services;
using ElbeZa.Entities;
using ElbeZa.Helpers;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using SkiaSharp;
using System;
using System.IO;
using System.Linq;
using System.Net;

namespace CylaVia_MAP.Controllers
{
    [Route("wms/underlay")]
    public class WMSUnderlayController : Controller
    {
        private readonly IWMSUnderlayService _wmsUnderlayService;

        public WMSUnderlayController(IWMSUnderlayService wmsUnderlayService)
        {
            _wmsUnderlayService = wmsUnderlayService;
        }
        
        [HttpGet]
        [Route("{id}")]
        public IActionResult Get(int id, [FromQuery, BindRequired]string layers, [FromQuery, BindRequired]int width, [FromQuery, BindRequired] int height,
            [FromQuery, BindRequired] int level, [FromQuery, BindRequired] string bbox)
        {
            // Any entry that is not an integer makes the whole parse fail and leaves the array
            // null, so "3,7" gives [3, 7], while "3,x" or an empty value ends in 400 below.
            int[] layerIds = null;
            try
            {
                layerIds = layers.Split(',').Select(int.Parse).ToArray();
            }
            catch (Exception)
            {
            }
            if (layerIds == null || layerIds.Length < 1)
            {
                throw new HttpResponseException("Niepoprawne numery warstw: " + layers, HttpStatusCode.BadRequest);
            }

            // Maksymalnie obslugujemy 5000 x 5000 px
            if (width < 1 || width > 5000 || height < 1 || height > 5000)
            {
                throw new HttpResponseException($"Niepoprawny rozmiar obrazka: { width } x { height }", HttpStatusCode.BadRequest);
            }

            // Level must be at least 1; no upper bound is enforced here.
            if (level < 1)
            {
                throw new HttpResponseException($"Niepoprawny zoomLevel: { level }", HttpStatusCode.BadRequest);
            }

            // This overload also returns the corners, so the service gets the same area in two
            // forms.
            string geographicBBox = MapUtils.WebMercatorBBoxToGeographicBBox(bbox, out PointD leftTop, out PointD rightBottom);
            if (string.IsNullOrEmpty(geographicBBox))
            {
                throw new HttpResponseException("Niepoprawny obszar bbox: " + bbox, HttpStatusCode.BadRequest);
            }

            string authorization = this.Request.Headers["Authorization"];

            using SKBitmap result = _wmsUnderlayService.GetWmsUnderlay(id, layerIds, width, height, level, geographicBBox, leftTop, rightBottom, authorization);

            using SKImage image = SKImage.FromBitmap(result);
            // As in the WMS controller, the stream owns the encoded PNG data and outlives the
            // disposed image and bitmap.
            var stream = image.Encode(SKEncodedImageFormat.Png, 100).AsStream(true);
            return File(stream, "image/png");
        }
    }
}
