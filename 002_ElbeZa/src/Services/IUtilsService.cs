/*
 * Parses a query string into a NameValueCollection, reporting success as a bool, and decodes
 * strings.
 */
namespace ElbeZa.Services
{
    using System.Collections.Specialized;

    public interface IUtilsService
    {
        bool GetParametersInFromQueryString(string queryString, out NameValueCollection nameValueCollection);
        string DecodeString(string s);
    }
}
