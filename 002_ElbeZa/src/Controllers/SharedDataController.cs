/*
 * Serves shared map data over HTTP behind basic authentication: graphic elements per layer,
 * limited to a bounding box and optionally paged, element counts, layer field descriptions, and
 * the paint template, vector symbols and passport types as JSON. The graphic element endpoints
 * first run a licence check for a service name and only then parse the parameters. They then split
 * the comma-separated layers parameter and query the graphic element service for each layer. Any
 * request that gets past a check then depends only on the injected services.
 */
using ElbeZa.Entities;
using ElbeZa.Helpers;
using ElbeZa.Repositories;
using ElbeZa.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Text.Json;
using System.Net;
using System.Collections.Generic;

namespace ElbeZa.Controllers
{
    [Authorize(AuthenticationSchemes = "BasicAuthentication")]
    [Route("shared_data")]
    public class SharedDataController : Controller
    {
        private readonly IGraphicElementService _graphicElementService;
        private readonly IPaintTemplateService _paintTemplateService;
        private readonly IVectorSymbolService _vectorSymbolService;
        private readonly IPassportTypeService _passportTypeService;
        private readonly ILicenceService _licenceService;
        public SharedDataController(
            IGraphicElementService graphicElementService,
            IPaintTemplateService paintTemplateService,
            IVectorSymbolService vectorSymbolService,
            IPassportTypeService passportTypeService,
            ILicenceService licenceService)
        {
            _graphicElementService = graphicElementService;
            _paintTemplateService = paintTemplateService;
            _vectorSymbolService = vectorSymbolService;
            _passportTypeService = passportTypeService;
            _licenceService = licenceService;
        }

        [HttpGet]
        [Route("{service}/graphic_elements")]
        public IActionResult GetGraphicElements([FromQuery] string layers, [FromQuery] string? bbox, [FromQuery] int? startindex, [FromQuery] int? count, string service)
        {
            // The licence is checked for the route's service segment before bbox or layers are
            // parsed.
            _licenceService.CheckServiceLicence(service);
            PointD leftTop, rightBottom;
            // A bbox that does not parse is allowed only when both startindex and count are
            // present. In that case a fixed rectangle is used, with its left-top corner at (-10,
            // 58) and its right-bottom corner at (34, 36). Without both paging values the request
            // fails with 400.
            if (!ConversionUtils.BboxStringToRect(bbox, out leftTop, out rightBottom))
            {
                if (startindex.HasValue && count.HasValue)//żądanie pierwsze dla QGIS
                {//QGIS zgłsza wyjątek, jeżeli linitatio jest malutki a wody nie można zwrócić większej ilości !!!
                    leftTop = new PointD(-10, 58);
                    rightBottom = new PointD(34, 36);
                }
                else //osobne żądania(bez startindex i count) dla każdej warstwy
                    throw new HttpResponseException("Niepoprawny obszar bbox: " + bbox, HttpStatusCode.BadRequest);
            }
            // A null layers value becomes an empty array and is rejected. An empty string splits
            // into one empty name, so it passes the check. For example, "a,b" produces two
            // queries.
            string[] layerNames = layers?.Split(',') ?? new string[0];
            if (layerNames.Count() == 0)
                throw new HttpResponseException("Brak parametru LAYERS", HttpStatusCode.BadRequest);
            List<Passport> passports = new();
            // Layers are queried in the order given, and their results are appended one after
            // another. Every query sorts by ELEMENT_ID with an empty sort type and receives the
            // same startindex and count.
            layerNames.ToList().ForEach(layerName =>
            {
                // A new totalCount is created for each layer, and its value is dropped after the
                // call.
                int? totalCount = null;
                var res = _graphicElementService.GetPassportsWfs(layerName, leftTop, rightBottom, "ELEMENT_ID", "", startindex, count, ref totalCount);
                passports.AddRange(res);
            });
            return Json(passports);
        }

        [HttpGet]
        [Route("wfs/graphic_elements/count")]
        public int GetGraphicElements([FromQuery] string layers)
        {
            // This endpoint always checks the licence for "wfs".
            _licenceService.CheckServiceLicence("wfs");
            int result = 0;
            // A null layers value is rejected here in the same way as on the list endpoint.
            string[] layerNames = layers?.Split(',') ?? new string[0];
            if (layerNames.Count() == 0)
                throw new HttpResponseException("Brak parametru LAYERS", HttpStatusCode.BadRequest);
            List<Passport> passports = new();
            // The count is the sum of the per-layer counts. For example, if layers "a,b" return 3
            // and 5, the response is 8.
            layerNames.ToList().ForEach(layerName =>
            {
                int count = _graphicElementService.GetPassportCount(layerName);
                result += count;
            });
            return result;
        }

        [HttpGet]
        [Route("{service}/graphic_elements/describe")]
        public List<Detail> GetGraphicElementsDescribe([FromQuery] string layers)
        {
            // This endpoint checks the licence for "wfs" whatever value the service segment of the
            // route has.
            _licenceService.CheckServiceLicence("wfs");
            string[] layerNames = layers?.Split(',') ?? new string[0];
            if (layerNames.Count() == 0)
                throw new HttpResponseException("Brak parametru LAYERS", HttpStatusCode.BadRequest);
            // All layer names go to the service in one call, not once per layer.
            return _graphicElementService.GetPassportsWfsDescribe(layerNames);
        }

        [HttpGet]
        [Route("paint_template")]
        public IActionResult GetPaintTemplate()
        {
            // This endpoint and the two after it have no licence check. Each one serializes its
            // service result directly.
            return Json(_paintTemplateService.GetPaintTemplate());
        }

        [HttpGet]
        [Route("vector_symbols")]
        public IActionResult GetVectorSymbols()
        {
            return Json(_vectorSymbolService.getVectorSymbols());
        }

        [HttpGet]
        [Route("passport_types")]
        public IActionResult GetPassportTypes()
        {
            return Json(_passportTypeService.GetPassportTypesEx());
        }

    }
}
