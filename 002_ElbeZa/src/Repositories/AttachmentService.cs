/*
 * Reads and writes rows of the FAST_ATTACHMENTS table through the injected IDBService. It can list
 * the files attached to one record of a group, fetch one file's bytes and name, and insert,
 * replace or delete an attachment by its ID. Group names match regardless of case, because
 * AddAttachment stores them upper-cased and GetAttachments compares against Upper(GROUP_NAME).
 * Each method builds its own SQL and parameters, so calls share no state beyond the database
 * service.
 */
using ElbeZa.Entities;
using ElbeZa.Services;

namespace ElbeZa.Repositories
{
    public class AttachmentService : IAttachmentService
    {
        private readonly IDBService _dbService;

        public AttachmentService(IDBService dbService)
        {
            _dbService = dbService;
        }

        /// <summary>
        /// Selects only ID and FILE_NAME, never BODY, so listing does not load file contents. When
        /// no row matches, the result is an empty list. Null columns fall back to -1 and an empty
        /// name.
        /// </summary>
        public List<Attachment> GetAttachments(string passportTypeName, int id)
        {
            List<Attachment> result = new List<Attachment>();
            string sql = "select ID, FILE_NAME from FAST_ATTACHMENTS where Upper(GROUP_NAME) = :GROUP_NAME and RECORD_ID = :RECORD_ID";
            DBParameters pars = new DBParameters();
            // Both sides are upper-cased, so 'Szafa' and 'SZAFA' find the same rows.
            pars.AddIn("GROUP_NAME", passportTypeName.ToUpper());
            pars.AddIn("RECORD_ID", id);

            DBRecords records = _dbService.ExecuteQuery(sql, pars);

            records.ForEach(delegate (DBRecord record)
            {
                result.Add(new Attachment()
                {
                    Id = record.GetInt("ID", -1),
                    FileName = record.GetString("FILE_NAME", "")
                });
            });

            return result;
        }

        /// <summary>
        /// For an unknown ID this returns an empty array and an empty file name rather than null.
        /// Otherwise it returns the first matching row's BODY, with FILE_NAME passed out.
        /// </summary>
        public byte[] GetAttachmentData(int id, out string fileName)
        {
            string sql = $"select BODY, FILE_NAME from FAST_ATTACHMENTS where ID={id}";

            DBRecords records = _dbService.ExecuteQuery(sql);

            if (records.Count > 0)
            {
                fileName = records[0].GetString("FILE_NAME", "");
                return records[0].GetData("BODY");
            }

            fileName = string.Empty;
            return new byte[] { };
        }

        /// <summary>
        /// The group name is upper-cased so that GetAttachments can find the row. The insert
        /// supplies no ID column. Returns true when at least one row was inserted.
        /// </summary>
        public bool AddAttachment(string nazwa_typu, int id, string fileName, byte[] data)
        {
            DBParameters pars = new DBParameters();
            pars.AddIn("RECORD_ID", id);
            pars.AddIn("GROUP_NAME", nazwa_typu.ToUpper());
            pars.AddIn("FILE_NAME", fileName);
            pars.AddIn("BODY", data);
            string insertCmd = "insert into FAST_ATTACHMENTS (RECORD_ID, GROUP_NAME, FILE_NAME, BODY) values (:RECORD_ID, :GROUP_NAME, :FILE_NAME, :BODY)";

            return _dbService.ExecuteNonQuery(insertCmd, pars, false) > 0;
        }

        public void UpdateAttachment(int id, string fileName, byte[] data)
        {
            DBParameters pars = new DBParameters();
            pars.AddIn("ID", id);
            pars.AddIn("FILE_NAME", fileName);
            pars.AddIn("BODY", data);
            string updateCmd = "update FAST_ATTACHMENTS set FILE_NAME=:FILE_NAME, BODY=:BODY where ID=:ID";

            // An update that touches no row, such as one for an unknown ID, is reported by
            // throwing OwnException instead of returning false.
            if (_dbService.ExecuteNonQuery(updateCmd, pars, false) < 1)
                throw new OwnException("Nie można zmodyfikować załącznika.");
        }

        /// <summary>
        /// Returns false when no row had this ID.
        /// </summary>
        public bool DeleteAttachment(int id)
        {
            string sql = "delete from FAST_ATTACHMENTS where ID = :ID";
            DBParameters dBParameters = new DBParameters();
            dBParameters.AddIn("ID", id);

            return _dbService.ExecuteNonQuery(sql, dBParameters, false) > 0;
        }
    }
}
