/*
 * Tests the graphic element service directly against the database. It takes IDBService and
 * IGraphicElementService from the RestServer fixture's container. Insert writes a row with a
 * parameterised statement and returns the key the database generates. Type and Element build on
 * Insert to create a passport type and then elements of it with a class id and SDO geometry. Type
 * names passed to the service may end in _POINT, _LINESTRING or _POLYGON to narrow the query to
 * one geometry kind, and the suffix also appears in the returned passport's Typ.
 */
using ElbeZa.Entities;
using ElbeZa.Helpers;
using ElbeZa.Repositories;
using ElbeZa.Services;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Xunit;

namespace ElbeZa.Tests
{
    /// <summary>
    /// GraphicElementService from the server's own container, behind the licence that refuses jobs
    /// B1-B3 over HTTP; each test makes its own passport types.
    /// </summary>
    [Collection("rest")]
    public class GraphicElementTests
    {
        /// <summary>
        /// The query area is 19..20 E and 50..51 N, given as top-left and bottom-right corners.
        /// </summary>
        private static readonly PointD LeftTop = new(19, 51), RightBottom = new(20, 50);
        private readonly IDBService _db;
        private readonly IGraphicElementService _service;

        public GraphicElementTests(RestServer server)
        {
            _db = server.Services.GetRequiredService<IDBService>();
            _service = server.Services.GetRequiredService<IGraphicElementService>();
        }

        /// <summary>
        /// Each tuple name is both a column and a :name parameter. The returning clause puts the
        /// generated key into the out parameter, and id.Value throws if none came back.
        /// </summary>
        private int Insert(string table, string key, params (string Name, object Value)[] values)
        {
            var parameters = new DBParameters();
            foreach (var (name, value) in values) parameters.AddIn(name, value);
            _db.ExecuteNonQuery($"insert into {table} ({string.Join(", ", values.Select(v => v.Name))}) values ({string.Join(", ", values.Select(v => ":" + v.Name))}) returning {key} into :{key}",
                parameters, false, key, out int? id);
            return id.Value;
        }

        private int Type(string name) => Insert("FAST_PASSPORT_TYPE", "ID", ("NAME", name));

        /// <summary>
        /// These are Oracle SDO codes: gtype 2001, 2002 and 2003 are a 2D point, line and polygon.
        /// ElemInfo {1, etype, 1} means a single element starting at ordinate 1, with etype 2 for a
        /// line and 1003 for an exterior ring.
        /// </summary>
        private static SdoGeometry Geometry(int gtype, int etype, params decimal[] ordinates) =>
            new() { SdoGtype = gtype, SdoSrid = 4326, ElemInfo = new decimal[] { 1, etype, 1 }, Ordinates = ordinates };

        private int Element(int typeId, int classId, SdoGeometry geometry, params (string Name, object Value)[] more) =>
            Insert("FAST_GRAPHIC_ELEMENT", "ELEMENT_ID", more.Concat(new (string, object)[] { ("ID_PASSPORT_TYPE", typeId), ("CLASS_ID", classId), ("GEOM", geometry) }).ToArray());

        /// <summary>
        /// Line(19.5) runs from 19.5,50.2 to 19.6,50.3, a short diagonal inside the bbox for x from
        /// 19 to 19.9.
        /// </summary>
        private static SdoGeometry Line(decimal x) => Geometry(2002, 2, x, 50.2m, x + 0.1m, 50.3m);

        [Fact]
        public void ElementsOfTheLayerInsideTheBboxComeWithGeometryAndPaint()
        {
            int roads = Type("DROGI"), wells = Type("STUDNIE");
            // COLOR 255 is read back as the hex string FF0000. PASSPORT_ID becomes the passport's
            // Id, while the element's own key becomes the polyline's Id.
            int road = Element(roads, 2, Line(19.5m), ("PASSPORT_ID", 8), ("NR", "D-1"), ("COLOR", 255), ("LINEWIDTH", 3), ("LAYER_NR", 2),
                ("DETAILS", "[{\"name\": \"Nawierzchnia\", \"value\": \"asfalt\"}]"));
            Element(roads, 2, Line(21.5m));                                                          // outside the bbox
            Element(wells, 2, Line(19.5m));                                                          // another type
            Element(roads, 2, Geometry(2003, 1003, 19.1m, 50.1m, 19.2m, 50.1m, 19.2m, 50.2m, 19.1m, 50.1m), ("ATTRIBUTES", 4)); // a polygon

            int? total = null;
            // Sorted by ELEMENT_ID with an empty filter and no paging. The _LINESTRING suffix
            // drops the polygon, the bbox drops the line at 21.5, and the type drops the WELLS
            // line.
            var passport = Assert.Single(_service.GetPassportsWfs("DROGI_LINESTRING", LeftTop, RightBottom, "ELEMENT_ID", "", null, null, ref total));

            Assert.Equal((8, "DROGI_LINESTRING", "D-1", "[{\"name\": \"Nawierzchnia\", \"value\": \"asfalt\"}]"), (passport.Id, passport.Typ, passport.Nr, passport.Details));
            var line = passport.GraphicPolyline;
            Assert.Equal((road, 2, false), (line.Id, line.LayerNr.Value, line.Closed));
            Assert.Equal(new[] { 19.5, 50.2, 19.6, 50.3 }, line.Coordinates.SelectMany(c => c.ToArray()));
            Assert.Equal(("FF0000", 3), (line.PaintProperty.Color, line.PaintProperty.LineWidth.Value));
        }

        [Fact]
        public void APassportWithAPolylineKeepsItThroughItsJson()
        {
            int type = Type("ROWY");
            int id = Element(type, 2, Line(19.5m));

            var passport = _service.GetPassportByElementId("ROWY_LINESTRING", id, null);
            // A serialize-deserialize round trip must keep the polyline's coordinates.
            var read = JsonConvert.DeserializeObject<Passport>(JsonConvert.SerializeObject(passport));

            Assert.Equal(new[] { 19.5, 50.2, 19.6, 50.3 }, read.GraphicPolyline.Coordinates.SelectMany(c => c.ToArray()));
        }

        [Fact]
        public void PagingGivesThePageFromStartindexAndTheTotal()
        {
            int type = Type("RURY");
            var ids = new[] { 19.1m, 19.3m, 19.5m }.Select(x => Element(type, 5, Line(x))).ToList();

            int? total = null;
            // The two numbers are start index 1 and count 1. Ordered by ELEMENT_ID, this gives the
            // second of the three elements, while total still counts all three.
            var page = _service.GetPassportsWfs("RURY", LeftTop, RightBottom, "ELEMENT_ID", "", 1, 1, ref total);

            // Elements of class 5 come back as GraphicLine, whereas class 2 gave GraphicPolyline
            // above.
            Assert.Equal(ids[1], Assert.Single(page).GraphicLine.Id);
            Assert.Equal(3, total);
        }

        [Fact]
        public void CountCountsTheElementsOfTheGeometryKind()
        {
            int type = Type("KABLE");
            Element(type, 2, Line(19.1m));
            Element(type, 2, Geometry(2003, 1003, 19.1m, 50.1m, 19.2m, 50.1m, 19.2m, 50.2m, 19.1m, 50.1m), ("ATTRIBUTES", 5));
            Element(type, 7, new SdoGeometry { SdoGtype = 2001, SdoSrid = 4326, Point = new SdoPoint { X = 19.5m, Y = 50.5m } });

            // The bare type name counts every kind (3), and each suffix counts only its own kind
            // (1 each).
            Assert.Equal((3, 1, 1, 1), (_service.GetPassportCount("KABLE"), _service.GetPassportCount("KABLE_POINT"),
                _service.GetPassportCount("KABLE_LINESTRING"), _service.GetPassportCount("KABLE_POLYGON")));
        }

        [Fact]
        public void DescribeListsEachDetailNameOfATypeOnce()
        {
            int type = Type("MOSTY");
            Element(type, 2, Line(19.1m), ("DETAILS", "[{\"name\": \"Nośność\", \"value\": \"40\"}]"));
            Element(type, 2, Line(19.2m), ("DETAILS", "[{\"name\": \"Nośność\", \"value\": \"30\"}, {\"name\": \"Rok budowy\", \"value\": \"1999\"}]"));

            // "Nośność" appears in both elements but is listed once. The bare and _LINESTRING
            // names resolve to the same type, whose id is given as Id.
            var details = _service.GetPassportsWfsDescribe(new[] { "MOSTY", "MOSTY_LINESTRING" });

            Assert.Equal(new[] { (type, "Nośność"), (type, "Rok budowy") }, details.Select(d => (d.Id, d.Name)));
            // no type names: every type's
            Assert.Equal(details, _service.GetPassportsWfsDescribe(new[] { "" }).FindAll(d => d.Id == type), (a, b) => (a.Id, a.Name) == (b.Id, b.Name));
        }

        [Fact]
        public void AnAddedPolygonIsStoredClosedAndReadBack()
        {
            Type("DZIALKI");
            var points = new List<PointD> { new(19.1, 50.1), new(19.3, 50.1), new(19.3, 50.3) };

            // Only three distinct points are given. The service closes the ring by repeating the
            // first point, as the read-back coordinates show.
            var added = _service.AddGraphicElement("DZIALKI", new GeometryAttr { Type = DBGeometryType.POLYGON, Coordinates = points }, null, out string url);

            int id = added.GraphicPolyline.Id;
            // The returned url is built from the type name and the new element's id.
            Assert.Equal($"elementy_graficzne/DZIALKI/{id}", url);
            var read = _service.GetPassportByElementId("DZIALKI_POLYGON", id, null);
            // An element added without details reads back with the details "[]".
            Assert.Equal((added.Id, "[]", true), (read.Id, read.Details, read.GraphicPolyline.Closed));
            Assert.Equal(new[] { 19.1, 50.1, 19.3, 50.1, 19.3, 50.3, 19.1, 50.1 }, read.GraphicPolyline.Coordinates.SelectMany(c => c.ToArray()));
        }

        [Fact]
        public void AMovedPointIsFoundAtItsNewPlace()
        {
            int type = Type("HYDRANTY");
            // The point starts at 21.5 E, outside the bbox, so the GetPassports check below can
            // only find it after the move.
            int id = Element(type, 7, new SdoGeometry { SdoGtype = 2001, SdoSrid = 4326, Point = new SdoPoint { X = 21.5m, Y = 50.5m } });

            var moved = _service.UpdateCoordinates("HYDRANTY", id, new List<PointD> { new(19.25, 50.75) }, null);

            Assert.Equal(new[] { 19.25, 50.75 }, Assert.Single(moved.GraphicPoint.Coordinates).ToArray());
            // With null for the remaining arguments, the bbox query returns exactly the moved
            // point.
            Assert.Equal(id, Assert.Single(_service.GetPassports("HYDRANTY", LeftTop, RightBottom, null, null, null)).GraphicPoint.Id);
        }
    }
}
