/*
 * Starts the CylaVia_MAP host the way its Program does, inside a temporary working directory. The
 * host's REST backend is a stub HttpListener on loopback, which logs every request the host makes
 * to it and answers from Rest. Client sends Basic credentials to the host's Kestrel port. Order
 * matters: the listener starts first, then appsettings.json is written pointing RestUrl at it, and
 * only after the current directory changes is the host built. xUnit shares one instance across the
 * "map" collection. Parallelization is off because the constructor changes the process-wide
 * current directory.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Text;
using Microsoft.Extensions.Hosting;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CylaVia_MAP.Tests
{
    /// <summary>
    /// CylaVia_MAP started as its Program starts it, with its REST server (part 002) replaced by
    /// a small HTTP listener on localhost that answers from <see cref="Rest"/>.
    /// </summary>
    public sealed class MapServer : IDisposable
    {
        /// <summary>REST answers: the first key that the request's path and query start with wins.</summary>
        public Dictionary<string, string> Rest { get; } = new();
        /// <summary>
        /// Each request the stub saw, with its path and query already unescaped; Serve appends
        /// under a lock on this list.
        /// </summary>
        public List<(string Method, string Url, string Body)> Received { get; } = new();
        public HttpClient Client { get; }

        private readonly HttpListener _listener = new();
        private readonly IHost _host;

        public MapServer()
        {
            // FreePort binds port 0 on loopback, reads the port the OS assigned and releases it.
            int restPort = FreePort(), mapPort = FreePort();
            _listener.Prefixes.Add($"http://127.0.0.1:{restPort}/");
            _listener.Start();
            // Runs in the background until the listener stops.
            _ = Task.Run(Serve);

            // Program reads appsettings.json and Data/ from the working directory.
            string dir = Directory.CreateTempSubdirectory("cylavia").FullName;
            Directory.CreateDirectory(Path.Combine(dir, "Data"));
            foreach (var file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Data")))
                File.Copy(file, Path.Combine(dir, "Data", Path.GetFileName(file)));
            File.WriteAllText(Path.Combine(dir, "appsettings.json"),
                $"{{\"KestrelPort\": \"{mapPort}\", \"AppSettings\": {{\"RestUrl\": \"http://127.0.0.1:{restPort}/\"}}}}");
            Directory.SetCurrentDirectory(dir);

            _host = Program.CreateHostBuilder(new string[0]).Build();
            _host.Start();
            Client = new HttpClient { BaseAddress = new Uri($"http://localhost:{mapPort}/") };
            Client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes("user:pass")));
        }

        private static int FreePort()
        {
            var socket = new TcpListener(IPAddress.Loopback, 0);
            socket.Start();
            int port = ((IPEndPoint)socket.LocalEndpoint).Port;
            socket.Stop();
            return port;
        }

        private async Task Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                // After Stop, GetContextAsync throws, which ends this loop.
                try { context = await _listener.GetContextAsync(); } catch { return; }
                string url = context.Request.Url.PathAndQuery;
                string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                lock (Received) Received.Add((context.Request.HttpMethod, Uri.UnescapeDataString(url), body));
                // Keys are matched against the still-escaped path in dictionary order. Both "/a"
                // and "/ab" match "/abc", so whichever comes first answers.
                string key = Rest.Keys.FirstOrDefault(k => url.StartsWith(k));
                context.Response.StatusCode = key == null ? 404 : 200;
                byte[] answer = Encoding.UTF8.GetBytes(key == null ? "brak" : Rest[key]);
                context.Response.ContentType = "application/json";
                await context.Response.OutputStream.WriteAsync(answer);
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            // The host stops before the listener, so its last REST calls still get answers.
            _host.StopAsync().Wait();
            _listener.Stop();
        }
    }

    [CollectionDefinition("map")]
    public class MapCollection : ICollectionFixture<MapServer> { }
}
