/*
 * Contract with one accessor that returns the application's AppConfig entity.
 */
namespace ElbeZa.Services
{
    using ElbeZa.Entities;
    public interface IAppConfigService
    {
        AppConfig GetAppConfig();
    }
}
