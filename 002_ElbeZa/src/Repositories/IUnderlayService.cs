/*
 * Contract for underlays, either all of them or one by optional id, and for their elements within
 * a rectangle at a zoom level with an optional layer filter.
 */
using ElbeZa.Entities;

namespace ElbeZa.Repositories
{
    public interface IUnderlayService
    {
        List<Underlay> GetUnderlays(int? id = null);
        List<SchemaElement> GetUnderlayElements(int underlayId, PointD leftTop, PointD rightBottom, int zoomLevel, int[]? layerIds);
    }

}
