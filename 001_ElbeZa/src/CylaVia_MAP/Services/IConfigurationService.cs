/*
 * Contract for reading the configured REST URL as a string.
 */
namespace CylaVia_MAP.Services
{
    public interface IConfigurationService
    {
        string GetRestUrl();
    }
}
