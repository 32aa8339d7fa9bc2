/*
 * Tests login, token exchange, stored queries, views and the shared_data endpoints against the
 * RestServer. Some tests go through its HTTP client with Basic credentials from AddUser, others
 * through services resolved from its DI container. Rows are inserted through the same IDBService,
 * so services and endpoints read exactly what the test wrote. xUnit runs the tests of the "rest"
 * collection one after another, and the tests that rename a table or add a default config undo
 * that in a finally block. The vector symbol test starts a server of its own.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Security.Claims;
using ElbeZa.Entities;
using ElbeZa.Helpers;
using ElbeZa.Repositories;
using ElbeZa.Services;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ElbeZa.Tests
{
    [Collection("rest")]
    public class SharedDataTests
    {
        private readonly RestServer _server;
        private readonly IDBService _db;

        public SharedDataTests(RestServer server)
        {
            _server = server;
            _db = server.Services.GetRequiredService<IDBService>();
        }

        /// <summary>
        /// Sends a GET with the given Authorization header and returns the status and the body as a
        /// string, whatever the status. It is static so the vector test can point it at its own
        /// server.
        /// </summary>
        private static async Task<(HttpStatusCode Status, string Body)> Get(RestServer server, string url, AuthenticationHeaderValue auth)
        {
            var response = await server.Client.SendAsync(new HttpRequestMessage(HttpMethod.Get, url) { Headers = { Authorization = auth } });
            return (response.StatusCode, await response.Content.ReadAsStringAsync());
        }

        /// <summary>
        /// Binds each named tuple as an input parameter. With no tuples the SQL runs as written.
        /// </summary>
        private void Insert(string sql, params (string Name, object Value)[] values)
        {
            var parameters = new DBParameters();
            foreach (var (name, value) in values) parameters.AddIn(name, value);
            _db.ExecuteNonQuery(sql, parameters);
        }

        [Fact]
        public async Task LoginLetsAKnownUserInAndRefusesAWrongPassword()
        {
            var auth = _server.AddUser("jan", "Tajne.12");
            // The right password reaches a protected endpoint with 200. The same user with the
            // last character changed gets 401.
            Assert.Equal(HttpStatusCode.OK, (await Get(_server, "shared_data/passport_types", auth)).Status);
            Assert.Equal(HttpStatusCode.Unauthorized, (await Get(_server, "shared_data/passport_types", RestServer.Basic("jan", "Tajne.13"))).Status);
        }

        [Fact]
        public void ARefreshTokenIsExchangedOnlyWithTheAccessTokenOfItsOwnSession()
        {
            var authService = _server.Services.GetRequiredService<IAuthService>();
            var host = new HostInfo { Ip = "127.0.0.1", Name = "localhost" };
            UserToken Login(int userId, string name) => authService.CreateUserToken(new Claim(ClaimTypes.NameIdentifier, userId.ToString()),
                new Claim(ClaimTypes.Name, name), new Claim("licence_id", "1"), host.Ip, host.Name, null);
            // Two sessions from one host, for users 31 and 32, both with licence id 1.
            UserToken anna = Login(31, "anna"), piotr = Login(32, "piotr");

            // Pairing anna's access token with piotr's refresh token yields null instead of a
            // token.
            Assert.Null(authService.ExchangeRefreshToken(new ExchangeRefreshToken { AccessToken = anna.AccessToken, RefreshToken = piotr.RefreshToken }, host));
            var renewed = authService.ExchangeRefreshToken(new ExchangeRefreshToken { AccessToken = anna.AccessToken, RefreshToken = anna.RefreshToken }, host);
            // The renewed token keeps the user id and the session id of the login it came from.
            Assert.Equal((31, anna.AdmSessionId), (renewed.UserId, renewed.AdmSessionId));
        }

        [Fact]
        public void AQueryWithoutDeclaredInParametersRunsWithTheGivenOnesLeftOut()
        {
            // The stored REST config declares the query USTAWIENIE with only an output column,
            // NAZWA, and no input parameters.
            Insert("insert into FAST_XML (CONFIG_TYPE, CONFIG_BODY) values ('REST', :BODY)", ("BODY",
                "<ConfigInfo><querys><query><name>USTAWIENIE</name><parameters_out><parameter><name>NAZWA</name></parameter></parameters_out></query></querys></ConfigInfo>"));
            Insert("insert into USTAWIENIE (ID_UZYTKOWNIK, NAZWA) values (16, 'pierwsze')");
            Insert("insert into USTAWIENIE (ID_UZYTKOWNIK, NAZWA) values (16, 'drugie')");
            var queryService = (IQueryService)ActivatorUtilities.CreateInstance<QueryService>(_server.Services);

            // The NAZWA filter names no declared input, so it is left out and both rows of user 16
            // come back.
            var result = queryService.GetQueryResult("USTAWIENIE", "(NAZWA:drugie)", null, null, null, null);

            // Row order is not fixed, so the names are sorted before comparing.
            Assert.Equal(new[] { "drugie", "pierwsze" }, result.DBRecords.Select(record => record.GetString("NAZWA")).Order());
        }

        [Fact]
        public void VisibilitiesSkipARowWhosePassportTypeIsGone()
        {
            Insert("insert into FAST_PASSPORT_TYPE (ID, NAME) values (1801, 'B18_DROGI')");
            Insert("insert into FAST_WEB_OPTIONS (ID_ADM_UZYTKOWNIK, ID_PASSPORT_TYPE, B_WIDOCZNY, B_ETYKIETA) values (18, 1801, 1, 0)");
            // Option row 1899 points at no passport type, so only the 1801 row is expected.
            Insert("insert into FAST_WEB_OPTIONS (ID_ADM_UZYTKOWNIK, ID_PASSPORT_TYPE, B_WIDOCZNY, B_ETYKIETA) values (18, 1899, 1, 0)");

            var visibility = Assert.Single(_server.Services.GetRequiredService<IViewService>().GetPassportTypeVisibilities(18));

            // B_WIDOCZNY 1 comes back as Visible true.
            Assert.Equal(("B18_DROGI", true), (visibility.PassportTypeName, visibility.Visible));
        }

        [Fact]
        public void ViewsOfAnotherSchemaAreReadForItAfterTheFirstSchemaIsCached()
        {
            Insert("insert into FAST_SCHEMA_VIEW (ID, ID_SCHEMA, NAME) values (2001, 201, 'Centrum')");
            Insert("insert into FAST_SCHEMA_VIEW (ID, ID_SCHEMA, NAME) values (2002, 202, 'Port')");
            var viewService = _server.Services.GetRequiredService<IViewService>();

            // The first call, for schema 201, fills the cache. The second call must still read
            // schema 202's own views.
            Assert.Equal("Centrum", Assert.Single(viewService.GetViews(201, 20).ViewList).Name);
            Assert.Equal("Port", Assert.Single(viewService.GetViews(202, 20).ViewList).Name);
        }

        [Fact]
        public async Task GraphicElementsCountAndDescribeAreRefusedWithoutALicence()
        {
            var auth = _server.AddUser("gis", "gis");
            // The WMS request, the WFS count and the WFS describe each answer 403, with the
            // licence message as the plain body.
            foreach (var url in new[] { "shared_data/wms/graphic_elements?layers=A&bbox=14,49,24,55", "shared_data/wfs/graphic_elements/count?layers=A", "shared_data/wfs/graphic_elements/describe?layers=A" })
            {
                var (status, body) = await Get(_server, url, auth);
                Assert.Equal(HttpStatusCode.Forbidden, status);
                Assert.StartsWith("Brak licencji na usługę: w", body);
            }
        }

        [Fact]
        public async Task AnUnexpectedFailureAnswers500WithItsMessageAlone()
        {
            var auth = _server.AddUser("awaria", "awaria");
            // Renaming the table makes the passport-type query fail inside the server.
            _db.ExecuteNonQuery("alter table FAST_GRAPHIC_ELEMENT rename to FAST_GRAPHIC_ELEMENT_X");
            try
            {
                var (status, body) = await Get(_server, "shared_data/passport_types", auth);
                Assert.Equal(HttpStatusCode.InternalServerError, status);
                Assert.StartsWith("ORA-00942: table or view does not exist", body);
                // The body holds the message alone, with no stack-trace frames, which would
                // contain " at ".
                Assert.DoesNotContain(" at ", body);
            }
            finally { _db.ExecuteNonQuery("alter table FAST_GRAPHIC_ELEMENT_X rename to FAST_GRAPHIC_ELEMENT"); }
        }

        [Fact]
        public async Task PaintTemplateIsNullWithoutADefaultConfigAndNeedsTheStoredQueryWithOne()
        {
            var auth = _server.AddUser("malarz", "farba");
            // With no FAST_DEFAULT_CONFIG row, the endpoint answers 200 with a JSON null body.
            Assert.Equal((HttpStatusCode.OK, "null"), await Get(_server, "shared_data/paint_template", auth));
            Insert("insert into FAST_DEFAULT_CONFIG (NAME) values (:NAME)", ("NAME", "domyślny"));
            try
            {
                var (status, body) = await Get(_server, "shared_data/paint_template", auth);
                Assert.Equal(HttpStatusCode.InternalServerError, status);
                // Once a default config exists, the endpoint needs a stored query named
                // PaintTemplate. This database has none, so it answers 500 with that message.
                Assert.StartsWith("Brak definicji zapytania: PaintTemplate", body);
            }
            finally { _db.ExecuteNonQuery("delete from FAST_DEFAULT_CONFIG"); }
        }

        [Fact]
        public async Task VectorSymbolsAreReadFromTheDatabase()
        {
            // VectorSymbolService reads the symbols once, when it is first made: a server of its own
            using var server = new RestServer();
            // The rows go into this server's database before its first request, so they are in
            // place when the service is first made.
            var db = server.Services.GetRequiredService<IDBService>();
            db.ExecuteNonQuery("insert into FAST_VECTOR_DEF (ID, NAME) values (7, 'strzałka')");
            db.ExecuteNonQuery("insert into FAST_SCHEMA_VECTOR (ID, ID_FAST_VECTOR_DEF, CLASS_ID, COLOR, LINESTYLE, LINEWIDTH) values (3, 7, 5, 255, 0, 2)");
            db.ExecuteNonQuery("insert into FAST_SCHEMA_VECTOR_WKT (ID_VECTOR, GEOM_WKT) values (3, '2002;;;0,0,10,5')");

            var (status, body) = await Get(server, "shared_data/vector_symbols", server.AddUser("jan", "x"));
            Assert.Equal(HttpStatusCode.OK, status);
            var symbol = JArray.Parse(body).Single();
            Assert.Equal((7, "strzałka"), ((int)symbol["id"], (string)symbol["name"]));
            // The ordinates 0,0,10,5 from the stored WKT column come back as the points (0,0) and
            // (10,5) of a single graphic line.
            Assert.Equal(new[] { (0.0, 0.0), (10.0, 5.0) }, symbol["graphic_line"].Single()["wspolrzedne"].Select(point => ((double)point["x"], (double)point["y"])));
        }

        [Fact]
        public async Task PassportTypesGiveTheWholeTypeAndEachGeometryKindWithItsBbox()
        {
            Insert("insert into FAST_PASSPORT_TYPE (ID, NAME) values (:ID, :NAME)", ("ID", 61), ("NAME", "B6_WODOCIAG"));
            Insert("insert into FAST_PASSPORT_TYPE (ID, NAME) values (:ID, :NAME)", ("ID", 62), ("NAME", "B6_PUSTY"));
            // All three elements belong to type 61; type 62 gets none.
            string element = "insert into FAST_GRAPHIC_ELEMENT (ID_PASSPORT_TYPE, ATTRIBUTES, CLASS_ID, GEOM) values (61, ";
            _db.ExecuteNonQuery(element + "0, 7, SDO_GEOMETRY(2001, 4326, SDO_POINT_TYPE(20, 52, NULL), NULL, NULL))");
            _db.ExecuteNonQuery(element + "0, 2, SDO_GEOMETRY(2002, 4326, NULL, SDO_ELEM_INFO_ARRAY(1, 2, 1), SDO_ORDINATE_ARRAY(19, 51, 21, 53)))");
            _db.ExecuteNonQuery(element + "4, 2, SDO_GEOMETRY(2003, 4326, NULL, SDO_ELEM_INFO_ARRAY(1, 1003, 1), SDO_ORDINATE_ARRAY(22, 50, 23, 50, 23, 51, 22, 50)))");

            var (status, body) = await Get(_server, "shared_data/passport_types", _server.AddUser("typy", "typy"));
            Assert.Equal(HttpStatusCode.OK, status);
            // Only B6_ entries are kept, since rows from other tests stay in the database.
            var entries = JArray.Parse(body).Where(entry => ((string)entry["passport_type"]["nazwa"]).StartsWith("B6_"))
                .Select(entry => $"{entry["passport_type"]["nazwa"]} {entry["typ_geometrii"]} {entry["bbox"]["left"]},{entry["bbox"]["top"]},{entry["bbox"]["right"]},{entry["bbox"]["bottom"]}");
            // The whole type spans every geometry: left 19, top 53, right 23, bottom 50. Each kind
            // then gets its own _POINT, _LINESTRING or _POLYGON entry, with kind 1 to 3 and its
            // own bbox; for example, the line from (19,51) to (21,53) gives 19,53,21,51. B6_PUSTY,
            // which has no elements, gets no entry.
            Assert.Equal(new[] { "B6_WODOCIAG 0 19,53,23,50", "B6_WODOCIAG_POINT 1 20,52,20,52", "B6_WODOCIAG_LINESTRING 2 19,53,21,51", "B6_WODOCIAG_POLYGON 3 22,51,23,50" }, entries);
        }
    }
}
