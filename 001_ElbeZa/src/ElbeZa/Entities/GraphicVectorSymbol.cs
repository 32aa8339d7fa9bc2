/*
 * Vector symbol anchored at a point. It stores which symbol to draw and at what scale, and reports
 * point codes with the location in the point-type text. Its rotation and scaling of vector-symbol
 * coordinates are no-ops.
 */
using ElbeZa.Helpers;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace ElbeZa.Entities
{
    /// <summary>
    /// Symbol wektorowy
    /// </summary>
    public class GraphicVectorSymbol : GraphicElement
    {
        /// <summary>
        /// Id symbolu wektorowego
        /// </summary>
        [JsonProperty("id_symbolu_wektorowego")]
        public int? SymbolId { get; set; }

        /// <summary>
        /// Skala symbolu wektorowego
        /// </summary>
        [JsonProperty("skala_symbolu")]
        public float? Scale { get; set; }

        public GraphicVectorSymbol(int id, int? layerNr, List<PointD> coordinates, TemplateParams templateParams, 
            TemplateParams defaultTemplateParams, int attributes, int defaultAttributes)
            : base(id, layerNr, coordinates, templateParams, defaultTemplateParams, attributes, defaultAttributes)
        {
            // The template's Scale is an int? and widens to float? here.
            SymbolId = templateParams.IdSymbol;
            Scale = templateParams.Scale;

            if (defaultTemplateParams != null)
            {
                // These overrides are chosen by bits 2 and 4 of attributes, not of
                // defaultAttributes, and apply only when a default template exists. For example,
                // attributes 6 takes both the symbol id and the scale from it.
                if ((attributes & 2) != 0)
                    SymbolId = defaultTemplateParams.IdSymbol;
                if ((attributes & 4) != 0)
                    Scale = defaultTemplateParams.Scale;
            }
        }

        public GraphicVectorSymbol(List<PointD> coordinates)
            : base(coordinates)
        {
            // Marks that no symbol is chosen with -1 and sets a neutral scale of 1.
            SymbolId = -1;
            Scale = 1f;
        }

        public GraphicVectorSymbol()
        {
        }

        public override string GetPaintSymbol()
        {
            return "symbol wektorowy";
        }

        public override int GetClassId()
        {
            return (int)GraphicType.Graph;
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
            // Same point text as GraphicPoint: the coordinates joined with ", ", followed by NULL.
            return "SDO_POINT_TYPE(" + ConversionUtils.CoordinatesToString(Coordinates, ", ") + ", NULL)";
        }

        /// <summary>
        /// Metoda nie jest używana w symbolu wektorowym
        /// </summary>
        public override void RotateVectorElement(PointD point, float rotation)
        {

        }
        /// <summary>
        /// Metoda nie jest używana w symbolu wektorowym
        /// </summary>
        public override void ScaleElement(PointD point, float scale)
        {
        }
    }
}
