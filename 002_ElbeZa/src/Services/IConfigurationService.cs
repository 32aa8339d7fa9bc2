/*
 * Read-only accessors for the secret key, notification port, query and logging limits, logging
 * flag and connection string.
 */
namespace ElbeZa.Services
{
    public interface IConfigurationService
    {
        string GetSecretKey();
        int GetNotificationPort();
        int GetQueryLimit();
        bool GetLogging();
        int GetLoggingLimit();
        string GetConnectionString();
    }
}
