/*
 * Builds WFS 2.0 XML responses (capabilities, feature type schemas, feature collections and hit
 * counts) by filling XML templates from the Data folder with string.Format. Feature data comes
 * from a REST backend under GetRestUrl(), read through ReadHttpJsonData with the caller's
 * Authorization header. Each public entry point stores that header in _authorization before the
 * private helpers read it. Backend geometries are in EPSG:4326; they are reprojected to the
 * requested code, axis-swapped where that CRS is northing/easting, and written as GML points, line
 * strings, polygons or multi-geometries for vector symbols. Attribute names pass through
 * NormalizeXmlTagName in both the schema and the feature output, so the two produce the same
 * element names.
 */
using System.Net;
using CylaVia_MAP.Entities;
using CylaVia_MAP.Helpers;
using ElbeZa.Entities;
using ElbeZa.Helpers;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using OSGeo.GDAL;
using SkiaSharp;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace CylaVia_MAP.Services
{
    public class WFSService : IWFSService
    {
        private readonly IConfigurationService _configurationService;
        private readonly IUtilsService _utilsService;
        private readonly IVectorSymbolService _vectorSymbolService;

        /// <summary>
        /// Authorization value of the current call, shared by all helpers. It is only right for a
        /// call because every public method assigns it before any helper reads it, so a new entry
        /// point must do the same.
        /// </summary>
        private string _authorization = "";

        public WFSService(IConfigurationService configurationService, IUtilsService utilsService, IVectorSymbolService vectorSymbolService)
        {
            _configurationService = configurationService;
            _utilsService = utilsService;
            _vectorSymbolService = vectorSymbolService;
        }


        /// <summary>
        /// Template placeholder {0} receives this request's own URL (scheme, host, path base and
        /// path) and {1} the FeatureType list. The header is stored first because FeatureTypeList
        /// passes _authorization to the backend.
        /// </summary>
        public string PrepareGetCapabilities(HttpRequest request)
        {
            _authorization = request.Headers["Authorization"];
            var filePath = Directory.GetCurrentDirectory() + "/Data/WfsGetCapabilities.xml";
            var content = System.IO.File.ReadAllText(filePath);

            content = string.Format(content, $"{request.Scheme}://{request.Host}{request.PathBase}{request.Path}",
                FeatureTypeList());

            return content;
        }


        /// <summary>
        /// Unlike the other entry points, this one takes the authorization value as a parameter
        /// instead of reading it from a request. It must be set before GetDescribeFeatureTypes
        /// runs.
        /// </summary>
        public string PrepareDescribeFeatureType(string typenames, string authorization)
        {
            _authorization = authorization;

            var filePath = Directory.GetCurrentDirectory() + "/Data/DescribeFeatureType.xml";
            var content = System.IO.File.ReadAllText(filePath);

            content = string.Format(content, GetDescribeFeatureTypes(typenames));

            return content;
        }


        /// <summary>
        /// The optional corners arrive in the requested CRS and are sent to the backend in
        /// EPSG:4326. A failed transform or an unparseable EPSG becomes a 400 response, and a
        /// non-OK backend status is rethrown with the backend body as the message. The parsed
        /// epsgCode drives every srsName and every reprojection of the output.
        /// </summary>
        public string CreateWfs(string typenames, string epsg, PointD leftTop, PointD rightBottom, int? startindex, int? count, HttpRequest request)
        {
            _authorization = request.Headers["Authorization"];

            PointD ltCoord = new(), rbCoord = new();
            // Corners are transformed only when both are present. Otherwise ltCoord and rbCoord
            // stay default and empty, and no bbox filter is added below.
            if (!leftTop.IsEmpty && !rightBottom.IsEmpty)
            {
                if (!ConversionUtils.TransformPoint(epsg, "EPSG:4326", leftTop, out ltCoord))
                {
                    throw new  HttpResponseException("Błąd konwersji", HttpStatusCode.BadRequest);
                }
                if (!ConversionUtils.TransformPoint(epsg, "EPSG:4326", rightBottom, out rbCoord))
                {
                    throw new HttpResponseException("Błąd konwersji", HttpStatusCode.BadRequest);
                }
            }

            if (!ConversionUtils.EpsgToEpsgCode(epsg, out var epsgCode))
            {
                throw new HttpResponseException("Niepoprawny EPSG: " + epsg, HttpStatusCode.BadRequest);
            }

            List<Passport> passports = [];

            var bbox = "";
            if (!ltCoord.IsEmpty && !rbCoord.IsEmpty)
            {
                List<PointD> coordinates = [ltCoord, rbCoord];
                // The two transformed corners are joined by CoordinatesToString with ", " as
                // separator and appended as the bbox query parameter.
                bbox = "&bbox=" + coordinates.CoordinatesToString(", ");
            }

            var limit = "";
            // Paging is added only when both values are given; a lone startindex or a lone count
            // is ignored.
            if (startindex.HasValue && count.HasValue)
            {
                limit = $"&STARTINDEX={startindex.Value}&COUNT={count.Value}";
            }

            // Every "ms:" prefix is removed before escaping, so "ms:roads,ms:pipes" is sent as
            // layers=roads%2Cpipes.
            var url = _configurationService.GetRestUrl() + "shared_data/wfs/graphic_elements?layers=" + Uri.EscapeDataString(typenames.Replace("ms:", "")) + bbox + limit;
            var json = _utilsService.ReadHttpJsonData(url, _authorization, out var statusCode);
            if (statusCode == HttpStatusCode.OK)
            {
                var tmpPassports = JsonConvert.DeserializeObject<List<Passport>>(json);
                passports.AddRange(tmpPassports);
            }
            else
            {
                throw new HttpResponseException(json, statusCode);
            }

            // Starts from an inverted box so that the first element's sides replace it through
            // Math.Min/Math.Max. If no passport has a GraphicElement, the box stays inverted, and
            // GetBoundedBy's validity check decides whether an envelope is written. This union
            // uses the raw element boxes, not the symbol-expanded boxes computed per member in
            // CreateGmlGeometry.
            Bbox resultBbox = new(double.MaxValue, double.MinValue, double.MinValue, double.MaxValue);
            passports.ForEach(passport =>
            {
                if (passport.GraphicElement == null) return;
                resultBbox.Left = Math.Min(resultBbox.Left, passport.GraphicElement.GetBbox().Left);
                resultBbox.Top = Math.Max(resultBbox.Top, passport.GraphicElement.GetBbox().Top);
                resultBbox.Right = Math.Max(resultBbox.Right, passport.GraphicElement.GetBbox().Right);
                resultBbox.Bottom = Math.Min(resultBbox.Bottom, passport.GraphicElement.GetBbox().Bottom);
            });

            var filePath = Directory.GetCurrentDirectory() + "/Data/FeatureCollection.xml";
            var content = System.IO.File.ReadAllText(filePath);

            // Template arguments, in order: DescribeFeatureType URL with XML-escaped ampersands,
            // timestamp, numberMatched, numberReturned, envelope and members.
            content = string.Format(content,
                $"{request.Scheme}://{request.Host}{request.PathBase}{request.Path}?SERVICE=WFS&amp;VERSION=2.0.0&amp;REQUEST=DescribeFeatureType&amp;TYPENAME={Uri.EscapeDataString(typenames)}&amp;OUTPUTFORMAT=application%2Fgml%2Bxml%3B%20version%3D3.2",
                DateTime.Now.ToString("yyyy-MM-dd'T'HH:mm:ss"),
                "unknown",
                passports.Count.ToString(),
                GetBoundedBy(epsgCode, resultBbox, "wfs"),
                GetMembers(passports, epsgCode));

            return content;
        }


        /// <summary>
        /// Uses the same FeatureCollection template as CreateWfs. numberMatched is the backend
        /// count, numberReturned is 0, and the envelope and member slots are empty, so no features
        /// are written.
        /// </summary>
        public string CreateWfsHits(string typenames, HttpRequest request)
        {
            _authorization = request.Headers["Authorization"];

            var numberOfFeatures = 0;
            var url = _configurationService.GetRestUrl() + "shared_data/wfs/graphic_elements/count?layers=" + Uri.EscapeDataString(typenames.Replace("ms:", ""));
            var json = _utilsService.ReadHttpJsonData(url, _authorization, out var statusCode);
            if (statusCode == HttpStatusCode.OK)
            {
                // A body that StringToInt cannot turn into a number gives a count of 0 rather than
                // an error.
                numberOfFeatures = ConversionUtils.StringToInt(json) ?? 0;
            }
            else
            {
                throw new HttpResponseException(json, statusCode);
            }

            var filePath = Directory.GetCurrentDirectory() + "/Data/FeatureCollection.xml";
            var content = System.IO.File.ReadAllText(filePath);

            content = string.Format(content,
                $"{request.Scheme}://{request.Host}{request.PathBase}{request.Path}?SERVICE=WFS&amp;VERSION=2.0.0&amp;REQUEST=DescribeFeatureType&amp;TYPENAME={Uri.EscapeDataString(typenames)}&amp;OUTPUTFORMAT=application%2Fgml%2Bxml%3B%20version%3D3.2",
                DateTime.Now.ToString("yyyy-MM-dd'T'HH:mm:ss"),
                numberOfFeatures, 0, "", "");

            return content;
        }


        /// <summary>
        /// Emits one FeatureType block per passport type returned for the current authorization.
        /// Each block lists EPSG:4326 as default CRS and every other configured EPSG code as
        /// OtherCRS. Its WGS84BoundingBox is built from the type's Bbox, with (Left, Bottom) as the
        /// lower corner and (Right, Top) as the upper corner.
        /// </summary>
        private string FeatureTypeList()
        {
            var result = new List<string>();
            var typesEx = _utilsService.GetPassportTypeExList(_authorization, true);

            // The CRS list is computed once and reused for every type. Unparseable entries map to
            // 0, and the FindAll then removes them together with 84 and 4326, since 4326 is
            // already the DefaultCRS.
            var epsgCodeList = CylaVia_MAP.Helpers.MapUtils.GetEPSGList().Select(epsg =>
            {
                if (!ConversionUtils.EpsgToEpsgCode(epsg, out var epsgCode))
                {
                    return 0;
                }
                return epsgCode;
            }).ToList().FindAll(epsgCode =>
                !(new List<int> { 0, 84, 4326 }).Contains(epsgCode));


            typesEx.ForEach(passportTypeEx =>
            {
                result.Add("<FeatureType>");
                result.Add($"<Name>ms:{passportTypeEx.PassportType.Name}</Name>");
                result.Add($"<Title>{ConversionUtils.EncodeXml(passportTypeEx.PassportType.DescriptionPl)}</Title>");
                result.Add("<DefaultCRS>urn:ogc:def:crs:EPSG::4326</DefaultCRS>");

                epsgCodeList.ForEach(epsgCode =>
                {
                    result.Add($"<OtherCRS>urn:ogc:def:crs:EPSG::{epsgCode}</OtherCRS>");
                });

                result.Add("<OutputFormats>");
                result.Add("<Format>application/gml+xml; version=3.2</Format>");
                result.Add("<Format>text/xml; subtype=gml/3.2.1</Format>");
                result.Add("<Format>text/xml; subtype=gml/3.1.1</Format>");
                result.Add("<Format>text/xml; subtype=gml/2.1.2</Format>");
                result.Add("</OutputFormats>");
                result.Add("<ows:WGS84BoundingBox dimensions=\"2\">");
                result.Add($"<ows:LowerCorner>{passportTypeEx.Bbox.Left.DoubleToString()} {passportTypeEx.Bbox.Bottom.DoubleToString()}</ows:LowerCorner>");
                result.Add($"<ows:UpperCorner>{passportTypeEx.Bbox.Right.DoubleToString()} {passportTypeEx.Bbox.Top.DoubleToString()}</ows:UpperCorner>");
                result.Add("</ows:WGS84BoundingBox>");
                result.Add("</FeatureType>");
            });

            return string.Join(Environment.NewLine, result);
        }


        /// <summary>
        /// Wraps each passport in wfs:member and an element named ms:{Typ}. CreateGmlGeometry
        /// returns an empty string for a passport without a GraphicElement, so such a passport
        /// still yields a member with an empty body.
        /// </summary>
        private string GetMembers(List<Passport> passports, int epsgCode)
        {
            var result = new List<string>();

            passports.ForEach(passport =>
            {
                result.Add("<wfs:member>");
                result.Add("<ms:" + passport.Typ + ">");
                result.Add(CreateGmlGeometry(passport, epsgCode, _authorization));
                result.Add("</ms:" + passport.Typ + ">");
                result.Add("</wfs:member>");
            });

            return string.Join(Environment.NewLine, result);
        }


        /// <summary>
        /// Filters the types by the requested names when typenames is non-empty; otherwise it
        /// describes all types. It then fetches the extra attribute definitions from the backend.
        /// Each type becomes an element plus a complexType. The msGeometry type follows the
        /// geometry type: POINT gives PointPropertyType, LINESTRING gives MultiCurvePropertyType,
        /// POLYGON gives MultiSurfacePropertyType, and anything else stays GeometryPropertyType.
        /// </summary>
        private string GetDescribeFeatureTypes(string typenames)
        {
            var typesEx = _utilsService.GetPassportTypeExList(_authorization, true);

            if (!string.IsNullOrEmpty(typenames))
            {
                // Names are trimmed and unprefixed here, so "ms:roads, ms:pipes" becomes ["roads",
                // "pipes"]. The backend URL below only removes the prefix and does not trim.
                var layers = typenames.Split(',').Select(typename => typename.Trim().Replace("ms:", ""))
                    .ToList();

                typesEx = typesEx.FindAll(passportTypeEx =>
                    layers.Contains(passportTypeEx.PassportType.Name));
            }

            // typenames may be null at this point; the null check sends an empty layers value
            // instead of throwing.
            var url = _configurationService.GetRestUrl() + "shared_data/wfs/graphic_elements/describe?layers=" + Uri.EscapeDataString(typenames?.Replace("ms:", "") ?? "");
            var json = _utilsService.ReadHttpJsonData(url, _authorization, out var statusCode);
            var details = new List<Detail>();
            if (statusCode == HttpStatusCode.OK)
            {
                details = JsonConvert.DeserializeObject<List<Detail>>(json);
            }
            else
            {
                throw new HttpResponseException(json, statusCode);
            }

            var result = new List<string>();

            typesEx.ForEach(passportTypeEx =>
            {
                var gmlGeometryType = "GeometryPropertyType";

                switch (passportTypeEx.GeometryType)
                {
                    case (int)ElbeZa.Helpers.DBGeometryType.POINT:
                        gmlGeometryType = "PointPropertyType";
                        break;
                    case (int)ElbeZa.Helpers.DBGeometryType.LINESTRING:
                        gmlGeometryType = "MultiCurvePropertyType";
                        break;
                    case (int)ElbeZa.Helpers.DBGeometryType.POLYGON:
                        gmlGeometryType = "MultiSurfacePropertyType";
                        break;
                }

                result.Add($"<element name=\"{passportTypeEx.PassportType.Name}\" type=\"ms:{passportTypeEx.PassportType.Name}Type\" substitutionGroup=\"gml:AbstractFeature\"/>");
                result.Add("<complexType name=\"" + passportTypeEx.PassportType.Name + "Type\">");
                result.Add("<complexContent>");
                result.Add("<extension base=\"gml:AbstractFeatureType\">");
                result.Add("<sequence>");
                result.Add("<element name=\"msGeometry\" type=\"gml:" + gmlGeometryType + "\" minOccurs=\"1\" maxOccurs=\"1\"/>");
                result.Add("<element name=\"Typ_paszportu\" minOccurs=\"0\" type=\"string\"/>");
                result.Add("<element name=\"Numer_paszportu\" minOccurs=\"0\" type=\"string\"/>");
                result.Add("<element name=\"Nazwa_paszportu\" minOccurs=\"0\" type=\"string\"/>");

                // Each detail whose Id equals the type's Id adds an optional string element. Its
                // name goes through the same NormalizeXmlTagName used for feature values, and the
                // original name is kept in the documentation annotation.
                details.FindAll(detail => detail.Id == passportTypeEx.PassportType.Id).ForEach(detail =>
                {
                    result.Add($"<element name=\"{NormalizeXmlTagName(detail.Name)}\" minOccurs=\"0\" type=\"string\">");
                    result.Add($"<annotation><documentation>{ConversionUtils.EncodeXml(detail.Name)}</documentation></annotation>");
                    result.Add("</element>");
                });

                result.Add("</sequence>");
                result.Add("</extension>");
                result.Add("</complexContent>");
                result.Add("</complexType>");
            });

            return string.Join(Environment.NewLine, result);
        }


        /// <summary>
        /// Returns an empty string for a null passport or a passport without a graphic element.
        /// Otherwise it writes the member's boundedBy, the msGeometry, the three fixed passport
        /// fields and one element per detail value. The gml:id is "{Typ}.{Id}", so passport Id 7 of
        /// type X gives "X.7".
        /// </summary>
        private string CreateGmlGeometry(Passport passport, int epsgCode, string authorization)
        {
            if (passport == null)
            {
                return "";
            }

            if (passport.GraphicElement == null)
            {
                return "";
            }

            // Besides the type name written into Typ_paszportu, this yields the graphic type. A
            // LINESTRING graphic type later forces every part of the geometry to be written as a
            // curve.
            var passportType = passport.Typ.ParsePassportTypeName(out var graphicType);
            var gmlInfo = $"gml:id=\"{passport.Typ}.{passport.Id}\" srsName=\"urn:ogc:def:crs:EPSG::{epsgCode}\"";
            var result = new List<string>();
            var bbox = passport.GraphicElement.GetBbox();

            // For a vector symbol with both SymbolId and Scale set and a symbol found, the
            // element's own box is replaced by the union of the symbol's elements as placed on the
            // map. Otherwise the plain element box is used.
            if (passport.GraphicElement is GraphicVectorSymbol symbol)
            {
                var symbolId = symbol.SymbolId;
                var symbolScale = symbol.Scale;
                if (symbolId.HasValue && symbolScale.HasValue)
                {
                    // A missing rotation is treated as 0.
                    float rotation = passport.GraphicElement.PaintProperty.Rotation ?? 0;

                    VectorSymbol vectorSymbol = _vectorSymbolService.GetVectorSymbol(symbolId.Value, authorization);
                    if (vectorSymbol != null)
                    {
                        bbox = new Bbox(double.MaxValue, double.MinValue, double.MinValue, double.MaxValue);
                        vectorSymbol.GraphicElementList.ForEach(graphicElement =>
                        {
                            // Places each symbol element at the passport's first coordinate with a
                            // zero offset and the given rotation and scale. GetVectorSymbolBbox
                            // then reads the placed box, so at least one coordinate is required
                            // here.
                            graphicElement.UpdateVectorSymbolCoordinates(passport.GraphicElement.Coordinates[0], new PointD(0, 0), rotation, symbolScale.Value);
                            bbox.Left = Math.Min(bbox.Left, graphicElement.GetVectorSymbolBbox().Left);
                            bbox.Top = Math.Max(bbox.Top, graphicElement.GetVectorSymbolBbox().Top);
                            bbox.Right = Math.Max(bbox.Right, graphicElement.GetVectorSymbolBbox().Right);
                            bbox.Bottom = Math.Min(bbox.Bottom, graphicElement.GetVectorSymbolBbox().Bottom);
                        });
                    }
                }
            }

            // The box is still in EPSG:4326 here; GetBoundedBy reprojects its corners.
            result.Add(GetBoundedBy(epsgCode, bbox, "gml"));
            result.Add("<ms:msGeometry>");
            result.Add(CreateGmlGeometry(passport.GraphicElement, gmlInfo, epsgCode,
                graphicType == DBGeometryType.LINESTRING, authorization));
            result.Add("</ms:msGeometry>");
            result.Add("<ms:Typ_paszportu>" + passportType + "</ms:Typ_paszportu>");
            result.Add("<ms:Numer_paszportu>" + ConversionUtils.EncodeXml(passport.Nr) + "</ms:Numer_paszportu>");
            result.Add("<ms:Nazwa_paszportu>" + ConversionUtils.EncodeXml(passport.Name) + "</ms:Nazwa_paszportu>");

            var nameValues = new List<System.Collections.Specialized.NameValueCollection>();
            // Details is parsed as JSON and flattened into name/value pairs. Each pair becomes
            // ms:{normalized name} with the XML-encoded value, in the order ExtractValues returns
            // them.
            var jsonToken = JToken.Parse(passport.Details);
            Utils.ExtractValues(jsonToken, ref nameValues);

            foreach (var nameValue in nameValues)
            {
                var elementName = NormalizeXmlTagName(nameValue.Get("name"));
                var elementValue = nameValue.Get("value");

                result.Add($"<ms:{elementName}>{ConversionUtils.EncodeXml(elementValue)}</ms:{elementName}>");
            }

            return string.Join(Environment.NewLine, result);
        }


        /// <summary>
        /// Reprojects the element's coordinates from EPSG:4326 to epsgCode and writes one GML
        /// geometry. A vector symbol becomes a MultiSurface and/or a MultiCurve built by recursing
        /// into its elements. A GraphicSymbol becomes a Point, a polygon-like element becomes a
        /// Polygon, and anything else becomes a LineString.
        /// </summary>
        private string CreateGmlGeometry(GraphicElement graphicElement, string gmlInfo, int epsgCode, bool lineStringsOnly, string authorization)
        {
            var coords = graphicElement.Coordinates;
            // Elements already placed as parts of a vector symbol carry their map position in
            // VectorSymbolCoordinates, and those points take precedence over the element's own
            // coordinates.
            if (graphicElement.VectorSymbolCoordinates is { Count: > 0 })
            {
                coords = graphicElement.VectorSymbolCoordinates;
            }

            // Points whose transform fails are turned into empty points and then dropped. A
            // five-point line with one failed point is therefore written with four points.
            coords = coords.Select(coord =>
            {
                if (ConversionUtils.TransformPoint("EPSG:4326", "EPSG:" + epsgCode, coord, out var result))
                {
                    return result;
                }
                return new PointD(); 
            }).ToList().FindAll(coord => !coord.IsEmpty);

            // An ellipse replaces the reprojected coordinates with its own generated point array,
            // built around the box of those reprojected (or placed) points.
            if (graphicElement is GraphicEllipse ellipse)
            {
                coords = ellipse.EllipseToPointArray(coords.ToArray()).ToList();
            }

            // For a northing/easting CRS each pair is swapped, so a transformed point with
            // X=500000 and Y=5800000 is written as "5800000 500000".
            if (ConversionUtils.EPSGTreatsAsNorthingEasting("EPSG:" + epsgCode))
            {
                coords = coords.Select(coord => new PointD(coord.Y, coord.X)).ToList();
            }

            var result = new List<string>();
            if (graphicElement is GraphicVectorSymbol symbol)
            {
                // For a vector symbol the transformed coords only gate output. The parts are
                // placed from graphicElement.Coordinates[0], which is still in EPSG:4326, and each
                // recursive call reprojects its own placed points.
                if (coords.Count < 1)
                {
                    return "";
                }

                var symbolId = symbol.SymbolId;
                var symbolScale = symbol.Scale;
                float rotation = graphicElement.PaintProperty.Rotation ?? 0;

                VectorSymbol vectorSymbol = null;
                if (symbolId.HasValue)
                {
                    vectorSymbol = _vectorSymbolService.GetVectorSymbol(symbolId.Value, authorization);
                }

                if (vectorSymbol != null)
                {
                    // Elements that IsPolygon accepts go to the MultiSurface and all the rest to
                    // the MultiCurve. With lineStringsOnly set, IsPolygon is always false, so
                    // every part lands in the MultiCurve.
                    var polygons =
                        vectorSymbol.GraphicElementList.FindAll(c => IsPolygon(c, lineStringsOnly));

                    var polylines =
                        vectorSymbol.GraphicElementList.FindAll(r => !polygons.Contains(r));

                    // Part ids are numbered from 1 within each group and carry the same srsName as
                    // the parent.
                    var index = 0;
                    if (polygons.Count > 0)
                    {
                        result.Add($"<gml:MultiSurface {gmlInfo}>");

                        polygons.ForEach(item =>
                        {
                            index += 1;
                            // A missing scale defaults to 1 here, whereas the member box in the
                            // passport overload is only expanded when a scale is present.
                            item.UpdateVectorSymbolCoordinates(graphicElement.Coordinates[0], new PointD(0, 0), rotation, symbolScale ?? 1);

                            result.Add("<gml:surfaceMember>");
                            result.Add(CreateGmlGeometry(item, $"gml:id=\".{index}\" srsName=\"urn:ogc:def:crs:EPSG::{epsgCode}\"", epsgCode, lineStringsOnly, authorization));
                            result.Add("</gml:surfaceMember>");
                        });


                        result.Add("</gml:MultiSurface>");
                    }

                    index = 0;
                    if (polylines.Count > 0)
                    {
                        result.Add($"<gml:MultiCurve {gmlInfo}>");

                        polylines.ForEach(item =>
                        {
                            index += 1;
                            item.UpdateVectorSymbolCoordinates(graphicElement.Coordinates[0], new PointD(0, 0), rotation, symbolScale ?? 1);

                            result.Add("<gml:curveMember>");
                            result.Add(CreateGmlGeometry(item, $"gml:id=\".{index}\" srsName=\"urn:ogc:def:crs:EPSG::{epsgCode}\"", epsgCode, lineStringsOnly, authorization));
                            result.Add("</gml:curveMember>");
                        });


                        result.Add("</gml:MultiCurve>");
                    }
                }
            }
            else if (graphicElement is GraphicSymbol)
            {
                if (coords.Count < 1)
                {
                    return "";
                }

                CreateGmlPoint(result, coords, gmlInfo);
            }
            else if (IsPolygon(graphicElement, lineStringsOnly))
            {
                CreateGmlPolygon(result, coords, gmlInfo);
            }
            else
            {
                CreateGmlPolyline(result, coords, gmlInfo);
            }

            return string.Join(Environment.NewLine, result);
        }


        /// <summary>
        /// Writes only the first coordinate; with no coordinates nothing is added.
        /// </summary>
        private void CreateGmlPoint(List<string> result, List<PointD> coords, string gmlInfo)
        {
            if (coords.Count < 1)
            {
                return;
            }

            result.Add("<gml:Point " + gmlInfo + ">");

            result.Add($"<gml:pos>{coords[0].X.DoubleToString()} {coords[0].Y.DoubleToString()}</gml:pos>");
            result.Add("</gml:Point>");
        }

        /// <summary>
        /// Fewer than three points write nothing, which leaves msGeometry empty. The ring is
        /// written exactly as given, with no closing point appended here.
        /// </summary>
        private void CreateGmlPolygon(List<string> result, List<PointD> coords, string gmlInfo)
        {
            if (coords.Count < 3)
            {
                return;
            }

            result.Add("<gml:Polygon " + gmlInfo + ">");
            result.Add("<gml:exterior>");
            result.Add("<gml:LinearRing>");
            result.Add("<gml:posList srsDimension=\"2\">" + coords.CoordinatesToString(" ") + "</gml:posList>");
            result.Add("</gml:LinearRing>");
            result.Add("</gml:exterior>");
            result.Add("</gml:Polygon>");
        }

        /// <summary>
        /// No points write nothing, a single point falls back to a gml:Point, and two or more
        /// points write a LineString.
        /// </summary>
        private void CreateGmlPolyline(List<string> result, List<PointD> coords, string gmlInfo)
        {
            if (coords.Count < 1)
            {
                return;
            }
            if (coords.Count < 2)
            {
                CreateGmlPoint(result, coords, gmlInfo);
                return;
            }

            result.Add("<gml:LineString " + gmlInfo + ">");
            result.Add("<gml:posList srsDimension=\"2\">" + coords.CoordinatesToString(" ") + "</gml:posList>");
            result.Add("</gml:LineString>");
        }


        /// <summary>
        /// Takes a box in EPSG:4326 and reprojects its lower-left (Left, Bottom) and upper-right
        /// (Right, Top) corners separately. It returns an empty string when the box is invalid or
        /// either transform fails. The prefix is "wfs" for the collection envelope and "gml" for a
        /// member envelope.
        /// </summary>
        private string GetBoundedBy(int epsgCode, Bbox bbox, string prefix)
        {
            if (!bbox.IsMapBboxValid())
            {
                return "";
            }

            if (!ConversionUtils.TransformPoint("EPSG:4326", "EPSG:" + epsgCode, new PointD(bbox.Left, bbox.Bottom), out var lowerLeftCoords))
            {
                return "";
            }

            if (!ConversionUtils.TransformPoint("EPSG:4326", "EPSG:" + epsgCode, new PointD(bbox.Right, bbox.Top), out var upperRightCoords))
            {
                return "";
            }

            List<string> result = [];
            result.Add("<" + prefix + ":boundedBy>");
            result.Add($"<gml:Envelope srsName=\"urn:ogc:def:crs:EPSG::{epsgCode}\">");

            // Corners follow the same axis order as the coordinates, so a northing/easting CRS
            // gets Y before X.
            if (ConversionUtils.EPSGTreatsAsNorthingEasting("EPSG:" + epsgCode))
            {
                result.Add(
                    $"<gml:lowerCorner>{lowerLeftCoords.Y.DoubleToString()} {lowerLeftCoords.X.DoubleToString()}</gml:lowerCorner>");
                result.Add(
                    $"<gml:upperCorner>{upperRightCoords.Y.DoubleToString()} {upperRightCoords.X.DoubleToString()}</gml:upperCorner>");
            }
            else
            {
                result.Add($"<gml:lowerCorner>{lowerLeftCoords.X.DoubleToString()} {lowerLeftCoords.Y.DoubleToString()}</gml:lowerCorner>");
                result.Add($"<gml:upperCorner>{upperRightCoords.X.DoubleToString()} {upperRightCoords.Y.DoubleToString()}</gml:upperCorner>");
            }

            result.Add("</gml:Envelope>");
            result.Add("</" + prefix + ":boundedBy>");

            return string.Join(Environment.NewLine, result);
        }


        /// <summary>
        /// lineStringsOnly overrides everything else. A closed polyline, or an ellipse or arc with
        /// a non-empty FillColor, counts as a surface. Open polylines, unfilled ellipses and arcs,
        /// and all other element types count as curves.
        /// </summary>
        private bool IsPolygon(GraphicElement graphicElement, bool lineStringsOnly)
        {
            if (lineStringsOnly)
            {
                return false;
            }

            if (graphicElement is GraphicPolyline && ((GraphicPolyline)graphicElement).Closed)
            {
                return true;
            }

            if (graphicElement is GraphicEllipse or GraphicArc)
            {
                if (!string.IsNullOrEmpty(graphicElement.PaintProperty.FillColor))
                {
                    return true;
                }
            }

            return false;
        }


        /// <summary>
        /// Turns a free-text attribute name into a tag name. Blank input gives "unnamed". Otherwise
        /// diacritics are stripped by decomposing to FormD and dropping nonspacing marks, and
        /// spaces become underscores.
        /// </summary>
        private string NormalizeXmlTagName(string input)
        {
            if (string.IsNullOrWhiteSpace(input))
            {
                return "unnamed";
            }
                
            var normalized = input.Normalize(NormalizationForm.FormD);
            var sb = new StringBuilder();

            foreach (var c in normalized)
            {
                var category = CharUnicodeInfo.GetUnicodeCategory(c);
                if (category != UnicodeCategory.NonSpacingMark)
                {
                    sb.Append(c);
                }
            }

            normalized = sb.ToString();

            normalized = normalized.Replace(' ', '_');
            // Keeps only ASCII letters, digits, underscore, hyphen and dot. Letters that do not
            // decompose are removed, so "Długość" becomes "Długosc" after the mark step and then
            // "Dugosc". Different names can collapse to the same tag, and nothing here makes them
            // unique.
            normalized = Regex.Replace(normalized, @"[^a-zA-Z0-9_\-\.]", "");

            if (normalized.Length == 0)
            {
                return "unnamed";
            }

            // A leading digit gets the "n_" prefix, so "2 etap" becomes "n_2_etap".
            if (char.IsDigit(normalized[0]))
            {
                normalized = "n_" + normalized; 
            }
            return normalized;
        }
    }
}
