/*
 * Contract behind the passport GeoJSON endpoints: reads by geographic bbox or by id, plus
 * asynchronous add and coordinate update, each taking an optional view id and the caller's
 * authorization.
 */
using CylaVia_MAP.Entities;
using ElbeZa.Entities;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CylaVia_MAP.Services
{
    public interface IWFSGeoJSONService
    {
        GeoJSON GetWFSGeoJSON(string passportType, int? viewId, string passportSubtype, string geographicBBox, string authorization);

        GeoJSON GetWFSGeoJSON(string passportType, int id, int? viewId, string authorization);

        Task<GeoJSON> AddPassport(string passportType, int? viewId, GeometryAttr geometryAttr, string authorization);

        Task<GeoJSON> UpdateCoordinates(string passportType, int id, int? viewId, List<PointD> coordinates, string authorization);
    }
}
