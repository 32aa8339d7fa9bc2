/*
 * Turns loosely formatted text into numbers, booleans, dates and colors, returning null or a
 * caller-given default instead of throwing when parsing fails. Reads map bounding boxes from comma
 * lists or XML filters, and swaps axes when the coordinate system named by an EPSG string orders
 * them north first. For coordinate transforms, EpsgToEpsgCode extracts the numeric code,
 * EPSGTreatsAsNorthingEasting asks a GDAL/OGR SpatialReference for its axis order, and
 * TransformPoint swaps coordinates around the transformation to match. Points and doubles are
 * formatted with the invariant culture, and XML special characters can be escaped.
 */
using ElbeZa.Entities;
using OSGeo.OSR;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace ElbeZa.Helpers;

public static class ConversionUtils
{
    /// <summary>
    /// Identifiers in the prefix-colon-code form that EpsgToEpsgCode reads; the Web Mercator
    /// helpers pass them to TransformPoint.
    /// </summary>
    public const string EPSG_4326 = "EPSG:4326";
    public const string EPSG_3857 = "EPSG:3857";
    
    /// <summary>
    /// Returns null for null or empty text and for anything Convert.ToInt32 rejects, such as "12a"
    /// or a number beyond the Int32 range; parsing follows the current culture.
    /// </summary>
    public static int? StringToInt(string value)
    {
        if (!string.IsNullOrEmpty(value))
        {
            try
            {
                return Convert.ToInt32(value);
            }
            catch
            {
                return null;
            }
        }
        return null;
    }
    
    /// <summary>
    /// Falls back to defaultValue whenever the nullable overload gives null, so "x" with default 5
    /// returns 5.
    /// </summary>
    public static int StringToInt(string value, int defaultValue)
    {
        var result = StringToInt(value);
        return result ?? defaultValue;
    }
    
    public static byte? StringToByte(string value)
    {
        if (!string.IsNullOrEmpty(value))
        {
            try
            {
                // Out-of-range text such as "256" or "-1" throws inside Convert.ToByte and comes
                // back as null.
                return Convert.ToByte(value);
            }
            catch
            {
                return null;
            }
        }
        return null;
    }
    
    public static byte StringToByte(string value, byte defaultValue)
    {
        var result = StringToByte(value);
        return result ?? defaultValue;
    }
    
    public static float? StringToFloat(string value)
    {
        if (!string.IsNullOrEmpty(value))
        {
            try
            {
                // A comma becomes a dot before invariant parsing, so "3,5" and "3.5" both give
                // 3.5; text holding both, like "1,000.5", turns into "1.000.5" and yields null.
                return Convert.ToSingle(value.Replace(",", "."), CultureInfo.InvariantCulture);
            }
            catch
            {
                return null;
            }
        }
        return null;
    }
    
    public static float StringToFloat(string value, float defaultValue)
    {
        var result = StringToFloat(value);
        return result ?? defaultValue;
    }
    
    public static double? StringToDouble(string value)
    {
        if (!string.IsNullOrEmpty(value))
        {
            try
            {
                // Same comma-to-dot rule as StringToFloat, at double precision.
                return Convert.ToDouble(value.Replace(",", "."), CultureInfo.InvariantCulture);
            }
            catch
            {
                return null;
            }
        }
        return null;
    }
    
    /// <summary>
    /// Maps "1" and "-1" to true and "0" to false before the empty check; other text goes to
    /// Convert.ToBoolean, which takes "true" or "false" in any letter case, and anything it
    /// rejects, like "yes" or "2", gives false.
    /// </summary>
    public static bool StringToBool(string value)
    {
        if (value == "1")
            value = "true";
        if (value == "-1")
            value = "true";
        if (value == "0")
            value = "false";
        if (string.IsNullOrEmpty(value))
            return false;
        try
        {
            return Convert.ToBoolean(value);
        }
        catch
        {
            return false;
        }
    }
    
    public static DateTime? StringToDateTime(string value)
    {
        if (!string.IsNullOrEmpty(value))
        {
            try
            {
                // Convert.ToDateTime follows the current culture, so the same text can parse
                // differently or fail under other regional settings.
                return Convert.ToDateTime(value);
            }
            catch
            {
                return null;
            }
        }
        return null;
    }
    
    /// <summary>
    /// Parses the text as a decimal integer and returns its hex form with the byte pairs reversed,
    /// or an empty string when the text is not an integer.
    /// </summary>
    public static string StringToDelphiColorHex(string value)
    {
        var result = StringToInt(value);
        if (result != null)
            return DelphiColorToHex(result.Value);
        return "";
    }
    
    /// <summary>
    /// Pads to six hex digits, then writes the last pair, the middle pair and the first pair: 255
    /// is "FF", padded to "0000FF" and returned as "FF0000"; 0x123456 gives "563412".
    /// </summary>
    public static string DelphiColorToHex(int color)
    {
        string temp = color.ToString("X");
        while (temp.Length < 6)
            temp = "0" + temp;
        return $"{temp[4]}{temp[5]}{temp[2]}{temp[3]}{temp[0]}{temp[1]}";
    }
    
    /// <summary>
    /// Same padding with the digits kept in order, so 255 gives "0000FF".
    /// </summary>
    public static string IntColorToHex(int color)
    {
        string temp = color.ToString("X");
        while (temp.Length < 6)
            temp = "0" + temp;
        return $"{temp[0]}{temp[1]}{temp[2]}{temp[3]}{temp[4]}{temp[5]}";
    }
    
    /// <summary>
    /// Round trip through the reversed hex string: "255" becomes "FF0000" and then 16711680; null
    /// when the text is not an integer.
    /// </summary>
    public static int? StringToDelphiColor(string value)
    {
        var stringHex = StringToDelphiColorHex(value);
        if (string.IsNullOrEmpty(stringHex))
            return null;
        return int.Parse(stringHex, NumberStyles.HexNumber);
    }
    
    public static int StringToDelphiColor(string value, int defaultValue)
    {
        var result = StringToDelphiColor(value);
        return result ?? defaultValue;
    }
    
    public static string EmptyStringToNull(string value)
    {
        return string.IsNullOrEmpty(value) ? null : value;
    }

    /// <summary>
    /// Парсит строку формата "lon1,lat1,lon2,lat2",
    /// приводит корректное ббокс, заданный двумя точками.
    /// </summary>
    /// <param name="bbox">строка бокса</param>
    /// <returns>true - в случае успешного разбора</returns>
    public static bool BboxStringToRect(string bbox, out PointD leftTop, out PointD rightBottom, string epsg = "")
    {
        leftTop = new PointD();
        rightBottom = new PointD();
        // Every failure returns false with both corners left as freshly constructed points; values
        // past the fourth are ignored.
        if (string.IsNullOrEmpty(bbox)) return false;
        var boundingBoxValues = bbox.Trim().Split(',');
        if (boundingBoxValues.Length < 4) return false;

        try
        {
            // Parsed with the invariant culture, so decimals must use a dot, since a comma has
            // already been taken as a separator.
            var x1 = Convert.ToDouble(boundingBoxValues[0], CultureInfo.InvariantCulture);
            var y1 = Convert.ToDouble(boundingBoxValues[1], CultureInfo.InvariantCulture);
            var x2 = Convert.ToDouble(boundingBoxValues[2], CultureInfo.InvariantCulture);
            var y2 = Convert.ToDouble(boundingBoxValues[3], CultureInfo.InvariantCulture);

            // Corners are normalized whatever order the points came in: "20,40,10,50" and
            // "10,50,20,40" both give leftTop (10,50) and rightBottom (20,40).
            leftTop.X = Math.Min(x1, x2);
            leftTop.Y = Math.Max(y1, y2);

            rightBottom.X = Math.Max(x1, x2);
            rightBottom.Y = Math.Min(y1, y2);

            // When the coordinate system uses latitude/longitude or northing/easting order, the
            // values were sent in that order, so X and Y are swapped on both corners, and the
            // corners change places, as the ordering above ran on the unswapped axes.
            if (EPSGTreatsAsNorthingEasting(epsg))
            {
                // With a north-first system, "50,10,40,20" first gives leftTop (40,20) and
                // rightBottom (50,10); the axis swaps make them (20,40) and (10,50), and
                // exchanging corners ends at leftTop (10,50), rightBottom (20,40).
                ChangeAxisOrientation(ref leftTop);
                ChangeAxisOrientation(ref rightBottom);
                (leftTop, rightBottom) = (rightBottom, leftTop);
            }
        }
        catch
        {
            return false;
        }
        return true;
    }
    
    public static bool FilterStringToRect(string filter, string epsg, out PointD leftTop, out PointD rightBottom)
    {
        leftTop = new PointD();
        rightBottom = new PointD();
        if (string.IsNullOrEmpty(filter)) return false;

        try
        {
            // Takes the first elements anywhere in the tree whose local name is lowerCorner or
            // upperCorner in any letter case, ignoring namespaces; malformed XML throws and ends
            // as a false result.
            var xml = XElement.Parse(filter);
            var lowerCorner = xml.Descendants().FirstOrDefault(e => e.Name.LocalName.ToLower() == "lowercorner");
            var upperCorner = xml.Descendants().FirstOrDefault(e => e.Name.LocalName.ToLower() == "uppercorner");
            if (lowerCorner == null || upperCorner == null) return false;

            // Each corner must be exactly two values split by one space, so doubled or trailing
            // spaces give extra parts and the method returns false.
            var coordLt = lowerCorner.Value.Split(' ');
            var coordRb = upperCorner.Value.Split(' ');
            if (coordLt.Length != 2 || coordRb.Length != 2) return false;
        
            // The lower corner goes into leftTop and the upper into rightBottom as given, with no
            // min/max reordering; for north-first systems only the coordinates inside each point
            // are swapped and the corners keep their places.
            leftTop.X = Convert.ToDouble(coordLt[0], CultureInfo.InvariantCulture);
            leftTop.Y = Convert.ToDouble(coordLt[1], CultureInfo.InvariantCulture);
            rightBottom.X = Convert.ToDouble(coordRb[0], CultureInfo.InvariantCulture);
            rightBottom.Y = Convert.ToDouble(coordRb[1], CultureInfo.InvariantCulture);

            if (EPSGTreatsAsNorthingEasting(epsg))
            {
                ChangeAxisOrientation(ref leftTop);
                ChangeAxisOrientation(ref rightBottom);
            }
        }
        catch
        {
            return false;
        }
        return true;
    }

    public static string CoordinatesToString(this IEnumerable<PointD> coordinates, string delimiter = ", ")
    {
        // Each point is written as X, delimiter, Y, and points are joined by the same delimiter,
        // with up to eight decimals and a dot: (1.5,2) and (3,4) give "1.5, 2, 3, 4".
        return string.Join(delimiter, coordinates.Select(coord => string.Format(CultureInfo.InvariantCulture, "{0:0.########}{2}{1:0.########}", coord.X, coord.Y, delimiter)));
    }

    public static string DoubleToString(this double value)
    {
        // Up to eight decimals with trailing zeros dropped: 0.1234567891 becomes "0.12345679" and
        // 2.0 becomes "2".
        return string.Format(CultureInfo.InvariantCulture, "{0:0.########}", value);
    }

    /// <summary>
    /// Перевод координат старого формата в географические делением на 5000000.
    /// </summary>
    /// <param name="x"></param>
    /// <param name="y"></param>
    /// <returns></returns>
    public static PointD FGCoordToGeographic(double x, double y)
    {
        // For example 150000000 and 300000000 map to (30, 60).
        var factor = 5000000;
        return new PointD(x / factor, y / factor);
    }
    
    public static string EncodeXml(string xml)
    {
        if (string.IsNullOrEmpty(xml)) return xml;
        
        // Ampersands are replaced first; done later, the "&" of entities already produced would be
        // escaped again, turning "<" into "&amp;lt;". "a<b&c" gives "a&lt;b&amp;c".
        return xml.Replace("&", "&amp;")
            .Replace("'", "&apos;")
            .Replace("\"", "&quot;")
            .Replace(">", "&gt;")
            .Replace("<", "&lt;");
    }

    public static bool EPSGTreatsAsNorthingEasting(string epsg)
    {
        // False when no numeric code can be read; otherwise a new SpatialReference is built from
        // the code on every call.
        if (!EpsgToEpsgCode(epsg, out var code)) return false;
        var spatialReference = new SpatialReference(null);
        spatialReference.ImportFromEPSG(code);
        return EPSGTreatsAsNorthingEasting(spatialReference);
    }
    
    /// <summary>
    /// Проверяет, задаёт ли СК порядок осей широта/долгота или север/восток
    /// </summary>
    /// <param name="spatialReference"></param>
    /// <returns></returns>
    public static bool EPSGTreatsAsNorthingEasting(SpatialReference spatialReference)
    {
        // The GDAL/OGR checks return 1 for true, and a system counts as north-first if either its
        // lat/long or its northing/easting flag is set.
        return spatialReference.EPSGTreatsAsLatLong() == 1 || spatialReference.EPSGTreatsAsNorthingEasting() == 1;
    }

    public static bool EpsgToEpsgCode(string epsg, out int epsgCode)
    {
        // Keeps the text after the first colon, or the whole text when there is none: "EPSG:3857"
        // and "3857" give 3857, "CRS:84" gives 84 and then 4326; a string with several colons
        // leaves a non-numeric tail and returns false.
        var epsgCodeString = epsg.Substring(epsg.IndexOf(":") + 1);
        if (int.TryParse(epsgCodeString, out epsgCode))
        {
            if (epsgCode == 84)
                epsgCode = 4326;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Пересчет координат из одной СК в другую
    /// </summary>
    /// <param name="epsgFrom">epsg код исходной СК</param>
    /// <param name="epsgTo">epsg код целевой СК</param>
    /// <param name="pointFrom">точка исходной СК</param>
    /// <param name="pointTo">точка целевой СК</param>
    /// <returns>true - в случае успешного пересчета</returns>
    public static bool TransformPoint(string epsgFrom, string epsgTo, PointD pointFrom, out PointD pointTo)
    {
        pointTo = new PointD();

        if (!EpsgToEpsgCode(epsgFrom, out var epsgCodeFrom)) return false;
        if (!EpsgToEpsgCode(epsgTo, out var epsgCodeTo)) return false;
        if (epsgCodeFrom == 84)
            epsgCodeFrom = 4326;
        if (epsgCodeTo == 84)
            epsgCodeTo = 4326;
        // Equal codes return the input point as is, with no axis swap and no SpatialReference
        // built.
        if (epsgCodeFrom == epsgCodeTo)
        {
            pointTo = pointFrom;
            return true;
        }
        try
        {
            var spatialReferenceFrom = new SpatialReference(null);
            spatialReferenceFrom.ImportFromEPSG(epsgCodeFrom);
            var spatialReferenceTo = new SpatialReference(null);
            spatialReferenceTo.ImportFromEPSG(epsgCodeTo);
            
            // The input goes into the array swapped when the source is north-first, and the result
            // is swapped back below when the target is.
            var epsgFromAxis = EPSGTreatsAsNorthingEasting(spatialReferenceFrom);
            var epsgToAxis = EPSGTreatsAsNorthingEasting(spatialReferenceTo);
            
            var point = new[] { pointFrom.X, pointFrom.Y };
            
            if (epsgFromAxis)
                point = new[] { pointFrom.Y, pointFrom.X };

            var ct = new CoordinateTransformation(spatialReferenceFrom, spatialReferenceTo);
            // The transformation writes its result into the same array, which is read back next;
            // any exception here makes the method return false with pointTo left as a new point.
            ct.TransformPoint(point);

            pointTo.X = point[0];
            pointTo.Y = point[1];
            
            // For LonLatToWebMercator(30, 60), EPSG:4326 is north-first so the transformation
            // receives (60, 30), while EPSG:3857 is not, so its output keeps the order returned.
            if (epsgToAxis)
                ChangeAxisOrientation(ref pointTo);
        }
        catch
        {
            return false;
        }
        
        return true;
    }

    /// <summary>
    /// Конвертация из долготы/широты (WGS 84) в Web Mercator (EPSG:3857).
    /// </summary>
    /// <param name="lon">Долгота в градусах</param>
    /// <param name="lat">Широта в градусах</param>
    /// <returns>Точка в EPSG:3857 или пустая точка при ошибке пересчета</returns>
    public static PointD LonLatToWebMercator(double lon, double lat)
    {
        var p = new PointD(lon, lat);
        if (TransformPoint(EPSG_4326, EPSG_3857, p, out var pointTo))
            return pointTo;
        // A failed transform yields a newly constructed PointD rather than an error.
        return new PointD();
    }

    public static PointD WebMercatorToLonLatPoint(PointD pt)
    {
        // The result is copied into a new PointD; on failure a newly constructed one is returned.
        if (TransformPoint(EPSG_3857, EPSG_4326, pt, out var pointTo))
            return new PointD(pointTo.X, pointTo.Y);
        return new PointD();
    }

    public static void ChangeAxisOrientation(ref PointD point)
    {
        // Swaps X and Y on the caller's variable through ref: (30, 60) becomes (60, 30).
        var x = point.X;
        point.X = point.Y;
        point.Y = x;
    }
}
