/*
 * Holds the drawing parts of a vector symbol as one list of graphic elements, built either one
 * element at a time through AddGraphicElement or from JSON. Eight typed list properties map each
 * graphic kind to its own JSON key: reading filters the shared list by runtime type, and writing
 * appends to it. AddGraphicElement turns raw values into template parameters and points, then
 * picks the element class from a numeric class id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElbeZa.Helpers;
using Newtonsoft.Json;

namespace ElbeZa.Entities
{
    public class VectorSymbol
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// The only real storage; the typed lists are rebuilt from it on every read, so changes
        /// made to a returned list do not reach the symbol.
        /// </summary>
        [JsonIgnore]
        public List<GraphicElement> GraphicElementList { get; set; }

        /// <summary>
        /// Assigning to any typed list adds to GraphicElementList and never removes what was there,
        /// and elements keep the order in which they were assigned.
        /// </summary>
        [JsonProperty("graphic_symbol")]
        public List<GraphicSymbol> GraphicSymbolList
        {
            get { return GetGraphicElementList<GraphicSymbol>(); }
            set { SetGraphicElementList(value); }
        }

        [JsonProperty("graphic_vector_symbol")]
        public List<GraphicVectorSymbol> GraphicVectorSymbolList
        {
            get { return GetGraphicElementList<GraphicVectorSymbol>(); }
            set { SetGraphicElementList(value); }
        }

        [JsonProperty("graphic_polyline")]
        public List<GraphicPolyline> GraphicPolylineList
        {
            get { return GetGraphicElementList<GraphicPolyline>(); }
            set { SetGraphicElementList(value); }
        }

        [JsonProperty("graphic_ellipse")]
        public List<GraphicEllipse> GraphicEllipseList
        {
            get { return GetGraphicElementList<GraphicEllipse>(); }
            set { SetGraphicElementList(value); }
        }

        [JsonProperty("graphic_arc")]
        public List<GraphicArc> GraphicArcList
        {
            get { return GetGraphicElementList<GraphicArc>(); }
            set { SetGraphicElementList(value); }
        }

        [JsonProperty("graphic_line")]
        public List<GraphicLine> GraphicLineList
        {
            get { return GetGraphicElementList<GraphicLine>(); }
            set { SetGraphicElementList(value); }
        }

        [JsonProperty("graphic_text")]
        public List<GraphicText> GraphicTextList
        {
            get { return GetGraphicElementList<GraphicText>(); }
            set { SetGraphicElementList(value); }
        }

        [JsonProperty("graphic_point")]
        public List<GraphicPoint> GraphicPointList
        {
            get { return GetGraphicElementList<GraphicPoint>(); }
            set { SetGraphicElementList(value); }
        }

        public VectorSymbol(int id, string name)
        {
            Id = id;
            Name = name;
            GraphicElementList = new List<GraphicElement>();
        }

        /// <summary>
        /// Builds one element from raw values. Colors arrive as ints and are stored as hex through
        /// ConversionUtils, and the fill color is set only when given. classId selects the class:
        /// Polyline, Circle to GraphicEllipse, Arc, Contour to GraphicLine, Text, and Tag to
        /// GraphicPoint. Any other id adds nothing and reports nothing.
        /// </summary>
        public void AddGraphicElement(int classId, int color, float rotation, int attributes, int defaultAttributes, int lineStyle, int lineWidth, int? fillColor, string geometryString)
        {
            TemplateParams templateParams = new TemplateParams("", -1);
            templateParams.Color = ConversionUtils.IntColorToHex(color);
            templateParams.Rotation = rotation;
            templateParams.LineStyle = lineStyle;
            templateParams.LineWidth = lineWidth;
            if (fillColor != null)
                templateParams.FillColor = ConversionUtils.IntColorToHex((int)fillColor);
            // The parsed points are passed unchanged to whichever class is chosen below.
            List<PointD> pointList = Utils.ParseGeometryString(geometryString);
            GraphicElement graphicElement = null;
            switch (classId)
            {
                case (int)GraphicElement.GraphicType.Polyline:
                    // Each element is created with -1 for both leading constructor arguments and
                    // null for the argument after the template parameters; only the points,
                    // template and attribute values come from the caller.
                    graphicElement = new GraphicPolyline(-1, -1, pointList, templateParams, null, attributes, defaultAttributes);
                    break;
                case (int)GraphicElement.GraphicType.Circle:
                    graphicElement = new GraphicEllipse(-1, -1, pointList, templateParams, null, attributes, defaultAttributes);
                    break;
                case (int)GraphicElement.GraphicType.Arc:
                    graphicElement = new GraphicArc(-1, -1, pointList, templateParams, null, attributes, defaultAttributes);
                    break;
                case (int)GraphicElement.GraphicType.Contour:
                    graphicElement = new GraphicLine(-1, -1, pointList, templateParams, null, attributes, defaultAttributes);
                    break;
                case (int)GraphicElement.GraphicType.Text:
                    graphicElement = new GraphicText(-1, -1, pointList, templateParams, null, attributes, defaultAttributes);
                    break;
                case (int)GraphicElement.GraphicType.Tag:
                    graphicElement = new GraphicPoint(-1, -1, pointList, templateParams, null, attributes, defaultAttributes);
                    break;
            }
            if(graphicElement != null)
                GraphicElementList.Add(graphicElement);
        }

        /// <summary>
        /// Returns null rather than an empty list when no element is of kind T, so a kind with no
        /// elements reads as null.
        /// </summary>
        private List<T> GetGraphicElementList<T>() where T : GraphicElement
        {
            var list = GraphicElementList.Where(g => g is T);
            return list.Count() > 0 ? list.Select(g => (T)g).ToList() : null;
        }

        /// <summary>
        /// A null list is ignored, so a null for one kind leaves the elements of every kind intact.
        /// </summary>
        private void SetGraphicElementList<T>(List<T> graphicElementList) where T : GraphicElement
        {
            if (graphicElementList != null)
                GraphicElementList.AddRange(graphicElementList);
        }
    }
}
