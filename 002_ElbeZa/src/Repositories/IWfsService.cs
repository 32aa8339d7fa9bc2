/*
 * Contract for listing, adding, updating and deleting WFS entries. Adding also returns a url
 * through an out parameter.
 */
using ElbeZa.Entities;

namespace ElbeZa.Repositories
{
    public interface IWfsService
    {
        List<Wfs> GetWfsList();
        Wfs AddWfs(Wfs wfs, out string url);
        Wfs UpdateWfs(Wfs wfs);
        bool DeleteWfs(int id);
    }

}
