/*
 * Reads and writes the graphic elements of FAST_GRAPHIC_ELEMENT, each row tied to a passport of
 * one type. Every public method first resolves the type name through GetPassportType, which splits
 * off a geometry suffix and throws for an unknown type. GetWhereClause then builds the shared
 * filter and fills the DBParameters it is given, and every read ends in ToPassports, which builds
 * a Passport with a GraphicElement from CreateGraphicElement for each row. Add and update build
 * the same element classes to compute the SDO geometry, then reread the row through
 * GetPassportByElementId, so the answer shows the stored form.
 */
using ElbeZa.Entities;
using ElbeZa.Helpers;
using ElbeZa.Services;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace ElbeZa.Repositories
{
    /// <summary>
    /// Passports with their graphic elements, one FAST_GRAPHIC_ELEMENT row each: the passport fields,
    /// the class id, the geometry (SDO_GEOMETRY in WGS84) and the paint attributes. A type name may
    /// carry a geometry suffix (_POINT, _LINESTRING, _POLYGON), which limits the classes read.
    /// </summary>
    public class GraphicElementService : IGraphicElementService
    {
        /// <summary>
        /// The SRID written into every geometry that ToSdoGeometry builds. The area filter in
        /// GetWhereClause spells the same 4326 in its SQL text, so a change here must be made there
        /// too.
        /// </summary>
        private const int SRID_WGS84 = 4326;

        private readonly IDBService _dbService;
        private readonly IPassportTypeService _passportTypeService;
        private readonly IViewService _viewService;

        public GraphicElementService(IDBService dbService, IPassportTypeService passportTypeService, IViewService viewService)
        {
            _dbService = dbService;
            _passportTypeService = passportTypeService;
            _viewService = viewService;
        }

        /// <summary>
        /// The type filter and area come from GetWhereClause, then the optional subtype and
        /// ID_POZIOM conditions are appended in that order. Sorting by the given column and
        /// direction, start, limit and the total count are all left to IDBService.ExecuteQuery.
        /// </summary>
        public List<Passport> GetPassports(string passportTypeName, PointD leftTop, PointD rightBottom, int? viewId, string passportSubtypeName, int? poziomId, string sortColumn, string sortType, int? start, int? limit, ref int? totalCount)
        {
            PassportType passportType = GetPassportType(passportTypeName, out DBGeometryType geometryType);
            DBParameters dbPars = new DBParameters();
            string whereClause = GetWhereClause(passportType, geometryType, dbPars, leftTop, rightBottom);
            if (!String.IsNullOrEmpty(passportSubtypeName))
            {
                // The subtype is looked up under passportType.Name, the type name without its
                // suffix. For example, type "A_POINT" with subtype "s" looks for s under A. An
                // unknown subtype throws HttpResponseExceptionPassportType.
                PassportSubtype passportSubtype = _passportTypeService.GetPassportSubtypeByName(passportType.Name, passportSubtypeName);
                if (passportSubtype == null)
                    throw new HttpResponseExceptionPassportType(passportSubtypeName);
                dbPars.AddIn("ID_PASSPORT_TYPE_TYP", passportSubtype.Id);
                whereClause += " and e.ID_PASSPORT_TYPE_TYP = :ID_PASSPORT_TYPE_TYP";
            }
            // Only null skips this filter; an ID_POZIOM of 0 still filters.
            if (poziomId != null)
            {
                dbPars.AddIn("ID_POZIOM", poziomId.Value);
                whereClause += " and e.ID_POZIOM = :ID_POZIOM";
            }
            // SelectSql ends in "e ", so the where clause can follow it directly.
            DBRecords records = _dbService.ExecuteQuery(SelectSql + whereClause, dbPars, sortColumn, sortType, start, limit, ref totalCount);
            return ToPassports(records, passportTypeName, passportType, viewId);
        }

        public List<Passport> GetPassports(string passportTypeName, PointD leftTop, PointD rightBottom, int? viewId, string passportSubtypeName, int? poziomId)
        {
            int? totalCount = null;
            // Defaults for callers without paging: sorted by ELEMENT_ID, empty sort type, no start
            // or limit. The local totalCount is thrown away.
            return GetPassports(passportTypeName, leftTop, rightBottom, viewId, passportSubtypeName, poziomId, "ELEMENT_ID", "", null, null, ref totalCount);
        }

        public List<Passport> GetPassportsWfs(string passportTypeName, PointD leftTop, PointD rightBottom, string sortColumn, string sortType, int? start, int? limit, ref int? totalCount)
        {
            // The WFS read has no view, subtype or ID_POZIOM filter. Sort and page come from the
            // WFS caller.
            return GetPassports(passportTypeName, leftTop, rightBottom, null, null, null, sortColumn, sortType, start, limit, ref totalCount);
        }

        /// <summary>
        /// The names of the details the elements of each type carry, each name once per type, with
        /// the type id as Detail.Id (as the passports' details name them). An empty name, as
        /// CylaVia_MAP sends it for a DescribeFeatureType without type names, stands for every type.
        /// </summary>
        public List<Detail> GetPassportsWfsDescribe(string[] passportTypeNames)
        {
            List<Detail> result = new List<Detail>();
            // An empty name expands to every type name. For example, ["", "A"] walks all types and
            // then "A" again; the duplicate check at 692 keeps one Detail per type id and name.
            foreach (string passportTypeName in passportTypeNames.SelectMany(name => String.IsNullOrEmpty(name) ? _passportTypeService.GetPassportTypes().Select(passportType => passportType.Name) : new[] { name }))
            {
                PassportType passportType = GetPassportType(passportTypeName, out DBGeometryType geometryType);
                DBParameters dbPars = new DBParameters();
                // No corners are passed, so no area filter applies. Rows with NULL DETAILS are
                // skipped, and ELEMENT_ID order makes details appear in the order first met.
                string cmdText = "select e.DETAILS from FAST_GRAPHIC_ELEMENT e " + GetWhereClause(passportType, geometryType, dbPars, null, null) + " and e.DETAILS is not NULL order by e.ELEMENT_ID";
                _dbService.ExecuteQuery(cmdText, dbPars).ForEach(record =>
                {
                    foreach (JToken detail in JArray.Parse(record.GetString("DETAILS")))
                    {
                        // A detail without "name" gives null and is skipped below.
                        string name = (string)detail["name"];
                        if (name != null && !result.Exists(d => d.Id == passportType.Id && d.Name == name))
                            result.Add(new Detail(passportType.Id, name));
                    }
                });
            }
            return result;
        }

        public int GetPassportCount(string passportTypeName)
        {
            PassportType passportType = GetPassportType(passportTypeName, out DBGeometryType geometryType);
            DBParameters dbPars = new DBParameters();
            DBRecords records = _dbService.ExecuteQuery("select count(*) as CNT from FAST_GRAPHIC_ELEMENT e " + GetWhereClause(passportType, geometryType, dbPars, null, null), dbPars);
            // Counts the rows of the type and geometry kind with no area. Gives 0 if the query
            // returns no row.
            return records.Count > 0 ? records[0].GetInt("CNT", 0) : 0;
        }

        public Passport? GetPassportByElementId(string passportTypeName, int graphicElementId, int? viewId)
        {
            PassportType passportType = GetPassportType(passportTypeName, out DBGeometryType geometryType);
            DBParameters dbPars = new DBParameters();
            // The type filter comes first, then ELEMENT_ID. FirstOrDefault gives null when the id
            // is not of this type, is outside the suffix's geometry kind, or has an unknown class
            // id.
            string whereClause = GetWhereClause(passportType, geometryType, dbPars, null, null) + " and e.ELEMENT_ID = :ELEMENT_ID";
            dbPars.AddIn("ELEMENT_ID", graphicElementId);
            return ToPassports(_dbService.ExecuteQuery(SelectSql + whereClause, dbPars), passportTypeName, passportType, viewId).FirstOrDefault();
        }

        /// <summary>
        /// Elements whose passport number, name or information holds the text, case-insensitively;
        /// the area limits them only when both corners are given.
        /// </summary>
        public List<Passport> SearchPassports(string passportTypeName, string searchText, PointD? leftTop, PointD? rightBottom, int? viewId)
        {
            PassportType passportType = GetPassportType(passportTypeName, out DBGeometryType geometryType);
            DBParameters dbPars = new DBParameters();
            string whereClause = GetWhereClause(passportType, geometryType, dbPars, leftTop, rightBottom);
            // For example "ab" becomes "%AB%". Null or empty text becomes "%%", which matches any
            // row where at least one of NR, NAME and INFORMATION is not NULL.
            dbPars.AddIn("SEARCH_TEXT", "%" + (searchText ?? "").ToUpper() + "%");
            whereClause += " and (upper(e.NR) like :SEARCH_TEXT or upper(e.NAME) like :SEARCH_TEXT or upper(e.INFORMATION) like :SEARCH_TEXT)";
            return ToPassports(_dbService.ExecuteQuery(SelectSql + whereClause + " order by e.ELEMENT_ID", dbPars), passportTypeName, passportType, viewId);
        }

        /// <summary>
        /// A point becomes a point element, a line an open and a polygon a closed polyline; the
        /// element gets a new passport of its type, with no details yet.
        /// </summary>
        public Passport AddGraphicElement(string passportTypeName, GeometryAttr geometryAttr, int? viewId, out string url)
        {
            PassportType passportType = GetPassportType(passportTypeName, out DBGeometryType geometryType);
            // The geometry type of the body wins over the suffix. For example, type "A_POINT" with
            // a POLYGON body becomes a closed polyline.
            if (geometryAttr.Type != DBGeometryType.UNKNOWN)
                geometryType = geometryAttr.Type;
            int classId, attributes = 0;
            switch (geometryType)
            {
                case DBGeometryType.POINT:
                    classId = (int)GraphicElement.GraphicType.Tag;
                    break;
                case DBGeometryType.LINESTRING:
                    classId = (int)GraphicElement.GraphicType.Polyline;
                    break;
                case DBGeometryType.POLYGON:
                    classId = (int)GraphicElement.GraphicType.Polyline;
                    // Value 4 sets the closing bit that the POLYGON branch of GetWhereClause
                    // tests: trunc(4/4) = 1, and mod 2 gives 1.
                    attributes = 4;
                    break;
                default:
                    throw new HttpResponseException("Nieznany typ geometrii", HttpStatusCode.BadRequest);
            }
            // The row does not exist yet, so the element gets id -1 and no layer. It is built only
            // to compute the geometry, from its own copy of the point list.
            GraphicElement graphicElement = CreateGraphicElement(classId, -1, null, new List<PointD>(geometryAttr.Coordinates), new TemplateParams(passportType.Name), attributes, 0);

            DBParameters dbPars = new DBParameters();
            dbPars.AddIn("ID_PASSPORT_TYPE", passportType.Id);
            // An empty JSON array, the same value ToPassports uses for a row without details.
            dbPars.AddIn("DETAILS", "[]");
            dbPars.AddIn("CLASS_ID", classId);
            dbPars.AddIn("GEOM", ToSdoGeometry(graphicElement));
            dbPars.AddIn("ATTRIBUTES", attributes);
            dbPars.AddIn("DEFAULTATTRIBUTES", 0);
            // The passport id is the next free one of its type.
            string cmdText = "insert into FAST_GRAPHIC_ELEMENT(ID_PASSPORT_TYPE, PASSPORT_ID, DETAILS, CLASS_ID, GEOM, ATTRIBUTES, DEFAULTATTRIBUTES) " +
                "values(:ID_PASSPORT_TYPE, (select NVL(max(PASSPORT_ID), 0) + 1 from FAST_GRAPHIC_ELEMENT where ID_PASSPORT_TYPE = :ID_PASSPORT_TYPE), :DETAILS, :CLASS_ID, :GEOM, :ATTRIBUTES, :DEFAULTATTRIBUTES) returning ELEMENT_ID into :ELEMENT_ID";
            // The returning clause fills elementId through the out parameter. No row inserted, or
            // no id returned, ends in a 500.
            if (_dbService.ExecuteNonQuery(cmdText, dbPars, true, "ELEMENT_ID", out int? elementId) < 1 || elementId == null)
                throw new HttpResponseException("Dodanie elementu graficznego nie powiodło się", HttpStatusCode.InternalServerError);

            // The GET route of MapDataController, with the type name as given, suffix included.
            // For example "A_POINT" and id 42 give "elementy_graficzne/A_POINT/42".
            url = $"elementy_graficzne/{passportTypeName}/{elementId.Value}";
            return GetPassportByElementId(passportTypeName, elementId.Value, viewId);
        }

        /// <summary>
        /// Links the element to another passport of the type.
        /// </summary>
        public Passport UpdateGraphicElement(string passportTypeName, GraphicElementAttrEx graphicElementAttrEx)
        {
            // Only the type id is needed, so the geometry suffix is discarded.
            PassportType passportType = GetPassportType(passportTypeName, out _);
            DBParameters dbPars = new DBParameters();
            dbPars.AddIn("PASSPORT_ID", graphicElementAttrEx.PassportId);
            dbPars.AddIn("ELEMENT_ID", graphicElementAttrEx.Id);
            dbPars.AddIn("ID_PASSPORT_TYPE", passportType.Id);
            // The element and the type must both match; zero rows changed gives 404.
            if (_dbService.ExecuteNonQuery("update FAST_GRAPHIC_ELEMENT set PASSPORT_ID = :PASSPORT_ID where ELEMENT_ID = :ELEMENT_ID and ID_PASSPORT_TYPE = :ID_PASSPORT_TYPE", dbPars, true) < 1)
                throw ElementNotFound(graphicElementAttrEx.Id);
            // A null viewId makes the answer carry the element's own LAYER_NR.
            return GetPassportByElementId(passportTypeName, graphicElementAttrEx.Id, null);
        }

        /// <summary>
        /// The element keeps its class and attributes; its geometry is built anew from the points
        /// as its class stores them (a closed polyline is closed again, a symbol takes their center).
        /// </summary>
        public Passport UpdateCoordinates(string passportTypeName, int graphicElementId, List<PointD> coordinates, int? viewId)
        {
            PassportType passportType = GetPassportType(passportTypeName, out _);
            DBParameters dbPars = new DBParameters();
            dbPars.AddIn("ELEMENT_ID", graphicElementId);
            dbPars.AddIn("ID_PASSPORT_TYPE", passportType.Id);
            // The suffix was discarded, so an element of any geometry kind within the type can be
            // moved. Class and attributes are read so the new geometry is built as that class
            // stores it.
            DBRecords records = _dbService.ExecuteQuery("select CLASS_ID, ATTRIBUTES from FAST_GRAPHIC_ELEMENT where ELEMENT_ID = :ELEMENT_ID and ID_PASSPORT_TYPE = :ID_PASSPORT_TYPE", dbPars);
            GraphicElement graphicElement = records.Count == 0 ? null : CreateGraphicElement(records[0].GetInt("CLASS_ID", -1), graphicElementId, null,
                new List<PointD>(coordinates), new TemplateParams(passportType.Name), records[0].GetInt("ATTRIBUTES", 0), 0);
            // No row, or a class id CreateGraphicElement does not know, both end here as 404.
            if (graphicElement == null)
                throw ElementNotFound(graphicElementId);

            // dbPars already holds ELEMENT_ID and ID_PASSPORT_TYPE from the select above. GEOM is
            // added so the update can use all three.
            dbPars.AddIn("GEOM", ToSdoGeometry(graphicElement));
            _dbService.ExecuteNonQuery("update FAST_GRAPHIC_ELEMENT set GEOM = :GEOM where ELEMENT_ID = :ELEMENT_ID and ID_PASSPORT_TYPE = :ID_PASSPORT_TYPE", dbPars, true);
            return GetPassportByElementId(passportTypeName, graphicElementId, viewId);
        }

        public bool DeleteGraphicElement(int id, string userName, string hostName)
        {
            DBParameters dbPars = new DBParameters();
            dbPars.AddIn("ELEMENT_ID", id);
            // Matches on ELEMENT_ID alone, whatever its type. Gives true when at least one row was
            // removed.
            return _dbService.ExecuteNonQuery("delete from FAST_GRAPHIC_ELEMENT where ELEMENT_ID = :ELEMENT_ID", dbPars, true) > 0;
        }

        /// <summary>
        /// ToPassports reads these columns by name, so a column renamed here must be renamed there
        /// as well.
        /// </summary>
        private const string SelectSql = "select e.ELEMENT_ID, e.PASSPORT_ID, e.NR, e.NAME, e.INFORMATION, e.DETAILS, e.CYLAVIA_ID, e.LON, e.LAT, e.HAS_CHILD, e.LAYER_NR, e.CLASS_ID, e.GEOM, " +
            "e.COLOR, e.FILLCOLOR, e.LINESTYLE, e.LINEWIDTH, e.ROTATION, e.ATTRIBUTES, e.DEFAULTATTRIBUTES, e.SYMBOL_ID, e.SYMBOL_SCALE from FAST_GRAPHIC_ELEMENT e ";

        private static HttpResponseException ElementNotFound(int graphicElementId)
        {
            // Both UpdateGraphicElement and UpdateCoordinates use this 404.
            return new HttpResponseException("Nie znaleziono elementu graficznego: " + graphicElementId, HttpStatusCode.NotFound);
        }

        private PassportType GetPassportType(string passportTypeName, out DBGeometryType geometryType)
        {
            // ParsePassportTypeName gives the name without its suffix and the geometry kind
            // through the out parameter. An unknown type throws with the full name as given.
            PassportType passportType = _passportTypeService.GetPassportTypeByName(Utils.ParsePassportTypeName(passportTypeName, out geometryType));
            if (passportType == null)
                throw new HttpResponseExceptionPassportType(passportTypeName);
            return passportType;
        }

        /// <summary>
        /// The type, the classes of the geometry kind (points: symbols and points; lines: open
        /// polylines, lines and arcs; polygons: closed polylines and ellipses) and, with both
        /// corners, the area as PictureService filters it.
        /// </summary>
        private static string GetWhereClause(PassportType passportType, DBGeometryType geometryType, DBParameters dbPars, PointD? leftTop, PointD? rightBottom)
        {
            // Every filter starts with the type, so each caller's dbPars holds ID_PASSPORT_TYPE
            // before the caller adds its own parameters.
            dbPars.AddIn("ID_PASSPORT_TYPE", passportType.Id);
            string whereClause = "where e.ID_PASSPORT_TYPE = :ID_PASSPORT_TYPE";
            // Bit 4 of ATTRIBUTES closes a polyline (GraphicPolyline).
            switch (geometryType)
            {
                case DBGeometryType.POINT:
                    // Class id 6 appears in none of the three lists, so such rows are read only
                    // when no geometry kind is set.
                    whereClause += " and e.CLASS_ID in (0, 1, 7)";
                    break;
                case DBGeometryType.LINESTRING:
                    // For example, ATTRIBUTES 3 gives trunc(0.75) = 0, an open line. Values 4 or 6
                    // give 1, a closed polyline. NULL counts as 0, so it counts as open.
                    whereClause += " and (e.CLASS_ID in (4, 5) or (e.CLASS_ID = 2 and mod(trunc(NVL(e.ATTRIBUTES, 0) / 4), 2) = 0))";
                    break;
                case DBGeometryType.POLYGON:
                    whereClause += " and (e.CLASS_ID = 3 or (e.CLASS_ID = 2 and mod(trunc(NVL(e.ATTRIBUTES, 0) / 4), 2) = 1))";
                    break;
            }
            // The area applies only with both corners; a single corner leaves it out.
            if (leftTop != null && rightBottom != null)
            {
                // For example, leftTop (14, 55) and rightBottom (24, 49) give LON_MIN 14, LAT_MIN
                // 49, LON_MAX 24, LAT_MAX 55. An optimized rectangle (1003, 3) takes the
                // lower-left corner, then the upper-right one.
                dbPars.AddIn("LON_MIN", leftTop.Value.X);
                dbPars.AddIn("LAT_MIN", rightBottom.Value.Y);
                dbPars.AddIn("LON_MAX", rightBottom.Value.X);
                dbPars.AddIn("LAT_MAX", leftTop.Value.Y);
                // SDO_FILTER tests only the spatial index approximations. An element whose
                // bounding box meets the window can be returned even when its shape does not.
                whereClause += " and e.GEOM is not NULL and (SDO_FILTER(e.GEOM, SDO_GEOMETRY(2003, 4326, NULL, SDO_ELEM_INFO_ARRAY(1, 1003, 3), SDO_ORDINATE_ARRAY(:LON_MIN,:LAT_MIN, :LON_MAX,:LAT_MAX)), 'querytype=WINDOW')='TRUE')";
            }
            return whereClause;
        }

        /// <summary>
        /// Rows of a class id no element class has are left out. With a view, the view's layer
        /// number of the passport replaces the element's own.
        /// </summary>
        private List<Passport> ToPassports(DBRecords records, string passportTypeName, PassportType passportType, int? viewId)
        {
            List<Passport> result = new List<Passport>();
            records.ForEach(record =>
            {
                int passportId = record.GetInt("PASSPORT_ID", 0);
                // With no default given, GetInt yields null for a NULL LAYER_NR.
                int? layerNr = record.GetInt("LAYER_NR");
                // One view lookup per row. When it finds an entry, its layer number replaces the
                // row's own, both in the template and in the element.
                LayerNrByView? layerNrByView = _viewService.GetLayerNrByView(passportType.Id, passportId, viewId);
                if (layerNrByView != null)
                    layerNr = layerNrByView.LayerNr;

                // Paint attributes as the vector symbol rows hold them (colors as Delphi TColor).
                TemplateParams templateParams = new TemplateParams(passportType.Name, layerNr)
                {
                    LineStyle = record.GetInt("LINESTYLE"),
                    LineWidth = record.GetInt("LINEWIDTH"),
                    Rotation = (float?)record.GetDouble("ROTATION"),
                    IdSymbol = record.GetInt("SYMBOL_ID"),
                    Scale = record.GetInt("SYMBOL_SCALE")
                };
                // COLOR and FILLCOLOR are stored as Delphi colours and turned into hex strings. A
                // NULL column leaves that template colour unset.
                int? color = record.GetDelphiColor("COLOR");
                if (color != null) templateParams.Color = ConversionUtils.IntColorToHex(color.Value);
                int? fillColor = record.GetDelphiColor("FILLCOLOR");
                if (fillColor != null) templateParams.FillColor = ConversionUtils.IntColorToHex(fillColor.Value);

                GraphicElement graphicElement = CreateGraphicElement(record.GetInt("CLASS_ID", -1), record.GetInt("ELEMENT_ID", 0), layerNr,
                    ToCoordinates(record.GetGeom("GEOM")), templateParams, record.GetInt("ATTRIBUTES", 0), record.GetInt("DEFAULTATTRIBUTES", 0));
                // Returning from the lambda skips only this row; ForEach goes on with the next
                // one.
                if (graphicElement == null)
                    return;
                // A passport without details has an empty list, so its details are always JSON.
                result.Add(new Passport(passportId, passportTypeName, record.GetString("NR"), record.GetString("NAME"), record.GetString("INFORMATION"),
                    record.GetString("DETAILS", "[]"), record.GetInt("CYLAVIA_ID"), record.GetDouble("LON"), record.GetDouble("LAT"), record.GetBool("HAS_CHILD"),
                    passportType.AllowOpen, passportType.AllowEdit, passportType.AllowDelete, graphicElement));
            });
            return result;
        }

        /// <summary>
        /// The element class whose GetClassId is the class id, built as VectorSymbol.AddGraphicElement
        /// builds its elements; null for any other class id.
        /// </summary>
        private static GraphicElement CreateGraphicElement(int classId, int id, int? layerNr, List<PointD> coordinates, TemplateParams templateParams, int attributes, int defaultAttributes)
        {
            // Each class id maps to one element class, with the same argument order for all.
            switch (classId)
            {
                case (int)GraphicElement.GraphicType.Picture:
                    return new GraphicSymbol(id, layerNr, coordinates, templateParams, null, attributes, defaultAttributes);
                case (int)GraphicElement.GraphicType.Graph:
                    return new GraphicVectorSymbol(id, layerNr, coordinates, templateParams, null, attributes, defaultAttributes);
                case (int)GraphicElement.GraphicType.Polyline:
                    return new GraphicPolyline(id, layerNr, coordinates, templateParams, null, attributes, defaultAttributes);
                case (int)GraphicElement.GraphicType.Circle:
                    return new GraphicEllipse(id, layerNr, coordinates, templateParams, null, attributes, defaultAttributes);
                case (int)GraphicElement.GraphicType.Arc:
                    return new GraphicArc(id, layerNr, coordinates, templateParams, null, attributes, defaultAttributes);
                case (int)GraphicElement.GraphicType.Contour:
                    return new GraphicLine(id, layerNr, coordinates, templateParams, null, attributes, defaultAttributes);
                case (int)GraphicElement.GraphicType.Text:
                    return new GraphicText(id, layerNr, coordinates, templateParams, null, attributes, defaultAttributes);
                case (int)GraphicElement.GraphicType.Tag:
                    return new GraphicPoint(id, layerNr, coordinates, templateParams, null, attributes, defaultAttributes);
            }
            // ToPassports skips the row and UpdateCoordinates answers 404. AddGraphicElement only
            // passes the Tag or Polyline class.
            return null;
        }

        /// <summary>
        /// The point of a point geometry, otherwise the x, y pairs of its ordinates.
        /// </summary>
        private static List<PointD> ToCoordinates(SdoGeometry sdoGeometry)
        {
            List<PointD> coordinates = new List<PointD>();
            if (sdoGeometry.Point != null && sdoGeometry.Point.X != null && sdoGeometry.Point.Y != null)
                coordinates.Add(new PointD((double)sdoGeometry.Point.X.Value, (double)sdoGeometry.Point.Y.Value));
            else if (sdoGeometry.Ordinates != null)
            {
                // The dimension count is the thousands digit of SDO_GTYPE. For example, 2002 steps
                // by 2, while 3002 steps by 3 and skips Z. A null or smaller gtype falls back to
                // 2.
                int dims = sdoGeometry.SdoGtype >= 1000 ? (int)(sdoGeometry.SdoGtype.Value / 1000) : 2;
                // Ordinates [1, 2, 3, 4, 5] with dims 2 give (1, 2) and (3, 4); the lone trailing
                // value is dropped.
                for (int i = 0; i + 1 < sdoGeometry.Ordinates.Length; i += dims)
                    coordinates.Add(new PointD((double)sdoGeometry.Ordinates[i], (double)sdoGeometry.Ordinates[i + 1]));
            }
            return coordinates;
        }

        /// <summary>
        /// The geometry as the element's class stores it: SDO_POINT_TYPE for points, otherwise one
        /// element (etype, interpretation) over all the points.
        /// </summary>
        private static SdoGeometry ToSdoGeometry(GraphicElement graphicElement)
        {
            // The gtype comes from the element's class. GetSdoPointType answers "NULL" for classes
            // stored as ordinates rather than as a point.
            SdoGeometry sdoGeometry = new SdoGeometry() { SdoGtype = graphicElement.GetSdoGtype(), SdoSrid = SRID_WGS84 };
            if (graphicElement.GetSdoPointType() != "NULL")
                sdoGeometry.Point = new SdoPoint() { X = (decimal)graphicElement.Coordinates[0].X, Y = (decimal)graphicElement.Coordinates[0].Y };
            else
            {
                // Etype and interpretation come from the element as strings. Together with the
                // offset 1 they form one element over every ordinate.
                sdoGeometry.ElemInfo = new decimal[] { 1, decimal.Parse(graphicElement.GetSdoEtype()), decimal.Parse(graphicElement.GetSdoInterpretation()) };
                // The points are flattened in order. For example, (14.5, 50.1) and (15, 51) become
                // [14.5, 50.1, 15, 51].
                sdoGeometry.Ordinates = graphicElement.Coordinates.SelectMany(coord => new[] { (decimal)coord.X, (decimal)coord.Y }).ToArray();
            }
            return sdoGeometry;
        }
    }
}
