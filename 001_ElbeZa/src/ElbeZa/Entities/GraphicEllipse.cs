/*
 * Ellipse element described by two opposite corners of its bounding box. The constructor settles
 * fill and rotation, and EllipseToPointArray turns the box into an outline of points. The rotate
 * and scale overrides change only the first two vector-symbol points;
 * UpdateVectorSymbolCoordinates in the base class calls them on its copied list.
 */
using ElbeZa.Helpers;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace ElbeZa.Entities
{
    /// <summary>
    /// Element graficzny Elipsa
    /// </summary>
    public class GraphicEllipse : GraphicElement
    {
        public GraphicEllipse(int id, int? layerNr, List<PointD> coordinates, TemplateParams templateParams,
            TemplateParams defaultTemplateParams, int attributes, int defaultAttributes)
            : base(id, layerNr, coordinates, templateParams, defaultTemplateParams, attributes, defaultAttributes)
        {
            if ((attributes & 1) == 0)
                PaintProperty.FillColor = null;
            // Replaces the rotation picked by the base constructor, so a default template's
            // rotation chosen through bit 8 of attributes never applies to an ellipse.
            PaintProperty.Rotation = templateParams.Rotation;
        }

        public GraphicEllipse(List<PointD> coordinates)
            : base(coordinates)
        {
        }

        public GraphicEllipse()
        {

        }

        public PointD[] EllipseToPointArray(PointD[] newCoords = null)
        {
            // The box of Coordinates is computed even when newCoords replaces it, so Coordinates
            // must be non-null. Example: corners (0,0) and (4,2) give centre (2,1) and semi-axes 2
            // and 1.
            RectangleD mbr = Utils.CalcMBR(Coordinates.ToArray());
            if (newCoords != null)
                mbr = Utils.CalcMBR(newCoords);
            double centerX = (mbr.Right + mbr.Left) / 2;
            double centerY = (mbr.Top + mbr.Bottom) / 2;
            double semimajorAxis = (mbr.Right - mbr.Left) / 2;
            double semiminorAxis = (mbr.Top - mbr.Bottom) / 2;
            return Utils.EllipseToPointArray(centerX, centerY, semimajorAxis, semiminorAxis, 0, 20);
        }

        public override string GetPaintSymbol()
        {
            return "elipsa";
        }

        public override int GetClassId()
        {
            return (int)GraphicType.Circle;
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

        public override void RotateVectorElement(PointD point, float rotation)
        {
            if (VectorSymbolCoordinates.Count > 1)
            {
                // Half the corner-to-corner offset. Only the centre is rotated, and both corners
                // are rebuilt around it with this same offset, so the box keeps its width and
                // height instead of tilting. With fewer than two points the list is left
                // unchanged, and points after index 1 are never touched.
                double centerX = (VectorSymbolCoordinates[1].X - VectorSymbolCoordinates[0].X) / 2;
                double centerY = (VectorSymbolCoordinates[1].Y - VectorSymbolCoordinates[0].Y) / 2;
                PointD center = new PointD(VectorSymbolCoordinates[0].X + centerX, VectorSymbolCoordinates[0].Y + centerY);
                center = Utils.RotatePoint(center, rotation, point);
                VectorSymbolCoordinates[0] = new PointD(center.X - centerX, center.Y - centerY);
                VectorSymbolCoordinates[1] = new PointD(center.X + centerX, center.Y + centerY);
            }
        }

        /// <summary>
        /// skaluje elipsę
        /// </summary>
        /// <param name="point">punkt względem którego ma być skalowana elipsa</param>
        /// <param name="scale">wartość skalowania</param>
        public override void ScaleElement(PointD point, float scale)
        {
            if (VectorSymbolCoordinates.Count > 1)
            {
                // Each corner moves away from point by the factor. With point (0,0) and scale 2,
                // the corner (1,1) becomes (2,2).
                VectorSymbolCoordinates[0] = new PointD(point.X + (VectorSymbolCoordinates[0].X - point.X) * scale, point.Y + (VectorSymbolCoordinates[0].Y - point.Y) * scale);
                VectorSymbolCoordinates[1] = new PointD(point.X + (VectorSymbolCoordinates[1].X - point.X) * scale, point.Y + (VectorSymbolCoordinates[1].Y - point.Y) * scale);
            }
        }
    }
}
