/*
 * Contract returning the vector symbol list, which the shared data endpoint serves as JSON.
 */
using ElbeZa.Entities;

namespace ElbeZa.Repositories
{
    public interface IVectorSymbolService
    {
        List<VectorSymbol> getVectorSymbols();
    }
}
