-- Schema of the ElbeZa REST server's database, in the SQLite dialect that the Oracle stand-in
-- (stubs/Oracle.ManagedDataAccess) takes, with Oracle's type names: geometry SDO_GEOMETRY (stored as
-- its constructor text), dates DATE, strings VARCHAR2/CLOB, numbers NUMBER. Ids that inserts leave to
-- the database are "integer primary key" (SQLite's row id). No rows: no user, licence, key or stored query.
-- Create: sqlite3 elbeza.db < db/schema.sql

-- users, sessions and licences (AuthService, LicenceService through DBService.ReadAdmLicence)
create table ADM_UZYTKOWNIK (ID integer primary key, USERLOGIN VARCHAR2(100) not null, HASLO VARCHAR2(128), UZYTKOWNIK_DOMENY VARCHAR2(255));
create table ADM_LICENCJA_KOD (ID integer primary key, TYP_LICENCJI NUMBER);
create table ADM_LICENCJA_UZYTKOWNIK (ID_ADM_UZYTKOWNIK NUMBER not null, ID_ADM_LICENCJA_KOD NUMBER, REZERWACJA NUMBER default 0);
create table ADM_KOMPUTER (ID integer primary key, NAZWA_SIECIOWA VARCHAR2(255));
create table ADM_SESSION (ID integer primary key, DATA VARCHAR2(4000), START_DATE DATE, EXEC_DATE DATE, SID VARCHAR2(64),
  USERNAME VARCHAR2(100), COMPUTER VARCHAR2(255), IP VARCHAR2(64), HOST VARCHAR2(255), STYPE NUMBER, ID_ADM_KOMPUTER NUMBER,
  ID_ADM_UZYTKOWNIK NUMBER, PROGRAM_ID NUMBER, PROGRAM VARCHAR2(100), PROJEKT_ID NUMBER, PROJEKT VARCHAR2(100),
  MAP_SID VARCHAR2(64), PROGRAM_WERSJA VARCHAR2(32));
-- the licence record: key and encrypted licence data of the REST server
create table ADM_LICENCJA (KEY_REST VARCHAR2(4000), DATA_REST CLOB);

-- stored queries read by REST.GETRESTINFO(NAME) (StoredSQL); must stay empty here
create table REST_INFO (NAME VARCHAR2(100) primary key, VALUE CLOB);
-- change notifications (NotificationService); autoincrement: a deleted row's ROWID is never given again,
-- so each insert is new to the stand-in's change notification
create table REST_NOTIFICATION (ID integer primary key autoincrement, SESSION_ID NUMBER, SCHEMAELEMENT_IDS VARCHAR2(4000), NOTIFICATION_TYPE NUMBER, NOTIFICATION_DATE DATE);

-- configuration, schemas and views (QueryService, PaintTemplateService, ViewService, UnderlayService)
create table FAST_XML (CONFIG_TYPE VARCHAR2(50), CONFIG_BODY CLOB);
create table FAST_DEFAULT_CONFIG (ID integer primary key, NAME VARCHAR2(255));
create table FAST_SCHEMA (ID integer primary key, NAME VARCHAR2(255), SCHEMA_TYPE NUMBER);
create table FAST_SCHEMA_VIEW_FOLDER (ID integer primary key, ID_SCHEMA NUMBER, ID_PARENT_FOLDER NUMBER, ID_USER NUMBER, NAME VARCHAR2(255));
create table FAST_SCHEMA_VIEW (ID integer primary key, ID_SCHEMA NUMBER, ID_FOLDER NUMBER, ID_USER NUMBER, ID_FAST_SCHEMA_VIEW NUMBER,
  NAME VARCHAR2(255), AREA_LEFT NUMBER, AREA_TOP NUMBER, AREA_RIGHT NUMBER, AREA_BOTTOM NUMBER);
create table FAST_DEFAULT_VIEW_ELEMENT (ID_SCHEMA_VIEW NUMBER, ID_CECHA NUMBER, VALUE NUMBER, LAYER_NR NUMBER, B_VISIBLE NUMBER, PAINT_INDEX NUMBER);
-- a view over the passport details in Oracle; a table here
create table PASSPORT_DETAILS_V (ID_PASSPORT_TYPE NUMBER, PASSPORT_TABLE_ID NUMBER, ID_VGC NUMBER, VALUE NUMBER);
create table FAST_WEB_OPTIONS (ID_ADM_UZYTKOWNIK NUMBER, ID_PASSPORT_TYPE NUMBER, ID_PASSPORT_TYPE_TYP NUMBER, B_WIDOCZNY NUMBER,
  B_ETYKIETA NUMBER, MIN_ZOOM NUMBER, MAX_ZOOM NUMBER);
create table USTAWIENIE (ID_UZYTKOWNIK NUMBER, NAZWA VARCHAR2(100), WARTOSC VARCHAR2(4000));

-- symbols (VectorSymbolService, RasterSymbolService); GEOM_WKT as Utils.ParseGeometryString reads it
create table FAST_VECTOR_DEF (ID integer primary key, NAME VARCHAR2(255));
create table FAST_SCHEMA_VECTOR (ID integer primary key, ID_FAST_VECTOR_DEF NUMBER, CLASS_ID NUMBER, COLOR NUMBER, ROTATION NUMBER,
  ATTRIBUTES NUMBER, DEFAULTATTRIBUTES NUMBER, LINESTYLE NUMBER, LINEWIDTH NUMBER, FILLCOLOR NUMBER);
create table FAST_SCHEMA_VECTOR_WKT (ID_VECTOR NUMBER, GEOM_WKT CLOB);
create table FAST_SCHEMASYMBOL (ID integer primary key, NAME VARCHAR2(255), DATA BLOB);

-- attachments and reports (AttachmentService, ReportService)
create table FAST_ATTACHMENTS (ID integer primary key, RECORD_ID NUMBER, GROUP_NAME VARCHAR2(255), FILE_NAME VARCHAR2(255), BODY BLOB);
create table RAPORT (ID integer primary key, NAZWA VARCHAR2(255), SQL CLOB);

-- passport types and subtypes (PassportTypeService)
create table FAST_PASSPORT_TYPE (ID integer primary key, NAME VARCHAR2(100) not null, DESCRIPTION_SG VARCHAR2(255), DESCRIPTION_PL VARCHAR2(255),
  SCHEMA_TYPE_ID NUMBER, ALLOW_OPEN NUMBER default 1, ALLOW_EDIT NUMBER default 0, ALLOW_ADD NUMBER default 0, ALLOW_DELETE NUMBER default 0,
  IS_LINE NUMBER default 0, IS_VISIBLE NUMBER default 1);
create table FAST_PASSPORT_SUBTYPE (ID integer primary key, ID_PASSPORT_TYPE NUMBER not null, NAME VARCHAR2(100) not null);

-- graphic elements (GraphicElementService)
-- One row per graphic element: its passport (type, id and the fields of Entities/Passport.cs), layer,
-- CLASS_ID as GraphicElement.GetClassId gives it (0 symbol, 1 vector symbol, 2 polyline/polygon,
-- 3 ellipse, 4 arc, 5 line, 6 text, 7 point), GEOM in WGS84 (SRID 4326) and the paint attributes as
-- FAST_SCHEMA_VECTOR holds them; SYMBOL_ID and SYMBOL_SCALE for symbols. DETAILS is a JSON list
-- [{"name": ..., "value": ...}]; ID_PASSPORT_TYPE_TYP the passport subtype, ID_POZIOM the level.
create table FAST_GRAPHIC_ELEMENT (ELEMENT_ID integer primary key, ID_PASSPORT_TYPE NUMBER not null, PASSPORT_ID NUMBER,
  NR VARCHAR2(100), NAME VARCHAR2(255), INFORMATION VARCHAR2(4000), DETAILS CLOB, CYLAVIA_ID NUMBER, LON NUMBER, LAT NUMBER,
  HAS_CHILD NUMBER default 0, LAYER_NR NUMBER, CLASS_ID NUMBER not null, GEOM SDO_GEOMETRY,
  COLOR NUMBER, FILLCOLOR NUMBER, LINESTYLE NUMBER, LINEWIDTH NUMBER, ROTATION NUMBER, ATTRIBUTES NUMBER, DEFAULTATTRIBUTES NUMBER,
  SYMBOL_ID NUMBER, SYMBOL_SCALE NUMBER, ID_PASSPORT_TYPE_TYP NUMBER, ID_POZIOM NUMBER);

-- pictures and underlays (PictureService, UnderlayService)
create table FAST_PICTURES_GROUP (ID integer primary key, NAME VARCHAR2(255));
create table FAST_PICTURES (ID integer primary key, GROUP_ID NUMBER, FILE_NAME VARCHAR2(255), GEOM SDO_GEOMETRY, DATETIME DATE,
  DATETIME_STRING VARCHAR2(50), DATA BLOB, EXTERNAL_DATA BLOB, THUMBNAIL BLOB);
-- an underlay is a schema of type 100084; whole layers (DATA: zlib-compressed layer blob, Entities/TSchema.cs) or,
-- when TILED, zlib-compressed tile blobs per zoom level and underlay tile (UnderlayService.ReadTileBlob)
create table FAST_SCHEMAUNDERLAY (ID integer primary key, ID_SCHEMA NUMBER, NAME VARCHAR2(255), TILED NUMBER default 0);
create table FAST_UNDERLAY_LAYER (ID_UNDERLAY NUMBER not null, LAYER_NR NUMBER not null, MBR_WGS84 SDO_GEOMETRY, DATA BLOB);
create table FAST_SCHEMAUNDERLAY_BLOB (ID_SCHEMA NUMBER not null, TILE_LEVEL NUMBER, TILE_X NUMBER, TILE_Y NUMBER, DATA BLOB);
