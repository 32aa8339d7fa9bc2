/*
 * Caching contract in which every getter takes a loader delegate, declared in this file, that can
 * produce the value for that cache entry. The keyed loaders for views and layer numbers take the
 * same keys as their getters. The Clear methods drop single entries, or ClearAll drops everything.
 */
namespace ElbeZa.Services
{
    using ElbeZa.Entities;
    using System.Collections.Generic;

    public delegate List<PassportType> LoadPassportTypesCallBack();
    /// <summary>
    /// The loader takes schemaId and userId, matching the keys of GetViews, so cached views are
    /// distinguished by schema and user together.
    /// </summary>
    public delegate Views LoadViewsCallBack(int schemaId, int userId);
    /// <summary>
    /// The loader takes the viewId key, so layer numbers are cached per view.
    /// </summary>
    public delegate List<LayerNrByView> LoadLayerNrsByViewCallBack(int viewId);
    /// <summary>
    /// The loader resolves SQL text from a query name, the same input IDBService.GetStoredSQL
    /// takes.
    /// </summary>
    public delegate string LoadStoredSQLCallBack(string queryName);
    public delegate PaintTemplate LoadPaintTemplateCallBack();
    public delegate ConfigInfo LoadConfigInfoCallBack();
    public delegate List<RasterSymbol> LoadRasterSymbolsCallBack();
    public delegate Dictionary<int, string> LoadDiagramTypeNamesCallBack();
    public delegate Dictionary<int, List<int>> LoadDiagramAssociationsCallBack();
    public delegate Dictionary<string, string> LoadLocalizeDictCallBack();
    public interface ICacheService
    {
        List<PassportType> GetPassportTypes(LoadPassportTypesCallBack loadPassportTypesCallBack);
        /// <summary>
        /// The loader has the same schemaId and userId parameters, so the requested keys can be
        /// forwarded to it.
        /// </summary>
        Views GetViews(int schemaId, int userId, LoadViewsCallBack loadViewsCallBack);
        List<LayerNrByView> GetLayerNrsByView(int viewId, LoadLayerNrsByViewCallBack loadLayerNrsByViewCallBack);
        string GetStoredSQL(string queryName, LoadStoredSQLCallBack loadStoredSQLCallBack);
        PaintTemplate GetPaintTemplate(LoadPaintTemplateCallBack loadPaintTemplateCallBack);
        ConfigInfo GetConfigInfo(LoadConfigInfoCallBack loadConfigInfoCallBack);
        List<RasterSymbol> GetRasterSymbols(LoadRasterSymbolsCallBack loadRasterSymbolsCallBack);
        Dictionary<int, string> GetDiagramTypeNames(LoadDiagramTypeNamesCallBack loadDiagramTypeNamesCallBack);
        Dictionary<int, List<int>> GetDiagramAssociation(LoadDiagramAssociationsCallBack loadDiagramAssociationsCallBack);
        void ClearViews();
        void ClearLayerNrsByView();
        /// <summary>
        /// The user id is nullable, so callers may pass no user at all.
        /// </summary>
        void ClearPassportTypes(int? userId);
        void ClearPaintTemplate();
        void ClearAll();
    }
}
