/*
 * Contract for a user's views of a schema, a passport's layer number within an optional view, and
 * per-user visibility and paint order of passport types.
 */
using ElbeZa.Entities;
using System.Data.SqlTypes;

namespace ElbeZa.Repositories
{
    public interface IViewService
    {
        Views GetViews(int schemaId, int userId);
        LayerNrByView? GetLayerNrByView(int passportTypeId, int passportId, int? viewId);
        /// <summary>
        /// These two methods clear the service's view data and layer-number data.
        /// </summary>
        void ClearViews();
        void ClearLayerNrsByView();
        List<PassportTypeVisibility> GetPassportTypeVisibilities(int userId);
        bool SetPassportTypeVisibility(int userId, PassportTypeVisibility passportTypeVisibility);
        List<string> GetPassportTypePaintIndex(int userId);
        /// <summary>
        /// The setters return bool results.
        /// </summary>
        bool SetPassportTypePaintIndex(int userId, List<string> passportTypeNames);
    }
}
