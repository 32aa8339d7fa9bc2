/*
 * Gathers a symbol's drawing elements into one shared list and exposes it to JSON as separate
 * lists, one per kind. AddGraphicElement turns a database class id, colour and style values and a
 * geometry string into a typed element. Each typed list property filters the shared list by
 * runtime type on read and appends to it on write, so reading and writing go through the same
 * store. The shared list itself is not serialized.
 */
using ElbeZa.Helpers;
using Newtonsoft.Json;

namespace ElbeZa.Entities
{
    /// <summary>
    /// Vector symbol
    /// </summary>
    public class VectorSymbol
    {
        /// <summary>
        /// Vector symbol database identifier
        /// </summary>
        [JsonProperty("id")]
        public int Id { get; set; }

        /// <summary>
        /// Vector symbol name
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// List of graphic symbol elements
        /// </summary>
        [JsonIgnore]
        public List<GraphicElement> GraphicElementList { get; set; }

        /// <summary>
        /// List of graphic symbols
        /// </summary>
        [JsonProperty("graphic_symbol")]
        public List<GraphicSymbol> GraphicSymbolList
        {
            // Each read builds a new list, so adding to or removing from the returned list does
            // not change the symbol.
            get => GetGraphicElementList<GraphicSymbol>();
            // Writing appends rather than replaces. Assigning a list twice keeps both sets of
            // elements, and assigning null leaves the store unchanged.
            set => SetGraphicElementList(value);
        }

        /// <summary>
        /// List of graphic vector symbols
        /// </summary>
        [JsonProperty("graphic_vector_symbol")]
        public List<GraphicVectorSymbol> GraphicVectorSymbolList
        {
            get => GetGraphicElementList<GraphicVectorSymbol>();
            set => SetGraphicElementList(value);
        }

        /// <summary>
        /// List of graphic polylines
        /// </summary>
        [JsonProperty("graphic_polyline")]
        public List<GraphicPolyline> GraphicPolylineList
        {
            get => GetGraphicElementList<GraphicPolyline>();
            set => SetGraphicElementList(value);
        }

        /// <summary>
        /// List of graphic ellipses
        /// </summary>
        [JsonProperty("graphic_ellipse")]
        public List<GraphicEllipse> GraphicEllipseList
        {
            get => GetGraphicElementList<GraphicEllipse>();
            set => SetGraphicElementList(value);
        }

        /// <summary>
        /// List of graphic arcs
        /// </summary>
        [JsonProperty("graphic_arc")]
        public List<GraphicArc> GraphicArcList
        {
            get => GetGraphicElementList<GraphicArc>();
            set => SetGraphicElementList(value);
        }

        /// <summary>
        /// List of graphic lines
        /// </summary>
        [JsonProperty("graphic_line")]
        public List<GraphicLine> GraphicLineList
        {
            get => GetGraphicElementList<GraphicLine>();
            set => SetGraphicElementList(value);
        }

        /// <summary>
        /// List of graphic texts
        /// </summary>
        [JsonProperty("graphic_text")]
        public List<GraphicText> GraphicTextList
        {
            get => GetGraphicElementList<GraphicText>();
            set => SetGraphicElementList(value);
        }

        /// <summary>
        /// List of graphic points
        /// </summary>
        [JsonProperty("graphic_point")]
        public List<GraphicPoint> GraphicPointList
        {
            get => GetGraphicElementList<GraphicPoint>();
            set => SetGraphicElementList(value);
        }

        /// <summary>
        /// The id and name are stored as given. Elements are added afterwards through
        /// AddGraphicElement or the typed list setters.
        /// </summary>
        public VectorSymbol(int id, string name)
        {
            Id = id;
            Name = name;
            // The typed getters and setters use this list without a null check.
            GraphicElementList = new List<GraphicElement>();
        }

        public void AddGraphicElement(int classId, int color, float rotation, int attributes, int defaultAttributes, int lineStyle, int lineWidth, int? fillColor, string geometryString)
        {
            // These style values are shared by whatever element gets built. Colours are converted
            // from integers to hex strings, and a null fillColor leaves FillColor unset.
            TemplateParams symbol = new TemplateParams("") { Color = ConversionUtils.IntColorToHex(color), Rotation = rotation, LineStyle = lineStyle, LineWidth = lineWidth };
            if (fillColor != null) symbol.FillColor = ConversionUtils.IntColorToHex(fillColor.Value);

            // The geometry string is parsed even for class ids that add no element.
            var points = Utils.ParseGeometryString(geometryString);
            GraphicElement graphicElement = null;

            // Picture, Graph and any unknown class id add no element. Contour is stored as a
            // line, so it comes back in GraphicLineList.
            switch (classId)
            {
                case (int)GraphicElement.GraphicType.Picture:
                    break;
                case (int)GraphicElement.GraphicType.Graph:
                    break;
                case (int)GraphicElement.GraphicType.Polyline:
                    graphicElement = new GraphicPolyline(-1, -1, points, symbol, null, attributes, defaultAttributes);
                    break;
                case (int)GraphicElement.GraphicType.Circle:
                    graphicElement = new GraphicEllipse(-1, -1, points, symbol, null, attributes, defaultAttributes);
                    break;
                case (int)GraphicElement.GraphicType.Arc:
                    graphicElement = new GraphicArc(-1, -1, points, symbol, null, attributes, defaultAttributes);
                    break;
                case (int)GraphicElement.GraphicType.Contour:
                    graphicElement = new GraphicLine(-1, -1, points, symbol, null, attributes, defaultAttributes); ;
                    break;
                case (int)GraphicElement.GraphicType.Text:
                    graphicElement = new GraphicText(-1, -1, points, symbol, null, attributes, defaultAttributes);
                    break;
                case (int)GraphicElement.GraphicType.Tag:
                    graphicElement = new GraphicPoint(-1, -1, points, symbol, null, attributes, defaultAttributes);
                    break;
            }

            // An unknown id leaves graphicElement null, so the call adds nothing and raises no
            // error. Otherwise only the matching typed list grows; for example, a Tag becomes a
            // GraphicPoint and shows up in GraphicPointList.
            if (graphicElement != null) GraphicElementList.Add(graphicElement);
        }

        private List<T> GetGraphicElementList<T>() where T : GraphicElement
        {
            // The filter uses is T, so an element whose type derives from T is also returned. When
            // nothing matches, the result is null rather than an empty list, so callers and the
            // serializer see null for an absent kind.
            var query = GraphicElementList.Where(g => g is T);
            return query.Count() > 0 ? GraphicElementList.Where(g => g is T).Select(g => (T)g).ToList() : null;
        }

        private void SetGraphicElementList<T>(List<T> graphicElementList) where T : GraphicElement
        {
            // Elements are added in the order of the given list, after those already stored.
            if (graphicElementList != null)
                GraphicElementList.AddRange(graphicElementList);
        }
    }
}
