/*
 * Hands out the REST URL from the AppSettings object it is constructed with; Startup registers it
 * as a singleton.
 */
using CylaVia_MAP.Entities;

namespace CylaVia_MAP.Services
{
    public class ConfigurationService : IConfigurationService
    {
        private readonly AppSettings _appSettings;

        public ConfigurationService(AppSettings appSettings)
        {
            _appSettings = appSettings;
        }

        public string GetRestUrl()
        {
            return _appSettings.RestUrl;
        }
    }
}
