using System.Collections.Generic;

namespace ElbeZa.Entities
{
    /// <summary>
    /// One licence code: Type is the licence kind (60 read-write, 70 wms, 71 wfs), Count the
    /// number of sessions it allows.
    /// </summary>
    public class Licence
    {
        public int Id { get; set; }
        public int Type { get; set; }
        public int Count { get; set; }
    }

    /// <summary>
    /// The decrypted DATA_REST contents.
    /// </summary>
    public class LicenceData
    {
        public List<Licence> Licences { get; set; }
    }
}
