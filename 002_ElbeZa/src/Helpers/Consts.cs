/*
 * Holds shared constants: role names, session actions and database geometry kinds with fixed
 * numeric values, Polish user-facing messages, claim type keys, the application name, and two
 * numeric codes. Because the enum values are set explicitly, reordering the members does not
 * change their numbers.
 */
namespace ElbeZa.Helpers
{
    public static class Role
    {
        public const string Admin = "admin";
        public const string User = "user";

    }

    public enum SessionAction
    {
        UNKNOWN = 0,
        DELETE = 1,
        NEW = 2
    }

    public enum DBGeometryType { UNKNOWN = 0, POINT = 1, LINESTRING = 2, POLYGON = 3 }
   
    public static class Consts
    {
        public const string NO_LICENCE = "Brak licencji";
        public const string NO_AUTHORIZATION = "Brak autoryzacji";
        public const string SESSION_LIMIT_EXCEEDED = "Przekroczona ilość dostępnych sesji";
        public const string SESSION_NOT_FOUND = "Brak sesji użytkownika";
        public const string USER_LOGGED_IN = "Użytkownik jest już zalogowany";

        /// <summary>
        /// These strings act as claim type names, so any code that writes a claim and any code that
        /// reads it must use the same constant.
        /// </summary>
        public const string CLAIMTYPE_IPADDRESS = "ip_address";
        public const string CLAIMTYPE_ADMSESSIONID = "adm_session_id";
        public const string CLAIMTYPE_LICENCEID = "licence_id";
        public const string CLAIMTYPE_CYLAVIAID = "cylavia_id";
        public const string APP_NAME = "FastWeb";

        /// <summary>
        /// These are composite format strings with a {0} placeholder. For example,
        /// string.Format(SQL_READ_ERROR, name) inserts the table name.
        /// </summary>
        public const string SQL_READ_ERROR = "Nie można odczytać tabeli {0}";
        public const string SQL_INSERT_ERROR = "Nie można zapisać tabeli {0}";
        public const string WRONG_IP = "Niepoprawny adres IP";
        public const string CREATE_TOKEN_ERROR = "Nie można utworzyć tokana";

        public const int LICENCE_RW = 60;
        public const int USER_LOGGED_IN_CODE = 1;
    }

}
