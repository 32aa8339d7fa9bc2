/*
 * Builds the drawing style for a passport's graphic element by layering three sources: the
 * element's own geometry properties, then a matching entry from a paint template fetched over
 * REST, then fixed defaults. GetGeometryProperty drives the flow. It asks GetTemplateParams for
 * the best template entry, and GetTemplateParams loads the template once through
 * LoadPaintTemplate. The loaded template is kept in _paintTemplate for the life of the service
 * instance. It is loaded with the first caller's authorization and then reused for every later
 * call.
 */
using CylaVia_MAP.Entities;
using CylaVia_MAP.Helpers;
using ElbeZa.Entities;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using SkiaSharp;
using System.Net;

namespace CylaVia_MAP.Services
{
    public class PaintTemplateService : IPaintTemplateService
    {
        private readonly IConfigurationService _configurationService;
        private readonly IUtilsService _utilsService;
        /// <summary>
        /// Cached template; null until the first lookup triggers LoadPaintTemplate. After any load
        /// attempt it holds either the deserialized template or an empty one, so failed loads are
        /// not retried.
        /// </summary>
        private PaintTemplate _paintTemplate;

        public PaintTemplateService(IConfigurationService configurationService, IUtilsService utilsService)
        {
            _configurationService = configurationService;
            _utilsService = utilsService;
        }

        /// <summary>
        /// Returns a fully populated style whose values come, in order of precedence, from the
        /// element, then the template, then the defaults built here. Example: if the element sets
        /// only Color and the template supplies FillColor and LineWidth, the result has the
        /// element's Color, the template's FillColor and LineWidth, and the defaults for everything
        /// else.
        /// </summary>
        public GeometryProperty GetGeometryProperty(Passport passport, double? scale, string authorization)
        {
            var defaultGeometryAttr = new GeometryProperty(SKColors.Black.ToString(), SKColors.Transparent.ToString(), 0, 1, 0, null, 1);
            var geometryProperty = MapUtils.GetGeometryProperty(passport.GraphicElement);
            // The element's paint symbol is passed as the geometry-type filter, so only template
            // entries for that symbol match unless the symbol is null or empty.
            var templateParams = GetTemplateParams(passport.Typ, scale, passport.GraphicElement.LayerNr, passport.GraphicElement.GetPaintSymbol(), authorization);
            // With no loaded template or no matching entry, the element's own values go straight
            // onto the defaults below.
            if (templateParams != null)
            {

                if (String.IsNullOrEmpty(geometryProperty.Color))
                {
                    geometryProperty.Color = templateParams.Color;
                }
                if (String.IsNullOrEmpty(geometryProperty.FillColor))
                {
                    geometryProperty.FillColor = templateParams.FillColor;
                }
                if (geometryProperty.LineStyle == null)
                {
                    geometryProperty.LineStyle = templateParams.LineStyle;
                }
                if (geometryProperty.LineWidth == null)
                {
                    geometryProperty.LineWidth = templateParams.LineWidth;
                }
                if (geometryProperty.Rotation == null)
                {
                    geometryProperty.Rotation = templateParams.Rotation;
                }
                if (geometryProperty.SymbolScale == null)
                {
                    // The template scale is an int and the property a float, so the value is
                    // converted here; null stays null.
                    geometryProperty.SymbolScale = templateParams.Scale == null ? (float?)null : (float)templateParams.Scale;
                }
                if (geometryProperty.SymbolId == null)
                {
                    geometryProperty.SymbolId = templateParams.IdSymbol;
                }
            }
            // Only values that are set overwrite the defaults, so an empty color or a null number
            // in the merged property keeps the default.
            if (!String.IsNullOrEmpty(geometryProperty.Color))
            {
                defaultGeometryAttr.Color = geometryProperty.Color;
            }
            if (!String.IsNullOrEmpty(geometryProperty.FillColor))
            {
                defaultGeometryAttr.FillColor = geometryProperty.FillColor;
            }
            if (geometryProperty.LineStyle != null)
            {
                defaultGeometryAttr.LineStyle = geometryProperty.LineStyle;
            }
            if (geometryProperty.LineWidth != null)
            {
                defaultGeometryAttr.LineWidth = geometryProperty.LineWidth;
            }
            if (geometryProperty.Rotation != null)
            {
                defaultGeometryAttr.Rotation = geometryProperty.Rotation;
            }
            if (geometryProperty.SymbolScale != null)
            {
                defaultGeometryAttr.SymbolScale = geometryProperty.SymbolScale;
            }
            if (geometryProperty.SymbolId != null)
            {
                defaultGeometryAttr.SymbolId = geometryProperty.SymbolId;
            }
            return defaultGeometryAttr;
        }

        /// <summary>
        /// Chooses one template entry for a passport type, optional layer and optional paint
        /// symbol, using scale to choose among several matches. The type and symbol comparisons
        /// ignore case. A null layerNr or an empty geometryType turns that filter off. Returns null
        /// when no template is available or nothing matches.
        /// </summary>
        private TemplateParams GetTemplateParams(string passportType, double? scale, int? layerNr, string geometryType, string authorization)
        {
            if (_paintTemplate == null)
            {
                LoadPaintTemplate(authorization);
            }
            // JsonConvert.DeserializeObject yields null for a JSON null body, so the cache can
            // still be null after loading.
            if (_paintTemplate == null)
            {
                return null;
            }

            var templateParamList = _paintTemplate.TemplateParamsList.FindAll(param =>
                !String.IsNullOrEmpty(param.PassportTypeName) && param.PassportTypeName.ToLower() == passportType.ToLower()
                && (layerNr == null || param.LayerNr == layerNr)
                && (String.IsNullOrEmpty(geometryType) || param.PaintSymbol?.ToLower() == geometryType.ToLower())
                );

            if (templateParamList.Count < 1)
            {
                return null;
            }
            TemplateParams foundTemplateParams = null;

            // Scale selection runs three passes and stops at the first one that finds an entry.
            // Example with scale 2500 and entries A [1000, 2000), B from 500 with no upper bound,
            // and C up to 5000: the first pass finds nothing because A ends at 2000. The second
            // pass takes the largest ScaleFrom not above 2500, which is A (1000), even though A's
            // ScaleTo is already exceeded.
            if (scale != null)
            {
                if (foundTemplateParams == null)
                {
                    //ScaleFrom i ScaleTo niepuste
                    var closedRangeParams = templateParamList.FindAll(param =>
                        param.ScaleFrom != null && param.ScaleTo != null &&
                        param.ScaleFrom <= scale && param.ScaleTo > scale
                    );
                    if (closedRangeParams.Count > 0)
                    {
                        // Among ranges that contain the scale, the one with the smallest ScaleFrom
                        // wins. The lower bound is inclusive and the upper bound exclusive.
                        closedRangeParams.Sort((TemplateParams a, TemplateParams b) => (int)a.ScaleFrom - (int)b.ScaleFrom);
                        foundTemplateParams = closedRangeParams[0];
                    }
                }
                if (foundTemplateParams == null)
                {
                    //ScaleFrom niepuste ScaleTo puste lub ponad zakres skala
                    var scaleFromParams = templateParamList.FindAll(param =>
                        param.ScaleFrom != null &&
                        param.ScaleFrom <= scale
                    );
                    if (scaleFromParams.Count > 0)
                    {
                        // Sorted descending, so the entry whose lower bound lies closest below the
                        // scale wins. ScaleTo is not checked in this pass.
                        scaleFromParams.Sort((TemplateParams a, TemplateParams b) => (int)b.ScaleFrom - (int)a.ScaleFrom);
                        foundTemplateParams = scaleFromParams[0];
                    }
                }
                if (foundTemplateParams == null)
                {
                    //ScaleFrom puste lub poni?ej zakres skala ScaleTo niepuste
                    var scaleToParams = templateParamList.FindAll(param =>
                        param.ScaleTo != null &&
                        param.ScaleTo > scale
                    );
                    if (scaleToParams.Count > 0)
                    {
                        // Sorted ascending, so the entry whose upper bound lies closest above the
                        // scale wins.
                        scaleToParams.Sort((TemplateParams a, TemplateParams b) => (int)a.ScaleTo - (int)b.ScaleTo);
                        foundTemplateParams = scaleToParams[0];
                    }
                }
            }
            // Reached when scale is null or none of the three passes matched; the first entry in
            // template order is used.
            if (foundTemplateParams == null)
            {
                foundTemplateParams = templateParamList[0];
            }
            return foundTemplateParams;
        }

        /// <summary>
        /// Fetches the template once. A non-OK response caches an empty PaintTemplate instead of
        /// throwing, so styling falls back to element values and defaults.
        /// </summary>
        private void LoadPaintTemplate(string authorization)
        {
            if (_paintTemplate != null)
            {
                return;
            }
            var restUrl = _configurationService.GetRestUrl() + "shared_data/paint_template";

            var data = _utilsService.ReadHttpJsonData(restUrl, authorization, out HttpStatusCode statusCode);
            if (statusCode == HttpStatusCode.OK)
            {
                _paintTemplate = JsonConvert.DeserializeObject<PaintTemplate>(data);
            }
            else
            {
                _paintTemplate = new PaintTemplate();
            }
        }
    }
}
