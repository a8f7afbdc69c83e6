/*
 * Sets up the web host: it reads the "AppSettings" section once in the constructor and uses it in
 * both ConfigureServices and Configure. ConfigureServices registers the shared simulator services,
 * optional telemetry, the OpenAPI document, HTTPS redirection and two authentication schemes.
 * Configure builds the request pipeline. In multiprotocol mode it forks the pipeline by the local
 * port a connection arrived on; otherwise it builds a single pipeline. It then initializes the
 * queue service.
 */
using NSwag;
using Serilog;
using System;
using System.Reflection;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Dratavo.Connect.Common;
using Dratavo.Connect.Simulators.Common.FailureManager;
using Dratavo.Connect.Simulators.GenericThermal.Config;
using Dratavo.Connect.Simulators.GenericThermal.Middleware;
using Dratavo.Connect.Simulators.GenericThermal.Services;
using Dratavo.Connect.Simulators.GenericThermal.Services.SimulatorSettings;
using Dratavo.Connect.Telemetry;

namespace Dratavo.Connect.Simulators.GenericThermal
{
    public class Startup
    {
        private AppSettings Settings;
        private static readonly Serilog.ILogger Logger = Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);

        public Startup(IConfiguration configuration)
        {
            Configuration = configuration;
            // The section must exist and bind, because both later methods dereference Settings and
            // its TelemetrySettings without null checks.
            Settings = configuration.GetSection("AppSettings").Get<AppSettings>();
        }

        public IConfiguration Configuration { get; }

        public void ConfigureServices(IServiceCollection services)
        {
            services.AddRouting();
            services.AddAuthorization();
            services.AddControllers();
            services.AddControllers()
                .AddJsonOptions(options =>
                {
                    // Incoming JSON property names match case-insensitively. A null naming policy
                    // keeps C# property names as written on output, and enums travel as their
                    // names rather than numbers.
                    options.JsonSerializerOptions.PropertyNameCaseInsensitive = true;
                    options.JsonSerializerOptions.PropertyNamingPolicy = null;
                    options.JsonSerializerOptions.Converters.Add(new JsonStringEnumConverter());
                });
            // Singletons share one instance across all requests and both port branches, so any
            // state they hold is shared too. IFileService, being transient, is created anew on
            // each resolution.
            services.AddSingleton<IKilledRegistry, KilledRegistry>();
            services.AddSingleton<IDeviceService, DeviceService>();
            services.AddSingleton<IBluetoothDeviceService, BluetoothDeviceService>();
            services.AddSingleton<IBluetoothDeviceQueueService, BluetoothDeviceQueueService>();
            services.AddSingleton<IChannelService, ChannelService>();
            services.AddSingleton<IFailureSettingsService, FailureSettingsService>();
            services.AddTransient<IFileService, FileService>();
            services.AddSingleton<IFailureManager, FailureManager>();
            services.AddSingleton<ISatoDeviceService, SatoDeviceService>();
            services.AddSingleton<IEpsonService, EpsonService>();

            if (Settings.TelemetrySettings.TelemetryEnabled)
            {
                services.AddTelemetry(Settings.TelemetrySettings);
            }

            services.AddOpenApiDocument(options =>
            {
                options.Title = "REST Generic Thermal Simulator";
                options.Description = "REST Generic Thermal Simulator";
                options.DocumentName = "v1";
                options.ApiGroupNames = [];
                options.Version = "1.1";

                // The scheme name "Basic" must match the one passed to the operation processor
                // below so the generated document links operations to this scheme.
                options.AddSecurity("Basic", Enumerable.Empty<string>(), new OpenApiSecurityScheme
                {
                    Type = OpenApiSecuritySchemeType.Basic,
                    Name = "Authorization",
                    In = OpenApiSecurityApiKeyLocation.Header,
                    Description = "Provide Basic Authentication"
                });

                options.OperationProcessors.Add(new NSwag.Generation.Processors.Security.AspNetCoreOperationSecurityScopeProcessor("Basic"));
            });

            // https://stackoverflow.com/questions/51745219/net-core-redirect-to-https-for-signalr
            services.AddHttpsRedirection(options =>
            {
                // A 307 keeps the method and body on redirect, so a POST stays a POST. The target
                // port is always Settings.Port, including for requests arriving on the Sato port.
                options.RedirectStatusCode = 307;
                options.HttpsPort = Settings.Port;
            });

            // Both schemes are registered, but the later AddAuthentication call sets the default
            // scheme again, so "Bearer" ends up as the default.
            services.AddAuthentication("BasicAuthentication")
                .AddScheme<AuthenticationSchemeOptions, Helpers.BasicAuthenticationHandler>("BasicAuthentication", null);

            // Override default Bearer authentication with no validation, which does what ? .AddJwtBearer("Bearer ", null) does
            // but more lightweight
            services.AddAuthentication("Bearer")
                .AddScheme<AuthenticationSchemeOptions, NoValidationAuthenticationHandler>("Bearer", options => { });

            // The built-in logging providers are removed; this class writes through the static
            // Serilog logger instead.
            services.AddLogging(c => c.ClearProviders());
        }

        public void Configure(IApplicationBuilder app, IWebHostEnvironment env, IHostApplicationLifetime lifetime)
        {
            // Registered before any port split, so every request on every port passes through it.
            app.UseMiddleware<LoggerMiddleware>();
            if (Settings.MultiprotocolMode)
            {
              Logger.Information("Simulator started in Multiprotocol mode.");
              var satoPort = Settings.SatoPort;
              var normalPort = Settings.Port;
              // The branch is chosen by the local port. If SatoPort equals Port, this first branch
              // takes all traffic. A request on any other port matches neither branch and falls
              // through to the end of the pipeline, which returns 404.
              app.MapWhen(context => context.Connection.LocalPort == satoPort, satoApp =>
              {
                satoApp.UseRouting();
                // Runs after routing has selected an endpoint and before authentication.
                satoApp.UseMiddleware<KilledDeviceMiddleware>();
                satoApp.UseAuthentication();
                satoApp.UseAuthorization();
                satoApp.UseHttpsRedirection();
                satoApp.UseEndpoints(endpoints =>
                {
                  // Every path under v1/, for example v1/a/b, is sent to the SatoDevice
                  // controller. Attribute-routed controllers are not mapped in this branch.
                  endpoints.MapControllerRoute(name: "satoBluetooth",
                      pattern: "v1/{*catchall}",
                      defaults: new { controller = "SatoDevice" });
                });
                // Placed after UseEndpoints, so the docs are reached only by requests that no
                // endpoint handled.
                satoApp.UseSwaggerUi();
                satoApp.UseOpenApi();
              });

              app.MapWhen(context => context.Connection.LocalPort == normalPort, normalApp =>
              {
                normalApp.UseRouting();
                normalApp.UseMiddleware<KilledDeviceMiddleware>();
                normalApp.UseAuthentication();
                normalApp.UseAuthorization();
                normalApp.UseHttpsRedirection();
                normalApp.UseEndpoints(endpoints =>
                {
                  endpoints.MapControllers();
                });
                normalApp.UseSwaggerUi();
                normalApp.UseOpenApi();
              });
            }
            else
            {
              app.UseRouting();
              app.UseMiddleware<KilledDeviceMiddleware>();
              app.UseAuthentication();
              app.UseAuthorization();
              app.UseHttpsRedirection();
              app.UseEndpoints(endpoints =>
              {
                endpoints.MapControllers();
              }
              );
              app.UseSwaggerUi();
              app.UseOpenApi();
            }

            // OnShutdown only logs when the host begins stopping.
            lifetime.ApplicationStopping.Register(OnShutdown);

            // Initialize the background queue service
            var queueService = app.ApplicationServices.GetRequiredService<IBluetoothDeviceQueueService>() as BluetoothDeviceQueueService;
            // The cast yields null if the registered type is not BluetoothDeviceQueueService, and
            // Initialize is then skipped. Because the service is a singleton, request handlers use
            // this same initialized instance.
            queueService?.Initialize();
        }

        public void OnShutdown()
        {
            Logger.Debug("Shutdown called.");
        }
    }
}
