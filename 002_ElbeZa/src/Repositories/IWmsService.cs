/*
 * Contract for listing, adding and deleting WMS entries. Adding also returns a url.
 */
using ElbeZa.Entities;

namespace ElbeZa.Repositories
{
    public interface IWmsService
    {
        List<Wms> GetWmsList();
        Wms AddWms(Wms wms, out string url);
        bool DeleteWms(int id);
    }
}
