using ElbeZa.Entities;
using ElbeZa.Helpers;
using Microsoft.AspNetCore.Http;
using System.Collections.Generic;
using System.Threading;

namespace ElbeZa.Services
{
    /// <summary>
    /// Caches are static, so every instance shares them. User and global data use separate mutexes,
    /// so one kind of work never blocks the other. Mutex ownership belongs to the thread, so each
    /// release must happen on the thread that did the WaitOne. That is why none of these methods
    /// await.
    /// </summary>
    public class CacheService : ICacheService
    {
        private readonly IHttpContextAccessor _httpContextAccessor;
        private static Dictionary<int, UserCache> _userCacheDict = new Dictionary<int, UserCache>();
        private static GlobalCache _globalCache = new GlobalCache();

        private static Mutex _userCacheMutex = new Mutex();
        private static Mutex _globalCacheMutex = new Mutex();

        public CacheService(IHttpContextAccessor httpContextAccessor)
        {
            _httpContextAccessor = httpContextAccessor;
        }

        private int? GetUserId()
        {
            return _httpContextAccessor.HttpContext?.User != null ? Utils.GetUserIdFromClaims(_httpContextAccessor.HttpContext?.User) : null;
        }
        /// <summary>
        /// The caller must already hold _userCacheMutex, because the dictionary is shared across
        /// requests and is not a concurrent collection. The first access for a user creates an
        /// empty entry. Returns null when the request has no signed-in user and no id is passed.
        /// </summary>
        private UserCache GetUserCache(int? userId = null)
        {
            if (!userId.HasValue) userId = GetUserId();            
            if (!userId.HasValue) return null;

            UserCache result;
            if (_userCacheDict.TryGetValue(userId.Value, out result)) return result;

            result = new UserCache();
            _userCacheDict.Add(userId.Value, result);
            return result;
        }

        public List<PassportType> GetPassportTypes(LoadPassportTypesCallBack loadPassportTypesCallBack)
        {
            // The loader runs while the user-cache mutex is held, so loads for all users run one
            // at a time, and a loader that calls back into another user-cache method on another
            // thread would wait here.
            _userCacheMutex.WaitOne();
            try
            {
                var userCache = GetUserCache();
                // When there is no signed-in user, nothing is stored, so the loader runs on every
                // call.
                if (userCache != null && userCache.passportTypes != null) return userCache.passportTypes;
                
                var passportTypes = loadPassportTypesCallBack();
                if (userCache != null) userCache.passportTypes = passportTypes;
                return passportTypes;
            }
            finally { _userCacheMutex.ReleaseMutex(); }
        }
        /// <summary>
        /// A user's views are kept for the schemaId they were loaded for; another schemaId loads
        /// them again.
        /// </summary>
        public Views GetViews(int schemaId, int userId, LoadViewsCallBack loadViewsCallBack)
        {
            _userCacheMutex.WaitOne();
            try
            {
                var userCache = GetUserCache(userId);
                if (userCache != null && userCache.views != null && userCache.viewsSchemaId == schemaId) return userCache.views;

                var views = loadViewsCallBack(schemaId, userId);
                if (userCache != null) { userCache.views = views; userCache.viewsSchemaId = schemaId; }
                return views;
            }
            finally { _userCacheMutex.ReleaseMutex(); }
        }
        public string GetStoredSQL(string queryName, LoadStoredSQLCallBack loadStoredSQLCallBack)
        {
            _globalCacheMutex.WaitOne();
            try
            {
                string result;
                // A stored query is loaded once per name and kept for the process lifetime; a null
                // result from the loader is also stored and returned on later calls.
                if (_globalCache.sqlDict.TryGetValue(queryName, out result)) return result;
                
                result = loadStoredSQLCallBack(queryName);
                // Add cannot hit a duplicate key because the lookup and the insert happen under
                // the same mutex.
                _globalCache.sqlDict.Add(queryName, result);

                return result;
            }
            finally { _globalCacheMutex.ReleaseMutex(); }
        }
        public PaintTemplate GetPaintTemplate(LoadPaintTemplateCallBack loadPaintTemplateCallBack)
        {
            _globalCacheMutex.WaitOne();
            try
            {
                // A null from the loader leaves the field null, so the next call loads again. The
                // same rule holds for the other lazily loaded global values.
                if (_globalCache.paintTemplate == null) _globalCache.paintTemplate = loadPaintTemplateCallBack();
                return _globalCache.paintTemplate;
            }
            finally { _globalCacheMutex.ReleaseMutex(); }
        }
        public ConfigInfo GetConfigInfo(LoadConfigInfoCallBack loadConfigInfoCallBack)
        {
            _globalCacheMutex.WaitOne();
            try
            {
                if (_globalCache.configInfo == null) _globalCache.configInfo = loadConfigInfoCallBack();
                return _globalCache.configInfo;
            }
            finally { _globalCacheMutex.ReleaseMutex(); }
        }
        public List<RasterSymbol> GetRasterSymbols(LoadRasterSymbolsCallBack loadRasterSymbolsCallBack)
        {
            _globalCacheMutex.WaitOne();
            try
            {
                if (_globalCache.rasterSymbols == null) _globalCache.rasterSymbols = loadRasterSymbolsCallBack();
                return _globalCache.rasterSymbols;
            }
            finally { _globalCacheMutex.ReleaseMutex(); }
        }
        
        public List<LayerNrByView> GetLayerNrsByView(int viewId, LoadLayerNrsByViewCallBack loadLayerNrsByViewCallBack)
        {
            _globalCacheMutex.WaitOne();
            try
            {
                List<LayerNrByView> result;
                if (_globalCache.layerNrsByViewDict.TryGetValue(viewId, out result)) return result;

                result = loadLayerNrsByViewCallBack(viewId);
                _globalCache.layerNrsByViewDict.Add(viewId, result);

                return result;
            }
            finally { _globalCacheMutex.ReleaseMutex(); }
        }

        public Dictionary<int, string> GetDiagramTypeNames(LoadDiagramTypeNamesCallBack loadDiagramTypeNamesCallBack)
        {
            _globalCacheMutex.WaitOne();
            try
            {
                if (_globalCache.diagramTypeNames == null) _globalCache.diagramTypeNames = loadDiagramTypeNamesCallBack();
                return _globalCache.diagramTypeNames;
            }
            finally { _globalCacheMutex.ReleaseMutex(); }
        }

        public Dictionary<int, List<int>> GetDiagramAssociation(LoadDiagramAssociationsCallBack loadDiagramAssociationsCallBack)
        {
            _globalCacheMutex.WaitOne();
            try
            {
                if (_globalCache.diagramAssociation == null) _globalCache.diagramAssociation = loadDiagramAssociationsCallBack();
                return _globalCache.diagramAssociation;
            }
            finally { _globalCacheMutex.ReleaseMutex(); }
        }

        /// <summary>
        /// This removes the whole entry for the current user; it does nothing when nobody is signed
        /// in.
        /// </summary>
        private void ClearUserCache()
        {
            _userCacheMutex.WaitOne();
            try
            {
                var userId = GetUserId();
                if (userId.HasValue) _userCacheDict.Remove(userId.Value);
            }
            finally { _userCacheMutex.ReleaseMutex(); }
        }
        /// <summary>
        /// This runs for every user, not just the current one. The list is emptied before the
        /// reference is dropped, so a caller still holding the returned instance sees it empty.
        /// </summary>
        public void ClearViews()
        {
            _userCacheMutex.WaitOne();
            try
            {
                foreach (var item in _userCacheDict)
                {
                    if (item.Value.views != null)
                    {
                        item.Value.views.Clear();
                        item.Value.views = null;
                    }
                }
            }
            finally { _userCacheMutex.ReleaseMutex(); }
        }
        public void ClearLayerNrsByView()
        {
            _globalCacheMutex.WaitOne();
            try
            {
                _globalCache.layerNrsByViewDict.Clear();
            }
            finally { _globalCacheMutex.ReleaseMutex(); }
        }
        public void ClearPassportTypes(int? userId)
        {
            _userCacheMutex.WaitOne();
            try
            {
                if (userId.HasValue)
                {
                    // Passing an id that has no entry yet creates an empty entry as a side effect.
                    var userCache = GetUserCache(userId.Value);
                    if (userCache != null && userCache.passportTypes != null)
                    {
                        userCache.passportTypes.Clear();
                        userCache.passportTypes = null;
                    }
                }     
                else
                {
                    foreach (var item in _userCacheDict)
                    {
                        if (item.Value.passportTypes != null)
                        {
                            item.Value.passportTypes.Clear();
                            item.Value.passportTypes = null;
                        }
                    }
                }
            }
            finally { _userCacheMutex.ReleaseMutex(); }
        }
        public void ClearPaintTemplate()
        {
            _globalCacheMutex.WaitOne();
            try
            {
                _globalCache.paintTemplate = null;
            }
            finally { _globalCacheMutex.ReleaseMutex(); }
        }
        /// <summary>
        /// The user mutex is released before the global one is taken, so the two locks are never
        /// held together and lock order cannot deadlock against other methods.
        /// </summary>
        public void ClearAll()
        {
            _userCacheMutex.WaitOne();
            try
            {
                _userCacheDict.Clear();
            }
            finally { _userCacheMutex.ReleaseMutex(); }

            _globalCacheMutex.WaitOne();
            try
            {
                _globalCache.ClearAll();
            }
            finally { _globalCacheMutex.ReleaseMutex(); }
        }
    }
}
