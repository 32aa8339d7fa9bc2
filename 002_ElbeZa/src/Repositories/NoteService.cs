/*
 * Builds note records as Passport objects. GetNotes collects every note linked to a given object
 * through the NOTATKA_OBIEKT link table, and GetNote wraps a single note by id. Both resolve
 * passport types through IPassportTypeService and load field values for the requesting user
 * through IPassportDetailsService. Those values are then serialised into the compact JSON array
 * that each Passport carries as its data.
 */
using ElbeZa.Entities;
using ElbeZa.Services;
using System.Text.Json;

namespace ElbeZa.Repositories
{
    /// <summary>
    /// Notes service implementation
    /// </summary>
    public class NoteService : INoteService
    {
        private readonly IDBService _dbService = null;
        private readonly IPassportTypeService _passportTypeService = null;
        private readonly IPassportDetailsService _passportDetailsService = null;

        public NoteService(IDBService dbService, IPassportTypeService passportTypeService, IPassportDetailsService passportDetailsService)
        {
            _dbService = dbService;
            _passportTypeService = passportTypeService;
            _passportDetailsService = passportDetailsService;
        }

        /// <summary>
        /// Function returns notes list (passports) for given passport type (object) and record id
        /// </summary>
        public List<Passport> GetNotes(string passportTypeName, int passportId, int userId)
        {
            var returnedPassports = new List<Passport>();
            var passportType = _passportTypeService.GetPassportTypeByName(passportTypeName);

            // An unknown type name aborts with HttpResponseExceptionPassportType instead of
            // returning an empty list.
            if (passportType == null)
            {
                throw new HttpResponseExceptionPassportType(passportTypeName);
            }
            
            var parameters = new DBParameters();
            parameters.AddIn("ID_PASSPORT_TYPE", passportType.Id);
            parameters.AddIn("PASSPORT_TABLE_ID", passportId);

            // The link table selects rows by the parent's type id and record id. Each match is
            // joined to its KART_WEB_V row, which supplies the note's own id and type and the
            // child/open/edit/delete flags.
            var sql = "select v.* from NOTATKA_OBIEKT n " +
                " inner join KART_WEB_V v on (v.ID_PASSPORT_TYPE = passport_types.Notatka and v.PASSPORT_TABLE_ID = n.ID_NOTATKA) " +
                " where n.ID_PASSPORT_TYPE = :ID_PASSPORT_TYPE and n.PASSPORT_TABLE_ID = :PASSPORT_TABLE_ID";

            var records = _dbService.ExecuteQuery(sql, parameters);
            records.ForEach(record =>
            {
                var id = record.GetInt("PASSPORT_TABLE_ID");

                // Rows without a PASSPORT_TABLE_ID, or whose type can't be resolved, are skipped
                // silently, so the result may hold fewer items than the query returned.
                if (id.HasValue)
                {
                    var passportType = _passportTypeService.GetPassportTypeById(record.GetInt("ID_PASSPORT_TYPE", -1));
                    if (passportType != null)
                    {
                        var details = _passportDetailsService.GetPassportDetails(passportType.Name, id.Value, userId);

                        // Details become an array of key/value pairs; e.g. a detail named "Title"
                        // with value "Draft" serialises as [{"key":"Title","value":"Draft"}].
                        var jsonData = JsonSerializer.Serialize(details.Select(detail => new { key = detail.name, value = detail.value }), new JsonSerializerOptions { WriteIndented = false });

                        var passport = new Passport(id.Value, passportType.Name, "", "", "", jsonData, null, null, null,
                        record.GetBool("B_HAS_CHILD"), record.GetBool("B_OPEN"), record.GetBool("B_EDIT"), record.GetBool("B_DEL"));
                        returnedPassports.Add(passport);
                    }
                }
            });

            return returnedPassports;
        }

        /// <summary>
        /// Returns note (passport) for given id
        /// </summary>
        public Passport GetNote(int id, int userId)
        {
            Passport returnedPassport = null;
            // The type is looked up by its fixed name; if it isn't defined, the method returns
            // null and no details are loaded.
            var passportType = _passportTypeService.GetPassportTypeByName("Notatka");
            if (passportType != null)
            {
                var details = _passportDetailsService.GetPassportDetails(passportType.Name, id, userId);

                var jsonData = JsonSerializer.Serialize(details.Select(detail => new { key = detail.name, value = detail.value }), new JsonSerializerOptions { WriteIndented = false });

                // Unlike GetNotes, this shorter constructor passes no child/open/edit/delete flags
                // from the database.
                returnedPassport = new Passport(id, passportType.Name, "", "", "", jsonData);
            }

            return returnedPassport;    
        }
    }
}
