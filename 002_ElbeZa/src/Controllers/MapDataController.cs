/*
 * Exposes the map data endpoints behind the BasicAuthentication scheme: graphic elements by type
 * (list by area, one element, add, move), picture groups by area and underlay elements by tile.
 * Each action checks its input first and turns a bad bbox, layer list or geometry into an
 * HttpResponseException with status 400. It then hands the parsed values to one of the three
 * services and returns the result as JSON. The graphic element service raises its own 404 through
 * the same exception type.
 */
using ElbeZa.Entities;
using ElbeZa.Helpers;
using ElbeZa.Repositories;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Net;
using System.Collections.Generic;

namespace ElbeZa.Controllers
{
    /// <summary>
    /// The graphic elements, pictures and underlays that CylaVia_MAP reads and writes. The bbox is
    /// geographic: "minLon,minLat,maxLon,maxLat".
    /// </summary>
    [Authorize(AuthenticationSchemes = "BasicAuthentication")]
    public class MapDataController : Controller
    {
        /// <summary>
        /// These are singletons registered in Program, so every request and controller instance
        /// works with the same three objects.
        /// </summary>
        private readonly IGraphicElementService _graphicElementService;
        private readonly IPictureService _pictureService;
        private readonly IUnderlayService _underlayService;
        public MapDataController(
            IGraphicElementService graphicElementService,
            IPictureService pictureService,
            IUnderlayService underlayService)
        {
            _graphicElementService = graphicElementService;
            _pictureService = pictureService;
            _underlayService = underlayService;
        }

        [HttpGet]
        [Route("elementy_graficzne/{type}")]
        public IActionResult GetPassports(string type, [FromQuery] string bbox, [FromQuery] int? viewId, [FromQuery] string? subtype)
        {
            PointD leftTop, rightBottom;
            if (!ConversionUtils.BboxStringToRect(bbox, out leftTop, out rightBottom))
                throw new HttpResponseException("Niepoprawny obszar bbox: " + bbox, HttpStatusCode.BadRequest);
            // The subtype is optional and no ID_POZIOM filter is passed (null). The service
            // overload sorts by ELEMENT_ID and pages nothing, so the whole area is returned.
            return Json(_graphicElementService.GetPassports(type, leftTop, rightBottom, viewId, subtype, null));
        }

        [HttpGet]
        [Route("elementy_graficzne/{type}/{id}")]
        public IActionResult GetPassport(string type, int id, [FromQuery] int? viewId)
        {
            // CylaVia_MAP reads this answer as a list, so the one passport comes in a list.
            List<Passport> passports = new();
            // Null when no row of the type has that id, when the row falls outside the geometry
            // suffix of the type name, or when its class id has no element class. The answer is
            // then an empty list with status 200.
            Passport? passport = _graphicElementService.GetPassportByElementId(type, id, viewId);
            if (passport != null)
                passports.Add(passport);
            return Json(passports);
        }

        [HttpPost]
        [Route("elementy_graficzne/{type}")]
        public IActionResult AddGraphicElement(string type, [FromQuery] int? viewId, [FromBody] GeometryAttr geometryAttr)
        {
            // A missing or unreadable body binds geometryAttr to null. That case and an empty
            // point list are refused here, before the service builds any geometry.
            if (geometryAttr == null || geometryAttr.Coordinates == null || geometryAttr.Coordinates.Count == 0)
                throw new HttpResponseException("Niepoprawne dane geometrii", HttpStatusCode.BadRequest);
            // Created answers 201, with the relative url of the matching GET route as Location and
            // the reread passport as the body.
            Passport passport = _graphicElementService.AddGraphicElement(type, geometryAttr, viewId, out string url);
            return Created(url, passport);
        }

        [HttpPut]
        [Route("elementy_graficzne/{type}/{id}")]
        public IActionResult UpdateCoordinates(string type, int id, [FromQuery] int? viewId, [FromBody] List<PointD> coordinates)
        {
            // The body is a bare JSON array of points that replaces the whole geometry of the
            // element.
            if (coordinates == null || coordinates.Count == 0)
                throw new HttpResponseException("Brak współrzędnych", HttpStatusCode.BadRequest);
            // The service answers 404 when the id is not an element of this type.
            return Json(_graphicElementService.UpdateCoordinates(type, id, coordinates, viewId));
        }

        [HttpGet]
        [Route("picture")]
        public IActionResult GetPictureGroups([FromQuery] string bbox)
        {
            PointD leftTop, rightBottom;
            if (!ConversionUtils.BboxStringToRect(bbox, out leftTop, out rightBottom))
                throw new HttpResponseException("Niepoprawny obszar bbox: " + bbox, HttpStatusCode.BadRequest);
            return Json(_pictureService.GetPictureGroups(leftTop, rightBottom));
        }

        [HttpGet]
        [Route("podklady/{id}/{zoom}")]
        public IActionResult GetUnderlayElements(int id, int zoom, [FromQuery] string layers, [FromQuery] string bbox)
        {
            int[] layerIds;
            try
            {
                // For example "3,5,12" gives [3, 5, 12]. "3,,5", "3,x" or a missing layers value
                // (Split on null) throw, and the catch turns that into a 400.
                layerIds = layers.Split(',').Select(int.Parse).ToArray();
            }
            catch (Exception)
            {
                throw new HttpResponseException("Niepoprawne numery warstw: " + layers, HttpStatusCode.BadRequest);
            }
            PointD leftTop, rightBottom;
            if (!ConversionUtils.BboxStringToRect(bbox, out leftTop, out rightBottom))
                throw new HttpResponseException("Niepoprawny obszar bbox: " + bbox, HttpStatusCode.BadRequest);
            // CylaVia_MAP reads a list; the service gives null when the layers hold no element.
            return Json(_underlayService.GetUnderlayElements(id, leftTop, rightBottom, zoom, layerIds) ?? new List<SchemaElement>());
        }
    }
}
