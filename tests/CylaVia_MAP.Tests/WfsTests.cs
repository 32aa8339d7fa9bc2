/*
 * Tests the map server's WFS endpoint end to end. Each test puts canned JSON replies into the
 * shared MapServer fixture's Rest table and sends a WFS request through its HttpClient. It then
 * checks both the XML answer and the upstream URLs recorded in Received. Get turns any non-success
 * status into a failed test and parses the body as XML. Numbers reads a space-separated GML
 * coordinate list. The last theory shows that bad parameters are refused before the server calls
 * out at all.
 */
using System.Globalization;
using System.Xml.Linq;
using Xunit;

namespace CylaVia_MAP.Tests
{
    [Collection("map")]
    public class WfsTests
    {
        /// <summary>
        /// These are the namespaces for reading responses: WFS 2.0 and GML 3.2 for features, the ms
        /// prefix under which feature types and their fields appear, and XML Schema for
        /// DescribeFeatureType.
        /// </summary>
        private static readonly XNamespace Wfs = "http://www.opengis.net/wfs/2.0", Gml = "http://www.opengis.net/gml/3.2",
            Ms = "http://mapserver.gis.umn.edu/mapserver", Xs = "http://www.w3.org/2001/XMLSchema";

        // A passport as part 002 serializes it: one polyline from 19.5,50.5 to 19.6,50.6 (EPSG:4326).
        public const string Road = @"{""id"": 5, ""typ"": ""ROADS"", ""nr"": ""D-1"", ""name"": ""Droga"", ""information"": ""info"",
            ""details"": ""[{\""name\"": \""Nawierzchnia\"", \""value\"": \""asfalt\""}]"", ""has_child"": false, ""allow_open"": true, ""allow_edit"": true, ""allow_delete"": false,
            ""graphic_polyline"": {""zamkniecie"": false, ""id"": 11, ""nr_warstwy"": 3, ""atrybuty_graficzne"": {""kolor"": ""FF0000"", ""styl_linii"": 0, ""grubosc_linii"": 2},
            ""wspolrzedne"": [{""x"": 19.5, ""y"": 50.5}, {""x"": 19.6, ""y"": 50.6}]}}";

        private readonly MapServer _map;

        /// <summary>
        /// xUnit builds a new instance per test but hands it the same fixture, so both tables are
        /// emptied here. Without this, Received.Single() and Received.Last() would see calls left
        /// by earlier tests in the "map" collection.
        /// </summary>
        public WfsTests(MapServer map)
        {
            _map = map;
            _map.Rest.Clear();
            _map.Received.Clear();
        }

        private async Task<XDocument> Get(string query)
        {
            var response = await _map.Client.GetAsync("wfs?" + query);
            string body = await response.Content.ReadAsStringAsync();
            // Passing the body as the message puts the server's error text into the failure
            // output.
            Assert.True(response.IsSuccessStatusCode, body);
            return XDocument.Parse(body);
        }

        /// <summary>
        /// Empty entries are dropped and parsing is culture-invariant, so "19.5 50.5" gives {19.5,
        /// 50.5} on any machine.
        /// </summary>
        private static double[] Numbers(string text) =>
            text.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(n => double.Parse(n, CultureInfo.InvariantCulture)).ToArray();

        [Fact]
        public async Task GetCapabilitiesListsTheFeatureTypes()
        {
            // The feature types come from the passport types reply. ROADS' plural description
            // "Drogi & ulice" becomes the title, which shows the ampersand survives XML escaping.
            _map.Rest["/shared_data/passport_types"] = WmsTests.PassportTypes;

            var xml = await Get("REQUEST=GetCapabilities");

            // Names carry the ms: prefix and keep the order of the passport types list.
            Assert.Equal(new[] { "ms:ROADS", "ms:WELLS" }, xml.Descendants(Wfs + "FeatureType").Elements(Wfs + "Name").Select(n => n.Value));
            Assert.Equal("Drogi & ulice", xml.Descendants(Wfs + "FeatureType").Elements(Wfs + "Title").First().Value);
        }

        [Fact]
        public async Task GetFeatureByBboxGivesMembersInTheRequestedSrs()
        {
            string ellipse = @"{""id"": 6, ""typ"": ""ROADS"", ""details"": ""[]"", ""graphic_ellipse"": {""id"": 12, ""atrybuty_graficzne"": {""kolor"": ""FF0000""},
                ""wspolrzedne"": [{""x"": 19.7, ""y"": 50.7}, {""x"": 19.8, ""y"": 50.8}]}}";
            // The second passport has an ellipse given by two corner points instead of a polyline.
            _map.Rest["/shared_data/wfs/graphic_elements"] = "[" + Road + "," + ellipse + "]";

            // 19..20 E, 50..51 N in EPSG:3857
            var xml = await Get("REQUEST=GetFeature&TYPENAMES=ms:ROADS&SRSNAME=EPSG:3857&BBOX=2115070.33,6446275.84,2226389.82,6621293.72");

            // Commas become spaces so Numbers can read the upstream bbox. The 3857 box is sent
            // upstream in degrees as left, top, right, bottom (19, 51, 20, 50); rounding to five
            // places absorbs reprojection error.
            var bbox = Numbers(_map.Received.Single().Url.Split("bbox=")[1].Replace(",", " "));
            Assert.Equal(new[] { 19.0, 51.0, 20.0, 50.0 }, bbox.Select(v => Math.Round(v, 5)));
            var members = xml.Descendants(Wfs + "member").Select(m => m.Element(Ms + "ROADS")).ToList();
            // Road's points 19.5,50.5 and 19.6,50.6 reprojected to EPSG:3857 metres, x before y
            // for each point.
            Assert.Equal(new[] { 2170730.07, 6533321.57, 2181862.02, 6550841.04 },
                Numbers(members[0].Descendants(Gml + "posList").Single().Value).Select(v => Math.Round(v, 2)));
            // Each entry of the passport's details JSON becomes its own ms: element named after
            // the detail and holding its value.
            Assert.Equal("asfalt", members[0].Element(Ms + "Nawierzchnia").Value);
            // the ellipse's outline spans the box of its corners, reprojected too
            var outline = Numbers(members[1].Descendants(Gml + "posList").Single().Value);
            // posList alternates x and y, so even positions are eastings and odd ones northings.
            var xs = outline.Where((v, i) => i % 2 == 0).ToList();
            var ys = outline.Where((v, i) => i % 2 == 1).ToList();
            Assert.Equal(new[] { 2192993.97, 6568397.78, 2204125.92, 6585992.0 }, new[] { xs.Min(), ys.Min(), xs.Max(), ys.Max() }.Select(v => Math.Round(v, 2)));
            Assert.Equal("2", xml.Root.Attribute("numberReturned").Value);
        }

        [Fact]
        public async Task GetFeatureKeepsAPassportWithoutGraphicElement()
        {
            // Passport 7 has no graphic element at all, yet it is still returned and counted.
            _map.Rest["/shared_data/wfs/graphic_elements"] = "[" + Road + @", {""id"": 7, ""typ"": ""ROADS"", ""details"": ""[]""}]";

            var xml = await Get("REQUEST=GetFeature&TYPENAMES=ms:ROADS&STARTINDEX=0&COUNT=10");

            Assert.Equal("2", xml.Root.Attribute("numberReturned").Value);
        }

        [Theory]
        [InlineData("SRSNAME=EPSG:4326&FILTER=<fes:Filter xmlns:fes=\"http://www.opengis.net/fes/2.0\" xmlns:gml=\"http://www.opengis.net/gml/3.2\"><fes:BBOX><gml:Envelope><gml:lowerCorner>50 19</gml:lowerCorner><gml:upperCorner>51 20</gml:upperCorner></gml:Envelope></fes:BBOX></fes:Filter>",
            "&bbox=19, 50, 20, 51")]
        [InlineData("STARTINDEX=10&COUNT=5", "&STARTINDEX=10&COUNT=5")]
        public async Task GetFeatureByFilterOrPagingAsksForTheArea(string query, string restQuery)
        {
            // In the first case a FES BBOX in EPSG:4326 gives latitude first ("50 19", "51 20"),
            // and the upstream call gets it longitude first as "19, 50, 20, 51". In the second
            // case paging is passed on unchanged. TYPENAMES without the ms: prefix is also
            // accepted.
            _map.Rest["/shared_data/wfs/graphic_elements"] = "[" + Road + "]";

            var xml = await Get("REQUEST=GetFeature&TYPENAMES=ROADS&" + query);

            Assert.Equal("/shared_data/wfs/graphic_elements?layers=ROADS" + restQuery, _map.Received.Single().Url);
            Assert.Single(xml.Descendants(Wfs + "member"));
        }

        [Fact]
        public async Task GetFeatureHitsGivesTheCount()
        {
            // RESULTTYPE=hits is answered from the count endpoint alone: numberMatched carries its
            // number and no members are listed.
            _map.Rest["/shared_data/wfs/graphic_elements/count"] = "42";

            var xml = await Get("REQUEST=GetFeature&TYPENAMES=ms:ROADS&RESULTTYPE=hits");

            Assert.Equal("42", xml.Root.Attribute("numberMatched").Value);
            Assert.Empty(xml.Descendants(Wfs + "member"));
        }

        [Fact]
        public async Task DescribeFeatureTypeGivesTheSchemaOfTheType()
        {
            _map.Rest["/shared_data/passport_types"] = WmsTests.PassportTypes;
            // Detail names are tied to passport type ids. Id 1 is ROADS in PassportTypes, so
            // "Głębokość" (id 2, WELLS) is left out of the ROADS schema.
            _map.Rest["/shared_data/wfs/graphic_elements/describe"] = @"[{""id"": 1, ""nazwa"": ""Rok budowy""}, {""id"": 1, ""nazwa"": ""Szerokość & pas""}, {""id"": 2, ""nazwa"": ""Głębokość""}]";

            var xml = await Get("REQUEST=DescribeFeatureType&TYPENAMES=ms:ROADS");

            // Last() is used because the passport types are fetched in the same request.
            Assert.Equal("/shared_data/wfs/graphic_elements/describe?layers=ROADS", _map.Received.Last().Url);
            Assert.Equal("ms:ROADSType", xml.Root.Element(Xs + "element").Attribute("type").Value);
            // The fixed geometry and three passport fields come before the detail fields. Detail
            // names lose their diacritics, and " & " becomes two underscores, so they are valid
            // element names.
            Assert.Equal(new[] { "msGeometry", "Typ_paszportu", "Numer_paszportu", "Nazwa_paszportu", "Rok_budowy", "Szerokosc__pas" },
                xml.Root.Element(Xs + "complexType").Descendants(Xs + "element").Select(e => e.Attribute("name").Value));
            // The unaltered detail names are kept in xs:documentation.
            Assert.Equal(new[] { "Rok budowy", "Szerokość & pas" }, xml.Root.Element(Xs + "complexType").Descendants(Xs + "documentation").Select(d => d.Value));
        }

        [Theory]
        [InlineData("wfs?REQUEST=Transaction", 400)]
        [InlineData("wfs?REQUEST=GetFeature&TYPENAMES=ROADS&SRSNAME=epsg:9999&BBOX=1,2,3,4", 400)]
        [InlineData("wfs?REQUEST=GetFeature&TYPENAMES=ROADS&BBOX=1,2,3", 400)]
        [InlineData("wfs?REQUEST=GetFeature&BBOX=1,2,3,4", 400)]
        [InlineData("wfs?REQUEST=GetFeature&TYPENAMES=ROADS&FILTER=<fes:Filter", 400)]
        [InlineData("wfs_json/paszporty/ROADS?srsname=EPSG:4326&bbox=1,2,3,4", 501)]
        [InlineData("wfs_json/paszporty/ROADS/11?srsname=EPSG:2180", 501)]
        [InlineData("wfs_json/paszporty/ROADS?srsname=EPSG:3857&bbox=1,2,3", 400)]
        [InlineData("wfs_picture?bbox=1,2,3", 400)]
        public async Task ControllersRefuseBadParameters(string url, int status)
        {
            // Transaction, an unknown SRS, a three-number bbox, a missing TYPENAMES and unparsable
            // FILTER XML give 400. The wfs_json routes give 501 for well-formed input but 400 for
            // a bad bbox.
            var response = await _map.Client.GetAsync(url);

            Assert.Equal(status, (int)response.StatusCode);
            // An empty Received shows that validation happens before any upstream call.
            Assert.Empty(_map.Received);
        }
    }
}
