/*
 * Gathers helpers used across the application. StoredSQL fetches named SQL text from the database
 * through a stored function, turns its hex text into bytes, decrypts them with the licence service
 * and collapses whitespace, with the cache service in front of that load. Utils is stateless and
 * static: planar and spherical geometry on PointD values, readers for length-prefixed binary
 * fields, request and claims lookups, and flattening of JSON into name/value collections.
 * NotificationHub is a SignalR hub that registers each authenticated connection with the
 * connected-user service on connect and removes it on disconnect.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.SignalR;
using ElbeZa.Services;
using System.Web;
using Microsoft.AspNetCore.Http;
using ElbeZa.Entities;
using System.Security.Claims;
using Newtonsoft.Json.Linq;

namespace ElbeZa.Helpers
{
    /// <summary>
    /// Holds the three injected services it needs to load SQL text by name, and keeps no other
    /// state.
    /// </summary>
    public class StoredSQL
    {
        private readonly IDBService _dbService;
        private readonly ICacheService _cacheService;
        private readonly ILicenceService _licenceService;

        public StoredSQL(IDBService dbService, ICacheService cacheService, ILicenceService licenceService)
        {
            _dbService = dbService;
            _cacheService = cacheService;
            _licenceService = licenceService;
        }

        public string GetStoredSQL(string queryName)
        {
            // Passes LoadStoredSQL as the loader the cache service can call, so callers normally
            // go through this method and not through LoadStoredSQL directly.
            return _cacheService.GetStoredSQL(queryName, LoadStoredSQL);
        }

        public string LoadStoredSQL(string queryName)
        {
            string query = "";

            // The name goes into a SQL string literal, so null becomes an empty string and each
            // single quote is doubled, for example O'Neil becomes O''Neil.
            DBRecords dbRecords = _dbService.ExecuteQuery(string.Format("select REST.GETRESTINFO('{0}') as VALUE from dual", (queryName ?? "").Replace("'", "''")));
            DBRecord dbRecord = dbRecords.FirstOrDefault();
            
            // A missing row or an empty VALUE column leaves query empty, and the method then
            // returns "" without trying to decrypt.
            if (dbRecord != null)
                query = dbRecord.GetString("VALUE", "").ToLower();

            if (string.IsNullOrEmpty(query))
            {
                return "";
            }

            // The value is read as hex text with two characters per byte, so an even length is
            // expected; for example "a1ff" becomes the bytes 161 and 255.
            byte[] binaryChunk = new byte[query.Length / 2];
            for (int i = 0; i < query.Length; i += 2)
                binaryChunk[i / 2] = Convert.ToByte(query[i] + "" + query[i + 1], 16);

            // The decoded bytes are handed to the licence service, which returns the decrypted SQL
            // text.
            query = _licenceService.DecryptStringFromBytes(binaryChunk);
            // Every run of whitespace, including newlines and tabs, becomes one space, so a
            // multi-line query comes back on a single line.
            query = Regex.Replace(query, @"\s+", " ");

            return query;
        }
    }
    

    /// <summary>
    /// Carries a client's address and resolved host name, both filled by GetHostInfo.
    /// </summary>
    public class HostInfo
    {
        public string Ip { get; set; }
        public string Name { get; set; }
    }

    /// <summary>
    /// Stateless static helpers, so any method can be called on its own without setup.
    /// </summary>
    public class Utils
    {
        /// <summary>
        /// Finds the bounding box of the points and passes it as minX, maxY, maxX, minY; with an
        /// empty array the extremes stay at double.MaxValue and double.MinValue.
        /// </summary>
        public static RectangleD CalcMBR(PointD[] pts)
        {
            double minX = double.MaxValue;
            double maxX = double.MinValue;
            double minY = double.MaxValue;
            double maxY = double.MinValue;
            foreach (PointD pt in pts)
            {
                minX = Math.Min(minX, pt.X);
                maxX = Math.Max(maxX, pt.X);
                minY = Math.Min(minY, pt.Y);
                maxY = Math.Max(maxY, pt.Y);
            }
            return new RectangleD(minX, maxY, maxX, minY);
        }

        /// <summary>
        /// Points come from the parametric ellipse with semi-axes a and b, rotated by angle degrees
        /// about the centre (x, y).
        /// </summary>
        public static PointD[] EllipseToPointArray(double x, double y, double a, double b, double angle, int steps)
        {
            // generate points
            List<PointD> allPoints = new List<PointD>();
            double beta = angle * Math.PI / 180.0;
            double sinbeta = Math.Sin(beta);
            double cosbeta = Math.Cos(beta);
            // The step is the integer 360 / steps, so steps = 36 gives 10-degree steps and 36
            // points, while steps = 7 gives 51-degree steps and 8 points, at 0 to 357 degrees.
            for (int i = 0; i < 360; i += 360 / steps)
            {
                double alpha = i * Math.PI / 180.0;
                double sinalpha = Math.Sin(alpha);
                double cosalpha = Math.Cos(alpha);
                double pointX = x + (a * cosalpha * cosbeta - b * sinalpha * sinbeta);
                double pointY = y + (a * cosalpha * sinbeta + b * sinalpha * cosbeta);
                allPoints.Add(new PointD(pointX, pointY));
            }
            // Closes the ring by repeating the first point when the last one differs, which
            // happens whenever the loop does not land back on 360 degrees.
            if (allPoints.Last().X != allPoints.First().X || allPoints.Last().Y != allPoints.First().Y)
            {
                allPoints.Add(allPoints.First());
            }
            return allPoints.ToArray();
        }

        public static double CalcLength(PointD pt1, PointD pt2)
        {
            // An empty point on either side yields length 0 and not a distance from the origin.
            if (pt1.IsEmpty || pt2.IsEmpty)
            {
                return 0;
            }
            return Math.Sqrt(Math.Pow(pt2.X - pt1.X, 2) + Math.Pow(pt2.Y - pt1.Y, 2));
        }

        public static bool ForwardCalc(PointD ptStart, double distance, double azimuth, out PointD pt)
        {
            pt = new PointD();
            if (ptStart.IsEmpty)
            {
                return false;
            }

            // Great-circle forward step on a sphere of radius 6378137 m. X and Y are degrees
            // (longitude, latitude) while azimuth is already in radians. For example, distance
            // 6378137 gives dr = 1 radian of arc.
            double lon0 = (ptStart.X * Math.PI) / 180;
            double lat0 = (ptStart.Y * Math.PI) / 180;
            // At a pole cos(lat0) is about zero, and any heading with a nonzero east-west part is
            // rejected there; due north or south still goes ahead.
            if (Math.Abs(Math.Cos(lat0)) < 5e-11 && !(Math.Abs(Math.Sin(azimuth)) < 5e-11))
            {
                return false;
            }
            double dr = distance / 6378137;
            double lon1 = 0.0;
            double lat1 = 0.0;
            // Spherical law of cosines for the destination latitude, with dr as the angular
            // distance in radians.
            lat1 = Math.Asin(Math.Sin(lat0) * Math.Cos(dr) + Math.Cos(lat0) * Math.Sin(dr) * Math.Cos(azimuth));
            if (Math.Abs(Math.Cos(lat1)) < 5e-11)
            {
                lon1 = 0.0;
            }
            else
            {
                double f = Math.Atan2(Math.Sin(azimuth) * Math.Sin(dr) * Math.Cos(lat0), Math.Cos(dr) - Math.Sin(lat0) * Math.Sin(lat1));
                // Jmod wraps the new longitude into [-π, π); for example lon0 - f = 3.5 gives
                // Jmod(3.5 + π, 2π) - π ≈ -2.783.
                lon1 = Jmod(lon0 - f + Math.PI, 2 * Math.PI) - Math.PI;
            }
            pt.X = (lon1 * 180) / Math.PI;
            pt.Y = (lat1 * 180) / Math.PI;
            return true;
        }

        /// <summary>
        /// Measures the signed angle at the origin from the positive Y axis to pt; for pt = (1, 0)
        /// FindAngle gives π/2, and because Det is 100 &gt; 0 the result is -π/2.
        /// </summary>
        public static double CalcAzimuth(PointD pt)
        {
            PointD ptA = new PointD(0.0, 100.0);
            PointD ptB = new PointD(0.0, 0.0);
            PointD ptC = pt;
            double d = FindAngle(ptA, ptB, ptC);
            // A point straight down such as (0, -5) gives cos = -1, which FindAngle leaves as 0,
            // so the value is replaced here by π.
            if (d == 0.0 && pt.Y < 0.0)
            {
                d = DegToRad(180.0);
            }
            return d;
        }

        /// <summary>
        /// Floored modulus whose result takes the sign of y, for example Jmod(-1, 2π) = 2π - 1,
        /// unlike the % operator, which would give -1.
        /// </summary>
        public static double Jmod(double x, double y)
        {
            return x - y * Math.Floor(x / y);
        }

        /// <summary>
        /// Returns the angle at vertex B, found from the squared side lengths by the law of
        /// cosines.
        /// </summary>
        public static double FindAngle(PointD A, PointD B, PointD C)
        {
            double result = 0.0;
            if (A.IsEmpty || B.IsEmpty || C.IsEmpty)
            {
                return result;
            }
            double ab2 = Math.Pow(A.X - B.X, 2.0) + Math.Pow(A.Y - B.Y, 2.0);
            double bc2 = Math.Pow(B.X - C.X, 2.0) + Math.Pow(B.Y - C.Y, 2.0);
            double ac2 = Math.Pow(A.X - C.X, 2.0) + Math.Pow(A.Y - C.Y, 2.0);
            if (ab2 != 0.0 && bc2 != 0.0)
            {
                double cos = (ab2 + bc2 - ac2) / (2.0 * Math.Sqrt(ab2) * Math.Sqrt(bc2));
                // Only values strictly inside (-1, 1) are used, so collinear points, at 0 or at a
                // straight angle, both give 0.
                if (cos > -1.0 && cos < 1.0)
                {
                    result = Math.Acos(cos);
                }
            }
            // The sign comes from orientation: a positive determinant flips the angle to negative.
            if (Det(A, B, C) > 0.0)
            {
                result = -result;
            }
            return result;
        }

        public static double DegToRad(double angle)
        {
            return Math.PI * angle / 180.0;
        }

        public static double RadToDeg(double angle)
        {
            return angle * (180.0 / Math.PI);
        }

        /// <summary>
        /// Twice the signed area of triangle ABC by the shoelace formula: positive for
        /// counterclockwise order in y-up axes, and 0 if any point is empty.
        /// </summary>
        public static double Det(PointD A, PointD B, PointD C)
        {
            if (A.IsEmpty || B.IsEmpty || C.IsEmpty)
            {
                return 0.0;
            }
            return A.X * B.Y + B.X * C.Y + C.X * A.Y - B.X * A.Y - A.X * C.Y - C.X * B.Y;
        }

        /// <summary>
        /// Expects semicolon-separated fields, where the fourth character of a four-character first
        /// field picks POINT, LINESTRING or POLYGON, and any other value stays UNKNOWN.
        /// </summary>
        public static List<PointD> ParseGeometryString(string geometryString)
        {
            List<PointD> result = new List<PointD>();
            if (String.IsNullOrEmpty(geometryString))
                return result;

            string[] values = geometryString.Split(';');

            DBGeometryType geometryType = DBGeometryType.UNKNOWN;
            if (values.Count() > 0 && values[0].Count() == 4)
                switch (values[0][3])
                {
                    case '1':
                        geometryType = DBGeometryType.POINT;
                        break;
                    case '2':
                        geometryType = DBGeometryType.LINESTRING;
                        break;
                    case '3':
                        geometryType = DBGeometryType.POLYGON;
                        break;
                }

            // A single "x,y" pair in the second field is used only for POINT and is parsed with
            // the invariant culture, so the decimal separator is always a dot.
            if (geometryType == DBGeometryType.POINT && values.Count() > 1 && !String.IsNullOrEmpty(values[1]))
            {
                string[] coordinates = values[1].Split(',');
                if (coordinates.Count() == 2)
                {
                    result = new List<PointD>();
                    result.Add(new PointD(Convert.ToDouble(coordinates[0], System.Globalization.CultureInfo.InvariantCulture), Convert.ToDouble(coordinates[1], System.Globalization.CultureInfo.InvariantCulture)));
                }
            }
            if (values.Count() > 2 && !String.IsNullOrEmpty(values[2]))
            {
                string[] rgb = values[2].Split(',');
                if (rgb.Count() == 3)
                {
                    int r = Convert.ToInt32(rgb[0]);
                    int g = Convert.ToInt32(rgb[1]);
                    int b = Convert.ToInt32(rgb[2]);
                }
            }
            // The fourth field, whenever present, replaces any earlier result and is read as x,y
            // pairs; for example "0002;;;1,2,3,4" yields (1,2) and (3,4).
            if (values.Count() > 3 && !String.IsNullOrEmpty(values[3]))
            {
                result = new List<PointD>();
                string[] coordinates = values[3].Split(',');
                for (int i = 0; i < coordinates.Count(); i += 2)
                    result.Add(new PointD(Convert.ToDouble(coordinates[i], System.Globalization.CultureInfo.InvariantCulture), Convert.ToDouble(coordinates[i + 1], System.Globalization.CultureInfo.InvariantCulture)));
            }

            return result;
        }

        /// <summary>
        /// Obraca punkt o zadany kąt <br/>
        /// Kąt podaje się w radianach
        /// </summary>
        /// <param name="point">punkt, któremu obracamy</param>
        /// <param name="angle">kąt</param>
        /// <param name="rotationPoint">punkt startowy</param>
        /// <returns></returns>
        public static PointD RotatePoint(PointD point, float angle, PointD rotationPoint)
        {
            // Moves the point so the rotation point is at the origin, applies the standard
            // rotation matrix and moves it back; (1,0) about the origin by π/2 gives about (0,1).
            double xnew = (point.X - rotationPoint.X) * Math.Cos(angle) - (point.Y - rotationPoint.Y) * Math.Sin(angle) + rotationPoint.X;
            double ynew = (point.X - rotationPoint.X) * Math.Sin(angle) + (point.Y - rotationPoint.Y) * Math.Cos(angle) + rotationPoint.Y;
            return new PointD(xnew, ynew);
        }

        /// <summary>
        /// Reads a string prefixed by a one-byte length, so at most 255 bytes, decoded with Windows
        /// code page 1250 and then XML-escaped, so &amp; becomes &amp;amp; and &lt; becomes
        /// &amp;lt;.
        /// </summary>
        public static string ReadStringEx(BinaryReader reader)
        {
            byte length = reader.ReadByte();
            byte[] WinAnsiData = reader.ReadBytes(length);

            // On .NET Core code page 1250 is available only after a code-pages encoding provider
            // has been registered.
            Encoding WinAnsiEncoding = Encoding.GetEncoding(1250);

            string result = WinAnsiEncoding.GetString(WinAnsiData);
            return System.Security.SecurityElement.Escape(result);
        }

        public static string ReadStringEx(BinaryReader reader, int fieldLength)
        {
            long start = reader.BaseStream.Position;
            string result = ReadStringEx(reader);
            // Bytes consumed minus the length byte, which is the number of string bytes actually
            // read.
            int read = (int)(reader.BaseStream.Position - start) - 1;
            // Pads out a fixed-width field: with fieldLength 20 and a 5-byte string, 15 more bytes
            // are skipped, so 21 bytes are consumed in all; longer strings skip nothing.
            if (read < fieldLength)
            {
                byte[] trash = reader.ReadBytes(fieldLength - read);
            }
            return result;
        }

        public static int ReadDelphiColor(BinaryReader reader)
        {
            // The 32-bit value is turned into hex text by ConversionUtils and parsed back as a hex
            // integer.
            string hex = ConversionUtils.DelphiColorToHex(reader.ReadInt32());

            int result = int.Parse(hex,
              System.Globalization.NumberStyles.HexNumber);

            return result;
        }

        public static string ReadFullErrorMessage(Exception exception)
        {
            if (exception is null)
            {
                return "";
            }
            else
            {
                // Walks the InnerException chain and appends each message with a newline; one
                // inner exception gives "outer\ninner\n", ending with a newline.
                return exception.Message + Environment.NewLine + ReadFullErrorMessage(exception.InnerException);
            }
        }

        public static HostInfo GetHostInfo(ConnectionInfo connection)
        {
            string ip = "unknown";
            string name = "unknown";
            var remoteIpAddress = connection.RemoteIpAddress;
            if (remoteIpAddress is not null)
            {
                // IPv6-mapped IPv4 addresses are shown in dotted IPv4 form.
                ip = remoteIpAddress.MapToIPv4().ToString();

                try
                {
                    // Reverse DNS lookup that blocks the caller; any failure keeps the name
                    // "unknown" and leaves the IP as it was.
                    name = Dns.GetHostEntry(remoteIpAddress).HostName;
                }
                catch
                {
                    // ignored
                }
            }

            return new HostInfo { Ip = ip, Name = name };
        }


        public static bool GetUserId(ClaimsPrincipal claims, out int userId)
        {
            userId = 0;
            Claim claim = claims.FindFirst(ClaimTypes.NameIdentifier);
            // A missing claim or a value that is not an integer returns false, and userId is 0 in
            // both cases.
            if (claim != null && int.TryParse(claim.Value, out userId))
            {
                return true;
            }
            return false;
        }

        public static SessionAction SessionActionFromQueryString(QueryString queryString)
        {
            if (queryString.HasValue)
            {
                // NameValueCollection.Get joins repeated keys with commas, so
                // "?action=new&action=new" yields "new,new" and falls through to UNKNOWN.
                NameValueCollection query = HttpUtility.ParseQueryString(queryString.Value);
                string action = query.Get("action");
                if (!String.IsNullOrEmpty(action))
                {
                    if (action.ToLower() == "delete")
                    {
                        return SessionAction.DELETE;
                    }
                    else if (action.ToLower() == "new")
                    {
                        return SessionAction.NEW;
                    }
                }
            }
            return SessionAction.UNKNOWN;
        }

        /// <summary>
        /// Null principal or missing NameIdentifier claim gives null; otherwise the conversion of
        /// the claim value is left to ConversionUtils.StringToInt.
        /// </summary>
        public static int? GetUserIdFromClaims(ClaimsPrincipal claims)
        {
            if (claims is null)
            {
                return null;
            }
            var claim = claims.FindFirst((item) => item.Type == ClaimTypes.NameIdentifier);
            if (claim is null)
            {
                return null;
            }
            return ConversionUtils.StringToInt(claim.Value);
        }

        /// <summary>
        /// X and Y are longitude and latitude in degrees; the fixed constants and the iteration on
        /// the longitude difference produce the distance on the scale of the final multiplier.
        /// </summary>
        public static double GetDistance(PointD startPoint, PointD finishPoint)
        {
            double fLon1 = startPoint.X * Math.PI / 180;
            double fLat1 = startPoint.Y * Math.PI / 180;
            double fLon2 = finishPoint.X * Math.PI / 180;
            double fLat2 = finishPoint.Y * Math.PI / 180;
            double B = 0.99664718933522428 * Math.Tan(fLat1);
            double C = 0.99664718933522428 * Math.Tan(fLat2);
            double F = 1.0 / Math.Sqrt(1.0 + B * B);
            double G = 1.0 / Math.Sqrt(1.0 + C * C);
            double BF = B * F;
            double CG = C * G;
            double LRad = fLon2 - fLon1;
            double Lambda = LRad;
            double last;
            double GSinL2;
            double sinSigma;
            double cosSigma;
            double sigma;
            double CosAlpha2;
            double Cos2SigmaM;
            double Squared;
            double a;
            double b;
            double Cos2Power;
            double m;
            // Recomputes Lambda from the current sigma and azimuth terms until two passes differ
            // by less than 1E-05.
            do
            {
                double SinL = Math.Sin(Lambda);
                double CosL = Math.Cos(Lambda);
                GSinL2 = G * SinL * (G * SinL);
                double FCG = F * CG;
                double BFGCosL = BF * G * CosL;
                sinSigma = Math.Sqrt(GSinL2 + (FCG - BFGCosL) * (FCG - BFGCosL));
                if (sinSigma == 0) return 0; // the same point
                cosSigma = BF * CG + F * G * CosL;
                sigma = Math.Atan2(sinSigma, cosSigma);
                double SinAlpha = F * G * SinL / sinSigma;
                CosAlpha2 = 1.0 - SinAlpha * SinAlpha;
                Cos2SigmaM = cosSigma - 2.0 * BF * CG / CosAlpha2;
                if (double.IsNaN(Cos2SigmaM)) Cos2SigmaM = 0; // both points on the equator
                double C4B = 0.00020955066654848088 * CosAlpha2 * (4.0 + 0.003352810664775694 * (4.0 - 3.0 * CosAlpha2));
                last = Lambda;
                Lambda = LRad + (1.0 - C4B) * 0.003352810664775694 * SinAlpha * (sigma + C4B * sinSigma * (Cos2SigmaM + C4B * cosSigma * (-1.0 + 2.0 * Cos2SigmaM * Cos2SigmaM)));
                last = Lambda - last;
            }
            while (!(Math.Abs(last) < 1E-05));
            // Series coefficients a and b depend only on CosAlpha2, and m is the correction
            // subtracted from sigma before scaling.
            Squared = CosAlpha2 * 272331606109.84375 / 40408299984659.16;
            a = 1.0 + Squared / 16384.0 * (4096.0 + Squared * (-768.0 + Squared * (320.0 - 175.0 * Squared)));
            b = Squared / 1024.0 * (256.0 + Squared * (-128.0 + Squared * (74.0 - 47.0 * Squared)));
            Cos2Power = Cos2SigmaM * Cos2SigmaM;
            m = b * sinSigma * (Cos2SigmaM + b / 4.0 * (cosSigma * (-1.0 + 2.0 * Cos2Power) - b / 6.0 * Cos2SigmaM * (-3.0 + 4.0 * sinSigma * sinSigma) * (-3.0 + 4.0 * Cos2Power)));
            return 6356752.3142450005 * a * (sigma - m);
        }

        /// <summary>
        /// Flattens JSON into collections: each array element starts a new collection, and scalar
        /// properties go into the most recent one.
        /// </summary>
        public static void ExtractValues(JToken data, ref List<NameValueCollection> parametersList)
        {
            if (data is JObject objectToken)
            {
                // Iterate over the properties of the object
                foreach (JProperty property in objectToken.Properties())
                {
                    if (property.Value is JArray arrayValue)
                    {
                        // If the value is an array, add its values to the list
                        foreach (JToken value in arrayValue)
                        {
                            parametersList.Add(new NameValueCollection());
                            if (value is JObject objectValue)
                            {
                                ExtractValues(objectValue, ref parametersList);
                            }
                        }
                    }
                    else
                    {
                        // With {"a":1,"items":[{"b":2},{"b":3}],"c":4} the result is [{a=1},
                        // {b=2}, {b=3, c=4}], because c lands in the collection opened for the
                        // last array element.
                        if (parametersList.Count == 0)
                        {
                            parametersList.Add(new NameValueCollection());
                        }
                        // Otherwise, add the value to the list
                        parametersList.Last().Add(property.Name, property.Value.ToString());
                    }
                }
            }
            else if (data is JArray)
            {
                // If the root is an array, iterate over its values
                foreach (JToken value in (JArray)data)
                {
                    // Array elements that are not objects still add an empty collection.
                    parametersList.Add(new NameValueCollection());
                    if (value is JObject objectData)
                    {
                        ExtractValues(objectData, ref parametersList);
                    }
                }
            }
        }

        /// <summary>
        /// Splits a trailing geometry suffix off a name, so "ROADS_LINESTRING" returns "ROADS" with
        /// LINESTRING; matching is case-sensitive and "ROADS_X" comes back unchanged with UNKNOWN.
        /// </summary>
        public static string ParsePassportTypeName(string value, out DBGeometryType geometryType)
        {
            string name = value;
            geometryType = DBGeometryType.UNKNOWN;

            int foundedIndex = name.LastIndexOf('_');
            string type = (foundedIndex >= 0) ? name.Substring(foundedIndex) : "";
            switch (type)
            {
                case "_POINT":
                    geometryType = DBGeometryType.POINT;
                    break;
                case "_LINESTRING":
                    geometryType = DBGeometryType.LINESTRING;
                    break;
                case "_POLYGON":
                    geometryType = DBGeometryType.POLYGON;
                    break;
            }

            if (geometryType != DBGeometryType.UNKNOWN)
            {
                return name.Substring(0, foundedIndex);
            }

            return name;
        }

    }

    /// <summary>
    /// Only clients that authenticate with the JwtAuthentication scheme can connect, so
    /// Context.User is filled by that scheme.
    /// </summary>
    [Authorize(AuthenticationSchemes = "JwtAuthentication")]
    public class NotificationHub : Hub
    {
        private readonly IConnectedUserService _connectedUserService;
        public NotificationHub(IConnectedUserService connectedUserService)
        {
            _connectedUserService = connectedUserService;
        }

        public override Task OnConnectedAsync()
        {
            // Each connection is registered with the user and connection id; removal on disconnect
            // takes both.
            _connectedUserService.AddConnectedUser(Context.User, Context.ConnectionId);
            return base.OnConnectedAsync();
        }

        public override Task OnDisconnectedAsync(Exception exception)
        {
            // Removes the same user and connection pair that OnConnectedAsync registered, before
            // the base handler runs.
            _connectedUserService.RemoveConnectedUser(Context.User, Context.ConnectionId);
            return base.OnDisconnectedAsync(exception);
        }
    }
}
