namespace ElbeZa.Entities
{
    /// <summary>
    /// Wms service
    /// </summary>
    public class Wms
    {
        /// <summary>
        /// Wms database identifier
        /// </summary>
        public int id { get; set; }

        /// <summary>
        /// Wms name
        /// </summary>
        public string name { get; set; }

        /// <summary>
        /// Wms url
        /// </summary>
        public string url { get; set; }

        /// <summary>
        /// Wms username
        /// </summary>
        public string username { get; set; }

        /// <summary>
        /// Wms password
        /// </summary>
        public string password { get; set; }

        /// <summary>
        /// Wms layers
        /// </summary>
        public WmsLayer[] layers { get; set; }

        /// <summary>
        /// Wmts capabilities
        /// </summary>
        public string wmtsCapabilities { get; set; }

        /// <summary>
        /// Determines whether wms service is CylaVia service or custom
        /// </summary>
        public bool cylaVia { get; set; }
    }

    /// <summary>
    /// Wms layer
    /// </summary>
    public class WmsLayer
    {
        /// <summary>
        /// Wms layer database identifier
        /// </summary>
        public string id { get; set; }

        /// <summary>
        /// Wms layer name
        /// </summary>
        public string name { get; set; }

        /// <summary>
        /// Wms layer bounding box
        /// </summary>
        public Bbox bbox { get; set; }
    }
}
