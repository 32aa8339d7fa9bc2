/*
 * Serves WMS requests by rendering map elements fetched from the REST backend onto a transparent
 * SkiaSharp bitmap, and builds the GetCapabilities XML. GetWms fetches the elements for the
 * requested layers and box. CreateBitmap then derives a map scale and passes each element, with
 * its template paint, to DrawGraphicElement, which culls, projects and draws it and recurses into
 * the parts of vector symbols. The authorization string is stored in an instance field by GetWms
 * and PrepareGetCapabilities and read by the later steps, so those entry points must run first on
 * the same instance.
 */
using CylaVia_MAP.Entities;
using CylaVia_MAP.Helpers;
using ElbeZa.Entities;
using ElbeZa.Helpers;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Net;

namespace CylaVia_MAP.Services
{
    public class WMSService : IWMSService
    {
        private readonly IConfigurationService _configurationService;
        private readonly IUtilsService _utilsService;
        private readonly IVectorSymbolService _vectorSymbolService;
        private readonly IPaintTemplateService _paintTemplateService;
        /// <summary>
        /// Holds only the value from the most recent GetWms or PrepareGetCapabilities call; the
        /// symbol, template and layer lookups that follow read it from here.
        /// </summary>
        private string _authorization = "";

        public WMSService(IConfigurationService configurationService, IUtilsService utilsService, IVectorSymbolService vectorSymbolService, IPaintTemplateService paintTemplateService)
        {
            _configurationService = configurationService;
            _utilsService = utilsService;
            _vectorSymbolService = vectorSymbolService;
            _paintTemplateService = paintTemplateService;
        }

        /// <summary>
        /// Corners are sent as the bbox query parameter in the order leftTop, rightBottom. A non-OK
        /// status throws HttpResponseException carrying the response body, so no bitmap is drawn.
        /// </summary>
        public SkiaSharp.SKBitmap GetWms(string layers, int width, int height, PointD leftTop, PointD rightBottom, string authorization)
        {
            _authorization = authorization;
            List<Passport> passports = new List<Passport>();
            List<PointD> bbox = new List<PointD>() { leftTop, rightBottom };
            string bboxStr = ConversionUtils.CoordinatesToString(bbox, ", ");
            string url = _configurationService.GetRestUrl() + string.Format("shared_data/wms/graphic_elements?layers={0}&bbox={1}", Uri.EscapeDataString(layers ?? ""), bboxStr);
            string jsonData = _utilsService.ReadHttpJsonData(url, authorization, out HttpStatusCode httpStatusCode);
            if (httpStatusCode == HttpStatusCode.OK)
            {
                List<Passport>? tmpPassports = JsonConvert.DeserializeObject<List<Passport>>(jsonData);
                passports.AddRange(tmpPassports);
            }
            else
            {
                throw new HttpResponseException(jsonData, httpStatusCode);
            }
            SkiaSharp.SKBitmap skBitmap = CreateBitmap(passports, width, height, leftTop, rightBottom);
            return skBitmap;
        }

        private SkiaSharp.SKBitmap CreateBitmap(List<Passport> passports, int width, int height, PointD leftTop, PointD rightBottom)
        {
            // Converts the pixel size to metres at 96 pixels per inch and takes the diagonal; the
            // distance between the corners divided by it gives the scale passed to the paint
            // template. For 800 x 600 pixels the diagonal is 1000 pixels, about 0.2646 m, so a
            // corner distance of 2646 gives a scale near 10000.
            double w = width / 96.0 * 0.0254;
            double h = height / 96.0 * 0.0254;
            double displaySize = Math.Sqrt(w * w + h * h);
            double geoSize = Utils.GetDistance(leftTop, rightBottom);
            double scale = geoSize / displaySize;

            SkiaSharp.SKBitmap bitmap = new SkiaSharp.SKBitmap(width, height, false);
            using SkiaSharp.SKCanvas canvas = new SkiaSharp.SKCanvas(bitmap);
            // Starting transparent leaves every uncovered pixel see-through; elements are painted
            // in list order, so later ones cover earlier ones.
            canvas.Clear(SkiaSharp.SKColors.Transparent);
            passports.ForEach(passport =>
            {
                // Passports without a graphic element are skipped before any paint template is
                // requested for them.
                if (passport.GraphicElement == null) return;
                GeometryProperty geometryProperty = _paintTemplateService.GetGeometryProperty(passport, scale, _authorization);
                DrawGraphicElement(
                    passport.GraphicElement,
                    width,
                    height,
                    leftTop,
                    rightBottom,
                    canvas,
                    geometryProperty
                );
            });
            return bitmap;
        }

        private void DrawGraphicElement(GraphicElement graphicElement, int width, int height, PointD leftTop, PointD rightBottom, SkiaSharp.SKCanvas canvas, GeometryProperty geometryProperty)
        {
            // Vector symbol parts carry their placed, rotated and scaled coordinates in
            // VectorSymbolCoordinates, which then take the place of the stored coordinates.
            List<PointD> tmpCoordinateList = graphicElement.Coordinates;
            if (graphicElement.VectorSymbolCoordinates != null && graphicElement.VectorSymbolCoordinates.Count > 0)
            {
                tmpCoordinateList = graphicElement.VectorSymbolCoordinates;
            }
            // The box starts inverted so the first point sets every side; an element with no
            // coordinates keeps the inverted box and is dropped by the culling test below.
            RectangleD mbr = new RectangleD(double.MaxValue, double.MinValue, double.MinValue, double.MaxValue);
            tmpCoordinateList.ForEach(pt =>
            {
                mbr.Left = Math.Min(mbr.Left, pt.X);
                mbr.Right = Math.Max(mbr.Right, pt.X);
                mbr.Top = Math.Max(mbr.Top, pt.Y);
                mbr.Bottom = Math.Min(mbr.Bottom, pt.Y);
            });
            // Skips the element when its bounding box lies wholly outside the requested box;
            // touching edges still count as overlapping.
            if (mbr.Left > rightBottom.X || mbr.Right < leftTop.X || mbr.Top < rightBottom.Y || mbr.Bottom > leftTop.Y) return;
            List<SkiaSharp.SKPoint> points = new List<SkiaSharp.SKPoint>();
            // Maps world coordinates linearly to pixels, with y flipped so the top edge is row 0,
            // and Convert.ToInt32 rounds to the nearest integer. For a box from (0, 50) to (100,
            // 0) on a 200 x 100 bitmap, the point (25, 40) lands at pixel (50, 20).
            tmpCoordinateList.ForEach(pt =>
            {
                points.Add(new SkiaSharp.SKPoint(
                    Convert.ToInt32(width * (pt.X - leftTop.X) / (rightBottom.X - leftTop.X)),
                    Convert.ToInt32(height * (leftTop.Y - pt.Y) / (leftTop.Y - rightBottom.Y))
                ));
            });
            // A missing or unparseable colour falls back to black for the outline and to
            // transparent for the fill; a transparent fill later means no fill is drawn.
            if (!SkiaSharp.SKColor.TryParse(geometryProperty.Color, out SkiaSharp.SKColor color))
            {
                color = SkiaSharp.SKColors.Black;
            }
            if (!SkiaSharp.SKColor.TryParse(geometryProperty.FillColor, out SkiaSharp.SKColor fillColor))
            {
                fillColor = SkiaSharp.SKColors.Transparent;
            }
            // Missing values get defaults, and a line width below 1 is raised to 1, so every
            // stroke is at least one pixel wide.
            int lineStyle = geometryProperty.LineStyle ?? 0;
            int lineWidth = geometryProperty.LineWidth ?? 1;
            float rotation = geometryProperty.Rotation ?? 0;
            int symbolId = geometryProperty.SymbolId ?? 0;
            float symbolScale = geometryProperty.SymbolScale ?? 1;
            if (lineWidth < 1) lineWidth = 1;

            if (graphicElement is GraphicPoint)
            {
                if (points.Count() < 1) return;
                using (SkiaSharp.SKPaint skPaint = new SkiaSharp.SKPaint())
                {
                    skPaint.Style = SkiaSharp.SKPaintStyle.StrokeAndFill;
                    skPaint.Color = color;
                    // Points are drawn as a 6 x 6 pixel square whose top-left corner sits on the
                    // projected point.
                    canvas.DrawRect(points[0].X, points[0].Y, 6, 6, skPaint);
                }
            }
            else if (graphicElement is GraphicText)
            {
            }
            else if (graphicElement is GraphicLine || graphicElement is GraphicPolyline)
            {
                // Only a closed polyline is closed and filled; a GraphicLine or an open polyline
                // is only stroked. The fill is drawn before the stroke so the outline stays on
                // top.
                bool closed = graphicElement is GraphicPolyline && (graphicElement as GraphicPolyline).Closed;
                using SkiaSharp.SKPath path = new SkiaSharp.SKPath();
                path.AddPoly(points.ToArray(), closed);
                if (closed && fillColor != SkiaSharp.SKColors.Transparent)
                {
                    using (SkiaSharp.SKPaint skPaint = new SkiaSharp.SKPaint())
                    {
                        skPaint.Color = fillColor;
                        skPaint.Style = SkiaSharp.SKPaintStyle.Fill;
                        canvas.DrawPath(path, skPaint);
                    }
                }
                using (SkiaSharp.SKPaint skPaint = new SkiaSharp.SKPaint())
                {
                    skPaint.Color = color;
                    skPaint.StrokeWidth = lineWidth;
                    skPaint.Style = SkiaSharp.SKPaintStyle.Stroke;
                    canvas.DrawPath(path, skPaint);
                }
            }
            else if (graphicElement is GraphicArc || graphicElement is GraphicEllipse)
            {
            }
            else if (graphicElement is GraphicVectorSymbol)
            {
                // The symbol is anchored at the element's first coordinate; without one nothing is
                // drawn.
                if (graphicElement.Coordinates.Count() < 1) return;
                // Each part of the fetched symbol is moved to the anchor with this element's
                // rotation and scale, then drawn recursively. The parts use their own paint values
                // from MapUtils.GetGeometryProperty rather than the paint template, and their
                // VectorSymbolCoordinates drive culling and projection.
                var vectorSymbol = _vectorSymbolService.GetVectorSymbol(symbolId, _authorization);
                if (vectorSymbol != null)
                {
                    vectorSymbol.GraphicElementList.ForEach(item =>
                    {
                        item.UpdateVectorSymbolCoordinates(graphicElement.Coordinates[0], new PointD(0, 0), rotation, symbolScale);
                        DrawGraphicElement(
                            item,
                            width,
                            height,
                            leftTop,
                            rightBottom,
                            canvas,
                            MapUtils.GetGeometryProperty(item)
                        );
                    });
                }
            }
        }

        /// <summary>
        /// Reads the template from Data/WmsGetCapabilities.xml under the current working directory.
        /// Placeholder {0} gets this request's own URL, {1} the CRS entries and {2} the layer list;
        /// because string.Format is used, literal braces in the template must be doubled. The
        /// Authorization header is stored first because GetLayers needs it.
        /// </summary>
        public string PrepareGetCapabilities(HttpRequest request)
        {
            _authorization = request.Headers["Authorization"];
            string filePath = Directory.GetCurrentDirectory() + "/Data/WmsGetCapabilities.xml";
            string result = System.IO.File.ReadAllText(filePath);
            result = string.Format(
                result,
                $"{request.Scheme}://{request.Host}{request.PathBase}{request.Path}",
                GetCrsList(),
                GetLayers()
            );
            return result;
        }

        /// <summary>
        /// Produces one CRS element per entry of the shared EPSG list, joined by newlines.
        /// </summary>
        private string GetCrsList()
        {
            return string.Join(
                Environment.NewLine,
                MapUtils.GetEPSGList()
                    .Select(epsg => "<CRS>" + epsg + "</CRS>")
            );
        }

        private string GetLayers()
        {
            List<string> result = new List<string>();
            // The combined box starts from fixed values and is widened by every layer's extent;
            // with no layers it keeps those starting values.
            List<PassportTypeEx> passportTypeExList = _utilsService.GetPassportTypeExList(_authorization, false);
            var bboxWgs84 = new Bbox(180, -90, -180, 90);
            passportTypeExList.ForEach(passportTypeEx =>
            {
                bboxWgs84.Left = Math.Min(bboxWgs84.Left, passportTypeEx.Bbox.Left);
                bboxWgs84.Top = Math.Max(bboxWgs84.Top, passportTypeEx.Bbox.Top);
                bboxWgs84.Right = Math.Max(bboxWgs84.Right, passportTypeEx.Bbox.Right);
                bboxWgs84.Bottom = Math.Min(bboxWgs84.Bottom, passportTypeEx.Bbox.Bottom);
            });
            // The combined extent is written ahead of the layers. Each layer then gets a queryable
            // Layer element with its own extent, and its title and keyword are XML-escaped.
            result.Add(GetBoundingBox(bboxWgs84));
            passportTypeExList.ForEach(passportTypeEx =>
            {
                result.Add("<Layer queryable=\"1\">");
                result.Add("<Name>" + passportTypeEx.PassportType.Name + "</Name>");
                result.Add("<Title>" + ConversionUtils.EncodeXml(passportTypeEx.PassportType.DescriptionPl) + "</Title>");
                result.Add("<KeywordList><Keyword>" + ConversionUtils.EncodeXml(passportTypeEx.PassportType.DescriptionPl) + "</Keyword></KeywordList>");
                result.Add(GetBoundingBox(passportTypeEx.Bbox));
                result.Add("</Layer>");
            });
            return string.Join(Environment.NewLine, result);
        }

        /// <summary>
        /// Writes the box once in WGS84 as EX_GeographicBoundingBox, then as a BoundingBox for
        /// every listed CRS, built by transforming the lower-left and upper-right corners from
        /// EPSG:4326.
        /// </summary>
        private string GetBoundingBox(Bbox bboxWgs84)
        {
            string result = $"<EX_GeographicBoundingBox><westBoundLongitude>{ConversionUtils.DoubleToString(bboxWgs84.Left)}</westBoundLongitude><eastBoundLongitude>{ConversionUtils.DoubleToString(bboxWgs84.Right)}</eastBoundLongitude>" +
                            $"<southBoundLatitude>{ConversionUtils.DoubleToString(bboxWgs84.Bottom)}</southBoundLatitude><northBoundLatitude>{ConversionUtils.DoubleToString(bboxWgs84.Top)}</northBoundLatitude></EX_GeographicBoundingBox>";
            var minx = bboxWgs84.Left;
            var miny = bboxWgs84.Bottom;
            var maxx = bboxWgs84.Right;
            var maxy = bboxWgs84.Top;
            result += Environment.NewLine +
                string.Join(
                    Environment.NewLine,
                    MapUtils.GetEPSGList()
                        .Select(epsg =>
                        {
                            if (ConversionUtils.TransformPoint("EPSG:4326", epsg, new PointD(minx, miny), out PointD lowerLeftCoords) && ConversionUtils.TransformPoint("EPSG:4326", epsg, new PointD(maxx, maxy), out PointD upperRightCoords))
                            {
                                // For a CRS that treats axes as northing/easting, both corners
                                // pass through ChangeAxisOrientation before the attributes are
                                // written.
                                if (ConversionUtils.EPSGTreatsAsNorthingEasting(epsg))
                                {
                                    ConversionUtils.ChangeAxisOrientation(ref lowerLeftCoords);
                                    ConversionUtils.ChangeAxisOrientation(ref upperRightCoords);
                                }
                                return $"<BoundingBox CRS=\"{epsg}\" minx=\"{ConversionUtils.DoubleToString(lowerLeftCoords.X)}\" miny=\"{ConversionUtils.DoubleToString(lowerLeftCoords.Y)}\" maxx=\"{ConversionUtils.DoubleToString(upperRightCoords.X)}\" maxy=\"{ConversionUtils.DoubleToString(upperRightCoords.Y)}\"/>";
                            }
                            else
                            {
                                // A CRS whose transformation fails contributes an empty string,
                                // which still leaves an empty line in the joined output.
                                return "";
                            }
                        })
                    );
            return result;
        }
    }
}
