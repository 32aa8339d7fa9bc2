using ElbeZa.Helpers;
using System.Collections.Generic;

namespace ElbeZa.Entities
{
    /// <summary>
    /// Element graficzny łuk, w SVG x1,y1 - start, x2,y2 - end, x3,y3 - punkt na łuku wskazujący kierunek
    /// </summary>
    public class GraphicArc : GraphicElement
    {
        /// <summary>
        /// The arc uses the base attributes only; its three points are start, end and a point on
        /// the arc giving the direction.
        /// </summary>
        public GraphicArc(int id, int? layerNr, List<PointD> coordinates, TemplateParams templateParams,
            TemplateParams defaultTemplateParams, int attributes, int defaultAttributes)
            : base(id, layerNr, coordinates, templateParams, defaultTemplateParams, attributes, defaultAttributes)
        {
        }

        /// <summary>
        /// Konstruktor symbolu kształtowego - musi ustawić atrybuty z argumentów
        /// </summary>
        public GraphicArc(List<PointD> coordinates)
            : base(coordinates)
        {
        }

        /// <summary>
        /// Parameterless constructor kept for JSON deserialization.
        /// </summary>
        public GraphicArc() 
        {       
        }

        public override string GetPaintSymbol()
        {
            return "łuk";
        }

        public override int GetClassId()
        {
            return (int)GraphicType.Arc;
        }

        public override int GetSdoGtype()
        {
            return 2002;
        }

        public override string GetSdoEtype()
        {
            return "2";
        }

        public override string GetSdoInterpretation()
        {
            return "2";
        }

        public override string GetSdoPointType()
        {
            return "NULL";
        }
    }
}
