/*
 * Open polyline element that only reports its fixed paint symbol, class number and spatial codes.
 * Geometry and paint settings come from the base class.
 */
using ElbeZa.Helpers;
using System.Collections.Generic;

namespace ElbeZa.Entities
{
    /// <summary>
    /// Element graficzny Polilinia
    /// </summary>
    public class GraphicLine : GraphicElement
    {
        /// <summary>
        /// Takes all paint settings from the base constructor and adds nothing of its own.
        /// </summary>
        public GraphicLine(int id, int? layerNr, List<PointD> coordinates, TemplateParams templateParams,
            TemplateParams defaultTemplateParams, int attributes, int defaultAttributes)
            : base(id, layerNr, coordinates, templateParams, defaultTemplateParams, attributes, defaultAttributes)
        {
        }

        public GraphicLine()
        {
        }

        public override string GetPaintSymbol()
        {
            return "polilinia";
        }

        public override int GetClassId()
        {
            // Class number 5 (Contour), not the 2 that GraphicPolyline returns, even though both
            // paint as "polilinia" when open.
            return (int)GraphicType.Contour;
        }

        public override int GetSdoGtype()
        {
            return 2002; // polilinia
        }

        public override string GetSdoEtype()
        {
            return "2"; // LINESTRING
        }

        public override string GetSdoInterpretation()
        {
            return "1"; // description of linear element
        }

        public override string GetSdoPointType()
        {
            return "NULL";
        }
    }
}
