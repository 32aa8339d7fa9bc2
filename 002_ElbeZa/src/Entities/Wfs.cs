namespace ElbeZa.Entities
{
    /// <summary>
    /// Wfs service
    /// </summary>
    public class Wfs
    {
        /// <summary>
        /// Wfs database identifier
        /// </summary>
        public int id { get; set; }

        /// <summary>
        /// Wfs name
        /// </summary>
        public string name { get; set; }

        /// <summary>
        /// Wfs url
        /// </summary>
        public string url { get; set; }

        /// <summary>
        /// Wfs username
        /// </summary>
        public string username { get; set; }

        /// <summary>
        /// Wfs password
        /// </summary>
        public string password { get; set; }

        /// <summary>
        /// Wfs version
        /// </summary>
        public string version { get; set; }

        /// <summary>
        /// Wfs EPSG code
        /// </summary>
        public string epsg { get; set; }

        /// <summary>
        /// Wfs layers
        /// </summary>
        public WfsLayer[] layers { get; set; }

        /// <summary>
        /// Determines whether wfs service is CylaVia service or custom
        /// </summary>
        public bool cylaVia { get; set; }
    }

    /// <summary>
    /// Wfs layer
    /// </summary>
    public class WfsLayer
    {
        /// <summary>
        /// Wfs layer database identifier
        /// </summary>
        public string id { get; set; }

        /// <summary>
        /// Wfs layer name
        /// </summary>
        public string name { get; set; }
    }
}
