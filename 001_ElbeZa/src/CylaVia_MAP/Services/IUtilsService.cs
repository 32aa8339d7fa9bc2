/*
 * Helper contract that reads JSON over HTTP and reports the status code, converts a bbox in a
 * given CRS to WGS84 corners with a success flag, and lists passport types.
 */
using ElbeZa.Entities;
using System.Collections.Generic;
using System.Net;

namespace CylaVia_MAP.Services
{
    public interface IUtilsService
    {
        string ReadHttpJsonData(string url, string authorization, out HttpStatusCode statusCode);

        bool BBoxToWgs84BBox(string bbox, string crs, out PointD leftTop, out PointD rightBottom);
        
        List<PassportTypeEx> GetPassportTypeExList(string authorization, bool separateByGeometryType);
    }
}
