/*
 * Static helpers that turn loosely formatted strings into numbers, booleans, dates and colours,
 * giving null or a caller default instead of throwing. They also parse and reproject map bounding
 * boxes and points with GDAL/OGR spatial references. Points are kept with X as easting or
 * longitude and Y as northing or latitude. Whenever a coordinate system is reported as lat/long or
 * northing/easting ordered, EPSGTreatsAsNorthingEasting triggers a swap through
 * ChangeAxisOrientation on the way in or out. EpsgToEpsgCode is the shared step that turns an
 * "EPSG:nnnn" style string into the numeric code every spatial call needs.
 */
using ElbeZa.Entities;
using OSGeo.OSR;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace ElbeZa.Helpers
{
    public static class ConversionUtils
    {
        public const string EPSG_4326 = "EPSG:4326";
        public const string EPSG_3857 = "EPSG:3857";

        /// <summary>
        /// Convert.ToInt32 parses with the current culture and throws on non-numeric or
        /// out-of-range text; the empty catch turns both into null, so "12.5" or "99999999999" give
        /// null, as do null and empty input.
        /// </summary>
        public static int? StringToInt(this string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                try
                {
                    return Convert.ToInt32(value);
                }
                catch { }
            }
            return null;
        }
        /// <summary>
        /// Falls back to defaultValue whenever the nullable overload gives null, e.g.
        /// StringToInt("abc", 7) returns 7.
        /// </summary>
        public static int StringToInt(string value, int defaultValue)
        {
            int? result = StringToInt(value);
            return result != null ? result.Value : defaultValue;
        }

        /// <summary>
        /// Only 0 to 255 parse; "256" or "-1" fail inside Convert.ToByte and come back as null.
        /// </summary>
        public static byte? StringToByte(string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                try
                {
                    return Convert.ToByte(value);
                }
                catch { }
            }
            return null;
        }
        public static byte StringToByte(string value, byte defaultValue)
        {
            byte? result = StringToByte(value);
            return result != null ? result.Value : defaultValue;
        }


        public static float? StringToFloat(string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                try
                {
                    // Commas are rewritten to dots before an invariant-culture parse, so "1,5" and
                    // "1.5" both give 1.5, while text with a thousands separator such as "1,000.5"
                    // becomes "1.000.5" and gives null.
                    return Convert.ToSingle(value.Replace(",", "."), CultureInfo.InvariantCulture);
                }
                catch { }
            }
            return null;
        }
        public static float StringToFloat(string value, float defaultValue)
        {
            float? result = StringToFloat(value);
            return result != null ? result.Value : defaultValue;
        }


        public static double? StringToDouble(string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                try
                {
                    // Same comma-to-dot normalisation as StringToFloat, so "3,25" gives 3.25.
                    return Convert.ToDouble(value.Replace(",", "."), CultureInfo.InvariantCulture);
                }
                catch { }
            }
            return null;
        }


        /// <summary>
        /// Numeric flags are mapped first: "1" and "-1" mean true and "0" means false. Other text
        /// goes to Convert.ToBoolean, which accepts "true"/"false" in any letter case; null, empty
        /// and unrecognised text such as "yes" all give false.
        /// </summary>
        public static bool StringToBool(string value)
        {
            if (value == "1") value = "true";
            if (value == "-1") value = "true";
            if (value == "0") value = "false";

            if (string.IsNullOrEmpty(value)) return false;
            try
            {
                return Convert.ToBoolean(value);
            }
            catch { return false; }
        }

        public static DateTime? StringToDateTime(string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                try
                {
                    // Parsed with the current culture, so the accepted date layouts depend on the
                    // server's regional settings; unparseable text gives null.
                    return Convert.ToDateTime(value);
                }
                catch { }
            }
            return null;
        }

        public static string StringToDelphiColorHex(string value)
        {
            var intValue = StringToInt(value);
            return intValue.HasValue ? DelphiColorToHex(intValue.Value) : "";
        }

        /// <summary>
        /// Keeps the low 24 bits, pads to six hex digits and reverses the three byte pairs so the
        /// lowest byte comes first: 255 (0x0000FF) gives "FF0000" and 0x123456 gives "563412".
        /// </summary>
        public static string DelphiColorToHex(int color)
        {
            var hexColor = (color & 0xFFFFFF).ToString("X");
            while (hexColor.Length < 6)
                hexColor = "0" + hexColor;

            return string.Format("{0}{1}{2}{3}{4}{5}", hexColor[4], hexColor[5], hexColor[2], hexColor[3], hexColor[0], hexColor[1]);
        }

        /// <summary>
        /// Unlike DelphiColorToHex there is no mask and no byte reversal: the value is padded to at
        /// least six hex digits and the first six are returned, e.g. 255 gives "0000FF".
        /// </summary>
        public static string IntColorToHex(int color)
        {
            var hexColor = color.ToString("X");
            while (hexColor.Length < 6)
                hexColor = "0" + hexColor;

            return string.Format("{0}{1}{2}{3}{4}{5}", hexColor[0], hexColor[1], hexColor[2], hexColor[3], hexColor[4], hexColor[5]);
        }

        /// <summary>
        /// Round-trips through the reversed hex string, so the result is the input with its byte
        /// order swapped: "255" gives "FF0000", which parses back as 16711680. Null, empty or
        /// non-integer input gives null.
        /// </summary>
        public static int? StringToDelphiColor(string value)
        {
            string hexColor = StringToDelphiColorHex(value);
            if (string.IsNullOrEmpty(hexColor)) return null;

            return int.Parse(hexColor, System.Globalization.NumberStyles.HexNumber);
        }
        public static int StringToDelphiColor(string value, int defaultValue)
        {
            int? result = StringToDelphiColor(value);
            return result != null ? result.Value : defaultValue;
        }

        public static string EmptyStringToNull(string value) => string.IsNullOrEmpty(value) ? null : value;

        /// <summary>
        /// Expects "x1,y1,x2,y2" with dot decimals, and values after the fourth are ignored.
        /// Corners are normalised with Min/Max, so the order of the two corners in the string
        /// doesn't matter. Any parse failure, including one raised while resolving epsg, returns
        /// false with both points left at their defaults.
        /// </summary>
        public static bool BboxStringToRect(string bbox, out PointD leftTop, out PointD rightBottom, string epsg = "")
        {
            leftTop = new PointD();
            rightBottom = new PointD();
            
            if (string.IsNullOrEmpty(bbox)) return false;

            string[] values = bbox.Trim().Split(',');
            if (values.Length < 4) return false;

            try
            {
                var x1 = Convert.ToDouble(values[0], CultureInfo.InvariantCulture);
                var y1 = Convert.ToDouble(values[1], CultureInfo.InvariantCulture);
                var x2 = Convert.ToDouble(values[2], CultureInfo.InvariantCulture);
                var y2 = Convert.ToDouble(values[3], CultureInfo.InvariantCulture);

                leftTop.X = Math.Min(x1, x2);
                leftTop.Y = Math.Max(y1, y2);
                rightBottom.X = Math.Max(x1, x2);
                rightBottom.Y = Math.Min(y1, y2);

                // Example for EPSG:4326, which GDAL reports as lat/long, with bbox "50,14,51,15":
                // Min/Max gives leftTop (50,15) and rightBottom (51,14). The axis swap gives
                // (15,50) and (14,51). Exchanging the points yields leftTop (14,51) and
                // rightBottom (15,50), so X is longitude again, left < right and top > bottom.
                if (EPSGTreatsAsNorthingEasting(epsg))
                {
                    ChangeAxisOrientation(ref leftTop);
                    ChangeAxisOrientation(ref rightBottom);
                    (leftTop, rightBottom) = (rightBottom, leftTop);
                }
                return true;
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Converts Filter in the form of string (XML) to geographical coordinates
        /// </summary>
        /// <param name="filter"></param>
        /// <param name="epsg">EPSG code</param>
        public static bool FilterStringToRect(string filter, string epsg, out PointD leftTop, out PointD rightBottom)
        {
            leftTop = new PointD();
            rightBottom = new PointD();

            if (string.IsNullOrEmpty(filter)) return false;

            // Invalid XML makes XElement.Parse throw, and the numeric conversions below throw on
            // bad text too. Nothing here is caught, so only missing elements or a wrong coordinate
            // count return false.
            var doc = XElement.Parse(filter);
            // Corners are matched by local name, ignoring namespace and letter case, and the first
            // lowerCorner/upperCorner anywhere in the tree wins, so an envelope at any depth is
            // found.
            var lowerCorner = doc.Descendants().FirstOrDefault(e => e.Name.LocalName.ToLower() == "lowercorner");
            var upperCorner = doc.Descendants().FirstOrDefault(e => e.Name.LocalName.ToLower() == "uppercorner");

            if (lowerCorner == null || upperCorner == null) return false;

            // Coordinates must be separated by exactly one space; a double space or a third
            // ordinate changes the split length and the method returns false.
            var coordLt = lowerCorner.Value.Split(' ');
            var coordRb = upperCorner.Value.Split(' ');

            if (coordLt.Length != 2 || coordRb.Length != 2) return false;

            leftTop.X = Convert.ToDouble(coordLt[0], CultureInfo.InvariantCulture);
            leftTop.Y = Convert.ToDouble(coordLt[1], CultureInfo.InvariantCulture);

            rightBottom.X = Convert.ToDouble(coordRb[0], CultureInfo.InvariantCulture);
            rightBottom.Y = Convert.ToDouble(coordRb[1], CultureInfo.InvariantCulture);

            // Example without swapping: lowerCorner "14 50" and upperCorner "15 51" end as leftTop
            // (14,51) and rightBottom (15,50).
            if (EPSGTreatsAsNorthingEasting(epsg))
            {
                ChangeAxisOrientation(ref leftTop);
                ChangeAxisOrientation(ref rightBottom);
            }
            // lowerCorner holds the bottom and upperCorner the top
            (leftTop.Y, rightBottom.Y) = (rightBottom.Y, leftTop.Y);
            return true;
        }

        public static string CoordinatesToString(IEnumerable<PointD> coordinates, string delimiter = ", ")
        {
            // Each point is written as X, delimiter, Y, and points are joined with the same
            // delimiter, so [(1.5,2),(3,4)] becomes "1.5, 2, 3, 4". Up to eight decimals are kept
            // and trailing zeros dropped.
            return string.Join(delimiter, coordinates.Select(coord => string.Format(CultureInfo.InvariantCulture, "{0:0.########}{2}{1:0.########}", coord.X, coord.Y, delimiter)));
        }

        public static string DoubleToString(double value)
        {
            // The invariant culture keeps a dot separator; e.g. 0.123456789 becomes "0.12345679"
            // after rounding to eight decimals.
            return string.Format(CultureInfo.InvariantCulture, "{0:0.########}", value);
        }

        /// <summary>
        /// Zdjęcie przesunięcia i przeskalowania z map CylaVia w celu pobrania wartosci geograficznych
        /// </summary>
        public static PointD FGCoordToGeographic(double x, double y)
        {
            // Both axes are divided by the same factor, e.g. (70000000, 250000000) becomes (14,
            // 50).
            int divider = 5000000;

            return new PointD(x / divider, y / divider);   
        }

        public static string EncodeXml(string xml)
        {
            if (string.IsNullOrEmpty(xml)) return xml;

            // Ampersands are replaced first, because doing it later would re-escape the "&" of
            // entities already inserted and turn "<" into "&amp;lt;". Example: "a<b&c" gives
            // "a&lt;b&amp;c".
            return xml.Replace("&", "&amp;")
                      .Replace("'", "&apos;")
                      .Replace("\"", "&quot;")
                      .Replace(">", "&gt;")
                      .Replace("<", "&lt;");
        }

        /// <summary>
        /// Getting SpatialReference via Epsg and check whether it treats as northing easting
        /// </summary>
        public static bool EPSGTreatsAsNorthingEasting(string epsg)
        {
            int epsgCode;
            // Unparseable codes, including an empty string, count as ordinary x/y order.
            if (!EpsgToEpsgCode(epsg, out epsgCode)) return false;

            var spatialReference = new SpatialReference(null);
            spatialReference.ImportFromEPSG(epsgCode);

            return EPSGTreatsAsNorthingEasting(spatialReference);
        }
        public static bool EPSGTreatsAsNorthingEasting(SpatialReference spatialReference)
        {
            // GDAL returns 1 when the authority defines lat/long or northing/easting axis order;
            // in either case the first stored axis is the northern one.
            return spatialReference.EPSGTreatsAsLatLong() == 1 || spatialReference.EPSGTreatsAsNorthingEasting() == 1;
        }

        public static bool EpsgToEpsgCode(string epsg, out int epsgCode)
        {
            // Takes the text after the first colon, or the whole string when there is none:
            // "EPSG:3857" and "3857" both give 3857, and "CRS:84" gives 84, which is mapped to
            // 4326.
            var epsgString = epsg.Substring(epsg.IndexOf(":") + 1);
            if (int.TryParse(epsgString, out epsgCode))
            {
                if (epsgCode == 84) epsgCode = 4326;
                return true;
            }
            return false;
        }

        public static bool TransformPoint(string epsgFrom, string epsgTo, PointD pointFrom, out PointD pointTo)
        {
            pointTo = new PointD();

            int epsgCodeFrom;
            if (!EpsgToEpsgCode(epsgFrom, out epsgCodeFrom)) return false;

            int epsgCodeTo;
            if (!EpsgToEpsgCode(epsgTo, out epsgCodeTo)) return false;

            if (epsgCodeFrom == 84) epsgCodeFrom = 4326;
            if (epsgCodeTo == 84) epsgCodeTo = 4326;

            // Identical codes skip GDAL and return the point unchanged, without any axis swapping.
            if (epsgCodeFrom == epsgCodeTo)
            {
                pointTo = pointFrom;
                return true;
            }

            try
            {
                using var spatialReferenceFrom = new SpatialReference(null);
                spatialReferenceFrom.ImportFromEPSG(epsgCodeFrom);

                using var spatialReferenceTo = new SpatialReference(null);
                spatialReferenceTo.ImportFromEPSG(epsgCodeTo);

                bool epsgCodeFromTreatsAsNorthingEasting = EPSGTreatsAsNorthingEasting(spatialReferenceFrom);
                bool epsgCodeToTreatsAsNorthingEasting = EPSGTreatsAsNorthingEasting(spatialReferenceTo);

                var xy = new double[] { pointFrom.X, pointFrom.Y };
                // PointD holds easting or longitude in X, so a source whose authority order puts
                // north first gets the pair fed to GDAL as (Y, X).
                if (epsgCodeFromTreatsAsNorthingEasting)
                {
                    xy = new double[] { pointFrom.Y, pointFrom.X };
                }

                using var coordinateTransform = new CoordinateTransformation(spatialReferenceFrom, spatialReferenceTo);
                // The array is overwritten in place with coordinates in the target system's axis
                // order.
                coordinateTransform.TransformPoint(xy);

                pointTo.X = xy[0];
                pointTo.Y = xy[1];

                // Swapping back restores the X-east convention for targets that return north
                // first. Any GDAL failure lands in the catch and returns false with pointTo still
                // at its default.
                if (epsgCodeToTreatsAsNorthingEasting)
                {
                    ChangeAxisOrientation(ref pointTo);
                }
                return true;
            }
            catch { }
            return false;
        }

        public static PointD LonLatToWebMercator(double lon, double lat)
        {
            var lonLat = new PointD(lon, lat);
            // When the transformation fails the result is a default-constructed PointD rather than
            // an error.
            if (TransformPoint(EPSG_4326, EPSG_3857, lonLat, out lonLat))
            {
                return lonLat;
            }

            return new PointD();
        }

        public static PointD WebMercatorToLonLatPoint(PointD pt)
        {
            if (TransformPoint(EPSG_3857, EPSG_4326, pt, out pt))
            {
                return new PointD(pt.X, pt.Y);
            }

            return new PointD();
        }

        /// <summary>
        /// Swaps X and Y in place; applying it twice restores the original point.
        /// </summary>
        public static void ChangeAxisOrientation(ref PointD point)
        {
            var tmp = point.X;
            point.X = point.Y;
            point.Y = tmp;
        }
    }
}
