/*
 * Contract for graphic elements returned as passports. Queries take a rectangle given by its
 * left-top and right-bottom corners and can be narrowed by view, subtype and poziomId. It also
 * offers a WFS variant, counts and field descriptions per type, lookup by element id, and text
 * search with an optional rectangle. Elements can be added, updated, moved and deleted.
 */
using ElbeZa.Entities;

namespace ElbeZa.Repositories
{
    public interface IGraphicElementService
    {
        /// <summary>
        /// This overload adds sorting and start/limit paging, and it returns a total through the
        /// ref totalCount argument.
        /// </summary>
        List<Passport> GetPassports(string passportTypeName, PointD leftTop, PointD rightBottom, int? viewId, string passportSubtypeName, int? poziomId, string sortColumn, string sortType, int? start, int? limit, ref int? totalCount);
        List<Passport> GetPassports(string passportTypeName, PointD leftTop, PointD rightBottom, int? viewId, string passportSubtypeName, int? poziomId);
        List<Passport> GetPassportsWfs(string passportTypeName, PointD leftTop, PointD rightBottom, string sortColumn, string sortType, int? start, int? limit, ref int? totalCount);
        List<Detail> GetPassportsWfsDescribe(string[] passportTypeNames);
        int GetPassportCount(string passportTypeName);
        Passport? GetPassportByElementId(string passportTypeName, int graphicElementId, int? viewId);
        List<Passport> SearchPassports(string passportTypeName, string searchText, PointD? leftTop, PointD? rightBottom, int? viewId);

        /// <summary>
        /// Adding returns the new passport and a url through the out parameter.
        /// </summary>
        Passport AddGraphicElement(string passportTypeName, GeometryAttr geometryAttr, int? viewId, out string url);
        Passport UpdateGraphicElement(string passportTypeName, GraphicElementAttrEx graphicElementAttrEx);
        Passport UpdateCoordinates(string passportTypeName, int graphicElementId, List<PointD> coordinates, int? viewId);

        /// <summary>
        /// Deletion takes the user and host names along with the id.
        /// </summary>
        bool DeleteGraphicElement(int id, string userName, string hostName);
    }

}
