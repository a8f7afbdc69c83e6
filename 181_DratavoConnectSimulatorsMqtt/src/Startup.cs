using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.HttpsPolicy;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Serilog;
using Dratavo.Connect.Simulators.Common;
using Dratavo.Connect.Simulators.Mqtt.Config;
using Dratavo.Connect.Simulators.Mqtt.Services;
using Dratavo.Connect.Simulators.Tcp.Services;
using Dratavo.Connect.Telemetry;
using System.Reflection;
using System.Text.Json;

namespace Dratavo.Connect.Simulators.Mqtt
{
    /// <summary>
    /// Wires the simulator's test web API: controllers with JSON options, one shared device
    /// service, Basic authentication, an OpenAPI document and HTTPS redirection.
    /// </summary>
    public class Startup
	{
		public Startup(IConfiguration configuration)
		{
			Configuration = configuration;
		}

		public IConfiguration Configuration { get; }

		// This method gets called by the runtime. Use this method to add services to the container.
		public void ConfigureServices(IServiceCollection services)
		{
			services.AddRouting();
			services.AddAuthorization();
			services.AddControllers();
			// Property names are bound case-insensitively and written as declared, with no
			// camel-casing, and enums travel as their names rather than numbers.
			services.AddControllers().AddJsonOptions(options =>
			{
				options.JsonSerializerOptions.PropertyNameCaseInsensitive = true;
				options.JsonSerializerOptions.PropertyNamingPolicy = null;
				options.JsonSerializerOptions.Converters.Add(new System.Text.Json.Serialization.JsonStringEnumConverter());
			});
			// One instance serves every request, so the simulators and error settings it holds are
			// shared by all callers.
			services.AddSingleton<IDeviceService, DeviceService>();
			// The TCP printers: DeviceService is also the state store the TCP message processor
			// answers device.* queries from; the bus carries what the TCP servers receive.
			services.AddSingleton<IDeviceStateStore>(sp => (DeviceService)sp.GetRequiredService<IDeviceService>());
			services.AddSingleton<InboundTcpDeviceMessageBus>();
			services.AddSingleton<TcpMessageHandler>();
			services.AddSingleton<TcpDeviceMessageProcessor>();
			services.AddSingleton<TcpDeviceBulkImportCsvGenerator>();
			services.AddSingleton<TcpSimulatorMetricsState>();
			services.Configure<AppSettings>(Configuration.GetSection("AppSettings"));

            // Enable Telemetry. DeviceService and Program take their hubs from ITelemetryService, so the
            // hubs are registered (and the service given) even when nothing is exported.
			services.AddSingleton<ITelemetryService>(MetricsStaticService.Instance);
			services.AddTelemetry(Program.Settings.TelemetrySettings, hubs =>
			{
				hubs.RegisterTelemetryHub<TcpDevicesTeleHub>();
				hubs.RegisterTelemetryHub<EventTeleHub>();
			});

			// Register the Swagger Generator Service
			services.AddOpenApiDocument(options =>
			{
				options.Title = "REST Generic Thermal Simulator";
				options.Description = "REST Generic Thermal Simulator";
				options.DocumentName = "v1";
				options.ApiGroupNames = new string[] { };
				options.Version = "1.1";
				options.AddSecurity("Basic", Enumerable.Empty<string>(), new NSwag.OpenApiSecurityScheme
				{
					Type = NSwag.OpenApiSecuritySchemeType.Basic,
					Name = "Authorization",
					In = NSwag.OpenApiSecurityApiKeyLocation.Header,
					Description = "Provide Basic Authentication"
				});
				// Marks each operation in the OpenAPI document as needing the Basic scheme
				// declared above.
				options.OperationProcessors.Add(new NSwag.Generation.Processors.Security.AspNetCoreOperationSecurityScopeProcessor("Basic"));
			});

			services.AddHttpsRedirection(options =>
			{
				options.RedirectStatusCode = StatusCodes.Status307TemporaryRedirect;
				// The redirect target port is taken from the HttpPort setting.
				options.HttpsPort = Program.Settings.HttpPort;
			});

			// No Basic authentication here: no route of this host asks for it and its settings hold
			// no user.

			services.AddLogging(c =>
			{
				// Removes the default logging providers, leaving logging to Serilog.
				c.ClearProviders();
			});
		}

		// This method gets called by the runtime. Use this method to configure the HTTP request pipeline.
		public void Configure(IApplicationBuilder app, IWebHostEnvironment env, IHostApplicationLifetime lifetime)
		{
			// Routing runs before authentication and authorization, so the endpoint being called
			// is already known when access is checked.
			app.UseRouting();
			app.UseAuthentication();
			app.UseAuthorization();
			app.UseHttpsRedirection();
			app.UseMiddleware<LoggerMiddleware>();

			app.UseEndpoints(endpoints =>
			{
				endpoints.MapControllers();
			});

			// Register the Swagger UI and the Swagger generator middleware
			// Add web UIs to interact with the document
			app.UseSwaggerUi(); // UI at "/swagger/index.html"

			// Add OpenAPI 3.0 document serving middleware
			app.UseOpenApi();

			// Runs OnShutdown when the host starts stopping.
			lifetime.ApplicationStopping.Register(OnShutdown);
		}

		public void OnShutdown()
		{
			Logger.Debug("Shutdown called.");
		}

		
		private static readonly Serilog.ILogger Logger = Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);
	}
}
