/*
 * Builds an in-memory catalogue of vector symbols once, in the constructor, from every symbol
 * definition row joined with its schema graphics and WKT geometry. Rows that share a symbol ID are
 * folded into one VectorSymbol, and each row adds one graphic element, so a symbol drawn from
 * several shapes becomes a single entry with several elements. Lookups by ID and requests for the
 * full list are then answered from that list without querying the database again.
 */
using ElbeZa.Entities;
using ElbeZa.Helpers;
using ElbeZa.Services;

namespace ElbeZa.Repositories;

public class VectorSymbolService : IVectorSymbolService
{
    private readonly IDBService _dbService;


    /// <summary>
    /// Filled only by LoadVectorSymbols. getVectorSymbols returns this same list object, so a
    /// caller that changes the returned list changes the service's catalogue.
    /// </summary>
    private List<VectorSymbol> _vectorSymbolList { get; set; }


    public VectorSymbolService(IDBService dbService)
    {
        _dbService = dbService;

        // Load all
        LoadVectorSymbols();
    }
    

    public VectorSymbol? getVectorSymbolById(int id)
    {
        return _vectorSymbolList.FirstOrDefault(vectorSymbol => vectorSymbol.Id == id);
    }


    public List<VectorSymbol> getVectorSymbols()
    {
        return _vectorSymbolList;
    }


    /// <summary>
    /// Load Vector Symbol List
    /// </summary>
    /// <access>private</access>
    /// <returns>void</returns>
    private void LoadVectorSymbols()
    {
        _vectorSymbolList = new List<VectorSymbol>();

        string query = @"select s.ID, s.NAME, sv.CLASS_ID, sv.COLOR, sv.ROTATION, sv.ATTRIBUTES, sv.DEFAULTATTRIBUTES, sv.LINESTYLE, sv.LINEWIDTH, " +
                       "sv.FILLCOLOR, w.GEOM_WKT " +
                       "from FAST_VECTOR_DEF s, FAST_SCHEMA_VECTOR sv, FAST_SCHEMA_VECTOR_WKT w " +
                       "where s.ID = sv.ID_FAST_VECTOR_DEF and sv.ID = w.ID_VECTOR and w.GEOM_WKT is not NULL";

        DBRecords recordsVecSym = _dbService.ExecuteQuery(query);

        recordsVecSym.ForEach(record =>
        {
            var symbolId = record.GetInt("ID", 0);
            // Reuses the symbol built from earlier rows, so a second row with ID 7 adds its
            // element to the existing symbol 7 rather than creating a duplicate entry.
            var vectorSymbol = getVectorSymbolById(symbolId);

            if (vectorSymbol == null)
            {
                vectorSymbol = new VectorSymbol(symbolId, record.GetString("NAME", ""));
                _vectorSymbolList.Add(vectorSymbol);
            }

            var wktString = record.GetString("GEOM_WKT", "");

            if (!string.IsNullOrEmpty(wktString))
            {
                vectorSymbol.AddGraphicElement(
                    record.GetInt("CLASS_ID", -1),
                    record.GetDelphiColor("COLOR", 0),
                    record.GetFloat("ROTATION", 0),
                    record.GetByte("ATTRIBUTES", 0),
                    record.GetByte("DEFAULTATTRIBUTES", 0),
                    record.GetByte("LINESTYLE", 0),
                    record.GetByte("LINEWIDTH", 0),
                    record.GetDelphiColor("FILLCOLOR"),
                    wktString);
            }
        });
    }
    
}
