/*
 * Starts the web host: reads appsettings.json for the Kestrel port and the AppSettings section,
 * then registers controllers, the basic authentication scheme and every application service as a
 * singleton. Before the request pipeline is built, it reads the licence, turns on logging and
 * creates the notification service. All services are singletons of one container, so each exists
 * once per process and any state it keeps is shared by every request. The Configure steps run
 * once, after ConfigureServices, in the order written.
 */
using ElbeZa.Entities;
using ElbeZa.Helpers;
using ElbeZa.Repositories;
using ElbeZa.Services;
using Microsoft.AspNetCore.Authentication;

namespace ElbeZa
{
    public class Program
    {
        public static void Main(string[] args)
        {
            // Build runs ConfigureServices and creates the container. Run starts the host, which
            // calls the Configure delegate below, then listens, and blocks until shutdown.
            CreateHostBuilder(args).Build().Run();
        }

        /// <summary>
        /// CreateDefaultBuilder sets up its own configuration and logging. The port and AppSettings
        /// below come from a separate ConfigurationBuilder, not from the host's configuration.
        /// </summary>
        public static IHostBuilder CreateHostBuilder(string[] args) =>
            Host.CreateDefaultBuilder(args)
                .ConfigureWebHostDefaults(webBuilder =>
                {
                    // appsettings.json is read from the working directory, as CylaVia_MAP reads it.
                    var configuration = new ConfigurationBuilder()
                        .SetBasePath(Directory.GetCurrentDirectory())
                        .AddJsonFile("appsettings.json")
                        .Build();
                    // Bound once here and registered as this same object at 573. Every service
                    // taking AppSettings sees the values as they were at start-up.
                    AppSettings appSettings = configuration.GetSection("AppSettings").Get<AppSettings>();

                    // Listens only on localhost at the port from appsettings.json.
                    webBuilder.UseUrls($"http://localhost:{configuration.GetValue<string>("KestrelPort")}")
                        .ConfigureServices(services =>
                        {
                            services.AddControllers(options =>
                            {
                                // Added as a global filter, so it runs for every controller
                                // action, including those that throw HttpResponseException in
                                // MapDataController and GraphicElementService.
                                options.Filters.Add(new HttpResponseExceptionFilter());
                            }).AddNewtonsoftJson(o =>
                            {
                                // Properties that are null are left out of every JSON answer
                                // rather than written as null.
                                o.SerializerSettings.NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore;
                            });
                            // The scheme name must match the one in the Authorize attribute on
                            // MapDataController. Otherwise those actions have no handler to
                            // authenticate with.
                            services.AddAuthentication("BasicAuthentication")
                                .AddScheme<AuthenticationSchemeOptions, BasicAuthenticationHandler>("BasicAuthentication", null);
                            // Registers IHttpContextAccessor, through which singletons can reach
                            // the current request.
                            services.AddHttpContextAccessor();
                            // Only for IHubContext<NotificationHub>: no hub route is mapped, so the messages reach no client.
                            services.AddSignalR();

                            // Every registration below is a singleton, created on first resolve
                            // and kept for the life of the process.
                            services.AddSingleton(appSettings);
                            services.AddSingleton<IConfigurationService, ConfigurationService>();
                            services.AddSingleton<ICacheService, CacheService>();
                            services.AddSingleton<ILicenceService, LicenceService>();
                            services.AddSingleton<IConnectedUserService, ConnectedUserService>();
                            services.AddSingleton<IDBService, DBService>();
                            services.AddSingleton<IUtilsService, UtilsService>();
                            services.AddSingleton<IAuthService, AuthService>();
                            services.AddSingleton<IPassportTypeService, PassportTypeService>();
                            services.AddSingleton<IPaintTemplateService, PaintTemplateService>();
                            services.AddSingleton<IVectorSymbolService, VectorSymbolService>();
                            services.AddSingleton<IViewService, ViewService>();
                            services.AddSingleton<IGraphicElementService, GraphicElementService>();
                            services.AddSingleton<IAppConfigService, AppConfigService>();
                            services.AddSingleton<IPictureService, PictureService>();
                            services.AddSingleton<IUnderlayService, UnderlayService>();
                            services.AddSingleton<ILoggerService, LoggerService>();
                            services.AddSingleton<IAdmSessionService, AdmSessionService>();
                            // INotificationService has no members, so nothing would ever resolve
                            // it. The GetRequiredService call in Configure is what creates it and
                            // runs its constructor.
                            services.AddSingleton<INotificationService, NotificationService>();
                        })
                        .Configure(app =>
                        {
                            // The licence is read at start; a notification of type 4 reads it again.
                            app.ApplicationServices.GetRequiredService<IDBService>().ReadAdmLicence();
                            // ConfigurationService is resolved after the licence read, and its
                            // logging values are passed to the logger before any request is
                            // served.
                            var configurationService = app.ApplicationServices.GetRequiredService<IConfigurationService>();
                            app.ApplicationServices.GetRequiredService<ILoggerService>().EnableLogger(configurationService.GetLogging(), configurationService.GetLoggingLimit());
                            // Registers the change notification on REST_NOTIFICATION.
                            app.ApplicationServices.GetRequiredService<INotificationService>();
                            // The order is required by ASP.NET Core endpoint routing. Routing
                            // picks the endpoint first, authentication and authorization then see
                            // its Authorize metadata, and UseEndpoints runs the controller.
                            app.UseRouting();
                            app.UseAuthentication();
                            app.UseAuthorization();
                            app.UseEndpoints(endpoints => endpoints.MapControllers());
                        });
                });
    }
}
