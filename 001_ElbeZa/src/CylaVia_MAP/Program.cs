/*
 * Starts the web host, which listens over plain HTTP on localhost at the KestrelPort value from
 * appsettings.json and takes its services and pipeline from Startup.
 */
using Microsoft.AspNetCore;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using System;

namespace CylaVia_MAP
{
    public class Program
    {
        public static void Main(string[] args)
        {
            CreateHostBuilder(args).Build().Run();
        }

        public static IHostBuilder CreateHostBuilder(string[] args) =>
            Host.CreateDefaultBuilder(args)
                .ConfigureWebHostDefaults(webBuilder =>
                {
                    // Read apart from the host configuration, from the working directory; the file
                    // must exist or Build throws.
                    var configuration = new ConfigurationBuilder()
                        .SetBasePath(System.IO.Directory.GetCurrentDirectory())
                        .AddJsonFile("appsettings.json")
                        .Build();

                    webBuilder.UseUrls($"http://localhost:{configuration.GetValue<String>("KestrelPort")}").UseStartup<Startup>();
                });
    }
}
