/*
 * Tests how the REST server reacts to rows in REST_NOTIFICATION and how it tracks connected users.
 * The first test uses the passport types endpoint, whose answer is cached, to see when a restart
 * notification has been handled; it polls for up to ten seconds each time. The second test drives
 * IConnectedUserService directly through a replaced connection.
 */
using System.Net;
using System.Security.Claims;
using ElbeZa.Services;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ElbeZa.Tests
{
    [Collection("rest")]
    public class NotificationTests
    {
        private readonly RestServer _server;

        public NotificationTests(RestServer server)
        {
            _server = server;
        }

        [Fact]
        public async Task ARestartNotificationClearsTheCachedPassportTypesAndOldNotificationsAreDeletedAndAnEmptiedTableStillNotifies()
        {
            var db = _server.Services.GetRequiredService<IDBService>();
            var auth = _server.AddUser("b9", "b9");
            // Reads the passport types over HTTP as user b9 and reports whether B9_NOWY is among
            // them.
            async Task<bool> Listed()
            {
                var response = await _server.Client.SendAsync(new HttpRequestMessage(HttpMethod.Get, "shared_data/passport_types") { Headers = { Authorization = auth } });
                Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                return JArray.Parse(await response.Content.ReadAsStringAsync()).Any(entry => (string)entry["passport_type"]["nazwa"] == "B9_NOWY");
            }

            Assert.False(await Listed());
            db.ExecuteNonQuery("insert into FAST_PASSPORT_TYPE (ID, NAME) values (91, 'B9_NOWY')");
            db.ExecuteNonQuery("insert into FAST_GRAPHIC_ELEMENT (ID_PASSPORT_TYPE, ATTRIBUTES, CLASS_ID, GEOM) values (91, 0, 7, SDO_GEOMETRY(2001, 4326, SDO_POINT_TYPE(20, 52, NULL), NULL, NULL))");
            // The type is now in the table, but the cached list still lacks it.
            Assert.False(await Listed());

            // An old row and a new one that clears every cache (9, restart), handled together.
            db.ExecuteNonQuery("insert into REST_NOTIFICATION (NOTIFICATION_TYPE, NOTIFICATION_DATE) select 0, SYSDATE - 1 from DUAL union all select 9, SYSDATE from DUAL");
            // The loop stops on success or at the deadline. The assertion after it fails the test
            // if the deadline came first.
            var deadline = DateTime.Now.AddSeconds(10);
            while (!await Listed() && DateTime.Now < deadline) await Task.Delay(100);
            Assert.True(await Listed());
            // The day-old type 0 row is deleted once handled, while the fresh type 9 row remains.
            Assert.Equal(new[] { 9 }, db.ExecuteQuery("select NOTIFICATION_TYPE from REST_NOTIFICATION").Select(row => Convert.ToInt32(row["NOTIFICATION_TYPE"])));

            // After every row is deleted, a new row is still handled.
            db.ExecuteNonQuery("update FAST_PASSPORT_TYPE set NAME = 'B9_INNY' where ID = 91");
            // Deleting every row and inserting a new one checks that the watcher still notices
            // rows after the table has been emptied.
            db.ExecuteNonQuery("delete from REST_NOTIFICATION");
            db.ExecuteNonQuery("insert into REST_NOTIFICATION (NOTIFICATION_TYPE, NOTIFICATION_DATE) values (9, SYSDATE)");
            deadline = DateTime.Now.AddSeconds(10);
            while (await Listed() && DateTime.Now < deadline) await Task.Delay(100);
            // After this second restart the cache is rebuilt with B9_INNY, so B9_NOWY disappears.
            Assert.False(await Listed());
        }

        [Fact]
        public void TheDisconnectOfAReplacedConnectionKeepsTheUserWhoseSessionANotificationNames()
        {
            var users = _server.Services.GetRequiredService<IConnectedUserService>();
            var user = new ClaimsPrincipal(new ClaimsIdentity(new[] { new Claim(ClaimTypes.NameIdentifier, "77") }));
            // The same user connects twice. Removing the older connection must keep the user, so
            // session 770 then resolves to the "nowe" connection.
            users.AddConnectedUser(user, "stare");
            users.AddConnectedUser(user, "nowe");
            users.RemoveConnectedUser(user, "stare");
            users.AddOracleSessionId(user, 770);

            Assert.Equal("nowe", users.GetConnectedUserBySessionId(770)?.ConnectionId);
        }
    }
}
