/*
 * Describes a passport record and pages of them for JSON exchange, with a parent link, a child
 * list and per-record permission flags. A passport holds a single graphic in the ignored
 * GraphicElement property, and the eight typed graphic_ properties are views onto it. On output,
 * each key carries the element only if the element is of that key's type. On input, whichever
 * typed setter receives an object replaces it. Passports collects records together with the paging
 * counters Start and Total.
 */
using Newtonsoft.Json;

namespace ElbeZa.Entities
{
    public class Passport
    {
        [JsonProperty("id")]
        public int Id { get; set; }
        [JsonProperty("typ")]
        public string Typ { get; set; }
        [JsonProperty("nr")]
        public string Nr { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("information")]
        public string Information { get; set; }
        [JsonProperty("details")]
        public string Details { get; set; }
        [JsonProperty("cylavia_id")]
        public int? PassportUnifiedId { get; set; }
        [JsonProperty("lon")]
        public double? Lon { get; set; }
        [JsonProperty("lat")]
        public double? Lat { get; set; }
        [JsonProperty("has_child")]
        public bool HasChild { get; set; }
        [JsonProperty("allow_open")]
        public bool AllowOpen { get; set; }
        [JsonProperty("allow_edit")]
        public bool AllowEdit { get; set; }
        [JsonProperty("allow_delete")]
        public bool AllowDelete { get; set; }
        [JsonProperty("parent")]
        public Passport? ParentPassport { get; set; }
        [JsonProperty("children")]
        public List<Passport>? ChildrenPassports { get; set; }

        /// <summary>
        /// Ignored by JSON, so the graphic is written and read only through the typed properties
        /// below, which keeps one shared element per passport whatever key it arrived under.
        /// </summary>
        [JsonIgnore]
        public GraphicElement? GraphicElement { get; set; }
        [JsonProperty("graphic_symbol")]
        public GraphicSymbol? GraphicSymbol
        {
            get { return GetGraphicElement<GraphicSymbol>(); }
            // Setting a typed property replaces the shared element; setting null clears it only when
            // the stored element is of that type, so a graphic of another type is kept.
            set { SetGraphicElement(value); }
        }
        [JsonProperty("graphic_vector_symbol")]
        public GraphicVectorSymbol? GraphicVectorSymbol
        {
            get { return GetGraphicElement<GraphicVectorSymbol>(); }
            set { SetGraphicElement(value); }
        }
        [JsonProperty("graphic_polyline")]
        public GraphicPolyline? GraphicPolyline
        {
            get { return GetGraphicElement<GraphicPolyline>(); }
            set { SetGraphicElement(value); }
        }
        [JsonProperty("graphic_ellipse")]
        public GraphicEllipse? GraphicEllipse
        {
            get { return GetGraphicElement<GraphicEllipse>(); }
            set { SetGraphicElement(value); }
        }
        [JsonProperty("graphic_arc")]
        public GraphicArc? GraphicArc
        {
            get { return GetGraphicElement<GraphicArc>(); }
            set { SetGraphicElement(value); }
        }
        [JsonProperty("graphic_line")]
        public GraphicLine? GraphicLine
        {
            get { return GetGraphicElement<GraphicLine>(); }
            set { SetGraphicElement(value); }
        }
        [JsonProperty("graphic_text")]
        public GraphicText? GraphicText
        {
            get { return GetGraphicElement<GraphicText>(); }
            set { SetGraphicElement(value); }
        }
        [JsonProperty("graphic_point")]
        public GraphicPoint? GraphicPoint
        {
            get { return GetGraphicElement<GraphicPoint>(); }
            set { SetGraphicElement(value); }
        }

        /// <summary>
        /// Sets every field from its arguments. Parent and children start null and are filled only
        /// by later assignment, and the graphic defaults to none.
        /// </summary>
        public Passport(int id, string typ, string nr, string name, string information, string details, int? passportUnifiedId,
            double? lon, double? lat, bool hasChild, bool allowOpen, bool allowEdit, bool allowDelete, GraphicElement? graphicElement = null)
        {
            Id = id;
            Typ = typ;
            Nr = nr;
            Name = name;
            Information = information;
            Details = details;
            PassportUnifiedId = passportUnifiedId;
            Lon = lon;
            Lat = lat;
            HasChild = hasChild;
            AllowOpen = allowOpen;
            AllowEdit = allowEdit;
            AllowDelete = allowDelete;
            GraphicElement = graphicElement;
            ParentPassport = null;
            ChildrenPassports = null;
        }

        /// <summary>
        /// Returns the shared element cast to T when it is a T, otherwise null; for example, a
        /// stored GraphicLine makes the GraphicLine property return it while GraphicText returns
        /// null.
        /// </summary>
        private T? GetGraphicElement<T>() where T : GraphicElement
        {
            if (GraphicElement is T)
                return (T?)GraphicElement;
            else
                return null;
        }

        /// <summary>
        /// Worked case: with a GraphicEllipse stored, assigning GraphicArc = null leaves the
        /// ellipse in place, assigning GraphicEllipse = null clears it, and assigning any non-null
        /// graphic replaces it whatever its type.
        /// </summary>
        private void SetGraphicElement<T>(T graphicElement) where T : GraphicElement
        {
            if (graphicElement != null || GraphicElement is T)
                GraphicElement = graphicElement;
        }
    }

    /// <summary>
    /// Page of passports with its start offset and total count. The list starts empty so Add can be
    /// called at once, and Add leaves Start and Total for the caller to set.
    /// </summary>
    public class Passports
    {
        [JsonProperty("start")]
        public int Start { get; set; }
        [JsonProperty("total")]
        public int Total { get; set; }
        [JsonProperty("paszporty")]
        public List<Passport> PassportList { get; set; }

        public Passports()
        {
            Start = 0;
            Total = 0;
            PassportList = new List<Passport>();
        }

        /// <summary>
        /// Builds a passport with empty Details and no graphic. The int unified id is widened into
        /// the nullable field, so records added here always carry one.
        /// </summary>
        public void Add(int id, string typ, string nr, string name, string information, int passportUnifiedId,
            double? lon, double? lat, bool hasChild, bool allowOpen, bool allowEdit, bool allowDelete)
        {
            PassportList.Add(new Passport(id, typ, nr, name, information, "", passportUnifiedId, lon, lat,
                hasChild, allowOpen, allowEdit, allowDelete));
        }
    }
}
