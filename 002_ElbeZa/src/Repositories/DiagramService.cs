/*
 * Serves diagram data from the database through IDBService and keeps two lookup tables in
 * ICacheService. The lookup getters hand the cache loader delegates that read FAST_DIAGRAM_TYPES
 * and FAST_DIAGRAM_ASSOCIATION into dictionaries. The element queries walk a parent/child tree
 * with CONNECT BY. GetElements returns stored rows from FAST_DIAGRAM_OBJECT_ELEMENTS, and
 * GetPreparedElements builds one JSON object per PASSPORT_V row from the passport tables.
 * GetElementsAfterInsert merges both sources for the subtree just created under a destination. The
 * delete methods remove a node element, a link element or a view by ID.
 */
using ElbeZa.Entities;
using ElbeZa.Services;

namespace ElbeZa.Repositories
{
    /// <summary>
    /// Klasa implementuje interfejs <see cref="IDiagramService"/>
    /// </summary>
    public class DiagramService : IDiagramService
    {
        /// <summary>
        /// Runs every query and delete in this class.
        /// </summary>
        private readonly IDBService _dbService;
        /// <summary>
        /// Holds the lookup dictionaries. This class only supplies the loaders that build them.
        /// </summary>
        private readonly ICacheService _cacheService;
        public DiagramService(IDBService dbService, ICacheService cacheService)
        {

            _dbService = dbService;
            _cacheService = cacheService;
        }
        /// <summary>
        /// Metoda implementuje metodę z interfejsu <see cref="IDiagramService.GetDiagramTypeNames"/>
        /// </summary>
        public Dictionary<int, string> GetDiagramTypeNames()
        {
            // The loader is passed as a method group and is not called here, so this method never
            // queries the table itself.
            return _cacheService.GetDiagramTypeNames(LoadDiagramTypeNames);
        }

        /// <summary>
        /// Metoda implementuje metodę z interfejsu <see cref="IDiagramService.GetDiagramAssociation"/>
        /// </summary>
        public Dictionary<int, List<int>> GetDiagramAssociation()
        {
            return _cacheService.GetDiagramAssociation(LoadDiagramAssociation);
        }

        /// <summary>
        /// Metoda implementuje metodę z interfejsu <see cref="IDiagramService.GetElements(string, int, int)"/>
        /// </summary>
        public List<object> GetElements(string id, int diagramInfoId, int diagramTypeId)
        {
            // Only the OBJECT diagram type has a query, so for any other diagramTypeId the SQL
            // stays empty.
            string sql = "";
            List<object> diagramElements = new List<object>();
            if (diagramTypeId == (int)DiagramType.OBJECT)
            {
                // The walk starts at the element whose KEY matches the id, or the id followed by
                // ':2', and follows ID_PARENT links down through its descendants, returning LEVEL
                // as a column. Rows sort by depth, then by NrPart(name, 1), then by NrPart(name,
                // 2) converted with TO_NUMBER, then by KEY. Because the second part is compared as
                // a number, 2 sorts before 10.
                sql = @"SELECT DISTINCT
                            F.*,LEVEL
                        FROM
                            FAST_DIAGRAM_OBJECT_ELEMENTS F
                        CONNECT BY
                            PRIOR F.KEY=F.ID_PARENT
                        START WITH
                            (F.KEY LIKE :ID OR F.KEY LIKE :ID || ':2')
                        ORDER BY 
                            LEVEL, 
                            NrPart(JSON_VALUE(STRJSON, '$.name'), 1), 
                            TO_NUMBER(NrPart(JSON_VALUE(STRJSON, '$.name'), 2)), 
                            KEY";
            }

            DBParameters pars = new DBParameters();
            // The one ID binding serves both LIKE conditions of the START WITH clause.
            pars.AddIn("ID", id);
            DBRecords records = _dbService.ExecuteQuery(sql, pars);
            records.ForEach(delegate (DBRecord record)
            {
                // Each DBRecord is added unconverted, so callers receive the raw columns, LEVEL
                // included.
                diagramElements.Add(record);
            });
            return diagramElements;
        }

        /// <summary>
        /// Metoda implementuje metodę z interfejsu <see cref="IDiagramService.GetPreparedElements(int, int, int)"/>
        /// </summary>
        public List<object> GetPreparedElements(int passportTypeId, int passportTableId, int diagramTypeId)
        {
            // As in GetElements, only OBJECT diagrams have a query.
            string sql = "";
            List<object> diagramElements = new List<object>();

            if (diagramTypeId == (int)DiagramType.OBJECT)
            {
                // Builds one JSON object for each element in the PASSPORT_V subtree rooted at the
                // row with the given passport type and table ID. Text fields are wrapped in double
                // quotes, have inner quotes escaped and are marked FORMAT JSON, so JSON_OBJECT
                // embeds them as ready-made strings. The type name is capitalised, so 'SZAFA'
                // becomes 'Szafa'. PRZELACZNICA and SZAFA join only for their own passport type,
                // and the two SZAFA_NR_U joins supply position and size. Rows sort by passport
                // type, then by the leading digits of NR as a number, then by ID.
                sql = @"SELECT DISTINCT
                            JSON_OBJECT(
                                'id' value V.ID,
                                'passportTypeId' value V.ID_PASSPORT_TYPE,
                                'passportTableId' value V.PASSPORT_TABLE_ID,
                                'passportTypeName' value '""' || UPPER(SUBSTR(V.PASSPORT_TYPE_NAME, 1, 1)) || LOWER(SUBSTR(V.PASSPORT_TYPE_NAME, 2)) || '""' FORMAT JSON,
                                'name' value '""' || REPLACE(V.NR, '""', '\""') || '""' FORMAT JSON,
                                'passportTypeParentId' value V.ID_PASSPORT_TYPE_PARENT,
                                'typeName' value '""'|| REPLACE(V.TYP,'""', '\""') || '""' FORMAT JSON,
                                'manufakturer' value '""'|| REPLACE(PR.NAZWA, '""', '\""') || '""' FORMAT JSON,
                                'model' value '""'|| REPLACE(TUM.NAZWA, '""', '\""')  || '""'  FORMAT JSON,
                                'parent' value V.ID_PARENT,
                                'positionU' value SP.U,
                                'dimensionU' value SW.U,
                                'positionHole' value SP.DZIURA,
                                'dimensionHole' value SW.DZIURA,
                                'fullU' value SZ.B_PELNE_U,
                                'id_podklad_front' value COALESCE(P.ID_PODKLAD_FRONT,R.ID_PODKLAD_FRONT),
                                'id_podklad_tyl' value COALESCE(P.ID_PODKLAD_TYL,R.ID_PODKLAD_TYL),
                                'portRowCount' value P.PORTYPION,
                                'portColCount' value P.PORTYPOZIOM,
                                'width' value V.SZEROKOSC,
                                'height' value V.WYSOKOSC,
                                'topDownU' value SZ.B_U_OD_GORY,
                                'halfRack' value V.B_HALF_RACK,
                                'hRBack' value V.B_HALF_RACK_BACK,
                                'row' value V.RZAD,
                                'col' value V.KOLUMNA,
                                'portStatusDetails' value   CASE 
                                                                WHEN V.ID_PASSPORT_TYPE <> PASSPORT_TYPES.PORT OR ZAJETOSCPORTUOPIS(V.PASSPORT_TABLE_ID) LIKE '.....%'
                                                                THEN NULL
                                                                ELSE ZAJETOSCPORTUOPIS(V.PASSPORT_TABLE_ID)
                                                            END
                            ) AS JSON_ELEMENT,
                            V.ID_PASSPORT_TYPE,
                            V.NR,
                            V.ID
                        FROM
                            PASSPORT_V V   
                        LEFT JOIN
                            PRZELACZNICA P ON V.PASSPORT_TABLE_ID = P.ID AND V.ID_PASSPORT_TYPE = PASSPORT_TYPES.PRZELACZNICA
                        LEFT JOIN
                            URZADZENIE R ON V.ID_PASSPORT_TYPE = R.ID_PASSPORT_TYPE AND V.PASSPORT_TABLE_ID = R.ID
                        LEFT JOIN
                            PRODUCENT PR ON V.ID_PRODUCENT = PR.ID
                        LEFT JOIN
                            TYP_URZADZENIA_MODEL TUM ON V.ID_TYP_URZADZENIA_MODEL = TUM.ID
                        LEFT JOIN
                            SZAFA SZ ON V.PASSPORT_TABLE_ID = SZ.ID AND V.ID_PASSPORT_TYPE = PASSPORT_TYPES.SZAFA
                        LEFT JOIN
                            SZAFA_NR_U SP ON V.ID_POZYCJA = SP.ID
                        LEFT JOIN
                            SZAFA_NR_U SW ON V.ID_WYMIAR = SW.ID
                        WHERE
                            V.ID_PASSPORT_TYPE NOT IN (PASSPORT_TYPES.GNIAZDO, PASSPORT_TYPES.TRANSLACJE_SDH, PASSPORT_TYPES.KROS_CU, PASSPORT_TYPES.POL_CENTRALA_MDF, PASSPORT_TYPES.URZADZENIE_WLOKNO, PASSPORT_TYPES.SPAW, PASSPORT_TYPES.NUMER_TEL)
                        CONNECT BY
                            V.ID_PARENT = PRIOR V.ID
                        START WITH
                            V.ID_PASSPORT_TYPE = :PASSPORT_TYPE_ID
                            AND V.PASSPORT_TABLE_ID = :PASSPORT_TABLE_ID
                        ORDER BY V.ID_PASSPORT_TYPE, TO_NUMBER(REGEXP_SUBSTR(V.NR, '^\d+')), V.ID
                        ";
            }

            DBParameters pars = new DBParameters();
            // The names match the :PASSPORT_TYPE_ID and :PASSPORT_TABLE_ID placeholders of the
            // START WITH clause.
            pars.AddIn("PASSPORT_TYPE_ID", passportTypeId);
            pars.AddIn("PASSPORT_TABLE_ID", passportTableId);
            DBRecords records = _dbService.ExecuteQuery(sql, pars);
            records.ForEach(delegate (DBRecord record)
            {
                // Only JSON_ELEMENT is kept, as a string. The other selected columns are there
                // only for the query's ordering.
                diagramElements.Add(record.GetString("JSON_ELEMENT", ""));
            });
            return diagramElements;
        }

        /// <summary>
        /// Returns the JSON elements of the subtree just added under destId. The passport type
        /// argument is only a fallback: if WZORZEC has a row for sourceId, that row's ID_TYPE
        /// replaces it.
        /// </summary>
        public List<object> GetElementsAfterInsert(int passportTypeId, int sourceId, int destId)
        {
            string sql = "";
            List<object> diagramElements = new List<object>();

            // ROWNUM=1 limits the lookup to one row.
            sql = @"SELECT ID_TYPE FROM WZORZEC WHERE ID = :ASOURCEID AND ROWNUM=1";
            DBParameters pars = new DBParameters();
            pars.AddIn("ASOURCEID", sourceId);
            var records = _dbService.ExecuteQuery(sql, pars);
            if (records.Count > 0)
                passportTypeId = (int)records[0].GetInt("ID_TYPE");

            // The first branch walks PASSPORT_V down from the newest child of destId with that
            // type, taken as MAX(ID). For each row it uses the stored STRJSON when some
            // FAST_DIAGRAM_OBJECT_ELEMENTS KEY matches its ID. Otherwise it builds the JSON as
            // GetPreparedElements does, adding isPrepared as the string 'false' and quoting
            // portStatusDetails with CR and LF removed. The UNION branch adds stored elements
            // whose tree starts at that same ID, or that ID followed by ':2'. UNION drops
            // duplicate rows, and results sort by passport type, then NR.
            sql = @"SELECT
                        COALESCE(FDOE.STRJSON, JSON_OBJECT(
                            'id' value V.ID,
                            'passportTypeId' value V.ID_PASSPORT_TYPE,
                            'passportTableId' value V.PASSPORT_TABLE_ID,
                            'passportTypeName' value '""' || UPPER(SUBSTR(V.PASSPORT_TYPE_NAME, 1, 1)) || LOWER(SUBSTR(V.PASSPORT_TYPE_NAME, 2)) || '""' FORMAT JSON,
                            'name' value '""' || REPLACE(V.NR, '""', '\""') || '""' FORMAT JSON,
                            'passportTypeParentId' value V.ID_PASSPORT_TYPE_PARENT,
                            'typeName' value '""'|| REPLACE(V.TYP,'""', '\""') || '""' FORMAT JSON,
                            'manufakturer' value '""'|| REPLACE(PR.NAZWA, '""', '\""') || '""' FORMAT JSON,
                            'model' value '""'|| REPLACE(TUM.NAZWA, '""', '\""')  || '""'  FORMAT JSON,
                            'parent' value V.ID_PARENT,
                            'positionU' value SP.U,
                            'dimensionU' value SW.U,
                            'positionHole' value SP.DZIURA,
                            'dimensionHole' value SW.DZIURA,
                            'fullU' value SZ.B_PELNE_U,
                            'id_podklad_front' value COALESCE(P.ID_PODKLAD_FRONT,R.ID_PODKLAD_FRONT),
                            'id_podklad_tyl' value COALESCE(P.ID_PODKLAD_TYL,R.ID_PODKLAD_TYL),
                            'portRowCount' value P.PORTYPION,
                            'portColCount' value P.PORTYPOZIOM,
                            'width' value V.SZEROKOSC,
                            'height' value V.WYSOKOSC,
                            'topDownU' value SZ.B_U_OD_GORY,
                            'halfRack' value V.B_HALF_RACK,
                            'hRBack' value V.B_HALF_RACK_BACK,
                            'row' value V.RZAD,
                            'col' value V.KOLUMNA,
                            'isPrepared' VALUE 'false',
                            'portStatusDetails' VALUE CASE WHEN V.ID_PASSPORT_TYPE<>PASSPORT_TYPES.PORT OR ZAJETOSCPORTUOPIS(V.PASSPORT_TABLE_ID) LIKE '.....%' THEN ''
                                                        ELSE '""' || REPLACE(REPLACE(REPLACE( ZAJETOSCPORTUOPIS(V.PASSPORT_TABLE_ID), CHR(13), ''), CHR(10), ''), '""', '\""') || '""' END FORMAT JSON
                        )) AS JSON_ELEMENT,
                        V.ID_PASSPORT_TYPE,
                        V.NR
                    FROM
                        PASSPORT_V V   
                    LEFT JOIN
                        PRZELACZNICA P ON V.PASSPORT_TABLE_ID = P.ID AND V.ID_PASSPORT_TYPE = PASSPORT_TYPES.PRZELACZNICA
                    LEFT JOIN
                        URZADZENIE R ON V.ID_PASSPORT_TYPE = R.ID_PASSPORT_TYPE AND V.PASSPORT_TABLE_ID = R.ID
                    LEFT JOIN
                        PRODUCENT PR ON V.ID_PRODUCENT = PR.ID
                    LEFT JOIN
                        TYP_URZADZENIA_MODEL TUM ON V.ID_TYP_URZADZENIA_MODEL = TUM.ID
                    LEFT JOIN
                        SZAFA SZ ON V.PASSPORT_TABLE_ID = SZ.ID AND V.ID_PASSPORT_TYPE = PASSPORT_TYPES.SZAFA
                    LEFT JOIN
                        SZAFA_NR_U SP ON V.ID_POZYCJA = SP.ID
                    LEFT JOIN
                        SZAFA_NR_U SW ON V.ID_WYMIAR = SW.ID
                    LEFT JOIN
                        FAST_DIAGRAM_OBJECT_ELEMENTS FDOE ON V.ID LIKE FDOE.KEY
                    WHERE
                        V.ID_PASSPORT_TYPE NOT IN (PASSPORT_TYPES.GNIAZDO, PASSPORT_TYPES.TRANSLACJE_SDH, PASSPORT_TYPES.KROS_CU, PASSPORT_TYPES.POL_CENTRALA_MDF, PASSPORT_TYPES.URZADZENIE_WLOKNO, PASSPORT_TYPES.SPAW, PASSPORT_TYPES.NUMER_TEL)
                    CONNECT BY
                        V.ID_PARENT = PRIOR V.ID
                    START WITH
                        V.ID = (
                        SELECT
                            MAX(ID)
                        FROM
                            PASSPORT_V
                        WHERE
                            ID_PARENT = :DESTID
                            AND ID_PASSPORT_TYPE = :PASSPORT_TYPE_ID
                        )
                    UNION
                    SELECT
                        STRJSON AS JSON_ELEMENT,
                        TO_NUMBER(JSON_VALUE(STRJSON, '$.passportTypeId')) AS ID_PASSPORT_TYPE,
                        JSON_VALUE(STRJSON, '$.name') AS NR
                    FROM 
                        FAST_DIAGRAM_OBJECT_ELEMENTS
                    CONNECT BY
                        ID_PARENT = PRIOR KEY
                    START WITH 
                        KEY LIKE (
                        SELECT
                        MAX(ID)
                        FROM
                        PASSPORT_V
                        WHERE
                        ID_PARENT = :DESTID
                        AND ID_PASSPORT_TYPE = :PASSPORT_TYPE_ID
                        ) 
                        OR KEY LIKE (
                        SELECT
                        MAX(ID)
                        FROM
                        PASSPORT_V
                        WHERE
                        ID_PARENT = :DESTID
                        AND ID_PASSPORT_TYPE = :PASSPORT_TYPE_ID
                        ) || ':2'
                    ORDER BY ID_PASSPORT_TYPE, NR";

            // A fresh parameter set replaces the one used for the WZORZEC lookup, because the
            // second query uses DESTID and PASSPORT_TYPE_ID instead of ASOURCEID.
            pars = new DBParameters();
            pars.AddIn("PASSPORT_TYPE_ID", passportTypeId);
            pars.AddIn("DESTID", destId);
            DBRecords elementRecords = _dbService.ExecuteQuery(sql, pars);
            elementRecords.ForEach(delegate (DBRecord record)
            {
                // As in GetPreparedElements, callers receive JSON strings and not records.
                diagramElements.Add(record.GetString("JSON_ELEMENT", ""));
            });
            return diagramElements;
        }

        /// <summary>
        /// Metoda implementuje metodę z interfejsu <see cref="IDiagramService.DeleteElement"/>
        /// </summary>
        public bool DeleteElement(ElementType elementType, int id)
        {
            string tableName = "";

            // NODE and LINK elements live in separate tables. The table name is chosen here
            // because an identifier cannot be a bind parameter, while the ID stays bound.
            switch (elementType)
            {
                case ElementType.NODE:
                    tableName = "FAST_DIAGRAM_NODE_ELEMENTS";
                    break;
                case ElementType.LINK:
                    tableName = "FAST_DIAGRAM_LINK_ELEMENTS";
                    break;
            }

            string sql = $@"DELETE FROM {tableName} WHERE ID = :ID";

            DBParameters dBParameters = new DBParameters();
            dBParameters.AddIn("ID", id);
            // Returns true when a row was deleted.
            return _dbService.ExecuteNonQuery(sql, dBParameters) > 0;
        }

        /// <summary>
        /// Metoda implementuje metodę z interfejsu <see cref="IDiagramService.DeleteView"/>
        /// </summary>
        public bool DeleteView(int id)
        {
            string sql = $@"DELETE FROM FAST_DIAGRAM_INFO WHERE ID = :ID";

            DBParameters dBParameters = new DBParameters();
            dBParameters.AddIn("ID", id);
            // Returns false when no FAST_DIAGRAM_INFO row had this ID.
            return _dbService.ExecuteNonQuery(sql, dBParameters) > 0;
        }

        /// <summary>
        /// Groups the association rows into a map from passport type to its diagram types. For
        /// example, rows (5,1), (5,2) and (7,1) give {5: [1, 2], 7: [1]}. Rows with a null in
        /// either column are skipped, and duplicate pairs stay as repeated list entries.
        /// </summary>
        private Dictionary<int, List<int>> LoadDiagramAssociation()
        {
            Dictionary<int, List<int>> diagramAssociation = new();

            DBRecords records = _dbService.ExecuteQuery($"select PASSPORT_TYPE_ID, DIAGRAM_TYPE_ID From FAST_DIAGRAM_ASSOCIATION");
            records.ForEach(delegate (DBRecord record)
            {
                var passportTypeId = record.GetInt("PASSPORT_TYPE_ID");
                var diagramTypeId = record.GetInt("DIAGRAM_TYPE_ID");

                if (passportTypeId != null && diagramTypeId != null)
                {
                    // If the key doesn't exist, initialize it with an empty list
                    if (!diagramAssociation.TryGetValue(passportTypeId.Value, out var list))
                    {
                        list = new List<int>();
                        diagramAssociation[passportTypeId.Value] = list;
                    }
                    // The list is the one stored in the dictionary, whether it was found or just
                    // created, so adding to it updates the map.
                    list.Add(diagramTypeId.Value);
                }
            });

            return diagramAssociation;
        }

        /// <summary>
        /// Maps each FAST_DIAGRAM_TYPES ID to its NAME. Rows without an ID are skipped, and a null
        /// NAME becomes an empty string.
        /// </summary>
        private Dictionary<int, string> LoadDiagramTypeNames()
        {
            Dictionary<int, string> diagramTypeNames = new();

            DBRecords records = _dbService.ExecuteQuery($"select * From FAST_DIAGRAM_TYPES");
            records.ForEach(delegate (DBRecord record)
            {
                int? id = record.GetInt("ID");
                string name = record.GetString("NAME", "");
                if (id.HasValue)
                {
                    // Dictionary.Add throws ArgumentException when two rows share an ID, so
                    // loading needs unique IDs in the table.
                    diagramTypeNames.Add(id.Value, name);
                }
            });

            return diagramTypeNames;
        }


    }
}
