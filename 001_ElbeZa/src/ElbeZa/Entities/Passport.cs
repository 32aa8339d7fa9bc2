/*
 * A JSON-mapped record for one passport: identity and descriptive text, optional lon/lat,
 * permission flags, a parent link, a child list and at most one graphic element. The graphic
 * element lives in a single ignored property, and eight typed properties, one per graphic kind,
 * read and write that same slot through two generic helpers. When the record is written, only the
 * typed property matching the element's runtime type is non-null. When it is read, whichever typed
 * property receives a non-null value becomes the element, so the JSON key carries the element's
 * kind.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ElbeZa.Entities
{
    public class Passport
    {
        [JsonProperty("id")]
        public int Id
        {
            get;
            set;
        }

        [JsonProperty("typ")]
        public string Typ
        {
            get;
            set;
        }

        [JsonProperty("nr")]
        public string Nr
        {
            get;
            set;
        }

        [JsonProperty("name")]
        public string Name
        {
            get;
            set;
        }

        [JsonProperty("information")]
        public string Information
        {
            get;
            set;
        }

        [JsonProperty("details")]
        public string Details
        {
            get;
            set;
        }

        [JsonProperty("cylavia_id")]
        public int? PassportUnifiedId
        {
            get;
            set;
        }

        [JsonProperty("lon")]
        public double? Lon
        {
            get;
            set;
        }

        [JsonProperty("lat")]
        public double? Lat
        {
            get;
            set;
        }

        [JsonProperty("has_child")]
        public bool HasChild
        {
            get;
            set;
        }

        [JsonProperty("allow_open")]
        public bool AllowOpen { get; set; }

        [JsonProperty("allow_edit")]
        public bool AllowEdit { get; set; }

        [JsonProperty("allow_delete")]
        public bool AllowDelete { get; set; }

        [JsonProperty("parent")]
        public Passport ParentPassport
        {
            get;
            set;
        }

        [JsonProperty("children")]
        public List<Passport> ChildrenPassports
        {
            get;
            set;
        }

        /// <summary>
        /// Single store behind all the graphic_* properties below; it is left out of JSON because
        /// those typed properties already expose it under one key per kind.
        /// </summary>
        [JsonIgnore]
        public GraphicElement GraphicElement
        {
            get;
            set;
        }

        /// <summary>
        /// Each typed property below is a view of GraphicElement: reading yields it only when it is
        /// that kind, and writing goes through SetGraphicElement. If two of them are set non-null,
        /// the later assignment wins.
        /// </summary>
        [JsonProperty("graphic_symbol")]
        public GraphicSymbol GraphicSymbol
        {
            get { return GetGraphicElement<GraphicSymbol>(); }
            set { SetGraphicElement(value); }
        }

        [JsonProperty("graphic_vector_symbol")]
        public GraphicVectorSymbol GraphicVectorSymbol
        {
            get { return GetGraphicElement<GraphicVectorSymbol>(); }
            set { SetGraphicElement(value); }
        }

        [JsonProperty("graphic_polyline")]
        public GraphicPolyline GraphicPolyline
        {
            get { return GetGraphicElement<GraphicPolyline>(); }
            set { SetGraphicElement(value); }
        }

        [JsonProperty("graphic_ellipse")]
        public GraphicEllipse GraphicEllipse
        {
            get { return GetGraphicElement<GraphicEllipse>(); }
            set { SetGraphicElement(value); }
        }

        [JsonProperty("graphic_arc")]
        public GraphicArc GraphicArc
        {
            get { return GetGraphicElement<GraphicArc>(); }
            set { SetGraphicElement(value); }
        }

        [JsonProperty("graphic_line")]
        public GraphicLine GraphicLine
        {
            get { return GetGraphicElement<GraphicLine>(); }
            set { SetGraphicElement(value); }
        }

        [JsonProperty("graphic_text")]
        public GraphicText GraphicText
        {
            get { return GetGraphicElement<GraphicText>(); }
            set { SetGraphicElement(value); }
        }

        [JsonProperty("graphic_point")]
        public GraphicPoint GraphicPoint
        {
            get { return GetGraphicElement<GraphicPoint>(); }
            set { SetGraphicElement(value); }
        }

        /// <summary>
        /// ParentPassport and ChildrenPassports are always null after construction; HasChild is
        /// stored as given and is not derived from ChildrenPassports.
        /// </summary>
        public Passport(int id, string typ, string nr, string name, string information, string details,
            int? passportUnifiedId, double? lon, double? lat, bool hasChild, bool allowOpen, bool allowEdit, bool allowDelete, GraphicElement graphicElement = null)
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
        /// Returns null both when no element is set and when the stored element is of another kind.
        /// </summary>
        private T GetGraphicElement<T>() where T : GraphicElement
        {
            return GraphicElement as T;
        }

        /// <summary>
        /// A null value clears the slot only when the current element is of kind T. For example,
        /// assigning null to GraphicPolyline while a GraphicText is stored leaves the text in
        /// place. Any non-null value replaces whatever was stored.
        /// </summary>
        private void SetGraphicElement<T>(T graphicElement) where T : GraphicElement
        {
            if (graphicElement != null || GraphicElement is T)
                GraphicElement = graphicElement;
        }
    }
}
