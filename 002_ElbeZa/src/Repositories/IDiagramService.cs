/*
 * Contract for diagram data: type names keyed by id, a map from an id to a list of ids, element
 * lists returned as untyped objects, and deletion of a view or of an element.
 */
using ElbeZa.Entities;
using Newtonsoft.Json.Linq;
using System.Data.Common;

namespace ElbeZa.Repositories
{
    public interface IDiagramService
    {
        Dictionary<int, string> GetDiagramTypeNames();
        Dictionary<int, List<int>> GetDiagramAssociation();
        List<Object> GetElements(string id, int diagramInfoId, int diagramTypeId);
        List<Object> GetPreparedElements(int passportTypeId, int passportTableId, int diagramTypeId);
        List<Object> GetElementsAfterInsert(int passportTypeId, int sourceId, int destId);
        /// <summary>
        /// The ElementType argument selects whether a node or a link is deleted.
        /// </summary>
        bool DeleteElement(ElementType elementType, int id);
        bool DeleteView(int id);
    }
}
