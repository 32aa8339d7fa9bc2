/*
 * Contract rendering a WMS bitmap for layers, size and WGS84 corners, and building capabilities
 * XML.
 */
using ElbeZa.Entities;
using Microsoft.AspNetCore.Http;
using SkiaSharp;

namespace CylaVia_MAP.Services
{
    public interface IWMSService
    {
        SKBitmap GetWms(string layers, int width, int height, PointD leftTop, PointD rightBottom, string authorization);

        string PrepareGetCapabilities(HttpRequest request);
    }
}
