/*
 * Checks the map service's GeoJSON endpoints against a fake REST back end held by the shared
 * MapServer. Each test primes _map.Rest with a JSON answer for a back-end path and calls wfs_json
 * or wfs_picture through _map.Client. It then checks the returned feature and the single request
 * recorded in _map.Received. The constructor clears both, so each test sees only its own traffic.
 * Tests in one xUnit collection do not run in parallel, which keeps that shared state from being
 * mixed.
 */
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CylaVia_MAP.Tests
{
    [Collection("map")]
    public class GeoJsonTests
    {
        // 19..20 E, 50..51 N in EPSG:3857
        private const string Bbox = "bbox=2115070.33,6446275.84,2226389.82,6621293.72";
        private readonly MapServer _map;

        public GeoJsonTests(MapServer map)
        {
            _map = map;
            _map.Rest.Clear();
            _map.Received.Clear();
        }

        /// <summary>The url that reached the REST listener, its decimals rounded.</summary>
        private string RestUrl() => Regex.Replace(_map.Received.Single().Url, @"\d+\.\d+",
            m => Math.Round(double.Parse(m.Value, CultureInfo.InvariantCulture), 4).ToString(CultureInfo.InvariantCulture));

        /// <summary>
        /// Fails with the response body as its message when the status is not a success, and
        /// demands exactly one feature, so an empty or larger collection fails too.
        /// </summary>
        private static async Task<JToken> Feature(HttpResponseMessage response)
        {
            string body = await response.Content.ReadAsStringAsync();
            Assert.True(response.IsSuccessStatusCode, body);
            return JObject.Parse(body)["features"].Single();
        }

        /// <summary>The road of WfsTests as a GeoJSON feature: polyline 11 of passport 5, in EPSG:3857.</summary>
        private static void AssertRoad(JToken feature)
        {
            Assert.Equal(11, (int)feature["id"]);
            Assert.Equal("LineString", (string)feature["geometry"]["type"]);
            // Coordinates are rounded to two decimals, so differences under half a centimetre of
            // EPSG:3857 metres do not fail the test.
            Assert.Equal(new[] { 2170730.07, 6533321.57, 2181862.02, 6550841.04 },
                feature["geometry"]["coordinates"].SelectMany(p => p.Values<double>()).Select(v => Math.Round(v, 2)));
            var properties = feature["properties"];
            Assert.Equal(new object[] { 5, "ROADS", "D-1", 3, 2, "polilinia", "FF0000" },
                new object[] { (int)properties["id_paszportu"], (string)properties["typ_paszportu"], (string)properties["nr"], (int)properties["layer_nr"],
                    (int)properties["id_typu_elementu"], (string)properties["typ_elementu"], (string)properties["atrybuty_graficzne"]["kolor"] });
        }

        [Fact]
        public async Task GetByBboxGivesTheFeaturesOfTheArea()
        {
            _map.Rest["/elementy_graficzne/ROADS"] = "[" + WfsTests.Road + "]";

            AssertRoad(await Feature(await _map.Client.GetAsync($"wfs_json/paszporty/ROADS?srsname=EPSG:3857&{Bbox}&viewId=7&subtype=DK")));

            // The bbox reaches the back end in degrees, rounded by RestUrl to four decimals;
            // srsname is not forwarded, while viewId and subtype are.
            Assert.Equal("/elementy_graficzne/ROADS?bbox=19,50,20,51&viewId=7&subtype=DK", RestUrl());
        }

        [Fact]
        public async Task GetByIdGivesTheElement()
        {
            _map.Rest["/elementy_graficzne/ROADS/11"] = "[" + WfsTests.Road + "]";

            AssertRoad(await Feature(await _map.Client.GetAsync("wfs_json/paszporty/ROADS/11?srsname=EPSG:3857&viewId=7")));

            // Compared directly, without RestUrl, since this url has no decimals to round.
            Assert.Equal("/elementy_graficzne/ROADS/11?viewId=7", _map.Received.Single().Url);
        }

        [Fact]
        public async Task GetByIdKeepsTheElementWhenTheOtherGraphicFieldsComeAsNull()
        {
            // the road as a serializer that writes null values gives it
            _map.Rest["/elementy_graficzne/ROADS/11"] = "[" + WfsTests.Road[..^1] + @", ""graphic_ellipse"": null, ""graphic_line"": null, ""graphic_point"": null}]";

            AssertRoad(await Feature(await _map.Client.GetAsync("wfs_json/paszporty/ROADS/11?srsname=EPSG:3857")));
        }

        [Fact]
        public async Task PostSendsTheGeometryAndGivesTheNewElement()
        {
            _map.Rest["/elementy_graficzne/ROADS"] = WfsTests.Road;
            string geometry = @"{""type"":2,""coordinates"":[{""x"":19.5,""y"":50.5},{""x"":19.6,""y"":50.6}]}";

            AssertRoad(await Feature(await _map.Client.PostAsync("wfs_json/paszporty/ROADS?viewId=7", new StringContent(geometry, Encoding.UTF8, "application/json"))));

            // The body reaches the back end unchanged, with the same path and query string.
            Assert.Equal(("POST", "/elementy_graficzne/ROADS?viewId=7", geometry), _map.Received.Single());
        }

        [Fact]
        public async Task PutSendsThePointsAndGivesTheMovedElement()
        {
            _map.Rest["/elementy_graficzne/ROADS/11"] = WfsTests.Road;
            string points = @"[{""x"":19.5,""y"":50.5},{""x"":19.6,""y"":50.6}]";

            AssertRoad(await Feature(await _map.Client.PutAsync("wfs_json/paszporty/ROADS/11?viewId=7", new StringContent(points, Encoding.UTF8, "application/json"))));

            Assert.Equal(("PUT", "/elementy_graficzne/ROADS/11?viewId=7", points), _map.Received.Single());
        }

        [Fact]
        public async Task PictureGroupsArePointsWithTheirPhotos()
        {
            _map.Rest["/picture"] = @"[{""id"": 4, ""name"": ""Most"", ""center"": {""x"": 19.5, ""y"": 50.5},
                ""pictures"": [{""id"": 7, ""name"": ""most.jpg"", ""date"": ""2024-05-01 12:00"", ""position"": {""x"": 19.5, ""y"": 50.5}}]}]";

            var feature = await Feature(await _map.Client.GetAsync("wfs_picture?" + Bbox));

            Assert.Equal("/picture?bbox=19,50,20,51", RestUrl());
            // The group's centre, 19.5 and 50.5, comes back projected to EPSG:3857.
            Assert.Equal(new[] { 2170730.07, 6533321.57 }, feature["geometry"]["coordinates"].Values<double>().Select(v => Math.Round(v, 2)));
            // The feature's name is not taken from the group's own name, Most.
            Assert.Equal("Grupa zdjęć (1)", (string)feature["properties"]["name"]);
            Assert.Equal("most.jpg", (string)feature["properties"]["photos"].Single()["name"]);
        }
    }
}
