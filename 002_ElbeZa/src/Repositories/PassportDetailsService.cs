/*
 * Reads and writes the attribute values of one passport, identified by its type name and ID. Both
 * methods first resolve the type by name and throw HttpResponseExceptionPassportType when it is
 * unknown. Reading runs the named "Detale" query for the type, passport and user, and maps each
 * row to a PassportDetail. Updating writes each detail through PASSPORT_DETAILS_V_UPDATE, then
 * calls PASSPORT_DETAILS_STORE once for the passport and may refresh coordinates from geometry. It
 * returns the note from the note service or the passport from the passport service.
 */
using ElbeZa.Entities;
using ElbeZa.Helpers;
using ElbeZa.Services;

namespace ElbeZa.Repositories
{
    public class PassportDetailsService : IPassportDetailsService
    {
        private readonly IDBService _dbService;
        private readonly IPassportTypeService _passportTypeService;
        private readonly IPassportService _passportService;

        public PassportDetailsService(IDBService dbService, IPassportTypeService passportTypeService, IPassportService passportService)
        {
            _dbService = dbService;
            _passportTypeService = passportTypeService;
            _passportService = passportService;
        }

        //Zwraca parametry paszportowe
        public List<PassportDetail> GetPassportDetails(string passportTypeName, int id, int userId)
        {
            var response = new List<PassportDetail>();

            //Wyszukaj typ paszportu po jego nazwie
            var passportType = _passportTypeService.GetPassportTypeByName(passportTypeName);
            // An unknown type name stops the call before any query runs.
            if (passportType == null)
            {
                throw new HttpResponseExceptionPassportType(passportTypeName);
            }


            var parameters = new DBParameters();
            parameters.AddIn("ID_PASSPORT_TYPE", passportType.Id);
            parameters.AddIn("ID_PASSPORT", id);
            parameters.AddIn("USERID", userId);

            var records = _dbService.ExecuteQueryByName("Detale", parameters);
            records.ForEach(record =>
            {
                // Text and ID columns are read with defaults of an empty string and 0. The
                // dictionary type and the edit, select and add flags are read without a default.
                var passportDetail = new PassportDetail()
                {
                    name = record.GetString("REPORT_NAME", ""),
                    value = record.GetString("COLUMN_VALUE", ""),
                    valueId = record.GetInt("VALUE", 0),
                    categoryId = record.GetInt("ID_KAT", 0),
                    categoryName = record.GetString("KATEGORIA", ""),
                    columnType = record.GetString("COLUMN_TYPE", ""),
                    vgcId = record.GetInt("ID_VGC", 0),
                    columnDictType = record.GetInt("COLUMN_DICT_TYPE"),
                    allowEdit = record.GetBool("B_EDIT"),
                    allowSelect = record.GetBool("B_SELECT"),
                    allowAdd = record.GetBool("B_ADD"),
                };

                response.Add(passportDetail);

            });

            return response;
        }

        // Aktualizuje detale paszportowe i zwraca wszystkie detale
        public Passport? UpdatePassportDetails(string passportTypeName, int id, int? userId, List<PassportDetail> passportDetails, INoteService noteService)
        {
            //Wyszukaj typ paszportu po jego nazwie
            var passportType = _passportTypeService.GetPassportTypeByName(passportTypeName);
            if (passportType == null)
            {
                throw new HttpResponseExceptionPassportType(passportTypeName);
            }

            bool newPassport = false;
            // These two variables are captured by the loop below and read after it to decide
            // whether coordinates must be refreshed.
            var graphicElementId = -1;
            passportDetails.ForEach(passportDetail =>
            {

                // An entry with no dictionary type and vgcId -1000000 is not a column value; its
                // value carries a graphic element ID. For example, "1234" sets graphicElementId to
                // 1234 and marks the passport as new, while a non-numeric value flags nothing.
                // Either way the entry is skipped for the column update.
                if (passportDetail.columnDictType == null && passportDetail.vgcId == -1000000)
                {
                    if (Int32.TryParse(passportDetail.value, out graphicElementId))
                    {
                        newPassport = true;
                    }
                    return;
                }

                var parameters = new DBParameters();
                parameters.AddIn("APASSTYPE", passportType.Id);
                parameters.AddIn("APASSID", id);
                parameters.AddIn("AVGC", passportDetail.vgcId);
                // ADELETING is false for every entry, so this path only writes values and never
                // asks for deletion.
                parameters.AddIn("ADELETING", false);


                // Dictionary-backed columns send the value converted with StringToInt, while plain
                // columns send the text unchanged.
                if (passportDetail.columnDictType == null)
                {
                    parameters.AddIn("AVALUE", passportDetail.value);
                }
                else
                {
                    parameters.AddIn("AVALUE", passportDetail.value.StringToInt());
                }

                _dbService.ExecuteProcedure("PASSPORT_DETAILS_V_UPDATE", parameters);
            });

            // "PASSPORT_DETAILS_STORE"
            var procedureParameters = new DBParameters();
            procedureParameters.AddIn("aPassType", passportType.Id);
            procedureParameters.AddIn("aPassID", id);
            _dbService.ExecuteProcedure("PASSPORT_DETAILS_STORE", procedureParameters);


            // This step runs only when a marker entry held a numeric element ID. The class ID is
            // sent as a database null.
            if (newPassport)
            {
                procedureParameters = new DBParameters();
                procedureParameters.AddIn("APassType", passportType.Id);
                procedureParameters.AddIn("APassId", id);
                procedureParameters.AddIn("AClassId", DBNull.Value);
                procedureParameters.AddIn("AElementId", graphicElementId);
                _dbService.ExecuteProcedure("UPDATE_COORDS_FROM_GEOM", procedureParameters);
            }

            // For the note type name, compared case-insensitively, with a known user, the result
            // comes from the note service, which needs the user ID. Without a userId the generic
            // passport lookup below is used instead.
            if (passportTypeName.ToLower() == "notatka" && userId != null)
            {
                return noteService.GetNote(id, userId.Value);
            }

            // Wyszukaj paszport po jego typie i identyfikatorze
            return _passportService.GetPassport(passportTypeName, id);
        }

    }
}
