/*
 * In-memory caches. UserCache groups passport types with views and their schema id. GlobalCache
 * groups templates, configuration, symbols, SQL texts and diagram lookups for the whole
 * application.
 */
using System.Collections.Generic;

namespace ElbeZa.Entities
{
    public class UserCache
    {
        public List<PassportType> passportTypes;
        public Views views;
        public int viewsSchemaId;
    }

    public class GlobalCache
    {
        public PaintTemplate paintTemplate;
        public ConfigInfo configInfo;
        public List<RasterSymbol> rasterSymbols;
        public Dictionary<string, string> sqlDict = new Dictionary<string, string>();
        public Dictionary<int, List<LayerNrByView>> layerNrsByViewDict = new();
        public Dictionary<int, string> diagramTypeNames;
        public Dictionary<int, List<int>> diagramAssociation;

        /// <summary>
        /// The two dictionaries are emptied in place, so references already handed out stay valid
        /// but empty; every other field reads null until it is set again.
        /// </summary>
        public void ClearAll()
        {
            sqlDict.Clear();
            paintTemplate = null;
            configInfo = null;
            rasterSymbols = null;
            layerNrsByViewDict.Clear();
            diagramTypeNames = null;
            diagramAssociation = null;
        }
    }
}
