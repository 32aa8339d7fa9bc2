/*
 * Serves picture groups as GeoJSON for a map view. The GET handler converts the required Web
 * Mercator bbox to a geographic bbox string and answers 400 when the result is null or empty. It
 * then passes that string and the caller's Authorization header to the injected service and
 * returns the result as JSON.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using ElbeZa.Entities;
using ElbeZa.Helpers;
using System.Net;
using CylaVia_MAP.Helpers;
using CylaVia_MAP.Services;

namespace CylaVia_MAP.Controllers
{
    [Route("wfs_picture")]
    public class PictureGeoJSONController : Controller
    {
        private readonly IPictureGeoJSONService _pictureGeoJSONService;

        public PictureGeoJSONController(IPictureGeoJSONService pictureGeoJSONService)
        {
            _pictureGeoJSONService = pictureGeoJSONService;
        }

        [HttpGet]
        public IActionResult Get([FromQuery, BindRequired] string bbox)
        {
            string geographicBBox = MapUtils.WebMercatorBBoxToGeographicBBox(bbox);
            if (string.IsNullOrEmpty(geographicBBox))
            {
                throw new HttpResponseException("Niepoprawny obszar bbox: " + bbox, HttpStatusCode.BadRequest);
            }

            // An absent header converts to null and is passed on as such.
            string authorization = this.Request.Headers["Authorization"];

            return Json(_pictureGeoJSONService.GetPictureGroupsGeoJSON(geographicBBox, authorization));
        }
    }
}
