/*
 * Contract rendering an underlay bitmap for an id, layer ids, size, zoom level and bbox.
 */
using ElbeZa.Entities;
using SkiaSharp;

namespace CylaVia_MAP.Services
{
    public interface IWMSUnderlayService
    {
        SKBitmap GetWmsUnderlay(int id, int[] layerIds, int width, int height, int zoomLevel, string geographicBBox, PointD leftTop, PointD rightBottom, string authorization);
    }
}
