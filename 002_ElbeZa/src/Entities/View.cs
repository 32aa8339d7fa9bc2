using Newtonsoft.Json;

namespace ElbeZa.Entities
{
    /// <summary>
    /// View hierarchy
    /// </summary>
    public class Views
    {
        /// <summary>
        /// Folder list
        /// </summary>
        [JsonProperty("foldery")]
        public List<ViewFolder> ViewFolderList { get; set; }

        /// <summary>
        /// View list
        /// </summary>
        [JsonProperty("widoki")]
        public List<View> ViewList { get; set; }

        /// <summary>
        /// Both lists start empty, so an empty hierarchy serializes as [] rather than null.
        /// </summary>
        public Views()
        {
            ViewFolderList = new List<ViewFolder>();
            ViewList = new List<View>();
        }

        /// <summary>
        /// Clears the lists in place, so anyone holding a reference to them sees them emptied.
        /// </summary>
        public void Clear()
        {
            ViewFolderList.Clear();
            ViewList.Clear();
        }
    }

    /// <summary>
    /// View folder
    /// </summary>
    public class ViewFolder
    {
        /// <summary>
        /// Folder identifier
        /// </summary>
        [JsonProperty("id")]
        public int Id { get; set; }

        /// <summary>
        /// Folder name
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// User identifier
        /// </summary>
        [JsonIgnore]
        public int? UserId { get; set; }

        /// <summary>
        /// Level in hierarchy
        /// </summary>
        [JsonIgnore]
        public int Level { get; set; }

        /// <summary>
        /// Parent folder
        /// </summary>
        [JsonIgnore]
        public ViewFolder ParentViewFolder { get; set; }

        /// <summary>
        /// List of child folders
        /// </summary>
        [JsonProperty("foldery")]
        public List<ViewFolder> ViewFolderList { get; set; }

        /// <summary>
        /// List of child views
        /// </summary>
        [JsonProperty("widoki")]
        public List<View> ViewList { get; set; }

        public ViewFolder()
        {
            // ParentViewFolder is excluded from JSON because serializing it would lead from each
            // child back to its parent, forming a cycle.
            ParentViewFolder = null;
            ViewFolderList = new List<ViewFolder>();
            ViewList = new List<View>();
        }
    }

    /// <summary>
    /// View
    /// </summary>
    public class View
    {
        /// <summary>
        /// View identifier
        /// </summary>
        [JsonProperty("id")]
        public int Id { get; set; }

        /// <summary>
        /// Name
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// User identifier
        /// </summary>
        [JsonIgnore]
        public int? UserId { get; set; }

        /// <summary>
        /// View bounding box
        /// </summary>
        [JsonProperty("bbox")]
        public Bbox Bbox { get; set; }
    }

    /// <summary>
    /// Layer visibility in view
    /// </summary>
    public class LayerNrByView
    {
        public int PassportTypeId { get; set; }
        public int PassportId { get; set; }
        public int LayerNr { get; set; }
        public Visibility Visibility { get; set; }
    }

    /// <summary>
    /// Passport type visibility in view
    /// </summary>
    public class PassportTypeVisibility
    {
        /// <summary>
        /// Passport type (e.g. Vector, Graph, ImageData, AllOwnDB)
        /// </summary>
        [JsonProperty("passport_type")]
        public string PassportTypeName { get; set; }

        /// <summary>
        /// Passport subtype 
        /// </summary>
        [JsonProperty("passport_subtype")]
        public string PassportSubtypeName { get; set; }

        /// <summary>
        /// Determines whether layer is visible in view
        /// </summary>
        [JsonProperty("visible")] 
        public bool Visible { get; set; }

        [JsonProperty("show_labels")]
        public bool ShowLabels { get; set; }

        /// <summary>
        /// Minimum visibility zoom
        /// </summary>
        [JsonProperty("min_zoom")]
        public int? MinZoom { get; set; }

        /// <summary>
        /// Maximum visibility zoom
        /// </summary>
        [JsonProperty("max_zoom")]
        public int? MaxZoom { get; set; }

        public PassportTypeVisibility(string passportTypeName, bool visible, bool showLabels, int? minZoom, int? maxZoom, string passportSubtypeName)
        {
            PassportTypeName = passportTypeName;
            Visible = visible;
            ShowLabels = showLabels;
            MinZoom = minZoom;
            MaxZoom = maxZoom;
            PassportSubtypeName = passportSubtypeName;
        }

        /// <summary>
        /// Newtonsoft calls a method named ShouldSerialize plus the property name. When it returns
        /// false, "passport_subtype" is left out entirely for null or empty values. Renaming the
        /// property requires renaming this method.
        /// </summary>
        public bool ShouldSerializePassportSubtypeName() 
        {
            return !string.IsNullOrEmpty(PassportSubtypeName);
        }
    }
}
