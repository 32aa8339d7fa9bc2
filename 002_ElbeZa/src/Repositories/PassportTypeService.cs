/*
 * Serves passport type and subtype lookups from a list that LoadPassportTypes builds and the cache
 * service holds, receiving the loader as a delegate. Each lookup fetches that list again and scans
 * it, giving null when nothing matches. GetPassportTypesEx runs its own graphic element query on
 * every call, merges element bounding boxes per type and geometry kind, and pairs them with the
 * cached types.
 */
using ElbeZa.Entities;
using ElbeZa.Services;

namespace ElbeZa.Repositories
{
    /// <summary>
    /// Passport types with their subtypes from FAST_PASSPORT_TYPE and FAST_PASSPORT_SUBTYPE, kept per
    /// user by the cache service; geometry kinds and bounding boxes from FAST_GRAPHIC_ELEMENT.
    /// </summary>
    public class PassportTypeService : IPassportTypeService
    {
        private readonly IDBService _dbService;
        private readonly ICacheService _cacheService;

        public PassportTypeService(IDBService dbService, ICacheService cacheService)
        {
            _dbService = dbService;
            _cacheService = cacheService;
        }

        public List<PassportType> GetPassportTypes()
        {
            return _cacheService.GetPassportTypes(LoadPassportTypes);
        }

        public PassportType GetPassportTypeByName(string passportTypeName)
        {
            // Find gives the first type whose name equals the argument exactly (case-sensitive
            // ordinal string ==), or null.
            return GetPassportTypes().Find(passportType => passportType.Name == passportTypeName);
        }

        public PassportSubtype? GetPassportSubtypeByName(string passportTypeName, string passportSubtypeName)
        {
            // The ?. yields null when the type is absent; otherwise only that type's subtypes are
            // searched.
            return GetPassportTypeByName(passportTypeName)?.PassportSubtypes.Find(passportSubtype => passportSubtype.Name == passportSubtypeName);
        }

        public PassportSubtype? GetPassportSubtypeByName(string passportSubtypeName)
        {
            // Flattens the subtypes of all types in list order and takes the first match, so a
            // subtype name used under two types resolves to the one under the earlier type.
            return GetPassportTypes().SelectMany(passportType => passportType.PassportSubtypes).FirstOrDefault(passportSubtype => passportSubtype.Name == passportSubtypeName);
        }

        public PassportSubtype GetPassportSubtypeById(int passportTypeId, int passportSubtypeId)
        {
            return GetPassportTypeById(passportTypeId)?.PassportSubtypes.Find(passportSubtype => passportSubtype.Id == passportSubtypeId);
        }

        public PassportType GetPassportTypeById(int passportTypeId)
        {
            return GetPassportTypes().Find(passportType => passportType.Id == passportTypeId);
        }

        public PassportType GetPassportTypeBySchemaTypeId(int schemaTypeId)
        {
            return GetPassportTypes().Find(passportType => passportType.SchemaTypeId == schemaTypeId);
        }

        public PassportType GetPassportTypeExById(int passportTypeId)
        {
            return GetPassportTypeById(passportTypeId);
        }

        public void ClearPassportTypes(int? userId)
        {
            _cacheService.ClearPassportTypes(userId);
        }

        /// <summary>
        /// For each type with graphic elements: one entry with geometry 0 and the box of all its
        /// elements, then one per geometry kind among them (1 point: symbols and points, 2 line: open
        /// polylines, arcs and lines, 3 polygon: closed polylines and ellipses) with that kind's box.
        /// Texts count only in the whole type's box.
        /// </summary>
        public List<PassportTypeEx> GetPassportTypesEx()
        {
            var boxes = new Dictionary<(int, int), Bbox>();
            var records = _dbService.ExecuteQuery("select ID_PASSPORT_TYPE, CLASS_ID, ATTRIBUTES, FAST_GEOM.TO_WKTGEOMETRY(GEOM) as WKT from FAST_GRAPHIC_ELEMENT where GEOM is not NULL");
            records.ForEach(record =>
            {
                var bbox = record.GetBbox("WKT");
                // Rows whose WKT yields no box are skipped, so they widen no box at all.
                if (bbox == null) return;
                int passportTypeId = record.GetInt("ID_PASSPORT_TYPE", -1);
                // Class ids outside the listed ones, including a missing one (-1), map to 0 and so
                // widen only the whole-type box. For class 2, ATTRIBUTES 6 gives 6 & 4 = 4, a
                // polygon (3); ATTRIBUTES 2 gives 2 & 4 = 0, a line (2).
                int geometryType = record.GetInt("CLASS_ID", -1) switch
                {
                    0 or 1 or 7 => 1,
                    4 or 5 => 2,
                    2 => (record.GetInt("ATTRIBUTES", 0) & 4) != 0 ? 3 : 2, // bit 4 closes a polyline (GraphicPolyline)
                    3 => 3,
                    _ => 0,
                };
                // Distinct collapses the two keys when the kind is 0, so such an element is merged
                // once. Merging takes the smaller Left and Bottom and the larger Top and Right:
                // (0, 10, 5, 0) with (3, 12, 8, 2) gives (0, 12, 8, 0).
                foreach (var key in new[] { (passportTypeId, 0), (passportTypeId, geometryType) }.Distinct())
                    boxes[key] = boxes.TryGetValue(key, out var box)
                        ? new Bbox(Math.Min(box.Left, bbox.Left), Math.Max(box.Top, bbox.Top), Math.Max(box.Right, bbox.Right), Math.Min(box.Bottom, bbox.Bottom))
                        : bbox;
            });

            var result = new List<PassportTypeEx>();
            // Entries follow the cached type order with kinds ascending 0 to 3; boxes under ids
            // absent from that list, such as the -1 of a missing type id, are dropped.
            GetPassportTypes().ForEach(passportType =>
            {
                for (int geometryType = 0; geometryType <= 3; geometryType++)
                    if (boxes.TryGetValue((passportType.Id, geometryType), out var bbox))
                        result.Add(new PassportTypeEx(passportType, geometryType, bbox));
            });
            return result;
        }

        private List<PassportType> LoadPassportTypes()
        {
            var passportTypes = new List<PassportType>();
            // Types load first, in ID order, so the subtype pass can find each parent; a missing
            // ID reads as 0 and missing texts as empty strings.
            _dbService.ExecuteQuery("select * from FAST_PASSPORT_TYPE order by ID").ForEach(record =>
                passportTypes.Add(new PassportType(record.GetInt("ID", 0), record.GetString("NAME", ""), record.GetString("DESCRIPTION_SG", ""),
                    record.GetString("DESCRIPTION_PL", ""), record.GetInt("SCHEMA_TYPE_ID"), record.GetBool("ALLOW_OPEN"), record.GetBool("ALLOW_EDIT"),
                    record.GetBool("ALLOW_ADD"), record.GetBool("ALLOW_DELETE"), record.GetBool("IS_LINE"), record.GetBool("IS_VISIBLE"))));

            // Each subtype goes to the type whose Id equals its ID_PASSPORT_TYPE, in ascending
            // subtype ID; the ?. drops a subtype whose type was not loaded.
            _dbService.ExecuteQuery("select ID, ID_PASSPORT_TYPE, NAME from FAST_PASSPORT_SUBTYPE order by ID").ForEach(record =>
                passportTypes.Find(passportType => passportType.Id == record.GetInt("ID_PASSPORT_TYPE", -1))?.AddSubtype(record.GetInt("ID", 0), record.GetString("NAME", "")));
            return passportTypes;
        }
    }
}
