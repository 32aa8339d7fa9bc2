/*
 * Builds and serves the drawing template, which holds symbol, colour, line, font and scale-range
 * settings for each passport type and layer number. GetPaintTemplate goes through the cache
 * service and hands it LoadPaintTemplate as the loader. GetTemplateParams reads from that result.
 * Loading first picks a default configuration ID from FAST_DEFAULT_CONFIG. It then runs the named
 * "PaintTemplate" query for that ID and maps each row to a TemplateParams, turning the row's
 * passport type ID into a type name through the passport type service.
 */
using ElbeZa.Entities;
using ElbeZa.Services;

namespace ElbeZa.Repositories
{
    public class PaintTemplateService : IPaintTemplateService
    {
        private readonly IDBService _dbService;
        private readonly ICacheService _cacheService;
        private readonly IPassportTypeService _passportTypeService;

        public PaintTemplateService(IDBService dbService, ICacheService cacheService, IPassportTypeService passportTypeService)
        {
            _dbService = dbService;
            _cacheService = cacheService;
            _passportTypeService = passportTypeService;
        }

        public PaintTemplate GetPaintTemplate()
        {
            // The loader is passed as a delegate rather than called here, so the database queries
            // in LoadPaintTemplate run only when the cache service invokes it.
            return _cacheService.GetPaintTemplate(LoadPaintTemplate);
        }

        public void ClearPaintTemplate()
        {
            // This only asks the cache service to drop its stored template; nothing is reloaded in
            // this method.
            _cacheService.ClearPaintTemplate();
        }

        public TemplateParams? GetTemplateParams(string passportTypeName, int layerNr)
        {
            var paintTemplate = GetPaintTemplate();
            var templateParamsList = paintTemplate.GetTemplateParamsList(passportTypeName);
            // The search matches on layer number within the list for the given passport type name.
            // List.Find yields the element type's default when no entry has that LayerNr.
            return templateParamsList.Find(templateParam => templateParam.LayerNr == layerNr);
        }

        private PaintTemplate? LoadPaintTemplate()
        {
            var defaultConfigId = getDefaultConfigId();
            // An empty FAST_DEFAULT_CONFIG table leaves the ID null, and then no template is built
            // at all.
            if (defaultConfigId == null)
            {
                return null;
            }

            var paintTemplate = new PaintTemplate();

            var passportTypes = _passportTypeService.GetPassportTypes();

            var parameters = new DBParameters();
            parameters.AddIn("ID_DEFAULT_CONFIG", defaultConfigId);

            var records = _dbService.ExecuteQueryByName("PaintTemplate", parameters);
            records.ForEach(record =>
            {

                // A row whose ID_PASSPORT_TYPE matches no known SchemaTypeId, or is missing and
                // read as -1, is stored under an empty passport type name.
                var passportType = passportTypes.Find(passportType => passportType.SchemaTypeId == record.GetInt("ID_PASSPORT_TYPE", -1));

                // FillColor stays null when FILLED is false, so an unfilled shape carries no fill
                // colour even if FILLCOLOR holds one. A missing NR gives layer number -1.
                paintTemplate.TemplateParamsList.Add(new TemplateParams(passportType?.Name ?? "", record.GetInt("NR", -1))
                {
                    PaintSymbol = record.GetString("SYMBOL"),
                    Color = record.GetDelphiColorHex("COLOR"),
                    FillColor = record.GetBool("FILLED") ? record.GetDelphiColorHex("FILLCOLOR") : null,
                    LineStyle = record.GetInt("LINESTYLE"),
                    LineWidth = record.GetInt("LINEWIDTH"),
                    Rotation = record.GetInt("ROTATION"),
                    IdSymbol = record.GetInt("IDSYMBOL"),
                    Scale = record.GetInt("SCALE"),
                    Height = record.GetInt("HEIGHT"),
                    Width = record.GetInt("WIDTH"),
                    Align = record.GetInt("ALIGN"),
                    FontName = record.GetString("FONTNAME"),
                    Bold = record.GetBool("BOLD"),
                    Underline = record.GetBool("UNDERLINE"),
                    Italic = record.GetBool("ITALIC"),
                    Strikeout = record.GetBool("STRIKEOUT"),
                    ScaleFrom = record.GetInt("OD"),
                    ScaleTo = record.GetInt("DO"),

                });

            });

            return paintTemplate;
        }

        /// <summary>
        /// Picks the lowest ID as a fallback, then lets any row named "domyślny" or "bradezo"
        /// (case-insensitive) override it; with several such rows the one with the highest ID wins,
        /// since rows are ordered by ID.
        /// </summary>
        private int? getDefaultConfigId()
        {
            int? defaultConfigId = null;
            var records = _dbService.ExecuteQuery("select * from FAST_DEFAULT_CONFIG order by ID");
            records.ForEach(record =>
            {
                // Only the first row, the lowest ID, sets the fallback. For example, IDs 3, 5 and
                // 8 where only 5 has a matching name give 5; with no matching name they give 3.
                if (defaultConfigId == null)
                {
                    defaultConfigId = record.GetInt("ID");
                }

                if (record.GetString("NAME", "").ToLower() == "domyślny" || record.GetString("NAME", "").ToLower() == "bradezo")
                {
                    defaultConfigId = record.GetInt("ID");
                }

            });
            return defaultConfigId;
        }

    }
    
}
