/*
 * Text element stored as a polygon with rectangle interpretation (2003, 1003, 3). Its rotate and
 * scale overrides do nothing, so UpdateVectorSymbolCoordinates in the base class only moves the
 * copied points to the symbol's centre, without turning or resizing them.
 */
using ElbeZa.Helpers;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace ElbeZa.Entities
{
    /// <summary>
    /// Element graficzny Tekst
    /// </summary>
    public class GraphicText : GraphicElement
    {
        /// <summary>
        /// Paint settings come entirely from the base constructor. None of the template's font
        /// fields are read here.
        /// </summary>
        public GraphicText(int id, int? layerNr, List<PointD> coordinates, TemplateParams templateParams,
            TemplateParams defaultTemplateParams, int attributes, int defaultAttributes)
            : base(id, layerNr, coordinates, templateParams, defaultTemplateParams, attributes, defaultAttributes)
        {
        }

        /// <summary>
        /// Shape constructor: id -1 and the base default paint, with color left null.
        /// </summary>
        public GraphicText(List<PointD> coordinates)
            : base(coordinates)
        {
        }

        public GraphicText()
        {
        }

        public override string GetPaintSymbol()
        {
            return "tekst";
        }

        public override int GetClassId()
        {
            return (int)GraphicType.Text;
        }

        public override int GetSdoGtype()
        {
            return 2003;
        }

        public override string GetSdoEtype()
        {
            return "1003";
        }

        public override string GetSdoInterpretation()
        {
            return "3";
        }

        public override string GetSdoPointType()
        {
            return "NULL";
        }

        /// <summary>
        /// Metoda nie jest używana w tekście
        /// </summary>
        public override void RotateVectorElement(PointD point, float rotation)
        {
        }
        /// <summary>
        /// Metoda nie jest używana w tekście
        /// </summary>
        public override void ScaleElement(PointD point, float scale)
        {
        }
    }
}
