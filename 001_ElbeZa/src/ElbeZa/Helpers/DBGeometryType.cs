/*
 * Geometry kinds with fixed integer values, UNKNOWN being zero.
 */
namespace ElbeZa.Helpers
{
    public enum DBGeometryType
    {
        UNKNOWN = 0,
        POINT = 1,
        LINESTRING = 2,
        POLYGON = 3
    }
}
