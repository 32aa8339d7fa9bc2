using System.IO.Compression;
using System.Net;
using ElbeZa.Controllers;
using ElbeZa.Entities;
using ElbeZa.Repositories;
using ElbeZa.Services;
using Microsoft.AspNetCore.Mvc;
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
            _controller = ActivatorUtilities.CreateInstance<MapDataController>(server.Services);
        }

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
            using (var zlib = new ZLibStream(packed, CompressionLevel.Optimal)) zlib.Write(raw.ToArray());
            return packed.ToArray();
        }

        /// <summary>A line (type 5) from (20,52) to (20.1,52) in degrees*5000000, Delphi red; the id only in tile records.</summary>
        private static void Line(BinaryWriter writer, int? id)
        {
            writer.Write(5);
            if (id.HasValue) writer.Write(id.Value);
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

            var groups = (List<PictureGroup>)((JsonResult)_controller.GetPictureGroups("20.5,51.5,21.5,52.5")).Value;
            var group = Assert.Single(groups);
            Assert.Equal((61, "Most"), (group.Id, group.Name));
            Assert.Equal(new[] { ("611.jpg", 21.0, 52.0, "2024:05:01 10:00:00"), ("612.jpg", 21.2, 52.2, "2024:05:01 10:00:00") },
                group.Pictures.Select(p => (p.FileName, p.Position.X, p.Position.Y, p.DateTime)));
            Assert.Equal((21.1, 52.1), (Math.Round(group.Center.X, 6), Math.Round(group.Center.Y, 6)));
            Assert.Equal(HttpStatusCode.BadRequest, Assert.Throws<HttpResponseException>(() => _controller.GetPictureGroups("20.5,51.5")).HttpStatusCode);
        }

        [Fact]
        public void UnderlayGivesTheElementsOfTheRequestedLayersWholeAndTiled()
        {
            // whole layers: layer 1 a line, layer 2 a point
            Insert("insert into FAST_SCHEMAUNDERLAY (ID, ID_SCHEMA, NAME, TILED) values (61, 61, 'Plan', 0)");
            Insert("insert into FAST_UNDERLAY_LAYER (ID_UNDERLAY, LAYER_NR, DATA) values (61, 1, :DATA)", ("DATA", Zlib(w => { w.Write(1); Line(w, null); })));
            Insert("insert into FAST_UNDERLAY_LAYER (ID_UNDERLAY, LAYER_NR, DATA) values (61, 2, :DATA)", ("DATA", Zlib(w => { w.Write(2); Point(w, null); })));
            var element = Assert.Single(Elements(61, 10));
            Assert.Equal(("linia", "LINESTRING (100000000 260000000, 100500000 260000000)", "FF0000"), (element.typElementu, element.wkt, element.features.GetValue("kolor")));

            // tiled: at zoom 4 the bbox lies in underlay tile (1, 0); tile (0, 0) holds another line
            Insert("insert into FAST_SCHEMAUNDERLAY (ID, ID_SCHEMA, NAME, TILED) values (62, 62, 'Kafle', 1)");
            Insert("insert into FAST_SCHEMAUNDERLAY_BLOB (ID_SCHEMA, TILE_LEVEL, TILE_X, TILE_Y, DATA) values (62, 4, 1, 0, :DATA)",
                ("DATA", Zlib(w => { TileRecord(w, 62, 1, p => Line(p, 7)); TileRecord(w, 62, 2, p => Point(p, 8)); })));
            Insert("insert into FAST_SCHEMAUNDERLAY_BLOB (ID_SCHEMA, TILE_LEVEL, TILE_X, TILE_Y, DATA) values (62, 4, 0, 0, :DATA)",
                ("DATA", Zlib(w => TileRecord(w, 62, 1, p => Line(p, 9)))));
            element = Assert.Single(Elements(62, 4));
            Assert.Equal((7, "linia"), (element.id, element.typElementu));
            // no layer list: every layer
            var all = _server.Services.GetRequiredService<IUnderlayService>().GetUnderlayElements(62, new PointD(19.9, 52.1), new PointD(20.1, 51.9), 4, null);
            Assert.Equal(new[] { 7, 8 }, all.Select(e => e.id));
        }

        private List<SchemaElement> Elements(int underlayId, int zoom) =>
            (List<SchemaElement>)((JsonResult)_controller.GetUnderlayElements(underlayId, zoom, "1", "19.9,51.9,20.1,52.1")).Value;

        [Fact]
        public async Task MapDataUrlsRefuseLoginWithoutALicence()
        {
            var auth = _server.AddUser("mapa", "mapa");
            var response = await _server.Client.SendAsync(new HttpRequestMessage(HttpMethod.Get, "picture?bbox=14,49,24,55") { Headers = { Authorization = auth } });
            Assert.Equal(HttpStatusCode.Forbidden, response.StatusCode);
            Assert.StartsWith("Brak licencji", Uri.UnescapeDataString(response.Headers.GetValues("Fail-Reason").Single()));
        }
    }
}
