/*
 * Hands out values of an injected AppSettings object through IConfigurationService, and each
 * getter returns one field as stored, with no checks or defaults. Only GetConnectionString builds
 * something: it joins the database, user and password of the Connection section into one
 * semicolon-separated key=value string.
 */
using Microsoft.Extensions.Configuration;
using ElbeZa.Entities;
using ElbeZa.Helpers;
using System.Diagnostics.CodeAnalysis;

namespace ElbeZa.Services
{
    [ExcludeFromCodeCoverage]
    public class ConfigurationService(AppSettings appSettings) : IConfigurationService
    {
        private readonly AppSettings _appSettings = appSettings;
        public string GetSecretKey()
        {
            return _appSettings.SecretKey;
        }

        public int GetNotificationPort()
        {
            return _appSettings.NotificationPort;
        }

        public int GetQueryLimit()
        {
            return _appSettings.QueryLimit;
        }

        public bool GetLogging()
        {
            return _appSettings.Logging;
        }

        public int GetLoggingLimit()
        {
            return _appSettings.LoggingLimit;
        }

        public string GetConnectionString() {
            // Values are inserted verbatim, without quoting or escaping.
            return $"Data Source={_appSettings.Connection.Database}; User Id={_appSettings.Connection.User}; Password={_appSettings.Connection.Password}";
        }
    }
}
