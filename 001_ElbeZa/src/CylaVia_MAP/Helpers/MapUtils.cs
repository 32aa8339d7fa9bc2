/*
 * Converts map graphic elements into geometries and paint settings, and handles CRS names and
 * bounding boxes for the WMS services. GetGeometryProperty and CreateGeometryFromGraphicElement
 * both branch on the runtime type of a GraphicElement: the first pulls its paint values and the
 * second picks a Point, LineString or Polygon shape. The CRS list is a single static list shared
 * by every caller. The bounding-box conversion turns a Web Mercator box string into a
 * longitude/latitude string, and returns an empty string when the input cannot be used.
 */
using CylaVia_MAP.Entities;
using ElbeZa.Entities;
using ElbeZa.Helpers;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace CylaVia_MAP.Helpers
{
    public class MapUtils
    {
        /// <summary>
        /// The order of this list is the order in which CRS entries and per-CRS bounding boxes
        /// appear in the capabilities document built by WMSService.
        /// </summary>
        private static readonly List<string> _EPSGList = new List<string>() { "CRS:84", "EPSG:4326", "EPSG:3857", "EPSG:2180", "EPSG:2176", "EPSG:2177", "EPSG:2178", "EPSG:2179" };

        /// <summary>
        /// Copies the element's paint values into a GeometryProperty; symbol id and scale are
        /// filled only for GraphicSymbol and GraphicVectorSymbol and stay null for every other
        /// type.
        /// </summary>
        public static GeometryProperty GetGeometryProperty(GraphicElement graphicElement)
        {
            int? symbolId = null;
            float? symbolScale = null;
            if (graphicElement is GraphicSymbol)
            {
                symbolId = (graphicElement as GraphicSymbol).SymbolId;
                symbolScale = (graphicElement as GraphicSymbol).Scale;
            }
            else if (graphicElement is GraphicVectorSymbol)
            {
                symbolId = (graphicElement as GraphicVectorSymbol).SymbolId;
                symbolScale = (graphicElement as GraphicVectorSymbol).Scale;
            }
            return new GeometryProperty(graphicElement.PaintProperty.Color, graphicElement.PaintProperty.FillColor, graphicElement.PaintProperty.LineStyle, graphicElement.PaintProperty.LineWidth, graphicElement.PaintProperty.Rotation, symbolId, symbolScale);
        }

        /// <summary>
        /// Type checks run top to bottom and the first match wins; any type not listed falls
        /// through to a Point at the first coordinate. Null input or an element with no coordinates
        /// yields null.
        /// </summary>
        public static Geometry CreateGeometryFromGraphicElement(GraphicElement graphicElement)
        {
            if (graphicElement == null) return null;
            PointD[] coordinates = graphicElement.Coordinates.ToArray();
            if (coordinates.Length < 1) return null;
            if (graphicElement is GraphicVectorSymbol) return new Geometry("Point", new PointD[] { coordinates[0] });
            if (graphicElement is GraphicSymbol) return new Geometry("Point", new PointD[] { coordinates[0] });
            if (graphicElement is GraphicPolyline)
            {
                if ((graphicElement as GraphicPolyline).Closed) return new Geometry("Polygon", coordinates);
                else return new Geometry("LineString", coordinates);
            }
            if (graphicElement is GraphicEllipse)
            {
                PointD[] controlledCoordinates = null;
                // Only an element whose Id is -1 passes its own coordinates to
                // EllipseToPointArray; all others pass null.
                if (graphicElement.Id == -1) controlledCoordinates = coordinates;
                return new Geometry("Polygon", (graphicElement as GraphicEllipse).EllipseToPointArray(controlledCoordinates));
            }
            if (graphicElement is GraphicArc) return new Geometry("LineString", coordinates);
            if (graphicElement is GraphicLine) return new Geometry("LineString", coordinates);
            return new Geometry("Point", new PointD[] { coordinates[0] });
        }

        /// <summary>
        /// Returns the shared static list itself, so a change made by one caller is seen by every
        /// later caller.
        /// </summary>
        public static List<string> GetEPSGList()
        {
            return _EPSGList;
        }

        /// <summary>
        /// Upper-cases the name, drops everything before the first EPSG and turns a double colon
        /// into a single one, so a name ending in EPSG::2180 becomes EPSG:2180. Null or empty input
        /// gives an empty string.
        /// </summary>
        public static string SrsToEpsg(string srsname)
        {
            if (string.IsNullOrEmpty(srsname)) return "";
            return srsname.ToUpper().Substring(srsname.ToUpper().IndexOf("EPSG")).Replace("::", ":");
        }

        public static string WebMercatorBBoxToGeographicBBox(string bbox)
        {
            return WebMercatorBBoxToGeographicBBox(bbox, out PointD leftTop, out PointD rightBottom);
        }

        /// <summary>
        /// Sorts the four comma-separated numbers into a top-left and a bottom-right corner
        /// whatever their order, converts both corners to longitude/latitude, and writes them as
        /// minLon,minLat,maxLon,maxLat with up to six decimals. For example,
        /// 2000000,6500000,1000000,6000000 gives leftTop (1000000, 6500000) and rightBottom
        /// (2000000, 6000000) before conversion.
        /// </summary>
        public static string WebMercatorBBoxToGeographicBBox(string bbox, out PointD leftTop, out PointD rightBottom)
        {
            leftTop = new PointD(double.MaxValue, double.MinValue);
            rightBottom = new PointD(double.MinValue, double.MaxValue);
            bool error = false;
            string[] splitted = bbox.Split(',');
            if (splitted.Length == 4)
            {
                leftTop.X = Math.Min(Convert.ToDouble(splitted[0], CultureInfo.InvariantCulture), Convert.ToDouble(splitted[2], CultureInfo.InvariantCulture));
                leftTop.Y = Math.Max(Convert.ToDouble(splitted[1], CultureInfo.InvariantCulture), Convert.ToDouble(splitted[3], CultureInfo.InvariantCulture));
                rightBottom.X = Math.Max(Convert.ToDouble(splitted[0], CultureInfo.InvariantCulture), Convert.ToDouble(splitted[2], CultureInfo.InvariantCulture));
                rightBottom.Y = Math.Min(Convert.ToDouble(splitted[1], CultureInfo.InvariantCulture), Convert.ToDouble(splitted[3], CultureInfo.InvariantCulture));
                leftTop = ConversionUtils.WebMercatorToLonLatPoint(leftTop);
                rightBottom = ConversionUtils.WebMercatorToLonLatPoint(rightBottom);
                // Any corner outside longitude -180..180 or latitude -90..90 marks the box as
                // unusable.
                if (leftTop.X < -180 || rightBottom.X > 180 || rightBottom.Y < -90 || leftTop.Y > 90)
                {
                    error = true;
                }
            }
            else
            {
                error = true;
            }
            // On failure both out points are reset to default PointD values and the caller gets an
            // empty string.
            if (error)
            {
                leftTop = new PointD();
                rightBottom = new PointD();
                return "";
            }
            return string.Format(CultureInfo.InvariantCulture, "{0:0.######},{1:0.######},{2:0.######},{3:0.######}", leftTop.X, rightBottom.Y, rightBottom.X, leftTop.Y);
        }
    }
}
