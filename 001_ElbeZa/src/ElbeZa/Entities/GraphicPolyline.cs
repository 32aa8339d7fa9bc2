/*
 * Polyline or polygon element whose Closed flag, read from bit 4 of the attributes, decides the
 * paint symbol and the spatial type codes. Closing appends the first point to the coordinate list.
 * GetAttributes packs the flags back into the same bit layout.
 */
using ElbeZa.Helpers;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ElbeZa.Entities
{
    /// <summary>
    /// Element graficzny Polilinia
    /// </summary>
    public class GraphicPolyline : GraphicElement
    {
        /// <summary>
        /// Zamknięcie linii 
        /// </summary>
        [JsonProperty("zamkniecie")]
        public bool Closed { get; set; }

        public GraphicPolyline(int id, int? layerNr, List<PointD> coordinates, TemplateParams templateParams, TemplateParams defaultTemplateParams, int attributes, int defaultAttributes)
            : base(id, layerNr, coordinates, templateParams, defaultTemplateParams, attributes, defaultAttributes)
        {
            // The list passed in is the same one the base constructor stored, so closing also adds
            // a point to the caller's list.
            Closed = (attributes & 4) != 0;
            if (Closed)
                ClosePolyline();
        }

        /// <summary>
        /// konstruktor symbolu kształtowego - musi ustawić atrybuty z argumentów
        /// </summary>
        public GraphicPolyline(List<PointD> coordinates, bool closed)
            :base(coordinates)
        {
            Closed = closed;
            if (Closed)
                ClosePolyline();
        }

        /// <summary>
        /// Sets only the closure flag. Coordinates and PaintProperty stay null until they are
        /// assigned.
        /// </summary>
        public GraphicPolyline(int attributes)
        {
            Closed = (attributes & 4) != 0;
        }

        public GraphicPolyline()
        {
        }

        public override string GetPaintSymbol()
        {
            if (Closed) return "poligon";
            return "polilinia";
        }

        public override int GetClassId()
        {
            return (int)GraphicType.Polyline;
        }

        public override int GetSdoGtype()
        {
            if (Closed) return 2003;
            return 2002;
        }

        public override string GetSdoEtype()
        {
            if (Closed) return "1003";
            return "2";
        }

        public override string GetSdoInterpretation()
        {
            return "1";
        }

        public int GetAttributes()
        {
            // A closed polyline with a fill color gives 4 | 1 = 5. PaintProperty must be set
            // before this is called.
            int attr = 0;
            if (Closed) attr |= 4;
            if (!string.IsNullOrEmpty(PaintProperty.FillColor)) attr |= 1;
            return attr;
        }

        public int GetDefaultAttributes()
        {
            return 0;
        }

        public override string GetSdoPointType()
        {
            return "NULL";
        }

        private void ClosePolyline()
        {
            // Runs only with more than two points and compares coordinates exactly. The points
            // (0,0), (1,0), (1,1) gain (0,0) as a fourth point, while a list that already ends at
            // its start is left as it is.
            if (Coordinates?.Count() > 2)
            {
                // dodaj pierwszy punkt na koniec, gdy potrzeba, żeby poligon był zamknięty
                if (Coordinates.First().X != Coordinates.Last().X || Coordinates.First().Y != Coordinates.Last().Y)
                    Coordinates.Add(Coordinates.First());
            }                
        }
    }
}
