/*
 * Exposes passport features as GeoJSON under a per-type route, with two reads and two writes that
 * return the injected service's GeoJSON as JSON. Every action forwards the caller's Authorization
 * header. Reads accept only EPSG:3857 and answer 501 for any other SRSNAME, and the area read also
 * converts the Web Mercator bbox to a geographic string first. Writes take their geometry from the
 * request body and are awaited asynchronously.
 */
using CylaVia_MAP.Helpers;
using CylaVia_MAP.Services;
using ElbeZa.Entities;
using ElbeZa.Helpers;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;

namespace CylaVia_MAP.Controllers
{
    [Route("wfs_json/paszporty")]
    public class WFSGeoJSONController : Controller
    {
        private readonly IWFSGeoJSONService _wfsGeoJSONService;

        public WFSGeoJSONController(IWFSGeoJSONService wfsGeoJSONService)
        {
            _wfsGeoJSONService = wfsGeoJSONService;
        }

        [HttpGet]
        [Route("{nazwa_typu}")]
        public IActionResult Get(string nazwa_typu, [FromQuery]int? viewId, [FromQuery]string subtype, [FromQuery, BindRequired]string srsname, [FromQuery, BindRequired]string bbox)
        {
            // The comparison ignores case, so "epsg:3857" is accepted too.
            if (!"EPSG:3857".Equals(srsname, StringComparison.OrdinalIgnoreCase))
            {
                throw new HttpResponseException("Nieobsługiwany układ współrzędnych: " + srsname, HttpStatusCode.NotImplemented);
            }
            // The service receives the converted geographic bbox, never the raw Web Mercator
            // values; an unparseable bbox gives 400.
            string geographicBBox = MapUtils.WebMercatorBBoxToGeographicBBox(bbox);
            if (string.IsNullOrEmpty(geographicBBox))
            {
                throw new HttpResponseException("Niepoprawny obszar bbox: " + bbox, HttpStatusCode.BadRequest);
            }

            string authorization = this.Request.Headers["Authorization"];

            return Json(_wfsGeoJSONService.GetWFSGeoJSON(nazwa_typu, viewId, subtype, geographicBBox, authorization));
        }

        /// <summary>
        /// Single-feature read: no bbox is needed, only the type, the id and the optional view.
        /// </summary>
        [HttpGet]
        [Route("{nazwa_typu}/{id}")]
        public IActionResult Get(string nazwa_typu, int id, [FromQuery]int? viewId, [FromQuery, BindRequired]string srsname)
        {
            if (!"EPSG:3857".Equals(srsname, StringComparison.OrdinalIgnoreCase))
            {
                throw new HttpResponseException("Nieobsługiwany układ współrzędnych: " + srsname, HttpStatusCode.NotImplemented);
            }

            string authorization = this.Request.Headers["Authorization"];

            return Json(_wfsGeoJSONService.GetWFSGeoJSON(nazwa_typu, id, viewId, authorization));
        }

        /// <summary>
        /// Hands the posted GeometryAttr to AddPassport for the route's type and optional view,
        /// returning the service's GeoJSON.
        /// </summary>
        [HttpPost]
        [Route("{nazwa_typu}")]
        public async Task<IActionResult> PostAsync(string nazwa_typu, [FromQuery]int? viewId, [FromBody, BindRequired] GeometryAttr geometryAttr)
        {
            string authorization = this.Request.Headers["Authorization"];

            return Json(await _wfsGeoJSONService.AddPassport(nazwa_typu, viewId, geometryAttr, authorization));
        }

        /// <summary>
        /// Sends the posted point list to UpdateCoordinates for the feature with this id; writes
        /// make no SRSNAME check, so the points reach the service as received.
        /// </summary>
        [HttpPut]
        [Route("{nazwa_typu}/{id}")]
        public async Task<IActionResult> PutAsync(string nazwa_typu, int id, [FromQuery]int? viewId, [FromBody, BindRequired]List<PointD> coordinates)
        {
            string authorization = this.Request.Headers["Authorization"];

            return Json(await _wfsGeoJSONService.UpdateCoordinates(nazwa_typu, id, viewId, coordinates, authorization));
        }
    }
}
