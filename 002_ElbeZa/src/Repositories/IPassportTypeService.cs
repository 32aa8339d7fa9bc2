/*
 * Contract for passport type metadata looked up by name, id or schema type id. Subtype lookups by
 * name may return null.
 */
using ElbeZa.Entities;

namespace ElbeZa.Repositories
{
    public interface IPassportTypeService
    {
        List<PassportType> GetPassportTypes();
        PassportType GetPassportTypeByName(string passportTypeName);
        PassportSubtype? GetPassportSubtypeByName(string passportTypeName, string passportSubtypeName);
        PassportSubtype? GetPassportSubtypeByName(string passportTypeName);
        PassportSubtype GetPassportSubtypeById(int passportTypeId, int passportSubtypeId);
        PassportType GetPassportTypeById(int passportTypeId);
        PassportType GetPassportTypeBySchemaTypeId(int schemaTypeId);
        PassportType GetPassportTypeExById(int passportTypeId);
        /// <summary>
        /// ClearPassportTypes takes an optional user id.
        /// </summary>
        void ClearPassportTypes(int? userId);
        /// <summary>
        /// This extended list is what the shared data endpoint returns.
        /// </summary>
        List<PassportTypeEx> GetPassportTypesEx();
    }
}
