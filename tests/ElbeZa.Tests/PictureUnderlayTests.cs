/*
 * Tests the map-data endpoints for photos and schema underlays. Rows are inserted directly through
 * the shared database service, then read back through a MapDataController built from the server's
 * DI container, through the picture and underlay services, or over HTTP for the licence refusal.
 * The blobs are built in memory: a BinaryWriter payload packed with zlib, and in tiles each
 * element is wrapped in an underlay id, a layer number and a length prefix. Photo builds a real
 * JPEG with a hand-made EXIF block, so the upload path can read the time and GPS position back out
 * of it.
 */
using System.IO.Compression;
using System.Net;
using System.Text;
using ElbeZa.Controllers;
using ElbeZa.Entities;
using ElbeZa.Repositories;
using ElbeZa.Services;
using Microsoft.AspNetCore.Mvc;
using SkiaSharp;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace ElbeZa.Tests
{
    /// <summary>
    /// The picture and underlay actions, behind the login's licence check: the controller made from
    /// the server's own DI container, over rows the test inserted.
    /// </summary>
    [Collection("rest")]
    public class PictureUnderlayTests
    {
        private readonly RestServer _server;
        private readonly IDBService _db;
        private readonly MapDataController _controller;

        public PictureUnderlayTests(RestServer server)
        {
            _server = server;
            _db = server.Services.GetRequiredService<IDBService>();
            // ActivatorUtilities fills the controller's constructor from the server's registered
            // services, so it works on the same database that Insert writes to. Calling its
            // actions directly skips the HTTP pipeline and any filters in it.
            _controller = ActivatorUtilities.CreateInstance<MapDataController>(server.Services);
        }

        /// <summary>
        /// Binds each named tuple as an input parameter. With no tuples the SQL runs as written,
        /// which the tests use for literal values.
        /// </summary>
        private void Insert(string sql, params (string Name, object Value)[] values)
        {
            var parameters = new DBParameters();
            foreach (var (name, value) in values) parameters.AddIn(name, value);
            _db.ExecuteNonQuery(sql, parameters);
        }

        /// <summary>zlib-compressed bytes as the Delphi side writes the blobs.</summary>
        private static byte[] Zlib(Action<BinaryWriter> write)
        {
            var raw = new MemoryStream();
            using (var writer = new BinaryWriter(raw)) write(writer);
            var packed = new MemoryStream();
            // The ZLibStream must be disposed before packed.ToArray so that the last compressed
            // block and the checksum get written. MemoryStream.ToArray still works after the
            // stream is closed.
            using (var zlib = new ZLibStream(packed, CompressionLevel.Optimal)) zlib.Write(raw.ToArray());
            return packed.ToArray();
        }

        /// <summary>A line (type 5) from (20,52) to (20.1,52) in degrees*5000000, Delphi red; the id only in tile records.</summary>
        private static void Line(BinaryWriter writer, int? id)
        {
            writer.Write(5);
            if (id.HasValue) writer.Write(id.Value);
            // The colour comes first, then x1, y1, x2, y2. At 5000000 per degree, 100000000 is 20,
            // 260000000 is 52 and 100500000 is 20.1.
            foreach (int value in new[] { 0x0000FF, 100000000, 260000000, 100500000, 260000000 }) writer.Write(value);
        }

        /// <summary>A point (type 7) at (20,52).</summary>
        private static void Point(BinaryWriter writer, int? id)
        {
            writer.Write(7);
            if (id.HasValue) writer.Write(id.Value);
            foreach (int value in new[] { 0, 100000000, 260000000 }) writer.Write(value);
        }

        /// <summary>A tile record: underlay id, layer, payload length, payload.</summary>
        private static void TileRecord(BinaryWriter writer, int underlayId, int layerNr, Action<BinaryWriter> payload)
        {
            var buffer = new MemoryStream();
            using (var payloadWriter = new BinaryWriter(buffer)) payload(payloadWriter);
            byte[] bytes = buffer.ToArray();
            // The length prefix counts only the payload bytes, so a reader can step from one
            // record to the next. For example, a Line with an id is seven ints, giving 28.
            writer.Write(underlayId); writer.Write(layerNr); writer.Write(bytes.Length); writer.Write(bytes);
        }

        [Fact]
        public void PictureGroupsComeFromInsideTheBboxOnly()
        {
            Insert("insert into FAST_PICTURES_GROUP (ID, NAME) values (:ID, :NAME)", ("ID", 61), ("NAME", "Most"));
            Insert("insert into FAST_PICTURES_GROUP (ID, NAME) values (:ID, :NAME)", ("ID", 62), ("NAME", "Daleko"));
            foreach (var (id, groupId, lon, lat) in new[] { (611, 61, 21.0, 52.0), (612, 61, 21.2, 52.2), (621, 62, 23.0, 50.0) })
                Insert("insert into FAST_PICTURES (ID, GROUP_ID, FILE_NAME, GEOM, DATETIME_STRING) values (:ID, :GROUP_ID, :FILE_NAME, SDO_GEOMETRY(2001, 4326, SDO_POINT_TYPE(:LON, :LAT, NULL), NULL, NULL), :DATETIME_STRING)",
                    ("ID", id), ("GROUP_ID", groupId), ("FILE_NAME", id + ".jpg"), ("LON", lon), ("LAT", lat), ("DATETIME_STRING", "2024:05:01 10:00:00"));

            // The bbox is min lon, min lat, max lon, max lat. Pictures 611 (21,52) and 612
            // (21.2,52.2) fall inside it and 621 (23,50) does not, so group 62 has nothing in
            // range and is left out.
            var groups = (List<PictureGroup>)((JsonResult)_controller.GetPictureGroups("20.5,51.5,21.5,52.5")).Value;
            var group = Assert.Single(groups);
            Assert.Equal((61, "Most"), (group.Id, group.Name));
            Assert.Equal(new[] { ("611.jpg", 21.0, 52.0, "2024:05:01 10:00:00"), ("612.jpg", 21.2, 52.2, "2024:05:01 10:00:00") },
                group.Pictures.Select(p => (p.FileName, p.Position.X, p.Position.Y, p.DateTime)));
            // The centre is the midpoint of the two positions, (21+21.2)/2 and (52+52.2)/2.
            // Rounding to six places absorbs the floating-point error in that sum.
            Assert.Equal((21.1, 52.1), (Math.Round(group.Center.X, 6), Math.Round(group.Center.Y, 6)));
            // A bbox of two numbers instead of four is answered with 400.
            Assert.Equal(HttpStatusCode.BadRequest, Assert.Throws<HttpResponseException>(() => _controller.GetPictureGroups("20.5,51.5")).HttpStatusCode);
        }

        /// <summary>A small JPEG whose EXIF holds the time and the GPS position in whole degrees.</summary>
        private static byte[] Photo(int lon, int lat, string time)
        {
            using var bitmap = new SKBitmap(256, 192);
            // The red channel carries lon * 8 cast to a byte, which the upload test reads back
            // from each stored thumbnail to tell the photos apart.
            bitmap.Erase(new SKColor((byte)(lon * 8), (byte)(lat * 8), 128));
            byte[] jpeg = bitmap.Encode(SKEncodedImageFormat.Jpeg, 90).ToArray();
            var tiff = new MemoryStream();
            var w = new BinaryWriter(tiff);
            // Each IFD entry is 12 bytes: tag, type, count, and a 4-byte value or offset into the
            // TIFF block.
            void Entry(int tag, int type, int count, int value) { w.Write((ushort)tag); w.Write((ushort)type); w.Write(count); w.Write(value); }
            // header; IFD0 at 8 points to the Exif IFD (38) and the GPS IFD (56); values from 86 on
            w.Write("II*\0"u8); w.Write(8);
            // IFD0 is 2 + 2*12 + 4 = 30 bytes, so it ends at 38, where the Exif IFD starts. That
            // IFD is 2 + 12 + 4 = 18 bytes and ends at 56.
            w.Write((ushort)2); Entry(0x8769, 4, 1, 38); Entry(0x8825, 4, 1, 56); w.Write(0);
            w.Write((ushort)1); Entry(0x9003, 2, 20, 86); w.Write(0);
            // The GPS IFD (2 + 24 + 4 = 30 bytes) ends at 86, where the time string starts. At 106
            // the first three rationals (24 bytes) hold the latitude, and at 130 the next three
            // hold the longitude, matching the order written below.
            w.Write((ushort)2); Entry(2, 5, 3, 106); Entry(4, 5, 3, 130); w.Write(0);
            // A time such as 2024:05:01 10:00:00 is 19 characters; the terminator makes it the 20
            // declared in the entry.
            w.Write(Encoding.ASCII.GetBytes(time + "\0"));
            // Each coordinate is written as degrees/1, 0/1, 0/1, so only whole degrees are stored.
            foreach (int degrees in new[] { lat, lon }) foreach (int value in new[] { degrees, 1, 0, 1, 0, 1 }) w.Write(value);
            byte[] exif = Encoding.ASCII.GetBytes("Exif\0\0").Concat(tiff.ToArray()).ToArray();
            // The APP1 segment goes straight after the two-byte SOI marker. Its big-endian length
            // counts the two length bytes plus the Exif payload.
            return jpeg.Take(2).Concat(new byte[] { 0xFF, 0xE1, (byte)((exif.Length + 2) >> 8), (byte)(exif.Length + 2) }).Concat(exif).Concat(jpeg.Skip(2)).ToArray();
        }

        [Fact]
        public void PhotosUploadedTogetherKeepTheirOwnPositionTimeAndThumbnail()
        {
            var service = _server.Services.GetRequiredService<IPictureService>();
            // Photo i gets lon i, lat 30+i and day i, so every field is unique and the latitudes
            // 31 to 54 put the photos in list order.
            var photos = Enumerable.Range(1, 24).Select(i => (Name: $"razem{i}.jpg", Lon: i, Lat: 30 + i, Time: $"2024:05:{i:00} 10:00:00")).ToList();

            // every upload is stored, then the grouping procedure that this database lacks fails it
            Parallel.ForEach(photos, new ParallelOptions { MaxDegreeOfParallelism = 8 },
                photo => Assert.Contains("GROUP_PICTURES", Assert.ThrowsAny<Exception>(() => service.AddPicture(photo.Name, Photo(photo.Lon, photo.Lat, photo.Time))).Message));

            // Rows are picked out by the 'razem' file name prefix.
            var stored = _db.ExecuteQuery("select FILE_NAME, DATETIME_STRING, THUMBNAIL, GEOM from FAST_PICTURES where FILE_NAME like 'razem%'")
                .Select(row => (Name: row.GetString("FILE_NAME"), Lon: (int)row.GetGeom("GEOM").Point.X.Value, Lat: (int)row.GetGeom("GEOM").Point.Y.Value,
                    Time: row.GetString("DATETIME_STRING"), Color: SKBitmap.Decode(row.GetData("THUMBNAIL")).GetPixel(5, 5)));
            // Parallel uploads leave the row order open, so rows are sorted by latitude, which
            // runs in step with the photo list.
            Assert.Equal(photos.Select(photo => (photo.Name, photo.Lon, photo.Lat, photo.Time)), stored.Select(row => (row.Name, row.Lon, row.Lat, row.Time)).OrderBy(row => row.Lat));
            // JPEG recompression shifts colours slightly, hence the ±6 tolerance on red. For lon 1
            // to 24, lon*8 stays within 8..192, so the mask changes nothing.
            Assert.All(stored, row => Assert.InRange(row.Color.Red - (row.Lon * 8 & 0xFF), -6, 6));
        }

        [Fact]
        public void UnderlayGivesTheElementsOfTheRequestedLayersWholeAndTiled()
        {
            // whole layers: layer 1 a line, layer 2 a point
            Insert("insert into FAST_SCHEMAUNDERLAY (ID, ID_SCHEMA, NAME, TILED) values (61, 61, 'Plan', 0)");
            // The leading int equals the layer number here. Layer 1 holds the Line and layer 2 the
            // Point, both without ids.
            Insert("insert into FAST_UNDERLAY_LAYER (ID_UNDERLAY, LAYER_NR, DATA) values (61, 1, :DATA)", ("DATA", Zlib(w => { w.Write(1); Line(w, null); })));
            Insert("insert into FAST_UNDERLAY_LAYER (ID_UNDERLAY, LAYER_NR, DATA) values (61, 2, :DATA)", ("DATA", Zlib(w => { w.Write(2); Point(w, null); })));
            // Elements asks for layer "1" only, so the point in layer 2 is left out.
            var element = Assert.Single(Elements(61, 10));
            // The coordinates come back in their stored units, not in degrees, and the Delphi
            // value 0x0000FF is reported as FF0000.
            Assert.Equal(("linia", "LINESTRING (100000000 260000000, 100500000 260000000)", "FF0000"), (element.typElementu, element.wkt, element.features.GetValue("kolor")));

            // tiled: at zoom 4 the bbox lies in underlay tile (1, 0); tile (0, 0) holds another line
            Insert("insert into FAST_SCHEMAUNDERLAY (ID, ID_SCHEMA, NAME, TILED) values (62, 62, 'Kafle', 1)");
            // Tile (1,0) at level 4 holds a line with id 7 in layer 1 and a point with id 8 in
            // layer 2.
            Insert("insert into FAST_SCHEMAUNDERLAY_BLOB (ID_SCHEMA, TILE_LEVEL, TILE_X, TILE_Y, DATA) values (62, 4, 1, 0, :DATA)",
                ("DATA", Zlib(w => { TileRecord(w, 62, 1, p => Line(p, 7)); TileRecord(w, 62, 2, p => Point(p, 8)); })));
            // The line with id 9 lies in a tile the bbox does not cover, so it must not appear in
            // the results.
            Insert("insert into FAST_SCHEMAUNDERLAY_BLOB (ID_SCHEMA, TILE_LEVEL, TILE_X, TILE_Y, DATA) values (62, 4, 0, 0, :DATA)",
                ("DATA", Zlib(w => TileRecord(w, 62, 1, p => Line(p, 9)))));
            // Only layer 1 of the covering tile is requested, which leaves id 7.
            element = Assert.Single(Elements(62, 4));
            Assert.Equal((7, "linia"), (element.id, element.typElementu));
            // no layer list: every layer
            var all = _server.Services.GetRequiredService<IUnderlayService>().GetUnderlayElements(62, new PointD(19.9, 52.1), new PointD(20.1, 51.9), 4, null);
            // The service takes the top-left and bottom-right corners. With a null layer list,
            // both elements of the tile come back, ids 7 then 8.
            Assert.Equal(new[] { 7, 8 }, all.Select(e => e.id));
        }

        /// <summary>
        /// Requests layer "1" in the bbox 19.9,51.9,20.1,52.1 for the given underlay and zoom.
        /// </summary>
        private List<SchemaElement> Elements(int underlayId, int zoom) =>
            (List<SchemaElement>)((JsonResult)_controller.GetUnderlayElements(underlayId, zoom, "1", "19.9,51.9,20.1,52.1")).Value;

        [Fact]
        public async Task MapDataUrlsRefuseLoginWithoutALicence()
        {
            // The newly added user passes the login, yet the picture URL answers 403.
            var auth = _server.AddUser("mapa", "mapa");
            var response = await _server.Client.SendAsync(new HttpRequestMessage(HttpMethod.Get, "picture?bbox=14,49,24,55") { Headers = { Authorization = auth } });
            Assert.Equal(HttpStatusCode.Forbidden, response.StatusCode);
            // The reason arrives URL-escaped in the Fail-Reason header, so it is unescaped before
            // the prefix check.
            Assert.StartsWith("Brak licencji", Uri.UnescapeDataString(response.Headers.GetValues("Fail-Reason").Single()));
        }
    }
}
