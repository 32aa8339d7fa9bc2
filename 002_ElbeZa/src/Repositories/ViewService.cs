/*
 * Serves a user's map views and display settings through cached reads and direct database reads
 * and writes. View trees per schema and user, and layer numbers per view, come from private
 * loaders handed to the cache service, and the Clear methods drop those cached results.
 * Passport-type visibility and paint order are stored per user in FAST_WEB_OPTIONS and USTAWIENIE.
 * Each save deletes the user's existing rows first. Passport types and subtypes are translated
 * between names and IDs through the passport type service.
 */
using ElbeZa.Entities;
using ElbeZa.Helpers;
using ElbeZa.Services;

namespace ElbeZa.Repositories;

public class ViewService : IViewService
{
    private readonly IDBService _dbService;
    private readonly ICacheService _cacheService;
    private readonly IPassportTypeService _passportTypeService;


    public ViewService(IDBService dbService, ICacheService cacheService, IPassportTypeService passportTypeService)
    {
        _dbService = dbService;
        _cacheService = cacheService;
        _passportTypeService = passportTypeService;
    }


    public Views GetViews(int schemaId, int userId)
    {
        // LoadViews is passed as the loader for the cache service to call with this schema and
        // user pair.
        return _cacheService.GetViews(schemaId, userId, LoadViews);
    }


    public LayerNrByView? GetLayerNrByView(int passportTypeId, int passportId, int? viewId)
    {
        if (viewId == null)
        {
            return null;
        }

        // The whole list for the view comes from the cache, filled by LoadLayerNrsByView. Find
        // returns the first entry that matches both the passport type and the passport ID, or
        // null.
        var layerNrsByView = _cacheService.GetLayerNrsByView((int)viewId, LoadLayerNrsByView);
        var layerNrByView = layerNrsByView.Find(item => item.PassportTypeId == passportTypeId && item.PassportId == passportId);

        return layerNrByView;
    }


    public void ClearViews()
    {
        _cacheService.ClearViews();
    }
    
    
    public void ClearLayerNrsByView()
    {
        _cacheService.ClearLayerNrsByView();
    }


    public List<PassportTypeVisibility> GetPassportTypeVisibilities(int userId)
    {
        List<PassportTypeVisibility> result = new List<PassportTypeVisibility>();

        var parameters = new DBParameters();
        parameters.AddIn("ID_ADM_UZYTKOWNIK", userId);

        DBRecords recordsWidoczno = _dbService.ExecuteQuery("select * from FAST_WEB_OPTIONS where ID_ADM_UZYTKOWNIK = :ID_ADM_UZYTKOWNIK", parameters);
        recordsWidoczno.ForEach(record =>
        {
            var passportTypeId = record.GetInt("ID_PASSPORT_TYPE");

            if (passportTypeId != null)
            {
                var passportSubtypeName = "";

                var passportType = _passportTypeService.GetPassportTypeById((int)passportTypeId);

                // Rows whose passport type no longer exists are skipped too.
                if (passportType == null)
                {
                    // This return ends only the current row's lambda call, and ForEach continues
                    // with the next record.
                    return;
                }

                // A subtype ID that no longer resolves leaves the subtype name empty, so the row
                // is reported the same way as a row without a subtype.
                var passportSubtypeId = record.GetInt("ID_PASSPORT_TYPE_TYP");

                if (passportSubtypeId != null)
                {
                    var passportSubtype = _passportTypeService.GetPassportSubtypeById(passportType.Id, (int)passportSubtypeId);

                    if (passportSubtype != null)
                    {
                        passportSubtypeName = passportSubtype.Name;
                    }
                }

                result.Add(new PassportTypeVisibility(
                    passportType.Name,
                    record.GetBool("B_WIDOCZNY"),
                    record.GetBool("B_ETYKIETA"),
                    record.GetInt("MIN_ZOOM"),
                    record.GetInt("MAX_ZOOM"),
                    passportSubtypeName
                ));
            }
        });

        return result;
    }


    public bool SetPassportTypeVisibility(int userId, PassportTypeVisibility passportTypeVisibility)
    {
        // Zoom bounds are compared only when both are given. MinZoom 5 with MaxZoom 3 is rejected
        // with 400, while a single bound or two equal bounds pass.
        if (
            passportTypeVisibility.MinZoom != null
            && passportTypeVisibility.MaxZoom != null
            && passportTypeVisibility.MinZoom > passportTypeVisibility.MaxZoom
        )
        {
            throw new HttpResponseException("Nieprawidłowy przedział skali", System.Net.HttpStatusCode.BadRequest);
        }

        var passportType = _passportTypeService.GetPassportTypeByName(passportTypeVisibility.PassportTypeName);
        var passportSubtype = _passportTypeService.GetPassportSubtypeByName(passportTypeVisibility.PassportTypeName, passportTypeVisibility.PassportSubtypeName);

        if (passportType == null)
        {
            throw new HttpResponseExceptionPassportType(passportTypeVisibility.PassportTypeName);
        }

        // An empty subtype name stands for the type itself. A non-empty name that does not resolve
        // is rejected instead of being saved as a type-level row.
        if (!string.IsNullOrEmpty(passportTypeVisibility.PassportSubtypeName) && passportSubtype == null)
        {
            throw new HttpResponseExceptionPassportType(passportTypeVisibility.PassportSubtypeName);
        }

        // The subtype filter is built as text because a missing subtype must match with "is NULL"
        // and not with "=". The value inserted is the subtype's integer ID.
        var passportSubtypeCondition = "ID_PASSPORT_TYPE_TYP is NULL";

        if (passportSubtype != null)
        {
            passportSubtypeCondition = $"ID_PASSPORT_TYPE_TYP = {passportSubtype.Id}";
        }

        // Deleting the matching row first makes the following insert replace the earlier setting
        // for this user, type and subtype instead of adding a second row.
        var query = "delete from FAST_WEB_OPTIONS where ID_ADM_UZYTKOWNIK = :ID_ADM_UZYTKOWNIK and ID_PASSPORT_TYPE = :ID_PASSPORT_TYPE and " + passportSubtypeCondition;

        var parameters = new DBParameters();

        parameters.AddIn("ID_ADM_UZYTKOWNIK", userId);
        parameters.AddIn("ID_PASSPORT_TYPE", passportType.Id);

        _dbService.ExecuteNonQuery(query, parameters);

        query = "insert into FAST_WEB_OPTIONS (ID_ADM_UZYTKOWNIK, ID_PASSPORT_TYPE, ID_PASSPORT_TYPE_TYP, B_WIDOCZNY, B_ETYKIETA, MIN_ZOOM, MAX_ZOOM) " + 
                "values (:ID_ADM_UZYTKOWNIK, :ID_PASSPORT_TYPE, :ID_PASSPORT_TYPE_TYP, :B_WIDOCZNY, :B_ETYKIETA, :MIN_ZOOM, :MAX_ZOOM)";

        // The parameter set from the delete is reused, so ID_ADM_UZYTKOWNIK and ID_PASSPORT_TYPE
        // carry over and only the remaining values are added here.
        parameters.AddIn("B_WIDOCZNY", passportTypeVisibility.Visible);
        parameters.AddIn("B_ETYKIETA", passportTypeVisibility.ShowLabels);
        parameters.AddIn("MIN_ZOOM", passportTypeVisibility.MinZoom);
        parameters.AddIn("MAX_ZOOM", passportTypeVisibility.MaxZoom);
        parameters.AddIn("ID_PASSPORT_TYPE_TYP", passportSubtype?.Id);

        // The result reflects only the insert's affected-row count. The delete's count is not
        // checked.
        return _dbService.ExecuteNonQuery(query, parameters) > 0;
    }


    public List<string> GetPassportTypePaintIndex(int userId)
    {
        List<string> passportTypeNames = new List<string>();

        var parameters = new DBParameters();
        parameters.AddIn("ID_UZYTKOWNIK", userId);

        // Only the first matching setting row is used, and its name is compared in lower case.
        DBRecords recordsIndex = _dbService.ExecuteQuery("select WARTOSC from USTAWIENIE where ID_UZYTKOWNIK = :ID_UZYTKOWNIK and Lower(NAZWA) = 'restpaintindex'", parameters);
        var record = recordsIndex.FirstOrDefault();

        if (record != null)
        {
            // The stored value is a ';'-separated list. A bare ID names a passport type, and
            // "typeId,subtypeId" names a subtype. For example, "12;14,3" gives the name of type 12
            // followed by the name of subtype 3 of type 14.
            var passportTypes = record.GetString("WARTOSC", "").Split(';').ToList();

            // Entries that fail to parse or no longer resolve are dropped, and the remaining names
            // keep their stored order.
            passportTypes.ForEach(passportTypeId =>
            {
                if (passportTypeId.Contains(','))
                {
                    var idParts = passportTypeId.Split(',');

                    var passportTypeIdInt = ConversionUtils.StringToInt(idParts[0]);
                    var passportSubtypeIdInt = ConversionUtils.StringToInt(idParts[1]);

                    if (passportTypeIdInt != null && passportSubtypeIdInt != null)
                    {
                        var passportSubtype = _passportTypeService.GetPassportSubtypeById((int)passportTypeIdInt, (int)passportSubtypeIdInt);

                        if (passportSubtype != null)
                        {
                            passportTypeNames.Add(passportSubtype.Name);
                        }
                    }
                }
                else
                {
                    var passportTypeIdInt = ConversionUtils.StringToInt(passportTypeId);

                    if (passportTypeIdInt != null)
                    {
                        var passportType = _passportTypeService.GetPassportTypeById((int)passportTypeIdInt);

                        if (passportType != null)
                        {
                            passportTypeNames.Add(passportType.Name);
                        }
                    }
                }
            });
        }

        return passportTypeNames;
    }


    public bool SetPassportTypePaintIndex(int userId, List<string> passportTypeNames)
    {
        // The name is matched in lower case, so stored rows in any letter case are removed. The
        // insert below writes the lower-case name.
        var query = "delete from USTAWIENIE where ID_UZYTKOWNIK = :ID_UZYTKOWNIK and Lower(NAZWA) = :NAZWA";

        var parameters = new DBParameters();

        parameters.AddIn("ID_UZYTKOWNIK", userId);
        parameters.AddIn("NAZWA", "restpaintindex");

        _dbService.ExecuteNonQuery(query, parameters);

        // An empty list leaves the user with no stored order and returns true after the delete
        // alone.
        if (passportTypeNames.Count == 0)
        {
            return true;
        }

        // Each name is tried first as a passport type and then as a subtype. This yields the same
        // encoding that GetPassportTypePaintIndex parses. Names that match neither become empty
        // strings and are filtered out.
        var passportTypeIds = passportTypeNames
            .Select(passportTypeName =>
            {
                var passportType = _passportTypeService.GetPassportTypeByName(passportTypeName);

                if (passportType != null)
                {
                    return passportType.Id.ToString();
                }

                var passportSubtype = _passportTypeService.GetPassportSubtypeByName(passportTypeName);

                if (passportSubtype != null)
                {
                    return passportSubtype.PassportType.Id + "," + passportSubtype.Id;
                }

                return string.Empty;
            })
            .Where(id => !string.IsNullOrEmpty(id))
            .ToList();

        // ID_UZYTKOWNIK and NAZWA remain in the parameter set from the delete.
        query = "insert into USTAWIENIE (ID_UZYTKOWNIK, NAZWA, WARTOSC) values (:ID_UZYTKOWNIK, :NAZWA, :WARTOSC)";

        // If none of the names resolve, the row is still inserted, with an empty value.
        parameters.AddIn("WARTOSC", string.Join(";", passportTypeIds));

        return _dbService.ExecuteNonQuery(query, parameters) > 0;
    }


    private Views LoadViews(int schemaId, int userId)
    {
        Views views = new Views();

        ViewFolder? lastViewFolder = null;

        // Schema ID 0 is replaced by the ID returned from the lookup query below. If that query
        // finds nothing, schemaId stays 0 and the following queries run with 0.
        if (schemaId == 0)
        {
            var query = "select id from fast_schema where schema_type=100084 and name like '%FASTWEB%' and rownum = 1";
            var records = _dbService.ExecuteQuery(query);

            records.ForEach(record =>
            {
                schemaId = record.GetInt("ID", 0);
            });
        }

        var parameters = new DBParameters();

        parameters.AddIn("ID_SCHEMA", schemaId);
        parameters.AddIn("ID_USER", userId);

        // The hierarchical query returns folders in depth-first order, with siblings sorted by
        // name and LEVEL set to 1 for roots. AddViewFolder relies on this order because it finds
        // each folder's parent by walking back from the previously added folder.
        var folderQuery = "select ID, NAME, ID_USER, LEVEL from FAST_SCHEMA_VIEW_FOLDER where ID_SCHEMA = :ID_SCHEMA and ID_USER = :ID_USER start with ID_PARENT_FOLDER is NULL connect by prior ID = ID_PARENT_FOLDER order siblings by NAME";
        var folderRecords = _dbService.ExecuteQuery(folderQuery, parameters);

        folderRecords.ForEach(record =>
        {
            var viewFolder = new ViewFolder()
            {
                Id = record.GetInt("ID", -1),
                Name = record.GetString("NAME", ""),
                UserId = record.GetInt("ID_USER"),
                Level = record.GetInt("LEVEL", 1)
            };

            AddViewFolder(ref views, viewFolder, lastViewFolder);
            lastViewFolder = viewFolder;
        });

        // Only views with no ID_FAST_SCHEMA_VIEW are read. These include views without a user as
        // well as the user's own views.
        var viewQuery = "select ID, NAME, ID_USER, ID_FOLDER, AREA_LEFT, AREA_TOP, AREA_RIGHT, AREA_BOTTOM from FAST_SCHEMA_VIEW where ID_SCHEMA=:ID_SCHEMA and ((ID_USER IS NULL) or (ID_USER = :ID_USER)) and ID_FAST_SCHEMA_VIEW is NULL order by NAME";
        var viewRecords = _dbService.ExecuteQuery(viewQuery, parameters);

        viewRecords.ForEach(record =>
        {
            Bbox? bbox = null;
            var left = record.GetDouble("AREA_LEFT");
            var top = record.GetDouble("AREA_TOP");
            var right = record.GetDouble("AREA_RIGHT");
            var bottom = record.GetDouble("AREA_BOTTOM");

            // A bounding box is built only when all four area values are present. The top-left and
            // bottom-right corners are converted separately to geographic coordinates.
            if (left != null && top != null && right != null && bottom != null)
            {
                var p1 = ConversionUtils.FGCoordToGeographic(left.Value, top.Value);
                var p2 = ConversionUtils.FGCoordToGeographic(right.Value, bottom.Value);

                bbox = new Bbox(p1.X, p1.Y, p2.X, p2.Y);
            }

            var view = new View()
            {
                Id = record.GetInt("ID", -1),
                Name = record.GetString("NAME", ""),
                UserId = record.GetInt("ID_USER"),
                Bbox = bbox
            };

            var parentFolderId = record.GetInt("ID_FOLDER");

            // A view whose folder ID is missing, or whose folder is not among this user's loaded
            // folders, goes into the root view list.
            if (parentFolderId != null)
            {
                var parentViewFolder = GetViewFolderById(parentFolderId.Value, views.ViewFolderList);

                // Add to parent folder
                if (parentViewFolder != null)
                {
                    parentViewFolder.ViewList.Add(view);
                }
                // Add to root
                else
                {
                    views.ViewList.Add(view);
                }
            }
            else
            {
                // Add to root
                views.ViewList.Add(view);
            }
        });

        return views;
    }


    private View? GetViewById(int id, List<ViewFolder> viewFolderList)
    {
        View? result = null;

        viewFolderList.ForEach(viewFolder =>
        {
            if (result != null)
            {
                return;
            }

            result = viewFolder.ViewList.Find(view => view.Id == id);

            if (result == null)
            {
                result = GetViewById(id, viewFolder.ViewFolderList);
            }
        });

        return result;
    }


    /// <summary>
    /// Places a folder using only the previously added folder. The first folder and any level-1
    /// folder go to the root. Any other folder climbs from the previous folder through
    /// ParentViewFolder until it reaches a lower level or a folder with no parent, and is attached
    /// there. For example, after A(1), B(2) and C(3), a new D(2) climbs from C past B and becomes a
    /// child of A.
    /// </summary>
    private void AddViewFolder(ref Views views, ViewFolder viewFolder, ViewFolder? lastViewFolder)
    {
        if (views.ViewFolderList.Count < 1 || viewFolder.Level == 1)
        {
            views.ViewFolderList.Add(viewFolder);
        }
        else
        {
            var parentViewFolder = lastViewFolder;

            while (parentViewFolder.Level >= viewFolder.Level)
            {
                if (parentViewFolder.ParentViewFolder == null)
                {
                    break;
                }

                parentViewFolder = parentViewFolder.ParentViewFolder;
            }

            viewFolder.ParentViewFolder = parentViewFolder;
            
            parentViewFolder.ViewFolderList.Add(viewFolder);
        }
    }


    /// <summary>
    /// Checks the current list first and then searches each folder's subfolders recursively. Later
    /// folders are skipped once a match has been found.
    /// </summary>
    private ViewFolder? GetViewFolderById(int id, List<ViewFolder> viewFolderList)
    {
        if (viewFolderList == null)
        {
            return null;
        }

        ViewFolder? result = viewFolderList.Find(viewFolder => viewFolder.Id == id);

        if (result != null)
        {
            return result;
        }

        viewFolderList.ForEach(viewFolder =>
        {
            if (result != null)
            {
                return;
            }

            result = GetViewFolderById(id, viewFolder.ViewFolderList);
        });

        return result;
    }


    private List<LayerNrByView> LoadLayerNrsByView(int viewId)
    {
        List<LayerNrByView> result = new List<LayerNrByView>();

        // Rows come back in PAINT_INDEX order, which is the order that Find in GetLayerNrByView
        // searches. When several rows share a passport, the lowest paint index therefore wins.
        var query = "select e.LAYER_NR, e.B_VISIBLE, v.ID_PASSPORT_TYPE, v.PASSPORT_TABLE_ID from FAST_DEFAULT_VIEW_ELEMENT e, PASSPORT_DETAILS_V v " + 
                    "where e.ID_SCHEMA_VIEW = :ID_SCHEMA_VIEW and e.VALUE = v.VALUE and e.ID_CECHA = v.ID_VGC order by e.PAINT_INDEX"; 

        var parameters = new DBParameters();
        parameters.AddIn("ID_SCHEMA_VIEW", viewId);

        var records = _dbService.ExecuteQuery(query, parameters);

        records.ForEach(record =>
        {
            var layerNrByView = new LayerNrByView
            {
                PassportTypeId = record.GetInt("ID_PASSPORT_TYPE", -1),
                PassportId = record.GetInt("PASSPORT_TABLE_ID", -1),
                LayerNr = record.GetInt("LAYER_NR", -1),
                Visibility = (Visibility) record.GetInt("B_VISIBLE", 1)
            };

            result.Add(layerNrByView);
        });

        return result;
    }
}
