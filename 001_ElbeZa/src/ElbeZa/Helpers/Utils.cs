/*
 * Stateless static helpers shared by the map services. Plane helpers build bounding rectangles,
 * ellipse outlines and rotations and measure lengths and signed angles, with FindAngle taking its
 * sign from Det and CalcAzimuth building on both. Geographic helpers step a point forward on a
 * sphere and measure ellipsoidal distance with Vincenty's inverse method. Other members read
 * length-prefixed code page 1250 strings and colours from a BinaryReader, parse a
 * semicolon-separated geometry string, flatten JSON into NameValueCollections and take client
 * host, user id or session action from request data.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Security;
using System.Security.Claims;
using System.Text;
using System.Xml.Linq;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;
using SkiaSharp;

namespace ElbeZa.Helpers
{
    public static class Utils
    {
        /// <summary>
        /// Scans once for the extreme X and Y and passes them as minX, maxY, maxX, minY; e.g. (1,5)
        /// and (3,2) give (1,5,3,2). An empty array keeps the starting values, so min exceeds max.
        /// </summary>
        public static Entities.RectangleD CalcMBR(Entities.PointD[] pts)
        {
            double minX = double.MaxValue, maxX = double.MinValue, minY = double.MaxValue, maxY = double.MinValue;
            foreach (var p in pts)
            {
                minX = Math.Min(minX, p.X);
                maxX = Math.Max(maxX, p.X);
                minY = Math.Min(minY, p.Y);
                maxY = Math.Max(maxY, p.Y);
            }
            return new Entities.RectangleD(minX, maxY, maxX, minY);
        }

        public static Entities.PointD[] EllipseToPointArray(double x, double y, double a, double b, double angle, int steps)
        {
            var points = new List<Entities.PointD>();

            var beta = angle * (Math.PI / 180.0);
            var sinbeta = Math.Sin(beta);
            var cosbeta = Math.Cos(beta);

            // Steps by the integer 360 / steps degrees, so steps must lie in 1..360; steps = 7
            // gives a 51° step, angles 0 to 357, eight points.
            for (var i = 0; i < 360; i += 360 / steps)
            {
                var alpha = i * (Math.PI / 180.0);
                var sinalpha = Math.Sin(alpha);
                var cosalpha = Math.Cos(alpha);

                // Point on the ellipse with semi-axes a and b at parameter alpha, rotated by beta
                // about the centre (x, y).
                var X = x + (a * cosalpha * cosbeta - b * sinalpha * sinbeta);
                var Y = y + (a * cosalpha * sinbeta + b * sinalpha * cosbeta);

                points.Add(new Entities.PointD(X, Y));
            }

            // Closes the ring by repeating the first point unless the last already equals it
            // exactly, so steps = 7 returns nine points.
            if (points.Last().X != points.First().X ||
                points.Last().Y != points.First().Y)
            {
                points.Add(points.First());
            }

            return points.ToArray();
        }

        public static double CalcLength(Entities.PointD pt1, Entities.PointD pt2)
        {
            if (pt1.IsEmpty || pt2.IsEmpty) return 0.0;
            return Math.Sqrt(Math.Pow((pt1.X - pt2.X), 2) + Math.Pow((pt1.Y - pt2.Y), 2));
        }

        /// <summary>
        /// Forward problem on a sphere of radius 6378137 m: ptStart holds longitude and latitude in
        /// degrees, distance is in metres, azimuth in radians, and pt receives degrees. An empty
        /// start returns false.
        /// </summary>
        public static bool ForwardCalc(Entities.PointD ptStart, double distance, double azimuth, out Entities.PointD pt)
        {
            pt = new Entities.PointD();

            if (ptStart.IsEmpty) return false;
            double lon0 = ptStart.X * Math.PI / 180.0;
            double lat0 = ptStart.Y * Math.PI / 180.0;

            // At a pole only a due north or south azimuth, whose sine is near zero, is accepted;
            // any other returns false.
            if (Math.Abs(Math.Cos(lat0)) < 0.00000000005)
            {
                if (Math.Abs(Math.Sin(azimuth)) >= 0.00000000005)
                    return false;
            }

            double dr = distance / 6378137.0;
            double lon1 = 0;
            double lat1 = 0;

            lat1 = Math.Asin(Math.Sin(lat0) * Math.Cos(dr) + Math.Cos(lat0) * Math.Sin(dr) * Math.Cos(azimuth));

            // A destination at a pole has no defined longitude, so 0 is used.
            if (Math.Abs(Math.Cos(lat1)) < 0.00000000005)
                lon1 = 0.0;
            else
            {
                double f = Math.Atan2(Math.Sin(azimuth) * Math.Sin(dr) * Math.Cos(lat0), Math.Cos(dr) - Math.Sin(lat0) * Math.Sin(lat1));
                // Jmod wraps the longitude into [-π, π) before conversion to degrees.
                lon1 = Jmod(lon0 - f + Math.PI, 2.0 * Math.PI) - Math.PI;
            }
            pt.X = lon1 * 180.0 / Math.PI;
            pt.Y = lat1 * 180.0 / Math.PI;
            return true;
        }

        /// <summary>
        /// Signed angle in radians at the origin from the positive Y axis to pt, in (-π, π]: (1,0)
        /// gives -π/2, (-1,0) gives π/2, (0,5) gives 0.
        /// </summary>
        public static double CalcAzimuth(Entities.PointD pt)
        {
            var A = new Entities.PointD(0, 100);
            var B = new Entities.PointD(0, 0);
            var C = pt;

            double d = FindAngle(A, B, C);
            // FindAngle returns 0 for a straight angle, so a point on the negative Y axis, e.g.
            // (0,-5), is set to π here.
            if (d == 0.0 && pt.Y < 0.0)
                d = DegToRad(180.0);
            return d;
        }

        /// <summary>
        /// Floored modulo: the result takes the sign of y, unlike %; Jmod(-30, 360) = 330 while -30
        /// % 360 = -30.
        /// </summary>
        public static double Jmod(double x, double y)
        {
            return x - y * Math.Floor(x / y);
        }

        /// <summary>
        /// Angle at B between BA and BC by the law of cosines. It stays 0 when a side is zero or
        /// cos reaches ±1, and turns negative when Det shows A, B, C running counter-clockwise with
        /// Y up.
        /// </summary>
        public static double FindAngle(Entities.PointD A, Entities.PointD B, Entities.PointD C)
        {
            var result = 0.0;
            if (A.IsEmpty || B.IsEmpty || C.IsEmpty) return result;

            var ab2 = Math.Pow(A.X - B.X, 2) + Math.Pow(A.Y - B.Y, 2);
            var bc2 = Math.Pow(B.X - C.X, 2) + Math.Pow(B.Y - C.Y, 2);
            var ac2 = Math.Pow(A.X - C.X, 2) + Math.Pow(A.Y - C.Y, 2);
            if (ab2 != 0.0 && bc2 != 0.0)
            {
                var cos = (ab2 + bc2 - ac2) / (2.0 * Math.Sqrt(ab2) * Math.Sqrt(bc2));
                if (cos > -1.0 && cos < 1.0)
                    result = Math.Acos(cos);
            }
            if (Det(A, B, C) > 0.0)
                result = -result;

            return result;
        }

        public static double DegToRad(double angle)
        {
            return (Math.PI * angle / 180.0);
        }

        public static double RadToDeg(double angle)
        {
            return (angle * (180.0 / Math.PI));
        }

        /// <summary>
        /// Twice the signed area of triangle ABC (shoelace sum); positive when A, B, C run
        /// counter-clockwise with Y up, 0 when collinear or any point is empty.
        /// </summary>
        public static double Det(Entities.PointD A, Entities.PointD B, Entities.PointD C)
        {
            if (A.IsEmpty || B.IsEmpty || C.IsEmpty) return 0.0;
            return A.X * B.Y + B.X * C.Y + C.X * A.Y - B.X * A.Y - A.X * C.Y - C.X * B.Y;
        }

        /// <summary>
        /// Fields split on ';': field 0 must be four characters whose last picks the type, field 1
        /// holds x,y for a point, field 3 a flat x1,y1,x2,y2 list.
        /// </summary>
        public static List<Entities.PointD> ParseGeometryString(string geometryString)
        {
            var result = new List<Entities.PointD>();

            if (string.IsNullOrEmpty(geometryString)) return result;

            var split = geometryString.Split(';');

            var geometryType = DBGeometryType.UNKNOWN;
            if (split.Count() > 0 && split[0].Count() == 4)
            {
                switch (split[0][3])
                {
                    case '1': geometryType = DBGeometryType.POINT; break;
                    case '2': geometryType = DBGeometryType.LINESTRING; break;
                    case '3': geometryType = DBGeometryType.POLYGON; break;
                }
            }

            // punkt
            if (geometryType == DBGeometryType.POINT && split.Count() > 1)
            {
                if (!string.IsNullOrEmpty(split[1]))
                {
                    var coordinates = split[1].Split(',');
                    if (coordinates.Count() == 2)
                    {
                        result = new List<Entities.PointD>();
                        // Invariant culture, so '.' is the decimal separator whatever the server
                        // locale; a non-numeric value throws FormatException.
                        result.Add(new Entities.PointD(Convert.ToDouble(coordinates[0], System.Globalization.CultureInfo.InvariantCulture),
                                                       Convert.ToDouble(coordinates[1], System.Globalization.CultureInfo.InvariantCulture)));
                    }
                }
            }
            
            if (split.Count() > 2 && !string.IsNullOrEmpty(split[2]))
            {
                var rgb = split[2].Split(',');
                if (rgb.Count() == 3)
                {
                    // Each of the three comma-separated parts must be an integer or
                    // Convert.ToInt32 throws.
                    int r = Convert.ToInt32(rgb[0]);
                    int g = Convert.ToInt32(rgb[1]);
                    int b = Convert.ToInt32(rgb[2]);
                }
            }
            // A non-empty field 3 replaces any point from field 1, whatever the type; it needs an
            // even count, e.g. 1.5,2,3.5,4 gives (1.5,2) and (3.5,4).
            if (split.Count() > 3 && !string.IsNullOrEmpty(split[3]))
            {
                result = new List<Entities.PointD>();
                var coordinates = split[3].Split(',');
                for (int i = 0; i < coordinates.Count(); i+=2)
                {
                    result.Add(new Entities.PointD(Convert.ToDouble(coordinates[i], System.Globalization.CultureInfo.InvariantCulture), Convert.ToDouble(coordinates[i + 1], System.Globalization.CultureInfo.InvariantCulture)));
                }
            }

            return result;
        }

        /// <summary>
        /// Rotates by angle radians about rotationPoint, counter-clockwise with Y up; (1,0) turned
        /// π/2 about the origin gives about (0,1).
        /// </summary>
        public static Entities.PointD RotatePoint(Entities.PointD point, float angle, Entities.PointD rotationPoint)
        {
            double x = (point.X - rotationPoint.X) * Math.Cos(angle) - (point.Y - rotationPoint.Y) * Math.Sin(angle) + rotationPoint.X;
            double y = (point.X - rotationPoint.X) * Math.Sin(angle) + (point.Y - rotationPoint.Y) * Math.Cos(angle) + rotationPoint.Y;
            return new Entities.PointD(x, y);
        }

        /// <summary>
        /// Reads a one-byte length (0 to 255), decodes that many bytes with code page 1250, then
        /// XML-escapes the text, so &lt;, &gt;, &amp;, quotes and apostrophes come back as
        /// entities.
        /// </summary>
        public static string ReadStringEx(BinaryReader reader)
        {
            Byte length = reader.ReadByte();
            byte[] data = reader.ReadBytes(length);

            var encoding = Encoding.GetEncoding(1250);
            var result = encoding.GetString(data);

            return SecurityElement.Escape(result);
        }

        /// <summary>
        /// Pads the read to a fixed-width field by skipping the remaining bytes. The skip is
        /// measured on the bytes read, that is on the string before it was escaped.
        /// </summary>
        public static string ReadStringEx(BinaryReader reader, int fieldLength)
        {
            string result = ReadStringEx(reader);
            // Decoding undoes the escape to recover the byte count, since code page 1250 maps one
            // byte to one character: a&b escapes to seven characters but counts 3, so fieldLength
            // 10 skips 7 bytes. The length byte lies outside fieldLength.
            int length = WebUtility.HtmlDecode(result).Length;
            if (length < fieldLength)
            {
                reader.ReadBytes(fieldLength - length);
            }
            return result;
        }

        public static int ReadDelphiColor(BinaryReader reader)
        {
            string hex = ConversionUtils.DelphiColorToHex(reader.ReadInt32());
            // HexNumber accepts bare hex digits with no 0x prefix; anything else throws
            // FormatException.
            return int.Parse(hex, System.Globalization.NumberStyles.HexNumber);
        }

        /// <summary>
        /// Joins the messages down the InnerException chain, each followed by a newline: outer A
        /// with inner B gives A, newline, B, newline.
        /// </summary>
        public static string ReadFullErrorMessage(Exception exception)
        {
            if (exception == null)
                return "";

            return exception.Message + Environment.NewLine + ReadFullErrorMessage(exception.InnerException);
        }

        public static HostInfo GetHostInfo(ConnectionInfo connection)
        {
            string remoteIp = "unknown";
            string remoteName = "unknown";
            var remoteIpAddress = connection.RemoteIpAddress;
            if (remoteIpAddress != null)
            {
                remoteIp = remoteIpAddress.MapToIPv4().ToString();
                try
                {
                    // The reverse DNS lookup runs synchronously within the call; any failure
                    // leaves the name as unknown.
                    remoteName = Dns.GetHostEntry(remoteIpAddress).HostName;
                }
                catch { /* do nothing */ }
            }
            return new HostInfo { Ip = remoteIp, Name = remoteName };
        }

        public static bool GetUserId(ClaimsPrincipal claims, out int userId)
        {
            userId = 0;
            // Standard name-identifier claim; a missing claim or a non-integer value returns false
            // with userId 0.
            var user = claims.FindFirst("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/nameidentifier");
            if (user != null && int.TryParse(user.Value, out userId))
            {
                return true;
            }

            return false;
        }

        public static SessionAction SessionActionFromQueryString(QueryString queryString)
        {
            if (queryString.HasValue)
            {
                // ParseQueryString ignores a leading '?'. A repeated key yields comma-joined
                // values, so action=new&action=new gives new,new and thus UNKNOWN.
                var dictionary = System.Web.HttpUtility.ParseQueryString(queryString.Value);
                string action = dictionary.Get("action");
                if (!string.IsNullOrEmpty(action))
                {
                    if (action.ToLower() == "delete")
                        return SessionAction.DELETE;
                    if (action.ToLower() == "new")
                        return SessionAction.NEW;
                }
            }
            return SessionAction.UNKNOWN;
        }

        /// <summary>
        /// Null-tolerant variant of GetUserId: a null principal or missing claim gives null,
        /// otherwise the claim value goes through ConversionUtils.StringToInt.
        /// </summary>
        public static int? GetUserIdFromClaims(ClaimsPrincipal claims)
        {
            if (claims == null) return null;
            var userIdClaim = claims.FindFirst(claim => claim.Type == "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/nameidentifier");
            if (userIdClaim == null) return null;

            return ConversionUtils.StringToInt(userIdClaim.Value);
        }

        /// <summary>
        /// Vincenty inverse formula on WGS84, in metres. startPoint is
        /// (lon1, lat1) and finishPoint is (lon2, lat2). The loop repeats until lambda changes by
        /// less than 1e-5 rad and has no iteration cap. Coincident points return 0.
        /// </summary>
        public static double GetDistance(Entities.PointD startPoint, Entities.PointD finishPoint)
        {
            double fLon1 = startPoint.X * Math.PI / 180d;
            double fLat1 = startPoint.Y * Math.PI / 180d;
            double fLon2 = finishPoint.X * Math.PI / 180d;
            double fLat2 = finishPoint.Y * Math.PI / 180d;

            // Equals 1 − flattening; B and C are then tangents of the reduced latitudes, F and G
            // their cosines, and BF, CG their sines.
            double A = 0.9966471893352243d;

            double B = A * Math.Tan(fLat1);
            double C = A * Math.Tan(fLat2);

            double F = 1d / Math.Sqrt(1d + B * B);
            double G = 1d / Math.Sqrt(1d + C * C);

            double BF = B * F;
            double CG = C * G;
            double LRad = fLon2 - fLon1;
            // Lambda starts as the longitude difference L and is refined on each pass.
            double Lambda = LRad;

            double semiMinorAxis = 6356752.314245;
            double flattening = 0.003352810664775694d;

            double sigma;
            double sinSigma;
            double cosSigma;
            double CosAlpha2;
            double Cos2SigmaM;
            double last;

            do
            {
                double SinL = Math.Sin(Lambda);
                double CosL = Math.Cos(Lambda);

                double GSinL2 = G * SinL * (G * SinL);
                double FCG = F * CG;
                double BFGCosL = BF * G * CosL;

                // sin σ from the reduced latitudes and the current lambda; zero means the points
                // coincide.
                sinSigma = Math.Sqrt(GSinL2 + (FCG - BFGCosL) * (FCG - BFGCosL));
                if (sinSigma == 0d)
                    return 0d;

                cosSigma = BF * CG + F * G * CosL;
                sigma = Math.Atan2(sinSigma, cosSigma);

                double SinAlpha = F * G * SinL / sinSigma;
                CosAlpha2 = 1d - SinAlpha * SinAlpha;

                // Both points on the equator give CosAlpha2 = 0, where Cos2SigmaM is 0.
                Cos2SigmaM = CosAlpha2 != 0d ? cosSigma - 2d * BF * CG / CosAlpha2 : 0d;

                // The leading constant equals flattening / 16, making C4B Vincenty's C term.
                double C4B = 0.00020955066654848088d * CosAlpha2 * (4d + flattening * (4d - 3d * CosAlpha2));

                last = Lambda;
                Lambda = LRad + (1d - C4B) * flattening * SinAlpha * (sigma + C4B * sinSigma * (Cos2SigmaM + C4B * cosSigma * (-1d + 2d * Cos2SigmaM * Cos2SigmaM)));
                last = Lambda - last;

            } while (!(Math.Abs(last) < 0.00001d));

            // u² = cos²α (a² − b²) / b² with a = 6378137 m; the locals a and b below are
            // Vincenty's A and B series, not the axes.
            double Squared = CosAlpha2 * (6378137d * 6378137d - semiMinorAxis * semiMinorAxis) / (semiMinorAxis * semiMinorAxis);

            double SquaredDivision = Squared / 16384d;
            double a = 1 + SquaredDivision * (4096d + Squared * (-768d + Squared * (320d - 175 * Squared)));

            SquaredDivision = Squared / 1024d;
            double b = SquaredDivision * (256 + Squared * (-128 + Squared * (74 - 47 * Squared)));

            double Cos2Power = Cos2SigmaM * Cos2SigmaM;
            // Δσ, the correction subtracted from σ; the result is semiMinorAxis · A · (σ − Δσ).
            double m = b * sinSigma * (Cos2SigmaM + b / 4d * (cosSigma * (-1d + 2d * Cos2Power) - b / 6d * Cos2SigmaM * (-3d + 4d * sinSigma * sinSigma) * (-3d + 4 * Cos2Power)));

            return semiMinorAxis * a * (sigma - m);
        }

        /// <summary>
        /// Flattens JSON into parametersList: scalar properties go into the last collection,
        /// created if the list is empty, and each array element opens a new one, filled from the
        /// element when it is an object. {"a":1,"items":[{"b":2},{"b":3}]} gives {a=1}, {b=2},
        /// {b=3}.
        /// </summary>
        public static void ExtractValues(JToken data, ref List<NameValueCollection> parametersList)
        {
            if (data is JObject)
            {
                foreach (JProperty p in ((JObject)data).Properties())
                {
                    var value = p.Value as JArray;
                    if (value != null)
                    {
                        foreach (var x in value)
                        {
                            parametersList.Add(new NameValueCollection());
                            // Elements that are not objects leave the new collection empty.
                            JToken innerValue = x as JObject;
                            if (innerValue != null)
                                ExtractValues(innerValue, ref parametersList);
                        }
                    }
                    else
                    {
                        if (parametersList.Count == 0)
                            parametersList.Add(new NameValueCollection());

                        // Non-array values, nested objects included, are stored as their ToString
                        // text; scalars that follow an array land in the collection its last
                        // element opened.
                        parametersList.Last().Add(p.Name, p.Value.ToString());
                    }
                }
            }
            else if (data is JArray)
            {
                foreach (var x in ((JArray)data))
                {
                    parametersList.Add(new NameValueCollection());
                    JToken innerValue = x as JObject;
                    if (innerValue != null)
                        ExtractValues(innerValue, ref parametersList);
                }
            }
        }

        // 3.0 CylaVia5 umożliwia szybkie rozpoznanie typu obiektu graficznego po części nazwy PMP
        // _POINT, _LINESTRING, _POLYGON
        public static string ParsePassportTypeName(this string value, out DBGeometryType geometryType)
        {
            // Case-sensitive match on the text from the last '_': ROADS_LINESTRING gives ROADS and
            // LINESTRING, while ROAD_SIGN or a name without '_' comes back whole with UNKNOWN.
            string name = value;
            geometryType = DBGeometryType.UNKNOWN;
            var ind = name.LastIndexOf('_');
            var suffix = ind >= 0 ? name.Substring(ind) : "";
            switch (suffix)
            {
                case "_POINT": geometryType = DBGeometryType.POINT; break;
                case "_LINESTRING": geometryType = DBGeometryType.LINESTRING; break;
                case "_POLYGON": geometryType = DBGeometryType.POLYGON; break;
            }
            return geometryType != DBGeometryType.UNKNOWN ? name.Substring(0, ind) : name;
        }
    }
}
