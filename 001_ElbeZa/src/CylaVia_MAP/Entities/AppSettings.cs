/*
 * Holds a single settable string, RestUrl, which stays null until assigned.
 */
namespace CylaVia_MAP.Entities
{
    public class AppSettings
    {
        public string RestUrl { get; set; }
    }
}
