/*
 * Single-point element stored as a spatial point rather than an element list. Its element and
 * interpretation codes are NULL, and the location goes into the point-type text.
 */
using ElbeZa.Helpers;
using System.Collections.Generic;

namespace ElbeZa.Entities
{
    /// <summary>
    /// Element graficzny Punkt
    /// </summary>
    public class GraphicPoint : GraphicElement
    {
        public GraphicPoint(int id, int? layerNr, List<PointD> coordinates, TemplateParams templateParams,
            TemplateParams defaultTemplateParams, int attributes, int defaultAttributes)
            : base(id, layerNr, coordinates, templateParams, defaultTemplateParams, attributes, defaultAttributes)
        {
        }

        public GraphicPoint(List<PointD> coordinates)
            : base(coordinates)
        {
        }

        public GraphicPoint()
        {
        }

        public override string GetPaintSymbol()
        {
            return "punkt";
        }

        public override int GetClassId()
        {
            return (int)GraphicType.Tag;
        }

        public override int GetSdoGtype()
        {
            return 2001;
        }

        public override string GetSdoEtype()
        {
            return "NULL";
        }

        public override string GetSdoInterpretation()
        {
            return "NULL";
        }

        public override string GetSdoPointType()
        {
            // Inserts the coordinates as text joined with ", " and adds NULL as the third
            // ordinate.
            return "SDO_POINT_TYPE(" + ConversionUtils.CoordinatesToString(Coordinates, ", ") + ", NULL)";
        }
    }
}
