/*
 * Contract returning picture groups as GeoJSON for a geographic bbox string and an authorization
 * value.
 */
using CylaVia_MAP.Entities;

namespace CylaVia_MAP.Services
{
    public interface IPictureGeoJSONService
    {
        GeoJSON GetPictureGroupsGeoJSON(string geographicBBox, string authorization);
    }
}
