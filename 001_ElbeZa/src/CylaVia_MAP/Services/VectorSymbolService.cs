/*
 * Looks up vector symbols by id from a list that is fetched from the REST service on first use and
 * then kept for the life of the instance. The list is loaded with the first caller's
 * authorization.
 */
using ElbeZa.Entities;
using Newtonsoft.Json;
using System.Net;


namespace CylaVia_MAP.Services
{
    public class VectorSymbolService : IVectorSymbolService
    {
        private readonly IConfigurationService _configurationService;
        private readonly IUtilsService _utilsService;
        private List<VectorSymbol> _vectorSymbols;
        public VectorSymbolService(IConfigurationService configurationService, IUtilsService utilsService)
        {
            _configurationService = configurationService;
            _utilsService = utilsService;
        }

        /// <summary>
        /// Returns null when no symbol has the given id.
        /// </summary>
        public VectorSymbol GetVectorSymbol(int symbolId, string authorization)
        {
            if (_vectorSymbols == null)
            {
                LoadVectorSymbols(authorization);
            }
            return _vectorSymbols.Find(vectorSymbol => vectorSymbol.Id == symbolId);
        }

        private void LoadVectorSymbols(string authorization)
        {
            if (_vectorSymbols != null)
            {
                return;
            }
            var restUrl = _configurationService.GetRestUrl() + "shared_data/vector_symbols";

            var data = _utilsService.ReadHttpJsonData(restUrl, authorization, out HttpStatusCode statusCode);
            if (statusCode == HttpStatusCode.OK)
            {
                _vectorSymbols = JsonConvert.DeserializeObject<List<VectorSymbol>>(data);
            }
            else
            {
                // A failed fetch caches an empty list, so every later lookup returns null without
                // contacting the service again.
                _vectorSymbols = new List<VectorSymbol>();
            }
        }
    }
}
