/*
 * Session action kinds with fixed integer values, UNKNOWN being zero.
 */
namespace ElbeZa.Helpers
{
    public enum SessionAction
    {
        UNKNOWN = 0,
        DELETE = 1,
        NEW = 2
    }
}
