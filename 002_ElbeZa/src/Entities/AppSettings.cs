/*
 * Plain settings objects with no logic: AppSettings carries service options such as the
 * notification port, query and logging limits, and nests DBParams with the database name, user and
 * password.
 */
namespace ElbeZa.Entities
{
    public class AppSettings
    {
        public string SecretKey { get; set; }
        public int NotificationPort { get; set; }
        public string[] TrustedDomain { get; set; }
        public int QueryLimit { get; set; }
        public bool Logging { get; set; }
        public int LoggingLimit { get; set; }
        public DBParams Connection { get; set; }
    }

    public class DBParams
    {
        public string Database { get; set; }
        public string User { get; set; }
        public string Password { get; set; }
    }
}
