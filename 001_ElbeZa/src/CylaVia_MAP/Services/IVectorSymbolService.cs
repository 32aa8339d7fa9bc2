/*
 * Contract looking up a vector symbol by id with the caller's authorization.
 */
using ElbeZa.Entities;

namespace CylaVia_MAP.Services
{
    public interface IVectorSymbolService
    {
        VectorSymbol GetVectorSymbol(int symbolId, string authorization);
    }
}
