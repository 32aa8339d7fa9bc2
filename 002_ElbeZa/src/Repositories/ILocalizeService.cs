/*
 * Returns localization text for a language by handing the lookup to the cache service, along with
 * a loader that builds a map from CONFIG_TYPE to CONFIG_BODY out of the system database's
 * LOCALIZE.JSON rows.
 */
using System.Collections.Generic;
using ElbeZa.Entities;
using ElbeZa.Services;

namespace ElbeZa.Repositories
{
    public interface ILocalizeService {
        string GetLocalize(string lang);
    }
    public class LocalizeService : ILocalizeService
    {
        private readonly IDBService _dbService;
        private readonly ICacheService _cacheService;

        public LocalizeService(IDBService dbService, ICacheService cacheService) {
            _dbService = dbService;
            _cacheService = cacheService;
        }

        public string GetLocalize(string lang)
        {
            // The loader is passed as a method group, so the cache service decides when or how
            // often it runs.
            return _cacheService.GetLocalize(lang, LoadLocalizeDict);
        }

        private Dictionary<string, string> LoadLocalizeDict()
        {
            Dictionary<string, string> localizeDict = new Dictionary<string, string>();
            
            DBRecords records = _dbService.ExecuteQuery(RepositoryType.DB_SYSTEM,
                "select CONFIG_BODY, CONFIG_TYPE from FAST_XML where Upper(CONFIG_NAME) = 'LOCALIZE.JSON'", null);

            records.ForEach((record) =>
            {
                // Dictionary.Add throws if two matching rows share a CONFIG_TYPE, so each type
                // must appear only once.
                localizeDict.Add(record.GetString("CONFIG_TYPE", ""), record.GetString("CONFIG_BODY", ""));
            });

            return localizeDict;
        }
    }
}
