/*
 * Contract for passport records by type name: searched, sorted and paged listings of all passports
 * or of nodes only, single lookup, add, delete, linking a passport to a graphic element, and
 * coordinates.
 */
using ElbeZa.Entities;

namespace ElbeZa.Repositories
{
    public interface IPassportService
    {
        Passports GetPassports(string passportTypeName, string searchText, string sort_column, string sort_type, int start, int limit, int userId);

        Passports GetPassportNodes(string passportTypeName, string searchText, string sort_column, string sort_type, int start, int limit, int userId);
        Passport GetPassport(string passportTypeName, int id);
        /// <summary>
        /// A url is returned through the out parameter. The parent type name and parent id are
        /// optional and default to an empty string and null.
        /// </summary>
        Passport AddPassport(string passportTypeName, GraphicElementAttr graphicElementAttr, out string url, string parentPassportTypeName = "", int? parentPassportId = null);
        bool DeletePassport(string passportTypeName, int id);
        void UpdateDBLink(int passportId, int graphicElementId);
        List<Coords> GetCoords(string passportTypeName, int id);
    }
}
