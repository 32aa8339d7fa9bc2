using ElbeZa.Entities;
using Microsoft.Extensions.Configuration;

namespace ElbeZa.Services
{
    /// <summary>
    /// Reads the application configuration from the "AppConfig" section of appsettings.json once;
    /// a missing section leaves every flag false.
    /// </summary>
    public class AppConfigService : IAppConfigService
    {
        private readonly AppConfig _appConfig;

        public AppConfigService(IConfiguration configuration)
        {
            _appConfig = new AppConfig { picturesAsExternalData = configuration.GetValue("AppConfig:PicturesAsExternalData", false) };
        }

        public AppConfig GetAppConfig()
        {
            return _appConfig;
        }
    }
}
