/*
 * Reads licence data from the first database record. Hex fields in KEY_REST supply an AES key and
 * IV, which decrypt the hex DATA_REST field into JSON listing licences. ReadAdmLicence must run
 * first, because the key, IV, licence list and WMS/WFS flags it fills are the state every other
 * method reads. Until it runs, lookups find nothing, roles come back as "user" and service checks
 * throw.
 */
using ElbeZa.Entities;
using Newtonsoft.Json;
using System.Security.Cryptography;

namespace ElbeZa.Services
{
    public class LicenceService : ILicenceService
    {
        private byte[] _guid = Array.Empty<byte>();
        private byte[] _dbGuid = Array.Empty<byte>();
        private List<Licence> _licences = new();
        private bool _wmsLicence;
        private bool _wfsLicence;        
        public void ReadAdmLicence(DBRecords records)
        {
            var record = records.FirstOrDefault();
            if (record != null)
            {                
                string key_rest = record.GetString("KEY_REST", "");
                // A shorter key leaves all state unchanged; 120 characters covers both substrings,
                // the second of which ends at index 100.
                if (key_rest.Length < 120) return;                
                string key_rest_1 = key_rest.Substring(11, 64);
                string key_rest_2 = key_rest.Substring(69, 32);
                if (key_rest_2.Length == 32)
                {
                    _guid = new byte[16];
                    for (int i = 0; i < 32; i += 2)
                    {
                        // Each pair of hex characters becomes one byte, so 32 characters give the
                        // 16-byte IV; for example, "1f" becomes 31.
                        _guid[i / 2] = Convert.ToByte(key_rest_2[i] + key_rest_2[i + 1].ToString(), 16);
                    }
                }
                if (key_rest_1.Length == 64)
                {
                    _dbGuid = new byte[32];
                    for (int i = 0; i < 64; i += 2)
                    {
                        // The same pairing turns 64 characters into the 32-byte AES key.
                        _dbGuid[i / 2] = Convert.ToByte(key_rest_1[i] + key_rest_1[i + 1].ToString(), 16);
                    }
                }
                key_rest = record.GetString("DATA_REST", "");
                byte[] bytes;

                // DATA_REST is expected to be an even-length hex string, decoded two characters
                // per byte.
                bytes = new byte[key_rest.Length/2];
                for (int i = 0; i < key_rest.Length; i += 2)
                {
                    bytes[i / 2] = Convert.ToByte(key_rest[i]+ key_rest[i + 1].ToString(),16);
                }
                var guid_rest = DecryptStringFromBytes(bytes);
                var licenceData = JsonConvert.DeserializeObject<LicenceData>(guid_rest);
                // The whole licence list is replaced by the one from this record.
                _licences = licenceData.Licences;
                // The flags are computed only here, so CheckServiceLicence reflects the last
                // record read.
                _wmsLicence = _licences.Exists(licence => licence.Type == 70);
                _wfsLicence = _licences.Exists(licence => licence.Type == 71);
            }
        }
        public string DecryptStringFromBytes(byte[] cipherText)
        {
            using (Aes aes = Aes.Create())
            {
                // This relies on ReadAdmLicence having set a 32-byte key and a 16-byte IV.
                aes.Key = _dbGuid;
                aes.IV = _guid;
                ICryptoTransform decryptor = aes.CreateDecryptor(aes.Key, aes.IV);
                using (var msDecrypt = new MemoryStream(cipherText))
                {
                    using (var csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                    {
                        using (var srDecrypt = new StreamReader(csDecrypt))
                        {
                           return srDecrypt.ReadToEnd();                            
                        }
                    }
                }
            }
        }
        public Licence? getLicenceById(int id)
        {
            // Returns null when no licence has that id.
            return _licences.Find(licence => licence.Id == id);
        }
        public string GetUserRole(int? licenceId)
        {
            if (licenceId.HasValue)
            {
                Licence? licence = getLicenceById(licenceId.Value);
                if (licence != null)
                {
                    // Only type 60 maps to admin; a missing id, unknown licence or other type
                    // falls through to "user".
                    if (licence.Type == 60)
                    {
                        return "admin";
                    }
                }
            }
            return "user";
        }
        public void CheckServiceLicence(string service)
        {
            // ToLower makes the match case-insensitive, so "WMS" also passes.
            if(service.ToLower() == "wms" && _wmsLicence)
            {
                return;
            }
            if (service.ToLower() == "wfs" && _wfsLicence)
            {
                return;
            }
            // Any other service name, or a known service whose flag is false, ends in a 403
            // response exception.
            throw new HttpResponseException("Brak licencji na usługę: " + service, System.Net.HttpStatusCode.Forbidden, 0);
        }       
    }
}
