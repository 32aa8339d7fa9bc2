/*
 * Finds raster symbols by id in a list the cache service keeps. The list is built by
 * LoadRasterSymbols, which reads the whole symbol table.
 */
using System.Collections.Generic;
using ElbeZa.Entities;
using ElbeZa.Services;

namespace ElbeZa.Repositories
{
    public class RasterSymbolService : IRasterSymbolService
    {
        #region Services

        private readonly IDBService _dbService;
        private readonly ICacheService _cacheService;

        public RasterSymbolService(IDBService dbService, ICacheService cacheService)
        {
            _dbService = dbService;
            _cacheService = cacheService;
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Returns the first symbol with that id, or null if there is none.
        /// </summary>
        public RasterSymbol GetRasterSymbolById(int id)
        {
            return _cacheService.GetRasterSymbols(LoadRasterSymbols).Find(rasterSymbol => rasterSymbol.Id == id);
        }

        /// <summary>
        /// Rows with a null ID or null DATA are skipped, and a missing NAME becomes an empty
        /// string.
        /// </summary>
        private List<RasterSymbol> LoadRasterSymbols()
        {
            List<RasterSymbol> rasterSymbols = new List<RasterSymbol>();
            DBRecords dbRecords = _dbService.ExecuteQuery("select ID, NAME, DATA from FAST_SCHEMASYMBOL");
            dbRecords.ForEach(record =>
            {
                int? id = record.GetInt("ID");
                byte[] data = record.GetData("DATA");
                if (id.HasValue && data != null)
                    rasterSymbols.Add(new RasterSymbol(id.Value, record.GetString("NAME", ""), data));
            });
            return rasterSymbols;
        }

        #endregion
    }
}
