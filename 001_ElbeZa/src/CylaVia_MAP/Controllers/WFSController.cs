/*
 * Handles the WFS endpoint behind basic authentication, dispatching on the case-insensitive
 * REQUEST value to GetCapabilities, GetFeature or DescribeFeatureType on the injected WFS service.
 * Each branch gets an XML string from the service and returns it as UTF-8 text/xml, and any other
 * REQUEST value gets a 400. For GetFeature the action first resolves the type names, result type,
 * coordinate system and bounding rectangle, and then calls the service. A "hits" result type skips
 * the coordinate and rectangle checks entirely.
 */
using CylaVia_MAP.Helpers;
using CylaVia_MAP.Services;
using ElbeZa.Entities;
using ElbeZa.Helpers;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using System;
using System.IO;
using System.Net;
using System.Text;

namespace CylaVia_MAP.Controllers
{
    [Authorize(AuthenticationSchemes = "BasicAuthentication")]
    [Route("wfs")]
    public class WFSController : Controller
    {
        private readonly IWFSService _wfsService;
        private readonly IUtilsService _utilsService;

        public WFSController(IWFSService wfsService, IUtilsService utilsService)
        {
            _wfsService = wfsService;
            _utilsService = utilsService;
        }

        [HttpGet]
        public IActionResult Get([FromQuery]string version, [FromQuery, BindRequired]string request, [FromQuery]string typename, 
            [FromQuery]string typenames, [FromQuery]int? startindex, [FromQuery]int? count, [FromQuery]string srsname, [FromQuery]string resulttype, 
            [FromQuery]string bbox, [FromQuery]string filter)
        {
            if (string.IsNullOrEmpty(version))
            {
                version = "2.0.0";
            }

            if (string.IsNullOrEmpty(request))
            {
                request = "getcapabilities";
            }

            // TYPENAME, when present, overrides TYPENAMES, so a client sending both gets the
            // singular value.
            if (!string.IsNullOrEmpty(typename))
            {
                typenames = typename;
            }

            // Normalising null to empty lets resulttype.ToLower() below run without a null check.
            if (resulttype == null)
            {
                resulttype = "";
            }

            if (request.ToLower() == "getcapabilities")
            {
                string wfs = _wfsService.PrepareGetCapabilities(this.Request);

                var stream = new MemoryStream(Encoding.UTF8.GetBytes(wfs));
                stream.Seek(0, SeekOrigin.Begin);
                return File(stream, "text/xml");
            }
            else if (request.ToLower() == "getfeature")
            {
                if (String.IsNullOrEmpty(typenames))
                {
                    throw new HttpResponseException("Brak parametru TYPENAMES", HttpStatusCode.BadRequest);
                }

                string wfs = "";

                // Any result type other than "hits", including the empty default, produces the
                // full feature response.
                if (resulttype.ToLower() != "hits")
                {
                    if (string.IsNullOrEmpty(srsname))
                    {
                        srsname = "EPSG:4326";
                    }

                    // SRSNAME is reduced to an EPSG code that must be in the supported list; the
                    // EPSG:4326 default is checked like any other value.
                    string epsg = MapUtils.SrsToEpsg(srsname);
                    if (!MapUtils.GetEPSGList().Contains(epsg))
                    {
                        throw new HttpResponseException("Niepoprawna wartość parametru SRSNAME: " + srsname, HttpStatusCode.BadRequest);
                    }

                    PointD leftTop, rightBottom;
                    // The rectangle comes from the first source that parses: BBOX, then FILTER,
                    // then, only when COUNT is positive, a paging-only query with default corner
                    // points and STARTINDEX defaulting to 0. Example: COUNT=10 with no usable BBOX
                    // or FILTER gives startindex 0 and default corners, while a missing or zero
                    // COUNT gives 400.
                    if (!ConversionUtils.BboxStringToRect(bbox, out leftTop, out rightBottom, epsg))
                    {
                        if (!ConversionUtils.FilterStringToRect(filter, epsg, out leftTop, out rightBottom))
                        {
                            if (count != null && count > 0)
                            {
                                if (startindex == null)
                                {
                                    startindex = 0;
                                }
                                leftTop = new PointD();
                                rightBottom = new PointD();
                            }
                            else
                            {
                                throw new HttpResponseException("Niepoprawny obszar bbox: " + bbox, HttpStatusCode.BadRequest);
                            }
                        }
                    }

                    wfs = _wfsService.CreateWfs(typenames, epsg, leftTop, rightBottom, startindex, count, this.Request);
                }
                else
                {
                    // Hits requests pass only the type names and the request, so SRSNAME, BBOX,
                    // FILTER and paging values are not used.
                    wfs = _wfsService.CreateWfsHits(typenames, this.Request);
                }

                // The stream is handed to the File result, which writes and then disposes it after
                // the action returns.
                var stream = new MemoryStream(Encoding.UTF8.GetBytes(wfs));
                stream.Seek(0, SeekOrigin.Begin);
                return File(stream, "text/xml");
            }
            else if (request.ToLower() == "describefeaturetype")
            {
                string wfs = _wfsService.PrepareDescribeFeatureType(typenames, this.Request.Headers["Authorization"]);

                var stream = new MemoryStream(Encoding.UTF8.GetBytes(wfs));
                stream.Seek(0, SeekOrigin.Begin);
                return File(stream, "text/xml");
            }

            throw new HttpResponseException("Niepoprawna wartość parametru REQUEST: " + request, HttpStatusCode.BadRequest);
        }
    }
}
