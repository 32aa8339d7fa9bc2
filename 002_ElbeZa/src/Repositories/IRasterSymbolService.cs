/*
 * Contract for looking up one raster symbol by id. The result may be null.
 */
using ElbeZa.Entities;

namespace ElbeZa.Repositories
{
    public interface IRasterSymbolService
    {
        RasterSymbol? GetRasterSymbolById(int id);
    }
}
