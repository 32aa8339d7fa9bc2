/*
 * Tests the map server's WMS side: GetCapabilities, GetMap rendered to PNG, the underlay endpoint,
 * Swagger, and the refusal messages. As in WfsTests, each test puts canned JSON into the shared
 * fixture's Rest table and then checks single pixels of the decoded image. Each expected colour
 * therefore depends on where its coordinate falls in a 100×100 picture of the requested bbox. The
 * constructor clears Rest but not Received, so calls from earlier tests remain, and assertions on
 * Received use Contains instead of Single.
 */
using System.Xml.Linq;
using SkiaSharp;
using Xunit;

namespace CylaVia_MAP.Tests
{
    [Collection("map")]
    public class WmsTests
    {
        private readonly MapServer _map;

        public WmsTests(MapServer map)
        {
            _map = map;
            _map.Rest.Clear();
        }

        /// <summary>
        /// Also used by WfsTests. nazwa is the layer name, opis_lm the plural title, and bbox is in
        /// degrees with top above bottom.
        /// </summary>
        public const string PassportTypes = @"[
            {""passport_type"": {""id"": 1, ""nazwa"": ""ROADS"", ""opis_lp"": ""Droga"", ""opis_lm"": ""Drogi & ulice""}, ""typ_geometrii"": 0, ""bbox"": {""left"": 19, ""top"": 51, ""right"": 20, ""bottom"": 50}},
            {""passport_type"": {""id"": 2, ""nazwa"": ""WELLS"", ""opis_lp"": ""Studnia"", ""opis_lm"": ""Studnie""}, ""typ_geometrii"": 0, ""bbox"": {""left"": 18, ""top"": 52, ""right"": 19, ""bottom"": 51}}]";

        [Fact]
        public async Task GetCapabilitiesListsOneLayerPerPassportType()
        {
            _map.Rest["/shared_data/passport_types"] = PassportTypes;

            var response = await _map.Client.GetAsync("wms?REQUEST=GetCapabilities");

            Assert.Equal(200, (int)response.StatusCode);
            var xml = XDocument.Parse(await response.Content.ReadAsStringAsync());
            XNamespace wms = "http://www.opengis.net/wms";
            var names = xml.Descendants(wms + "Layer").Elements(wms + "Name").Select(n => n.Value);
            Assert.Equal(new[] { "ROADS", "WELLS" }, names);
            // The title containing an ampersand must survive XML escaping.
            Assert.Contains("Drogi & ulice", xml.Descendants(wms + "Layer").Elements(wms + "Title").Select(t => t.Value));
        }

        /// <summary>The paint template of every GetMap test: the server loads it once, at its first map.</summary>
        private const string PaintTemplate = @"{""parametry_szablonu"": [
            {""typ_paszportu"": ""ROADS"", ""nr_warstwy"": 1, ""symbol_graficzny"": ""poligon"", ""kolor"": ""0000FF"", ""kolor_wypelnienia"": ""00FF00""},
            {""typ_paszportu"": ""WELLS"", ""symbol_graficzny"": ""polilinia"", ""kolor"": ""FF0000"", ""skala_od"": 1000},
            {""typ_paszportu"": ""WELLS"", ""symbol_graficzny"": ""polilinia"", ""kolor"": ""0000FF"", ""skala_od"": 1000000}]}";

        /// <summary>
        /// The status is asserted before decoding, so a refused request fails here instead of in a
        /// pixel check.
        /// </summary>
        private async Task<SKBitmap> GetPng(string url)
        {
            var response = await _map.Client.GetAsync(url);
            Assert.Equal(200, (int)response.StatusCode);
            return SKBitmap.Decode(await response.Content.ReadAsByteArrayAsync());
        }

        [Fact]
        public async Task GetMapDrawsTheLayersElementsInTheirColours()
        {
            // A red line of its own colour, a closed polyline whose colour and fill come from the paint template,
            // and a passport without a graphic element.
            _map.Rest["/shared_data/wms/graphic_elements"] = @"[
                {""id"": 1, ""typ"": ""ROADS"", ""nr"": ""1"", ""has_child"": false, ""graphic_line"": {""id"": 10, ""nr_warstwy"": 1,
                    ""atrybuty_graficzne"": {""kolor"": ""FF0000"", ""styl_linii"": 0, ""grubosc_linii"": 3}, ""wspolrzedne"": [{""x"": 19.1, ""y"": 50.5}, {""x"": 19.9, ""y"": 50.5}]}},
                {""id"": 2, ""typ"": ""ROADS"", ""nr"": ""2"", ""has_child"": false, ""graphic_polyline"": {""id"": 11, ""nr_warstwy"": 1, ""zamkniecie"": true,
                    ""atrybuty_graficzne"": {""styl_linii"": 0, ""grubosc_linii"": 1}, ""wspolrzedne"": [{""x"": 19.1, ""y"": 50.9}, {""x"": 19.3, ""y"": 50.9}, {""x"": 19.3, ""y"": 50.7}, {""x"": 19.1, ""y"": 50.7}]}},
                {""id"": 3, ""typ"": ""ROADS"", ""nr"": ""3"", ""has_child"": false, ""graphic_vector_symbol"": {""id"": 12, ""nr_warstwy"": 1, ""id_symbolu_wektorowego"": 5, ""skala_symbolu"": 1.0,
                    ""atrybuty_graficzne"": {""obrot"": 0}, ""wspolrzedne"": [{""x"": 19.5, ""y"": 50.2}]}},
                {""id"": 4, ""typ"": ""ROADS"", ""nr"": ""4"", ""has_child"": false}]";
            // The vector symbol: a horizontal blue line 40 km long, in metres around its point.
            _map.Rest["/shared_data/vector_symbols"] = @"[{""id"": 5, ""name"": ""kreska"", ""graphic_polyline"": [{""id"": -1, ""nr_warstwy"": -1, ""zamkniecie"": false,
                ""atrybuty_graficzne"": {""kolor"": ""0000FF"", ""styl_linii"": 0, ""grubosc_linii"": 3}, ""wspolrzedne"": [{""x"": -20000, ""y"": 0}, {""x"": 20000, ""y"": 0}]}]}]";
            // ROADS' template row provides the fill colour for the closed polyline, which has none
            // of its own.
            _map.Rest["/shared_data/paint_template"] = PaintTemplate;

            // WMS 1.3.0: an EPSG:4326 BBOX comes in its axis order, latitude first.
            var png = await GetPng("wms?REQUEST=GetMap&LAYERS=ROADS&WIDTH=100&HEIGHT=100&CRS=EPSG:4326&BBOX=50,19,51,20");

            // With 19..20 E and 50..51 N over 100 pixels, x is (lon − 19) × 100 and y is (51 −
            // lat) × 100. The red line at 50.5 N from 19.1 to 19.9 therefore runs along y = 50
            // from x = 10 to 90.
            Assert.Equal(SKColors.Red, png.GetPixel(50, 50));
            // The closed polyline spans 19.1–19.3 E and 50.7–50.9 N, which is pixels 10–30 on both
            // axes. It is filled Lime from the template's 00FF00.
            Assert.Equal(SKColors.Lime, png.GetPixel(20, 20));
            // The symbol sits at 19.5 E, 50.2 N, which is pixel (50, 80). At that latitude ±20 km
            // is about ±0.28° of longitude, so the blue line spans roughly x = 22 to 78 and covers
            // x = 35.
            Assert.Equal(SKColors.Blue, png.GetPixel(35, 80));
            // No element covers (50, 65), so that pixel stays fully transparent. The fourth
            // passport has no graphic element and draws nothing.
            Assert.Equal(0, png.GetPixel(50, 65).Alpha);
            // The latitude-first WMS box 50,19,51,20 is passed upstream as left, top, right,
            // bottom in longitude/latitude.
            Assert.Contains(_map.Received, r => r.Url.StartsWith("/shared_data/wms/graphic_elements?layers=ROADS&bbox=19, 51, 20, 50"));
        }

        [Fact]
        public async Task GetMapReadsVectorSymbolsWithListsWrittenAsNull()
        {
            // VectorSymbolService reads the symbols once, on the first map that needs them: a server of its own
            using var map = new MapServer();
            // The using declaration disposes this private server at the end of the test. Rest,
            // Received and cached state of the shared fixture stay untouched.
            map.Rest["/shared_data/wms/graphic_elements"] = @"[{""id"": 3, ""typ"": ""ROADS"", ""nr"": ""3"", ""has_child"": false, ""graphic_vector_symbol"": {""id"": 12, ""nr_warstwy"": 1,
                ""id_symbolu_wektorowego"": 5, ""skala_symbolu"": 1.0, ""atrybuty_graficzne"": {""obrot"": 0}, ""wspolrzedne"": [{""x"": 19.5, ""y"": 50.2}]}}]";
            // the blue line of GetMapDrawsTheLayersElementsInTheirColours, the other lists written as null
            map.Rest["/shared_data/vector_symbols"] = @"[{""id"": 5, ""name"": ""kreska"", ""graphic_symbol"": null, ""graphic_polyline"": [{""id"": -1, ""nr_warstwy"": -1, ""zamkniecie"": false,
                ""atrybuty_graficzne"": {""kolor"": ""0000FF"", ""styl_linii"": 0, ""grubosc_linii"": 3}, ""wspolrzedne"": [{""x"": -20000, ""y"": 0}, {""x"": 20000, ""y"": 0}]}], ""graphic_text"": null}]";

            // The request goes through map.Client, not _map.Client, so it reaches the fresh
            // server.
            var response = await map.Client.GetAsync("wms?REQUEST=GetMap&LAYERS=ROADS&WIDTH=100&HEIGHT=100&CRS=EPSG:4326&BBOX=50,19,51,20");

            Assert.Equal(200, (int)response.StatusCode);
            // The same pixel as in the shared-fixture test is blue, so the null lists are
            // tolerated and the polyline is still drawn.
            Assert.Equal(SKColors.Blue, SKBitmap.Decode(await response.Content.ReadAsByteArrayAsync()).GetPixel(35, 80));
        }

        [Fact]
        public async Task GetMapOfAStripAlongTheEquatorAnswers()
        {
            // An empty reply leaves only the degenerate box to handle. The request carries a
            // 10-second token, so a map that does not finish in time is cancelled and fails the
            // test instead of hanging it.
            _map.Rest["/shared_data/wms/graphic_elements"] = "[]";

            // both corners on the equator
            var response = await _map.Client.GetAsync("wms?REQUEST=GetMap&LAYERS=ROADS&WIDTH=100&HEIGHT=100&CRS=EPSG:4326&BBOX=0,19,0,20",
                new CancellationTokenSource(TimeSpan.FromSeconds(10)).Token);

            Assert.Equal(200, (int)response.StatusCode);
        }

        [Fact]
        public async Task GetMapTakesTheTemplateRowWithTheClosestLowerScale()
        {
            // A line without a colour of its own; the map's scale, about 1:3 500 000, is above both rows of WELLS.
            _map.Rest["/shared_data/wms/graphic_elements"] = @"[{""id"": 1, ""typ"": ""WELLS"", ""nr"": ""1"", ""has_child"": false, ""graphic_line"": {""id"": 10,
                ""atrybuty_graficzne"": {""styl_linii"": 0, ""grubosc_linii"": 3}, ""wspolrzedne"": [{""x"": 19.1, ""y"": 50.5}, {""x"": 19.9, ""y"": 50.5}]}}]";
            // WELLS has rows from 1000 (red) and 1000000 (blue). At a scale of about 3 500 000
            // both apply, and the closer lower one, 1000000, wins.
            _map.Rest["/shared_data/paint_template"] = PaintTemplate;

            var png = await GetPng("wms?REQUEST=GetMap&LAYERS=WELLS&WIDTH=100&HEIGHT=100&CRS=EPSG:4326&BBOX=50,19,51,20");

            // The line at 50.5 N crosses the centre pixel, as in the first GetMap test.
            Assert.Equal(SKColors.Blue, png.GetPixel(50, 50));
        }

        [Fact]
        public async Task UnderlayDrawsTheSchemaElementsOfTheLayers()
        {
            // wkt in the underlay's units (degrees * 5000000): a red line at 50.5 N and a polygon with the default colour.
            _map.Rest["/podklady/7/10"] = @"[
                {""id"": 1, ""typ_elementu"": ""polilinia"", ""wkt"": ""LINESTRING (95500000 252500000, 99500000 252500000)"", ""cechy"": {""cecha"": [{""nazwa"": ""kolor"", ""wartosc"": ""FF0000""}]}},
                {""id"": 2, ""typ_elementu"": ""poligon"", ""wkt"": ""POLYGON ((95500000 254500000, 96500000 254500000, 96500000 253500000, 95500000 254500000))"", ""cechy"": {""cecha"": []}}]";

            // EPSG:3857 bbox of 19..20 E, 50..51 N
            var png = await GetPng("wms/underlay/7?layers=3,4&width=100&height=100&level=10&bbox=2115070.33,6446275.84,2226389.82,6621293.72");

            // 95500000 / 5000000 = 19.1, 99500000 gives 19.9 and 252500000 gives 50.5. In the
            // Mercator box 50.5 N lands about halfway down, so the red line crosses (50, 50).
            Assert.Equal(SKColors.Red, png.GetPixel(50, 50));
            // The polygon's top edge is at 254500000, which is 50.9 N and near y = 10, from x = 10
            // to 30. With no kolor feature it is drawn in the default black.
            Assert.Equal(SKColors.Black, png.GetPixel(15, 10));
            // Around 50.2 N (pixel row 80) there is no element, so that pixel is transparent.
            Assert.Equal(0, png.GetPixel(50, 80).Alpha);
            // The underlay source gets the bbox in degrees as left, bottom, right, top without
            // spaces. This differs from the left, top, right, bottom form sent to the WMS graphic
            // elements endpoint.
            Assert.Contains(_map.Received, r => r.Url == "/podklady/7/10?layers=3,4&bbox=19,50,20,51");
        }

        [Fact]
        public async Task SwaggerServesItsUiAndTheApiDescription()
        {
            // The UI page must load, and the generated description must list the /wms route.
            Assert.Equal(200, (int)(await _map.Client.GetAsync("swagger/index.html")).StatusCode);
            var json = await _map.Client.GetAsync("swagger/v1/swagger.json");

            Assert.Equal(200, (int)json.StatusCode);
            Assert.Contains("\"/wms\"", await json.Content.ReadAsStringAsync());
        }

        [Theory]
        [InlineData("wms?REQUEST=GetStyles", "Niepoprawna wartość parametru REQUEST")]
        [InlineData("wms?REQUEST=GetMap&WIDTH=100&HEIGHT=100&CRS=EPSG:4326&BBOX=19,50,20,51", "Brak parametru LAYERS")]
        [InlineData("wms?REQUEST=GetMap&LAYERS=ROADS&WIDTH=5001&HEIGHT=100&CRS=EPSG:4326&BBOX=19,50,20,51", "Niepoprawny rozmiar obrazka")]
        [InlineData("wms?REQUEST=GetMap&LAYERS=ROADS&WIDTH=100&HEIGHT=100&CRS=EPSG:4258&BBOX=19,50,20,51", "Niepoprawna wartość parametru CRS")]
        [InlineData("wms?REQUEST=GetMap&LAYERS=ROADS&WIDTH=100&HEIGHT=100&CRS=EPSG:3857&BBOX=19,50,x,51", "Niepoprawny obszar bbox")]
        [InlineData("wms/underlay/7?layers=1,x&width=100&height=100&level=10&bbox=0,0,1,1", "Niepoprawne numery warstw")]
        [InlineData("wms/underlay/7?layers=1&width=100&height=0&level=10&bbox=0,0,1,1", "Niepoprawny rozmiar obrazka")]
        [InlineData("wms/underlay/7?layers=1&width=100&height=100&level=0&bbox=0,0,1,1", "Niepoprawny zoomLevel")]
        [InlineData("wms/underlay/7?layers=1&width=100&height=100&level=10&bbox=0,0,1", "Niepoprawny obszar bbox")]
        public async Task MapRequestsWithBadParametersAreRefused(string url, string message)
        {
            // Every case answers 400 with a Polish message at the start of the body. The cases
            // are: an unsupported REQUEST, missing LAYERS, width 5001, CRS EPSG:4258, a
            // non-numeric or three-number bbox, a non-numeric layer number, height 0, and level 0.
            var response = await _map.Client.GetAsync(url);

            Assert.Equal(400, (int)response.StatusCode);
            Assert.StartsWith(message, await response.Content.ReadAsStringAsync());
        }
    }
}
