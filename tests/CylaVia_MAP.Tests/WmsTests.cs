using System.Xml.Linq;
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

        public const string PassportTypes = @"[
            {""passport_type"": {""id"": 1, ""nazwa"": ""ROADS"", ""opis_lp"": ""Droga"", ""opis_lm"": ""Drogi""}, ""typ_geometrii"": 0, ""bbox"": {""left"": 19, ""top"": 51, ""right"": 20, ""bottom"": 50}},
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
        }
    }
}
