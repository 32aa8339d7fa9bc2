/*
 * Configures dependency injection and the request pipeline for the API host; the host calls
 * ConfigureServices first, then Configure. ConfigureServices registers controllers behind a global
 * exception filter with Newtonsoft JSON, a Swagger document listing Basic and Bearer schemes, the
 * AppSettings section both as options and as a snapshot for ConfigurationService, a Basic
 * authentication scheme and the map and utility services as singletons. Configure lets forwarded
 * headers rewrite the request before routing, Swagger, CORS and authentication run, and maps
 * endpoints last.
 */
using CylaVia_MAP.Entities;
using CylaVia_MAP.Services;
using ElbeZa.Helpers;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.HttpOverrides;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.OpenApi.Models;
using Swashbuckle.AspNetCore.SwaggerGen;
using System;
using System.Collections.Generic;

namespace CylaVia_MAP
{
    public class Startup
    {
        public Startup(IConfiguration configuration)
        {
            Configuration = configuration;
        }

        public IConfiguration Configuration { get; }

        public void ConfigureServices(IServiceCollection services)
        {
            services.AddCors();
            // Every controller action passes through HttpResponseExceptionFilter, added here as a
            // global filter.
            services.AddControllers(options =>
            {
                options.Filters.Add(new HttpResponseExceptionFilter());
            }).AddNewtonsoftJson(o =>
            {
                o.SerializerSettings.NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore;
            });
            services.AddSwaggerGen(c =>
            {
                c.SwaggerDoc("v1", new OpenApiInfo { Title = "FastWeb API", Version = "v1" });

                #region Authentication ----------------------------------------------
                c.AddSecurityDefinition("Basic", new OpenApiSecurityScheme
                {
                    Description = "Autoryzacja Basic używana tylko dla WMS i WFS.",
                    Name = "Authorization",
                    In = ParameterLocation.Header,
                    Type = SecuritySchemeType.Http,
                    Scheme = "Basic"
                });
                c.AddSecurityDefinition("Bearer", new OpenApiSecurityScheme
                {
                    Description = "Please insert JWT with Bearer into field. Example: 'Bearer 12345abcdef'",
                    Name = "Authorization",
                    In = ParameterLocation.Header,
                    Type = SecuritySchemeType.ApiKey,
                    Scheme = "Bearer"
                });

                // Basic and Bearer sit in separate requirement objects, which OpenAPI reads as
                // alternatives, so Swagger UI lets a caller authorize with either.
                c.AddSecurityRequirement(new OpenApiSecurityRequirement()
                    {
                        {
                            new OpenApiSecurityScheme
                            {
                                Reference = new OpenApiReference
                                {
                                    Type = ReferenceType.SecurityScheme,
                                    Id = "Basic"
                                }
                            },
                        new List<string>()
                    }
                });
                c.AddSecurityRequirement(new OpenApiSecurityRequirement
                    {
                        {
                            new OpenApiSecurityScheme
                            {
                                Reference = new OpenApiReference
                                {
                                    Type = ReferenceType.SecurityScheme,
                                    Id = "Bearer"
                                },
                                Scheme = "oauth2",
                                Name = "Bearer",
                                In = ParameterLocation.Header
                            },
                            new List<string>()
                        }
                    });
                #endregion
            });

            // The section is bound twice: as options for IOptions<AppSettings> consumers, and
            // below as a plain object read once at startup.
            var appSettingsSection = Configuration.GetSection("AppSettings");
            services.Configure<AppSettings>(appSettingsSection);

            AppSettings appSettings = appSettingsSection.Get<AppSettings>();

            #region Services registration --------------------------------------------

            // Makes BasicAuthentication the default scheme and backs it with
            // BasicAuthenticationHandler; the two name strings must match. Bearer appears only in
            // the Swagger document.
            services.AddAuthentication("BasicAuthentication")
                            .AddScheme<AuthenticationSchemeOptions, BasicAuthenticationHandler>("BasicAuthentication", null);

            // The factory closes over the startup snapshot instead of resolving options, so
            // ConfigurationService keeps the values present when the host started.
            services.AddSingleton<IConfigurationService>(param =>
            {
                return new ConfigurationService(appSettings);
            });

            // One instance of each serves every request for the life of the process, so any state
            // they hold is shared across concurrent requests.
            services.AddSingleton<IWFSGeoJSONService, WFSGeoJSONService>();
            services.AddSingleton<IWMSUnderlayService, WMSUnderlayService>();
            services.AddSingleton<IUtilsService, UtilsService>();
            services.AddSingleton<IPictureGeoJSONService, PictureGeoJSONService>();
            services.AddSingleton<IWMSService, WMSService>();
            services.AddSingleton<IWFSService, WFSService>();
            services.AddSingleton<IVectorSymbolService, VectorSymbolService>();
            services.AddSingleton<IPaintTemplateService, PaintTemplateService>();
            #endregion
        }

        public void Configure(IApplicationBuilder app, IWebHostEnvironment env)
        {
            // uzyskujemy ip hosta nawet za reverse-proxy nginx
            // https://docs.nginx.com/nginx/admin-guide/web-server/web-server/
            if (env.IsDevelopment())
            {
                app.UseDeveloperExceptionPage();
            }

            // Applies the proxy's forwarded headers before anything else reads the request, so the
            // remote address, scheme and host seen by Swagger and controllers are the ones the
            // proxy reports.
            app.UseForwardedHeaders(new ForwardedHeadersOptions
            {
                ForwardedHeaders = ForwardedHeaders.All
            });

            app.UseRouting();
            
            app.UseSwagger(c =>
            {
                // Sets the server entry per request from the caller's scheme, host and path base,
                // so Try-it-out calls go back to the address the client used, proxy path base
                // included.
                c.PreSerializeFilters.Add((swaggerDoc, httpReq) => 
                { 
                    swaggerDoc.Servers = new List<OpenApiServer>
                    {
                        new OpenApiServer
                        {
                            Url = $"{httpReq.Scheme}://{httpReq.Host.Value}{httpReq.PathBase.Value}"
                        }
                    }; 
                });
            });
            app.UseSwaggerUI(c =>
            {
                // Relative to the UI page at /swagger/index.html this resolves to
                // /swagger/v1/swagger.json, and it keeps working when the app runs under a path
                // base.
                c.SwaggerEndpoint("../swagger/v1/swagger.json", "FastWeb API V1");
            });

            // Any origin, method and header is accepted; placed after routing and before
            // authentication so preflight requests get their CORS headers.
            app.UseCors(x => x
                        .AllowAnyOrigin()
                        .AllowAnyMethod()
                        .AllowAnyHeader());

            app.UseAuthentication();
            app.UseAuthorization();
            
            app.UseEndpoints(endpoints =>
            {
                endpoints.MapControllers();
            });
        }
    }
}
