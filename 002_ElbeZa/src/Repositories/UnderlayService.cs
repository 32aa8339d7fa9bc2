/*
 * Serves map underlays: it lists them with their layers and bounding boxes, and returns drawable
 * elements for a viewport. Underlays flagged TILED are read from per-tile blobs. The viewport
 * corners are projected to Web Mercator tile indices, divided down to coarser underlay tiles, and
 * each tile blob is split into per-layer records that are parsed into elements. Other underlays
 * are read whole, layer by layer, through DelphiTSchema. All data comes through IDBService.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ElbeZa.Entities;
using ElbeZa.Services;

namespace ElbeZa.Repositories
{
    public class UnderlayService : IUnderlayService
    {
        /// <summary>
        /// TILE_SIZE is the pixel width of a standard map tile. UNDERLAY_TILE_MULTIPLIER makes one
        /// underlay tile span 8×8 standard tiles at the same zoom.
        /// </summary>
        private const int TILE_SIZE = 256;
        private const int UNDERLAY_TILE_MULTIPLIER = 8;

        #region Services

        private readonly IDBService _dbService;

        public UnderlayService(IDBService dbService)
        {
            _dbService = dbService;
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Each joined row is one layer, and rows are sorted by underlay id. They are grouped into
        /// one Underlay per ID, with one UnderlayLayer per row. Rows with a null ID are skipped,
        /// and id restricts the result to a single underlay.
        /// </summary>
        public List<Underlay> GetUnderlays(int? id = null)
        {
            List<Underlay> underlays = new List<Underlay>();

            string sqlWhere = "";
            if (id != null)
                sqlWhere = "and u.ID=" + id.Value;

            string sql = "select u.ID, u.NAME, l.LAYER_NR, FAST_GEOM.TO_WKTGEOMETRY(l.MBR_WGS84) as MBR from FAST_UNDERLAY_LAYER l, FAST_SCHEMAUNDERLAY u, FAST_SCHEMA s where l.ID_UNDERLAY = u.ID and u.ID_SCHEMA = s.ID and s.SCHEMA_TYPE = 100084 " + sqlWhere + " order by u.ID";

            DBRecords dbRecords = _dbService.ExecuteQuery(sql);
            dbRecords.ForEach(record =>
            {
                int? idUnderlay = record.GetInt("ID");
                if (idUnderlay != null)
                {
                    Underlay underlay = underlays.Find(underlay => underlay.Id == idUnderlay.Value);
                    if (underlay == null)
                    {
                        underlay = new Underlay() { Id = idUnderlay.Value, Name = record.GetString("NAME", "") };
                        underlays.Add(underlay);
                    }

                    // Both Id and Name of the layer come from LAYER_NR, as a number and as text.
                    underlay.Layers.Add(new UnderlayLayer() { Id = record.GetInt("LAYER_NR", 0), Name = record.GetString("LAYER_NR", ""), Bbox = record.GetBbox("MBR") });
                }
            });

            return underlays;
        }

        public List<SchemaElement> GetUnderlayElements(int underlayId, PointD leftTop, PointD rightBottom, int zoomLevel, int[] layerIds)
        {
            string sql = $"select TILED from FAST_SCHEMAUNDERLAY where ID = {underlayId}";
            DBRecords dbRecords = _dbService.ExecuteQuery(sql);
            // A missing row or a false TILED flag falls back to whole-layer loading, which ignores
            // the viewport and the zoom.
            if (dbRecords.Count > 0 && dbRecords[0].GetBool("TILED"))
                return GetTiledUnderlay(underlayId, leftTop, rightBottom, zoomLevel, layerIds);

            return GetUnderlayElements(underlayId, layerIds);
        }

        #endregion

        #region Private methods

        private List<SchemaElement> GetTiledUnderlay(int underlayId, PointD leftTop, PointD rightBottom, int zoomLevel, int[] layerIds)
        {
            List<Schema> underlays = new List<Schema>();

            // Tile lookups never go deeper than zoom 17.
            int zoom = Math.Min(zoomLevel, 17);

            int tileTLX = 0;
            int tileTLY = 0;
            LLToUnderlayXY(leftTop.X, leftTop.Y, zoom, ref tileTLX, ref tileTLY);

            int tileBRX = -1;
            int tileBRY = -1;
            LLToUnderlayXY(rightBottom.X, rightBottom.Y, zoom, ref tileBRX, ref tileBRY);

            // Inclusive ranges. Tile Y grows southward, so leftTop must be the north-west corner;
            // if the corners are reversed, the ranges are empty and an empty list comes back.
            for (int i = tileTLX; i <= tileBRX; i++)
            {
                for (int j = tileTLY; j <= tileBRY; j++)
                {
                    List<TileBlob> tileBlobList = new List<TileBlob>();
                    // One query per underlay tile, matched on zoom level and tile X/Y.
                    string sql = $"select DATA from FAST_SCHEMAUNDERLAY_BLOB where ID_SCHEMA=(select ID_SCHEMA from FAST_SCHEMAUNDERLAY where ID={underlayId}) and TILE_LEVEL={zoom} and TILE_X={i} and TILE_Y={j}";
                    DBRecords dbRecords = _dbService.ExecuteQuery(sql);
                    // Rows whose decompressed data is empty add nothing.
                    dbRecords.ForEach(record =>
                    {
                        var data = record.GetDecompressedData("DATA");
                        if (data.Length > 0)
                            ReadTileBlob(data, layerIds, ref tileBlobList);
                    });

                    // Blob records are grouped into Schema objects by the underlay id stored
                    // inside each record. Elements from every tile are appended in tile order
                    // without removing duplicates.
                    for (int k = 0; k < tileBlobList.Count; k++)
                    {
                        Schema schema = underlays.Find(underlay => underlay.id == tileBlobList[k].underlayId);
                        if (schema == null)
                        {
                            schema = new Schema();
                            schema.id = tileBlobList[k].underlayId;
                            underlays.Add(schema);
                        }

                        ReadElementsFromTileBlob(tileBlobList[k], ref schema);
                    }
                }
            }

            List<SchemaElement> schemaElements = new List<SchemaElement>();
            for (int i = 0; i < underlays.Count(); i++)
                schemaElements.AddRange(underlays[i].elements);

            return schemaElements;
        }

        /// <summary>
        /// A null layerIds loads every layer. An empty array, or a result with no elements, returns
        /// null, unlike the tiled path, which returns an empty list.
        /// </summary>
        private List<SchemaElement> GetUnderlayElements(int underlayId, int[] layerIds)
        {
            DelphiTSchema delphiSchema = new DelphiTSchema();

            string sql;
            if (layerIds != null)
            {
                if (layerIds.Length < 1)
                    return null;

                string layers = string.Join(",", layerIds);
                sql = $"select DATA from FAST_UNDERLAY_LAYER where ID_UNDERLAY = {underlayId} and LAYER_NR in ({layers})";
            }
            else
                sql = $"select DATA from FAST_UNDERLAY_LAYER where ID_UNDERLAY = {underlayId}";

            DBRecords dbRecords = _dbService.ExecuteQuery(sql);
            dbRecords.ForEach(record =>
            {
                var data = record.GetDecompressedData("DATA");
                // Every layer blob is deserialized into the same DelphiTSchema, so layerList
                // gathers all of them.
                delphiSchema.DeserializeLayer(data);
            });

            List<SchemaElement> schemaElements = new List<SchemaElement>();
            for (int i = 0; i < delphiSchema.layerList.Count; i++)
                for (int j = 0; j < delphiSchema.layerList[i].elements.Count; j++)
                    schemaElements.Add(delphiSchema.layerList[i].elements[j].ToSchemaElement());

            if (schemaElements.Count > 0)
                return schemaElements;

            return null;
        }
        
        /// <summary>
        /// Example at zoom 10 with lon 0: the standard tile X is 512, and 512/8 gives underlay tile
        /// 64.
        /// </summary>
        private void LLToUnderlayXY(double lon, double lat, int zoom, ref int tileX, ref int tileY)
        {
            LLToTileXY(lon, lat, zoom, ref tileX, ref tileY);
            TileToUnderlayTile(ref tileX, ref tileY);
        }

        /// <summary>
        /// Web Mercator projection to pixel coordinates on a map 256&lt;&lt;zoom pixels wide, then
        /// to tile indices. Example at zoom 10: the width is 262144, lon 0 gives x=131072 and tile
        /// 512, and lat 0 gives tan(π/4)=1, ln=0, y=131072, so tile 512.
        /// </summary>
        private void LLToTileXY(double lon, double lat, int zoom, ref int tileX, ref int tileY)
        {
            lon *= Math.PI / 180;
            double x = (lon + Math.PI) / (2 * Math.PI) * (TILE_SIZE << zoom);
            tileX = Convert.ToInt32(Math.Floor(Math.Floor(x) / TILE_SIZE));

            lat *= Math.PI / 180;
            var y = Math.Tan(Math.PI / 4 + lat / 2);
            if (y < 0)
                y = Math.Log(-y);
            else
                y = Math.Log(y);
            y = (Math.PI - y) * (TILE_SIZE << zoom) / (2 * Math.PI);
            tileY = Convert.ToInt32(Math.Floor(Math.Floor(y) / TILE_SIZE));
        }

        /// <summary>
        /// Integer division truncates; for non-negative indices this equals floor, so 515/8 is 64.
        /// </summary>
        private void TileToUnderlayTile(ref int tileX, ref int tileY)
        {
            tileX = tileX / UNDERLAY_TILE_MULTIPLIER;
            tileY = tileY / UNDERLAY_TILE_MULTIPLIER;
        }

        /// <summary>
        /// The blob holds repeated records of underlay id, layer number, byte length, and payload;
        /// only records for the requested layers are kept; a null layerIds keeps all layers.
        /// </summary>
        private void ReadTileBlob(byte[] data, int[] layerIds, ref List<TileBlob> tileBlobList)
        {
            using (MemoryStream fileReader = new MemoryStream(data))
            {
                using (BinaryReader reader = new BinaryReader(fileReader))
                {
                    // Each record starts with three little-endian Int32 values, followed by its
                    // payload. Records for layers that are not requested are still read, which
                    // keeps the stream positioned at the next header.
                    while (fileReader.Position < fileReader.Length)
                    {
                        int underlayId = reader.ReadInt32();
                        int layerNr = reader.ReadInt32();
                        int blobLength = reader.ReadInt32();
                        byte[] buf = reader.ReadBytes(blobLength);
                        // Each kept payload gets its own stream, so elements can be parsed per
                        // record later.
                        MemoryStream bufReader = new MemoryStream(buf, 0, buf.Count());
                        if (layerIds == null || layerIds.Contains(layerNr))
                        {
                            TileBlob tb = new TileBlob()
                            {
                                underlayId = underlayId,
                                layerNr = layerNr,
                                blob = bufReader
                            };
                            tileBlobList.Add(tb);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The stream is a sequence of an Int32 type code followed by an element body that the
        /// element's constructor reads. Codes 0–7 map to the element classes below, and any other
        /// code adds nothing. Position is reset because the stream may not be at its start.
        /// Disposing the reader also closes the blob stream, so each TileBlob is parsed only once.
        /// </summary>
        private void ReadElementsFromTileBlob(TileBlob tileBlob, ref Schema schema)
        {
            tileBlob.blob.Position = 0;
            using (BinaryReader reader = new BinaryReader(tileBlob.blob))
            {
                while (tileBlob.blob.Position < tileBlob.blob.Length)
                {
                    TSchemaElBase elem = null;
                    int elementType = reader.ReadInt32();
                    switch (elementType)
                    {
                        case 0:
                            elem = new TSchemaSymbol(reader, true);
                            break;
                        case 1:
                            elem = new TSchemaVectorSymbol(reader, true);
                            break;
                        case 2:
                            elem = new TSchemaPolyline(reader, true);
                            break;
                        case 3:
                            elem = new TSchemaEllipse(reader, true);
                            break;
                        case 4:
                            elem = new TSchemaArc(reader, true);
                            break;
                        case 5:
                            elem = new TSchemaLine(reader, true);
                            break;
                        case 6:
                            elem = new TSchemaText(reader, true);
                            break;
                        case 7:
                            elem = new TSchemaPoint(reader, true);
                            break;
                    }

                    if (elem != null)
                        schema.elements.Add(elem.ToSchemaElement());

                }
            }
        }

        #endregion
    }
}
