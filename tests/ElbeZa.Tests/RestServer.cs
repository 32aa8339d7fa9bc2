using System.Net;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Text;
using ElbeZa.Entities;
using ElbeZa.Services;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ElbeZa.Tests
{
    /// <summary>
    /// The ElbeZa REST server (part 002) started as its Program starts it, in a temporary working
    /// directory with a fresh database made from db/schema.sql and an appsettings.json.
    /// </summary>
    public sealed class RestServer : IDisposable
    {
        /// <summary>The server's DI container: its services to call directly, IDBService to insert rows.</summary>
        public IServiceProvider Services => _host.Services;
        /// <summary>Addressed at the server, with no credentials (see AddUser).</summary>
        public HttpClient Client { get; }

        private readonly IHost _host;

        public RestServer()
        {
            int port = FreePort();
            string dir = Directory.CreateTempSubdirectory("elbeza").FullName, database = Path.Combine(dir, "elbeza.db");
            using (var db = new SqliteConnection("Data Source=" + database + ";Pooling=false"))
            {
                db.Open();
                using var command = db.CreateCommand();
                command.CommandText = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "schema.sql"));
                command.ExecuteNonQuery();
            }
            File.WriteAllText(Path.Combine(dir, "appsettings.json"),
                $"{{\"KestrelPort\": \"{port}\", \"AppSettings\": {{\"SecretKey\": \"klucz-testowy-do-tokenow-jwt-32-bajty\", \"Connection\": {{\"Database\": \"{database}\", \"User\": \"ELBEZA\", \"Password\": \"elbeza\"}}}}}}");
            Directory.SetCurrentDirectory(dir);

            _host = Program.CreateHostBuilder(new string[0]).Build();
            _host.Start();
            Client = new HttpClient { BaseAddress = new Uri($"http://localhost:{port}/") };
        }

        /// <summary>Adds a user, the password stored as ADM_UZYTKOWNIK.HASLO holds it; returns its Basic header.</summary>
        public AuthenticationHeaderValue AddUser(string login, string password)
        {
            var parameters = new DBParameters();
            parameters.AddIn("USERLOGIN", login);
            parameters.AddIn("HASLO", EncodePassword(password));
            Services.GetRequiredService<IDBService>().ExecuteNonQuery("insert into ADM_UZYTKOWNIK (USERLOGIN, HASLO) values (:USERLOGIN, :HASLO)", parameters);
            return Basic(login, password);
        }

        public static AuthenticationHeaderValue Basic(string login, string password) =>
            new("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(login + ":" + password)));

        /// <summary>
        /// The form UtilsService.DecodeString reads: 64 bytes as 128 letters (low nibble first); byte 1
        /// gives the length, byte 3 (even length) or 5 the offset of the text, the two bytes before the
        /// text its keys (here 0).
        /// </summary>
        private static string EncodePassword(string password)
        {
            static int Rev(int b) { int r = 0; for (int k = 0; k < 8; k++) r |= ((b >> k) & 1) << (7 - k); return r; }
            var bytes = new int[64];
            int length = password.Length, offset = 10;
            bytes[1] = Rev(length) ^ 0x55;
            bytes[length % 2 == 0 ? 3 : 5] = Rev(offset) ^ 0xCC;
            for (int i = 1; i <= length; i++)
                bytes[offset - 2 + i] = Rev(i % 2 == 1 ? ((password[i - 1] + 3 * i) & 0xFF) ^ 0x55 : ((password[i - 1] - 3 * i) & 0xFF) ^ 0xAA);
            return string.Concat(bytes.Select(b => $"{(char)('A' + (b & 0xF))}{(char)('A' + (b >> 4))}"));
        }

        private static int FreePort()
        {
            var socket = new TcpListener(IPAddress.Loopback, 0);
            socket.Start();
            int port = ((IPEndPoint)socket.LocalEndpoint).Port;
            socket.Stop();
            return port;
        }

        public void Dispose()
        {
            _host.StopAsync().Wait();
            _host.Dispose();
            Client.Dispose();
        }
    }

    [CollectionDefinition("rest")]
    public class RestCollection : ICollectionFixture<RestServer> { }
}
