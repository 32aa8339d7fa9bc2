using ElbeZa.Helpers;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace ElbeZa.Entities
{
    /// <summary>
    /// Symbol rastrowy
    /// </summary>
    public class GraphicSymbol : GraphicElement
    {
        /// <summary>
        /// Id symbolu rastrowego
        /// </summary>
        [JsonProperty("id_symbolu_rastrowego")]
        public int? SymbolId { get; set; }

        /// <summary>
        /// Skala symbolu rastrowego
        /// </summary>
        [JsonProperty("skala_symbolu")]
        public float? Scale { get; set; }

        /// <summary>
        /// Symbol rastrowy
        /// </summary>
        public GraphicSymbol(int id, int? layerNr, List<PointD> coordinates, TemplateParams templateParams, TemplateParams defaultTemplateParams, int attributes, int defaultAttributes)
            : base(id, layerNr, coordinates, templateParams, defaultTemplateParams, attributes, defaultAttributes)
        {
            // Symbol id and scale come from the object's template; bits 2 and 4 of attributes
            // switch them to the default template.
            SymbolId = templateParams.IdSymbol;
            // Only a null scale stays null; any set value is converted to float.
            Scale = templateParams.Scale;

            // symbol graficzny zawsze posiada obszar w miejscu trasowania
            CalculateCenter();

            // The center is computed before these overrides, so it does not depend on them.
            if (defaultTemplateParams != null)
            {
                if ((attributes & 2) != 0)
                    SymbolId = defaultTemplateParams.IdSymbol;
                if((attributes & 4) != 0)
                    Scale = defaultTemplateParams.Scale;
            }
        }

        /// <summary>
        /// symbol z ustawionymi atrybutami musi miec zredukowane koordynaty do jednego punktu obliczonego ze wskolrzednych
        /// trasowanie
        /// </summary>
        public GraphicSymbol(List<PointD> coordinates)
            : base(coordinates)
        {
            SymbolId = null;
            Scale = null;
            // symbol graficzny zawsze posiada obszar w miejscu trasowania
            CalculateCenter();
        }

        public GraphicSymbol()
        {
        }

        public override string GetPaintSymbol()
        {
            return "symbol rastrowy";
        }

        public override int GetClassId()
        {
            return (int)GraphicType.Picture;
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
            return "1";
        }

        public override string GetSdoPointType()
        {
            return "NULL";
        }

        /// <summary>
        /// Metoda nie jest używana w symbolu rastrowym
        /// </summary>
        public override void RotateVectorElement(PointD point, float rotation)
        {

        }
        /// <summary>
        /// Metoda nie jest używana w symbolu rastrowym
        /// </summary>
        public override void ScaleElement(PointD point, float scale)
        {

        }

        /// <summary>
        /// punkt do ktorego ustawia sie symbol graficzny
        /// </summary>
        private void CalculateCenter()
        {
            // Null or empty coordinates, or an empty first point, leave the list untouched.
            if (Coordinates?.Count > 0)
            {
                if (!Coordinates[0].IsEmpty)
                {
                    //inicjalizacja wstępnymi koordynatami z punktu początkowego
                    double left = Coordinates[0].X, right = Coordinates[0].X, top = Coordinates[0].Y, bottom = Coordinates[0].Y;

                    //znajdź maksymalne/minimalne wartości koordynat
                    Coordinates.ForEach(coord =>
                    {
                        // Empty points are skipped so they do not pull the box toward them.
                        if (!coord.IsEmpty)
                        {
                            left = Math.Min(left, coord.X);
                            right = Math.Max(right, coord.X);
                            top = Math.Max(top, coord.Y);
                            bottom = Math.Min(bottom, coord.Y);
                        }
                    });

                    // Clears the given list in place, so the caller's list is changed as well.
                    Coordinates.Clear();
                    //ustaw punkt zaczepienia w środku ramki
                    Coordinates.Add(new PointD((left + right) / 2.0, (top + bottom) / 2.0));
                }
            }
        }
    }
}
