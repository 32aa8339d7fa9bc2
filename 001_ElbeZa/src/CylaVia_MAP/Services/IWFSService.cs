/*
 * Contract producing WFS XML for capabilities, feature type description, a feature query over a
 * rectangle with optional paging, and a hits response.
 */
using ElbeZa.Entities;
using Microsoft.AspNetCore.Http;

namespace CylaVia_MAP.Services
{
    public interface IWFSService
    {
        string PrepareGetCapabilities(HttpRequest request);

        string PrepareDescribeFeatureType(string typenames, string authorization);

        string CreateWfs(string typenames, string epsg, PointD leftTop, PointD rightBottom, int? startindex, int? count, HttpRequest request);

        string CreateWfsHits(string typenames, HttpRequest request);
    }
}
