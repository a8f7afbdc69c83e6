/*
 * Sets up the web application. It registers controllers with JSON options, the simulator services,
 * an OpenAPI document, HTTPS redirection and two authentication schemes. It then builds the
 * request pipeline with LoggerMiddleware first, followed by either one pipeline or two branches
 * chosen by the local port. Most services are singletons, so controllers and Program share the
 * same instances through the host container. After the pipeline is built, it registers a shutdown
 * callback and initializes the Bluetooth queue service.
 */
namespace Dratavo.IoT.Simulators.GenericThermal
{
    using System.Linq;
    using System.Reflection;
    using System.Security.Cryptography.X509Certificates;
    using System.Text.Json;
    using System.Text.Json.Serialization;
    using Microsoft.AspNetCore.Authentication;
    using Microsoft.AspNetCore.Builder;
    using Microsoft.AspNetCore.Hosting;
    using Microsoft.Extensions.Configuration;
    using Microsoft.Extensions.DependencyInjection;
    using Microsoft.Extensions.Hosting;
    using Microsoft.Extensions.Logging;
    using NSwag.Generation.Processors.Security;
    using Serilog;
    using Dratavo.IoT.Simulators.Common.FailureManager;
    using Dratavo.IoT.Simulators.GenericThermal.Config;
    using Dratavo.IoT.Simulators.GenericThermal.Helpers;
    using Dratavo.IoT.Simulators.GenericThermal.Middleware;
    using Dratavo.IoT.Simulators.GenericThermal.Services;
    using Dratavo.IoT.Simulators.GenericThermal.Services.SimulatorSettings;
    using Dratavo.IoT.Telemetry;

    public class Startup
    {
        static readonly Serilog.ILogger Logger = Log.ForContext(MethodInfo.GetCurrentMethod().DeclaringType);

        private AppSettings Settings;

        public Startup(IConfiguration configuration)
        {
            // Binds from the host's configuration, which is built separately from the
            // ConfigurationBuilder used in Program.Main.
            Settings = configuration.GetSection("AppSettings").Get<AppSettings>();
        }

        public IConfiguration Configuration { get; }

        public void ConfigureServices(IServiceCollection services)
        {
            services.AddRouting();
            services.AddAuthorization();
            services.AddControllers();
            // Case-insensitive property reading, property names kept exactly as declared, and
            // enums read and written as their names.
            services.AddControllers().AddJsonOptions(options =>
            {
                options.JsonSerializerOptions.PropertyNameCaseInsensitive = true;
                options.JsonSerializerOptions.PropertyNamingPolicy = null;
                options.JsonSerializerOptions.Converters.Add(new JsonStringEnumConverter());
            });
            // Singletons are created once per host, so the instances Program resolves are the same
            // ones controllers receive. FileService is transient, so each resolution gets a new
            // instance.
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

            // Telemetry services are registered only when the settings enable them.
            if (Settings.TelemetrySettings.TelemetryEnabled)
            {
                services.AddTelemetry(Settings.TelemetrySettings);
            }

            services.AddOpenApiDocument(options =>
            {
                options.Title = "REST Generic Thermal Simulator";
                options.Description = "REST Generic Thermal Simulator";
                options.DocumentName = "v1";
                options.ApiGroupNames = new string[0];
                options.Version = "1.1";
                // Declares Basic authentication in the OpenAPI document. The processor on the next
                // step attaches that requirement to operations.
                options.AddSecurity("Basic", Enumerable.Empty<string>(), new NSwag.OpenApiSecurityScheme
                {
                    Type = NSwag.OpenApiSecuritySchemeType.Basic,
                    Name = "Authorization",
                    Description = "Provide Basic Authentication",
                    In = NSwag.OpenApiSecurityApiKeyLocation.Header,
                });
                options.OperationProcessors.Add(new AspNetCoreOperationSecurityScopeProcessor("Basic"));
            });

            services.AddHttpsRedirection(options =>
            {
                // A 307 status keeps the HTTP method and body when the client follows the
                // redirect.
                options.RedirectStatusCode = 307;
                options.HttpsPort = Settings.Port;
            });

            // Both schemes are registered. Each AddAuthentication call sets the default scheme,
            // and because options are applied in order, the later "Bearer" default takes effect.
            services.AddAuthentication("BasicAuthentication")
                .AddScheme<AuthenticationSchemeOptions, BasicAuthenticationHandler>("BasicAuthentication", null);

            services.AddAuthentication("Bearer")
             .AddScheme<AuthenticationSchemeOptions, NoValidationAuthenticationHandler>("Bearer", options => { });

            services.AddLogging(c =>
            {
                c.ClearProviders();
            });
        }

        public void Configure(IApplicationBuilder app, IWebHostEnvironment env, IHostApplicationLifetime lifetime)
        {
            // Added before any branching, so it logs and delays requests on both ports, including
            // ones later rejected by authentication.
            app.UseMiddleware<LoggerMiddleware>();

            if (Settings.MultiprotocolMode)
            {
                Logger.Information("Simulator started in Multiprotocol mode.");
                var satoPort = Settings.SatoPort;
                var normalPort = Settings.Port;

                // A branch handles the request fully and does not return to the main pipeline. If
                // Port and SatoPort are equal, every request takes this first branch.
                app.MapWhen(context => context.Connection.LocalPort == satoPort, satoApp =>
                {
                    satoApp.UseRouting()
                    .UseMiddleware<KilledDeviceMiddleware>()
                    .UseAuthentication()
                    .UseAuthorization()
                    .UseHttpsRedirection()
                    .UseEndpoints(endpoints =>
                        {
                            // The catch-all pattern sends every path under v1/ to the SatoDevice
                            // controller.
                            endpoints.MapControllerRoute(
                            name: "satoBluetooth",
                            pattern: "v1/{*catchall}",
                            defaults: new { controller = "SatoDevice" });
                        });

                    satoApp.UseSwaggerUi()
                    .UseOpenApi();
                });

                // Requests arriving on the main port use ordinary attribute-routed controllers,
                // with the same middleware order as the other branch.
                app.MapWhen(context => context.Connection.LocalPort == normalPort, normalApp =>
                {
                    normalApp.UseRouting()
                    .UseMiddleware<KilledDeviceMiddleware>()
                    .UseAuthentication()
                    .UseAuthorization()
                    .UseHttpsRedirection()
                    .UseEndpoints(endpoints =>
                    {
                        endpoints.MapControllers();
                    });

                    normalApp.UseSwaggerUi()
                    .UseOpenApi();
                });
            }
            else
            {
                app.UseRouting()
                    .UseMiddleware<KilledDeviceMiddleware>()
                    .UseAuthentication()
                    .UseAuthorization()
                    .UseHttpsRedirection()
                    .UseEndpoints(endpoints =>
                    {
                        endpoints.MapControllers();
                    });

                app.UseSwaggerUi()
                    .UseOpenApi();
            }

            // OnShutdown runs when the host begins stopping.
            lifetime.ApplicationStopping.Register(OnShutdown);

            var queueService = app.ApplicationServices.GetRequiredService<IBluetoothDeviceQueueService>();
            (queueService as BluetoothDeviceQueueService)?.Initialize();
        }

        public void OnShutdown()
        {
            Logger.Debug("Shutdown called.");
        }
    }
}
