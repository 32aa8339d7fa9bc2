/*
 * Renders a background map layer: GetWmsUnderlay asks the REST backend for the schema elements of
 * one underlay at a zoom level and box, and CreateBitmap draws them on a transparent SkiaSharp
 * bitmap. Each element carries its geometry as WKT, which ParseWKT turns into a type name and a
 * flat point list. CreateBitmap scales those points, culls elements outside the requested corners,
 * projects the rest to pixels, and draws points, rotated text, lines and polygon outlines. Colour,
 * text height, alignment and rotation come from each element's features.
 */
using CylaVia_MAP.Entities;
using CylaVia_MAP.Helpers;
using ElbeZa.Entities;
using ElbeZa.Helpers;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;

namespace CylaVia_MAP.Services
{
    public class WMSUnderlayService : IWMSUnderlayService
    {
        private readonly IConfigurationService _configurationService;
        private readonly IUtilsService _utilsService;

        public WMSUnderlayService(IConfigurationService configurationService, IUtilsService utilsService)
        {
            _configurationService = configurationService;
            _utilsService = utilsService;
        }

        /// <summary>
        /// Layer ids are sent comma-separated and the geographic box string is URL-escaped, with
        /// null treated as empty; leftTop and rightBottom are used only for drawing. A non-OK
        /// status throws HttpResponseException with a fixed message followed by the response body.
        /// </summary>
        public SkiaSharp.SKBitmap GetWmsUnderlay(int id, int[] layerIds, int width, int height, int zoomLevel, string geographicBBox, PointD leftTop, PointD rightBottom, string authorization)
        {
            string layerIdsStr = String.Join(",", layerIds);
            string url = _configurationService.GetRestUrl() + $"podklady/{id}/{zoomLevel}?layers={layerIdsStr}&bbox={Uri.EscapeDataString(geographicBBox ?? "")}";
            string jsonData = _utilsService.ReadHttpJsonData(url, authorization, out HttpStatusCode httpStatusCode);
            if (httpStatusCode != HttpStatusCode.OK)
            {
                throw new HttpResponseException("Nie można pobrać podkładu." + Environment.NewLine + jsonData, httpStatusCode);
            }
            List<SchemaElement> schemaElements = JsonConvert.DeserializeObject<List<SchemaElement>>(jsonData);
            SkiaSharp.SKBitmap skBitmap = CreateBitmap(schemaElements, width, height, leftTop, rightBottom, zoomLevel);
            return skBitmap;
        }

        private SkiaSharp.SKBitmap CreateBitmap(List<SchemaElement> schemaElements, int width, int height, PointD leftTop, PointD rightBottom, int zoomLevel)
        {
            // zoomScale equals 2 to the power (21 - zoomLevel): 1 at zoom 21, 2 at zoom 20 and 8
            // at zoom 18. Text heights are divided by it.
            float zoomScale = (float)(1048576 * 2 / Math.Pow(2, zoomLevel));
            SkiaSharp.SKBitmap bitmap = new SkiaSharp.SKBitmap(width, height, false);
            using SkiaSharp.SKCanvas canvas = new SkiaSharp.SKCanvas(bitmap);
            canvas.Clear(SkiaSharp.SKColors.Transparent);
            schemaElements.ForEach(item =>
            {
                if (!string.IsNullOrEmpty(item.wkt))
                {
                    List<PointD> parsedPoints = ParseWKT(item.wkt, out string type);

                    RectangleD mbr = new RectangleD(double.MaxValue, double.MinValue, double.MinValue, double.MaxValue);
                    for (int i = 0; i < parsedPoints.Count(); i++)
                    {
                        // Every parsed coordinate is divided by 5,000,000 before it is compared
                        // with the corners or projected, and the same loop builds the element's
                        // bounding box.
                        parsedPoints[i] = new PointD(parsedPoints[i].X / 5000000.0, parsedPoints[i].Y / 5000000.0);
                        mbr.Left = Math.Min(mbr.Left, parsedPoints[i].X);
                        mbr.Right = Math.Max(mbr.Right, parsedPoints[i].X);
                        mbr.Top = Math.Max(mbr.Top, parsedPoints[i].Y);
                        mbr.Bottom = Math.Min(mbr.Bottom, parsedPoints[i].Y);
                    }
                    // An element is drawn only when its box overlaps the requested corners, edges
                    // included.
                    if (mbr.Left <= rightBottom.X && mbr.Right >= leftTop.X && mbr.Top >= rightBottom.Y && mbr.Bottom <= leftTop.Y)
                    {
                        List<SkiaSharp.SKPoint> points = new List<SkiaSharp.SKPoint>();
                        for (int i = 0; i < parsedPoints.Count(); i++)
                        {
                            // Linear projection to pixels, with y flipped so that a larger Y lies
                            // higher on the image.
                            points.Add(new SkiaSharp.SKPoint(
                                Convert.ToInt32(width * (parsedPoints[i].X - leftTop.X) / (rightBottom.X - leftTop.X)),
                                Convert.ToInt32(height * (leftTop.Y - parsedPoints[i].Y) / (leftTop.Y - rightBottom.Y))
                            ));
                        }
                        // Colour comes from the kolor feature, or black when it is absent; it is
                        // used for text, lines and polygons but not for plain points.
                        SkiaSharp.SKColor color = item.features.GetValueDef<SkiaSharp.SKColor>("kolor", SkiaSharp.SKColors.Black);

                        // Type names are compared in upper case, so point, Point and POINT are
                        // treated alike; a POINT with no coordinates draws nothing.
                        if (type.ToUpper() == "POINT" && points.Count() > 0)
                        {
                            if (item.typElementu == "tekst")
                            {
                                // A missing height reads as -1 and hides the label, as does any
                                // height that is 3 or less once divided by zoomScale.
                                float size = item.features.GetValueDef<float>("height", -1);
                                if (size > 0 && size / zoomScale > 3)
                                {
                                    // Converts the height from points to pixels at 96 per inch,
                                    // divides it by zoomScale, subtracts 5 and keeps at least 0.3.
                                    // For height 24 at zoom 19 (zoomScale 4): 24 / 4 = 6 passes
                                    // the check, 24 * 96 / 72 = 32, 32 / 4 = 8, and 8 minus 5
                                    // gives 3 pixels.
                                    size = size * 96 / 72;
                                    size = size / zoomScale;
                                    size = Math.Max(size - 5, 0.3f);

                                    string horizontalAlign = item.features.GetValue("horizontal_align");
                                    string verticalAlign = item.features.GetValue("vertical_align");
                                    // The paint's TextAlign is taken from vertical_align: right
                                    // and left give Right and Left, and anything else gives
                                    // Center.
                                    var vAlign = SkiaSharp.SKTextAlign.Center;
                                    if (verticalAlign == "right")
                                    {
                                        vAlign = SkiaSharp.SKTextAlign.Right;
                                    }
                                    else if (verticalAlign == "left")
                                    {
                                        vAlign = SkiaSharp.SKTextAlign.Left;
                                    }
                                    var hAlign = SkiaSharp.SKTextAlign.Center;
                                    if (horizontalAlign == "top")
                                    {
                                        hAlign = SkiaSharp.SKTextAlign.Right;
                                    }
                                    else if (horizontalAlign == "bottom")
                                    {
                                        hAlign = SkiaSharp.SKTextAlign.Left;
                                    }

                                    float angle = item.features.GetValueDef<float>("rotation", 0);
                                    // A rotated label moves the origin to the anchor, turns the
                                    // canvas by the negated angle and draws at (0, 0); Save and
                                    // Restore keep that transform from carrying over to later
                                    // elements.
                                    if (angle != 0)
                                    {
                                        canvas.Save();
                                        canvas.Translate(points[0].X, points[0].Y);
                                        canvas.RotateDegrees(-angle);
                                        using (SkiaSharp.SKPaint skPaint = new SkiaSharp.SKPaint())
                                        {
                                            skPaint.TextSize = size;
                                            skPaint.Color = color;
                                            skPaint.Typeface = SkiaSharp.SKTypeface.FromFamilyName("Tahoma");
                                            skPaint.TextAlign = vAlign;
                                            canvas.DrawText(
                                                item.opis,
                                                new SkiaSharp.SKPoint(0, 0),
                                                skPaint
                                            );
                                        }
                                        canvas.Restore();
                                    }
                                    else
                                    {
                                        using (SkiaSharp.SKPaint skPaint = new SkiaSharp.SKPaint())
                                        {
                                            skPaint.TextSize = size;
                                            skPaint.Color = color;
                                            skPaint.Typeface = SkiaSharp.SKTypeface.FromFamilyName("Tahoma");
                                            skPaint.TextAlign = vAlign;
                                            canvas.DrawText(
                                                item.opis,
                                                new SkiaSharp.SKPoint(points[0].X, points[0].Y),
                                                skPaint
                                            );
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Non-text points are drawn as a black filled 6 x 6 pixel square
                                // whose top-left corner is the projected point.
                                using (SkiaSharp.SKPaint skPaint = new SkiaSharp.SKPaint())
                                {
                                    skPaint.Style = SkiaSharp.SKPaintStyle.Fill;
                                    skPaint.Color = SkiaSharp.SKColors.Black;
                                    canvas.DrawRect(points[0].X, points[0].Y, 6, 6, skPaint);
                                }
                            }
                        }
                        // Lines are drawn open and polygons closed, both as 1-pixel strokes in the
                        // element colour; polygons are never filled.
                        if (type.ToUpper() == "LINESTRING")
                        {
                            using SkiaSharp.SKPath path = new SkiaSharp.SKPath();
                            path.AddPoly(points.ToArray(), false);
                            using (SkiaSharp.SKPaint skPaint = new SkiaSharp.SKPaint())
                            {
                                skPaint.Color = color;
                                skPaint.StrokeWidth = 1;
                                skPaint.Style = SkiaSharp.SKPaintStyle.Stroke;
                                canvas.DrawPath(path, skPaint);
                            }
                        }
                        if (type.ToUpper() == "POLYGON")
                        {
                            using SkiaSharp.SKPath path = new SkiaSharp.SKPath();
                            path.AddPoly(points.ToArray(), true);
                            using (SkiaSharp.SKPaint skPaint = new SkiaSharp.SKPaint())
                            {
                                skPaint.Color = color;
                                skPaint.StrokeWidth = 1;
                                skPaint.Style = SkiaSharp.SKPaintStyle.Stroke;
                                canvas.DrawPath(path, skPaint);
                            }
                        }
                    }
                }
            });
            return bitmap;
        }

        /// <summary>
        /// Strips every parenthesis, reads the leading letters as the type, splits the rest on
        /// commas and keeps each part that splits on single spaces into exactly two
        /// invariant-culture numbers. POLYGON ((0 0, 10 0, 10 10, 0 0)) yields type POLYGON and
        /// four points. Parts with three values or doubled spaces are dropped, and POINT EMPTY
        /// yields an empty list. Because parentheses are removed, all rings or parts of a geometry
        /// end up in one flat list.
        /// </summary>
        public List<PointD> ParseWKT(string wkt, out string type)
        {
            List<PointD> result = new List<PointD>();
            type = "";
            string tmpWkt = wkt.Replace("(", "").Replace(")", "").Trim();
            int i;
            for (i = 0; char.IsLetter(tmpWkt[i]); i++)
            {
                type += tmpWkt[i];
            }
            tmpWkt = tmpWkt.Remove(0, type.Length);
            string[] splitted = tmpWkt.Split(',');
            foreach (var item in splitted)
            {
                string[] splittedItem = item.Trim().Split(' ');
                if (splittedItem.Length == 2)
                {
                    double x = Convert.ToDouble(splittedItem[0], CultureInfo.InvariantCulture);
                    double y = Convert.ToDouble(splittedItem[1], CultureInfo.InvariantCulture);
                    result.Add(new PointD(x, y));
                }
            }
            return result;
        }
    }
}
