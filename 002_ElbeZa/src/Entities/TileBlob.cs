using System.IO;

namespace ElbeZa.Entities
{
    /// <summary>
    /// One layer's element data read from an underlay tile blob.
    /// </summary>
    public class TileBlob
    {
        public int underlayId;
        public int layerNr;
        public MemoryStream blob;
    }
}
