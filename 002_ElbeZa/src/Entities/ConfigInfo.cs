using System.Xml.Serialization;

namespace ElbeZa.Entities
{
    /// <summary>
    /// The REST configuration XML kept in FAST_XML: the list of queries the service exposes.
    /// </summary>
    public class ConfigInfo
    {
        [XmlElement("querys")]
        public QuerysInfo querysInfo { get; set; }
    }
}
