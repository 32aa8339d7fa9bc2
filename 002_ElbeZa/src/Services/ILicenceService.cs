/*
 * Licence contract for decrypting byte ciphertext to a string, looking up licences and user roles
 * by id, and checking service licences.
 */
namespace ElbeZa.Services
{
    using ElbeZa.Entities;
    public interface ILicenceService
    {
        string DecryptStringFromBytes(byte[] cipherText);
        Licence getLicenceById(int id);
        string GetUserRole(int? licenceId);
        /// <summary>
        /// Takes records already read, unlike the parameterless IDBService.ReadAdmLicence.
        /// </summary>
        void ReadAdmLicence(DBRecords records);
        void CheckServiceLicence(string service);
    }
}
