/*
 * Builds and boots the management server's ASP.NET Core host in a fixed sequence. Startup stores
 * the configuration and the global container, and BuildApplication sets up Kestrel, MVC, OpenAPI
 * and all service registrations. Build then creates the provider, ConfigureApplication lays out
 * the request pipeline, and two start-up passes resolve singletons and call their Init, Run and
 * load methods in an order where later steps use data loaded by earlier ones. State is shared
 * through instance fields set by Startup and read later, notably the configuration root and the
 * HTTPS certificate selector that ConfigureApplication fills in after the Kestrel options were
 * registered. Two nested processors adjust the generated OpenAPI document and schemas for code
 * generation.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Connections;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.ResponseCompression;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.FeatureManagement;
using NJsonSchema;
using NJsonSchema.Generation;
using NSwag;
using NSwag.Generation.Processors;
using NSwag.Generation.Processors.Contexts;
using Quartz.Spi;
using Serilog;
using LocationService;
using Dratavo.Connect.CloudLinkIntegration;
using Dratavo.Connect.Common.ApiRateLimit;
using Dratavo.Connect.Common.Archival;
using Dratavo.Connect.Common.Certificate;
using Dratavo.Connect.Common.Definitions;
using Dratavo.Connect.Common.Encryption;
using Dratavo.Connect.Common.JobSchedule;
using Dratavo.Connect.Common.Json;
using Dratavo.Connect.Common.Jwt;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.Common.RateLimiting;
using Dratavo.Connect.Common.ResourceManagement;
using Dratavo.Connect.Common.Timers;
using Dratavo.Connect.Email;
using Dratavo.Connect.GoogleCloud;
using Dratavo.Connect.LoggingService.Client.Network;
using Dratavo.Connect.LoggingService.Utilities.Telemetry;
using Dratavo.Connect.ManagementServer.Cache;
using Dratavo.Connect.ManagementServer.Cache.Telemetry;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.Database.DeviceTypeDefinition;
using Dratavo.Connect.ManagementServer.Database.Installer;
using Dratavo.Connect.ManagementServer.DataStructures.Settings;
using Dratavo.Connect.ManagementServer.ErrorHandling;
using Dratavo.Connect.ManagementServer.Filters;
using Dratavo.Connect.ManagementServer.OwinMiddleware;
using Dratavo.Connect.ManagementServer.Rules.Engine2;
using Dratavo.Connect.ManagementServer.SchedulerJobs;
using Dratavo.Connect.ManagementServer.SchedulerJobs.AutoEnrollment;
using Dratavo.Connect.ManagementServer.SchedulerJobs.CertificateAutoRenewal;
using Dratavo.Connect.ManagementServer.Services;
using Dratavo.Connect.ManagementServer.Services.Actions;
using Dratavo.Connect.ManagementServer.Services.Actions.ActionTracking;
using Dratavo.Connect.ManagementServer.Services.Actions.Global;
using Dratavo.Connect.ManagementServer.Services.ActionScheduling;
using Dratavo.Connect.ManagementServer.Services.ActionWorkflow;
using Dratavo.Connect.ManagementServer.Services.ActivityTracking;
using Dratavo.Connect.ManagementServer.Services.ApiRateLimit;
using Dratavo.Connect.ManagementServer.Services.Cache;
using Dratavo.Connect.ManagementServer.Services.Canvases;
using Dratavo.Connect.ManagementServer.Services.Certificate;
using Dratavo.Connect.ManagementServer.Services.Certificate.Renewal;
using Dratavo.Connect.ManagementServer.Services.CertifiedDevices;
using Dratavo.Connect.ManagementServer.Services.Charts;
using Dratavo.Connect.ManagementServer.Services.CloudLink;
using Dratavo.Connect.ManagementServer.Services.Communication;
using Dratavo.Connect.ManagementServer.Services.Configuration;
using Dratavo.Connect.ManagementServer.Services.DataCollection;
using Dratavo.Connect.ManagementServer.Services.Database;
using Dratavo.Connect.ManagementServer.Services.Database.ActivityTracking;
using Dratavo.Connect.ManagementServer.Services.Database.AuditLogging;
using Dratavo.Connect.ManagementServer.Services.Database.Helpers;
using Dratavo.Connect.ManagementServer.Services.Database.Licensing;
using Dratavo.Connect.ManagementServer.Services.DeviceConnectionStatus;
using Dratavo.Connect.ManagementServer.Services.DeviceFirmware;
using Dratavo.Connect.ManagementServer.Services.DeviceGroups;
using Dratavo.Connect.ManagementServer.Services.DevicesRemoteControl;
using Dratavo.Connect.ManagementServer.Services.DeviceTypes;
using Dratavo.Connect.ManagementServer.Services.DeviceViews;
using Dratavo.Connect.ManagementServer.Services.DocGeneration;
using Dratavo.Connect.ManagementServer.Services.Encryption;
using Dratavo.Connect.ManagementServer.Services.FileStore;
using Dratavo.Connect.ManagementServer.Services.GoogleCloud;
using Dratavo.Connect.ManagementServer.Services.GroupMappings;
using Dratavo.Connect.ManagementServer.Services.Helpers;
using Dratavo.Connect.ManagementServer.Services.Installer;
using Dratavo.Connect.ManagementServer.Services.Ldap;
using Dratavo.Connect.ManagementServer.Services.Licensing;
using Dratavo.Connect.ManagementServer.Services.Logging;
using Dratavo.Connect.ManagementServer.Services.Macros;
using Dratavo.Connect.ManagementServer.Services.Messaging;
using Dratavo.Connect.ManagementServer.Services.OAuthHelpers;
using Dratavo.Connect.ManagementServer.Services.PrintServer;
using Dratavo.Connect.ManagementServer.Services.Profiles;
using Dratavo.Connect.ManagementServer.Services.Properties;
using Dratavo.Connect.ManagementServer.Services.ProtocolAdapters;
using Dratavo.Connect.ManagementServer.Services.ProtocolDefinitions;
using Dratavo.Connect.ManagementServer.Services.Registry;
using Dratavo.Connect.ManagementServer.Services.ResourceManagement;
using Dratavo.Connect.ManagementServer.Services.Rollback;
using Dratavo.Connect.ManagementServer.Services.Rules;
using Dratavo.Connect.ManagementServer.Services.SemanticEngine;
using Dratavo.Connect.ManagementServer.Services.StoredProperties;
using Dratavo.Connect.ManagementServer.Services.StoredProperties.CsvExportImport;
using Dratavo.Connect.ManagementServer.Services.Tenants;
using Dratavo.Connect.ManagementServer.Services.UnitConversion;
using Dratavo.Connect.ManagementServer.Slack;
using Dratavo.Connect.ManagementServer.Utilities;
using Dratavo.Connect.ManagementServer.Utilities.Api;
using Dratavo.Connect.ManagementServer.Utilities.DbTableStats;
using Dratavo.Connect.MobicontrolIntegration;
using Dratavo.Connect.Pdf;
using Dratavo.Connect.ProtocolDefinitions.Models.Profile;
using Dratavo.Connect.SemanticEngine;
using Dratavo.Connect.RalroFen.ActivationService;
using Dratavo.Connect.RalroFen.Licensing;
using Dratavo.Connect.RalroFen.Location;
using Dratavo.Connect.RalroFen.Notifications;
using Dratavo.Connect.RalroFen.SMSClient;
using Dratavo.Connect.Telemetry;
using Dratavo.Connect.TransactionEngine;
using Dratavo.Connect.TransactionEngine.Connections;
using Dratavo.Connect.TransactionEngine.MessageHandlers;
using Dratavo.Connect.TransactionEngine.Transactions;
using Dratavo.Connect.XsightIntegration;

namespace Dratavo.Connect.ManagementServer;

/// <summary>
/// Instance methods depend on Startup having set configuration, productVersion and
/// globalServicesContainer first. The static methods take everything they need as parameters and
/// can run without an instance.
/// </summary>
public class ServerStartup
{
    /// <summary>
    /// Logger tagged with ServerStartup as its source context. The type is found through reflection
    /// on the static initializer's declaring type, so every message from this class carries that
    /// context.
    /// </summary>
    private static readonly Serilog.ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);

    /// <summary>
    /// Container of services built before this host. Startup stores it so BuildApplication can
    /// resolve the database context factory and copy the container's registrations into the ASP.NET
    /// Core service collection.
    /// </summary>
    private GlobalServicesContainer globalServicesContainer;
    /// <summary>
    /// Picks the server certificate per TLS connection from the connection and the requested host
    /// name. It is null until ConfigureApplication copies it from ICertificateService, which
    /// happens after BuildApplication has registered the Kestrel HTTPS defaults that read it.
    /// </summary>
    private Func<ConnectionContext, string, X509Certificate2> KestrelCertificateSelector;
    /// <summary>
    /// 1 &lt;&lt; 30 is 1,073,741,824 bytes (1 GiB). The same value caps both Kestrel's request
    /// body size and multipart form bodies, so the two limits agree.
    /// </summary>
    public const long MaxRequestBodySizeBytes = 1 << 30;
    /// <summary>
    /// Configuration root handed to Startup. It is read by BuildApplication, DefineConfigurations,
    /// ConfigureApplication and the traces logger callback in ConfigureTelemetry.
    /// </summary>
    private IConfigurationRoot configuration;
    /// <summary>
    /// Version string placed into the internal and public OpenAPI documents that BuildApplication
    /// configures.
    /// </summary>
    private string productVersion;

    /// <summary>
    /// Sets up only MVC, API versioning and the code-generation OpenAPI document on the collection
    /// it receives, with none of the service registrations that BuildApplication performs.
    /// </summary>
    public void ConfigureServices(IServiceCollection services)
    {
        // Registration of ASP.NET Core (MVC framework) services.
        services.AddMvc();
        // Configure api versioning for the application
        services.ConfigureApiVersioning();
        // Configure openapi for generating api for codegen before an app is built
        services.ConfigureOpenApiDocForCodeGen();
    }

    public void Configure(IServiceCollection services)
    {
    }

    /// <summary>
    /// The order matters. BuildApplication needs the stored configuration and container, Build
    /// freezes the service collection, ConfigureApplication needs the built provider to fetch the
    /// certificate service, and the two start-up passes resolve singletons from that provider. The
    /// host is returned without being started, and any exception from these steps propagates to the
    /// caller.
    /// </summary>
    public async Task<IHost> Startup(GlobalServicesContainer globalContainer, IConfigurationRoot configuration, string productVersion)
    {
        // Stored before BuildApplication runs, because it and ConfigureApplication read these
        // fields rather than taking parameters.
        this.configuration = configuration;
        this.productVersion = productVersion;
        globalServicesContainer = globalContainer;
        // ContentRootPath is the application's base directory, so content-relative lookups don't
        // depend on the process working directory.
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions
            {
                ContentRootPath = AppContext.BaseDirectory
            });
        
        BuildApplication(builder);

        // After Build the service collection is read-only, so every registration has to happen
        // inside BuildApplication, before this line.
        var application = builder.Build();
        
        ConfigureApplication(application);

        // Passing true for bossMode reaches only IIdentityService.InitializeAsync inside the
        // common pass.
        await StartupCommonServicesAsync(application.Services, true);
        
        // Runs only after the common pass has finished, because it uses services that pass
        // initialized. For example, IActionFiringService gets its Init there and is then handed to
        // IRulesService2.
        await StartupActiveMsInstanceServicesAsync(application.Services);

        return application;
    }

    /// <summary>
    /// Configures Kestrel, logging, feature flags, forwarded headers, rate limiting, HSTS,
    /// controllers and OpenAPI, then copies the global container's registrations and the common
    /// ones into the builder. A short-lived database context is opened for DefineConfigurations and
    /// disposed when the method returns.
    /// </summary>
    private void BuildApplication(WebApplicationBuilder builder){
        Log.Debug("BuildApplication....");
        // Binding addresses come from MSParameterInfo.ServerBindUrl. UseUrls takes one string,
        // which may list several addresses separated by semicolons.
        builder.WebHost.UseUrls(MSParameterInfo.ServerBindUrl);
        builder.WebHost.UseKestrel(serverOptions =>
        {
            serverOptions.Limits.MaxRequestBodySize = MaxRequestBodySizeBytes; 
            // The lambda reads KestrelCertificateSelector when Kestrel applies its HTTPS defaults,
            // not when it is registered here, so it sees the value ConfigureApplication assigns
            // after Build.
            serverOptions.ConfigureHttpsDefaults(opt =>
            {
                opt.ServerCertificateSelector = KestrelCertificateSelector;
                // HTTPS endpoints accept only TLS 1.2 and 1.3, so clients offering only older
                // protocol versions fail the handshake.
                opt.SslProtocols = System.Security.Authentication.SslProtocols.Tls12 | 
                System.Security.Authentication.SslProtocols.Tls13;
            });
        });
        
        // Removes the default logging providers that the builder adds, so framework logging goes
        // to no provider unless one is added back later.
        builder.Logging.ClearProviders();
        // Feature flags are read from the same configuration root. StartupCommonServicesAsync
        // later logs each flag and checks DirectPrint through IFeatureManagerSnapshot.
        builder.Services.AddFeatureManagement(configuration);
        
        // Forwarded header options come from configuration and pair with UseConnectForwardedHeader
        // at the very start of the pipeline.
        builder.Services.ConfigureConnectForwardedHeader(configuration);
        // The rate limiting policies are the set listed in
        // ApiRateLimitHelper.ExistingRateLimitationPolicies. UseConnectRateLimiters in
        // ConfigureApplication applies them after UseRouting.
        builder.Services.ConfigureConnectRateLimiters(configuration, ApiRateLimitHelper.ExistingRateLimitationPolicies);

        // Add HSTS options for enhanced security
        builder.Services.AddHsts(options =>
        {
            // Preload and IncludeSubDomains add those directives to the header. A MaxAge of 60
            // days gives max-age=5184000 seconds (60 × 86,400). The header itself is sent by
            // UseHsts in ConfigureApplication.
            options.Preload = true;
            options.IncludeSubDomains = true;
            options.MaxAge = TimeSpan.FromDays(60);
        });

        // The controllers registered here serve the endpoints that MapControllers maps at the end
        // of ConfigureApplication.
        builder.Services.AddControllers(
            options => 
            {
                // Inserting at index 0 puts this formatter ahead of the built-in ones. MVC tries
                // output formatters in list order, so this one gets the first chance to write each
                // action result.
                options.OutputFormatters.Insert(0, new HttpResponseMessageOutputFormatter());
                // Added globally, so LogInvalidInputFilterAttribute runs for every controller
                // action, not only for actions decorated with it.
                options.Filters.Add<LogInvalidInputFilterAttribute>();
            }
            )
            .AddJsonOptions(options =>
            {
                // Applies the project's shared serializer defaults to the options MVC uses for
                // controller request and response bodies.
                JsonSerializerUtilities.UpdateOptionsWithDefaults(options.JsonSerializerOptions);
            });

        // This builder's collection is separate from any collection passed to ConfigureServices,
        // so versioning and both OpenAPI documents are set up again here for the running host.
        builder.Services.ConfigureApiVersioning();
        builder.Services.ConfigureOpenApiDocInternal(productVersion);
        builder.Services.ConfigureOpenApiDocPublic(productVersion);

        // The factory comes from the global container built before this host. The request-scoped
        // context and the start-up context below are both created by this same factory instance.
        var dbFactory = globalServicesContainer.Resolve<IMsDbContextFactory>();
        // Each request scope gets a new context from the factory. The container disposes it when
        // the scope ends, because the container created it through this delegate.
        builder.Services.AddScoped<ApplicationDbContext>(_ => dbFactory.CreateNewApplicationDbContext());

        // Global registrations go in first and RegisterCommonServices second. For a service
        // registered by both, a single-instance resolve returns the later registration, while an
        // IEnumerable resolve returns both.
        globalServicesContainer.RegisterIntoIOC(builder.Services);
        RegisterCommonServices(builder.Services);

        // Opened only for DefineConfigurations and disposed by the using declaration when
        // BuildApplication returns. It is not the context that requests use.
        using var dbCtx = dbFactory.CreateNewApplicationDbContext();
        DefineConfigurations(builder.Services, dbCtx);
        DefineCommonConfigurations(builder.Services, configuration);
        Log.Debug("BuildApplication done");
    }

    /// <summary>
    /// Adds request decompression, response compression, the multipart limit, telemetry and
    /// workflow settings. Telemetry settings are bound twice: once now to decide whether telemetry
    /// is registered at all, and once as options for services that inject TelemetrySettings.
    /// </summary>
    public void DefineConfigurations(IServiceCollection services, ApplicationDbContext dbContext)
    {
        services.AddRequestDecompression();
        services.AddResponseCompression(options =>
        {
            // Compression over HTTPS is off by default in ASP.NET Core. This turns it on for HTTPS
            // responses whose content type qualifies.
            options.EnableForHttps = true;
        });
        // SmallestSize trades CPU time for the best gzip ratio on every compressed response.
        services.Configure<GzipCompressionProviderOptions>(options => options.Level = CompressionLevel.SmallestSize);
        services.Configure<FormOptions>(x =>
        {
            // Matches the Kestrel body limit of 1 GiB. The framework default multipart limit is
            // 134,217,728 bytes (128 MB), which would otherwise reject larger form uploads before
            // the Kestrel limit is reached.
            x.MultipartBodyLengthLimit = MaxRequestBodySizeBytes; 
        });
        
        var telemetrySettingsSection = configuration.GetSection("AppSettings").GetSection("telemetrySettings");
        // Get binds the section immediately and returns null when it is absent. In that case
        // ConfigureTelemetry registers nothing.
        ConfigureTelemetry(services, telemetrySettingsSection.Get<TelemetrySettings>());
        services.Configure<TelemetrySettings>(telemetrySettingsSection);
        
        var workflowSection = configuration.GetSection("AppSettings").GetSection("workflowSettings");
        // Unlike the sections in DefineCommonConfigurations, this one has no Exists check. A
        // missing workflowSettings section is logged as null, and services then receive a
        // default-constructed WorkflowSettings.
        LogConfigSection<WorkflowSettings>(workflowSection, "workflowSettings");
        services.Configure<WorkflowSettings>(workflowSection);
    }

    /// <summary>
    /// Static, so it needs the configuration root passed in. Each of the three sections under
    /// AppSettings must exist, or start-up stops with an exception naming the missing one. The
    /// checks run in the order actionScheduler, activityTracking, resourceMonitor, so only the
    /// first missing section is reported.
    /// </summary>
    public static void DefineCommonConfigurations(IServiceCollection services, IConfigurationRoot configuration)
    {
        services.AddFeatureManagement(configuration);
        var actionSchedulerSection = configuration.GetSection("AppSettings").GetSection("actionScheduler");
        if (!actionSchedulerSection.Exists())
        {
            throw new Exception("missing config for actionScheduler");
        }
        // Logs the bound values as JSON before registering them, so the effective settings appear
        // in the start-up log.
        LogConfigSection<ActionSchedulerConfig>(actionSchedulerSection, "actionScheduler");
        services.Configure<ActionSchedulerConfig>(actionSchedulerSection);
        
        var activityTrackingSection = configuration.GetSection("AppSettings").GetSection("activityTracking");
        if (!activityTrackingSection.Exists())
        {
            throw new Exception("missing config for activityTracking");
        }
        LogConfigSection<ActivityTrackingConfig>(activityTrackingSection, "activityTracking");
        services.Configure<ActivityTrackingConfig>(activityTrackingSection);

        // resourceMonitor binds to ResourcesConfiguration, which the ResourceMonitor singleton
        // registered in RegisterCommonServices can receive as options.
        var resourceMonitorSection = configuration.GetSection("AppSettings").GetSection("resourceMonitor");
        if (!resourceMonitorSection.Exists())
        {
            throw new Exception("missing config for resourceMonitor");
        }
        LogConfigSection<ResourcesConfiguration>(resourceMonitorSection, "resourceMonitor");
        services.Configure<ResourcesConfiguration>(resourceMonitorSection);
    }

    /// <summary>
    /// Builds the middleware pipeline. Each Use call wraps the ones registered after it, so the
    /// order decides which stages see a request first and which can end it early.
    /// </summary>
    public void ConfigureApplication(WebApplication app)
    {
        // Must run after Build, because the certificate service comes from the built provider. If
        // ICertificateService were not registered, GetService would return null and the next line
        // would throw.
        var certificateService = app.Services.GetService<ICertificateService>();
        // Stores the selector in the field that the Kestrel HTTPS defaults lambda reads.
        KestrelCertificateSelector = certificateService.RunTimeHttpsCertificateSelector;

        // Placed first so that whatever it changes about the request is visible to every later
        // stage, including logging and HTTPS redirection.
        app.UseConnectForwardedHeader(configuration);

        // Moves MSParameterInfo.WebBasePath from the request path into PathBase, so static files,
        // routing and Swagger below match paths relative to that base. Requests outside the base
        // pass through with their path unchanged.
        app.UsePathBase(MSParameterInfo.WebBasePath);
        // WebSocket support is added before the custom upgrade handler on the next line, which
        // relies on the WebSocket feature that this middleware puts on the request.
        app.UseWebSockets();
        app.Use(WebSocketManager.UpgradeToWebSocketsAsync);
        // Response compression sits early so it wraps the output of everything after it, including
        // static files and controllers. Request decompression then unpacks compressed bodies
        // before later stages read them.
        app.UseResponseCompression();
        app.UseRequestDecompression();
        // The logger wraps the exception handler, so it also sees requests whose errors the
        // handler turns into responses. The handler covers every stage registered after it.
        app.UseMiddleware<LoggerMiddleware>();
        app.UseConnectExceptionHandler();

        // License checking sees each request before HSTS, HTTPS redirection, the security and
        // token middleware, static files and controllers.
        app.UseMiddleware<LicenseCheckMiddleware>();

        // HSTS headers are added only to HTTPS responses. Plain HTTP requests are redirected to
        // HTTPS by the next stage.
        app.UseHsts();
        app.UseHttpsRedirection();

        app.UseMiddleware<SecurityMiddleware>();
        app.UseMiddleware<TokenContexterMiddleware>();
        app.UseMiddleware<HttpTunnelMiddleware>();

        // PhysicalFileProvider cannot be built over a missing directory. Here the process logs the
        // missing path and ends with exit code 0 before the file server is set up.
        if (!Directory.Exists(MSParameterInfo.WebServerRoot))
        {
            Log.Error("The webServerRoot path :: {WebServerRoot} does not exist.", MSParameterInfo.WebServerRoot);
            Environment.Exit(0);
        }
        
        app.UseMiddleware<StaticFileMiddleware>();
        // Serves files from the web root with directory listing off. Because it sits before
        // routing, rate limiting, CORS and authentication, a request that matches a file is
        // answered here without passing through those stages.
        var fileServerOptions = new FileServerOptions
        {
            EnableDirectoryBrowsing = false,
            EnableDefaultFiles = true,
            FileProvider = new PhysicalFileProvider(MSParameterInfo.WebServerRoot),
        };
        // Replacing the default list means only index.html is tried as a default document, not
        // default.htm, default.html or index.htm.
        fileServerOptions.DefaultFilesOptions.DefaultFileNames = new List<string> { "index.html" };
        fileServerOptions.StaticFileOptions.ContentTypeProvider = new CustomContentTypeProvider();
        app.UseFileServer(fileServerOptions);
        app.UseRouting();
        // Placed after UseRouting, so limiter policies can be matched to the selected endpoint.
        app.UseConnectRateLimiters(configuration);
        // Allows any method and header, with credentials, only from the listed origins. ASP.NET
        // Core refuses AllowCredentials combined with a wildcard origin, so the origins must be
        // named.
        app.UseCors(x => x.WithOrigins(MSParameterInfo.CorsAllowedOrigins).AllowAnyMethod().AllowCredentials().AllowAnyHeader());
        // Receives WebBasePath because UsePathBase has already removed it from the request path
        // that this stage sees.
        app.UseOpenApiDocsWithSwaggerUi(MSParameterInfo.WebBasePath);
        // Authentication and authorization sit between UseRouting and UseEndpoints so they can
        // read endpoint metadata, such as authorization attributes, on the matched controller
        // action.
        app.UseAuthentication();
        app.UseAuthorization();
        app.UseEndpoints(endpoints =>
        {
            // Only attribute-routed controllers are mapped, because no conventional route template
            // is added.
            endpoints.MapControllers();
        });
    }

    // ReSharper disable once UnusedMember.Global
    public class OpenApiDocumentProcessor : IDocumentProcessor
    {    
        /// <summary>
        /// Loosens required flags for code generation. A parameter becomes optional if it is
        /// nullable or is a query or body parameter, except one named exactly "body", which keeps
        /// its flag. Separately, canvasType and canvasId become optional whatever their kind.
        /// Example: a non-nullable path parameter id stays required, a query parameter page becomes
        /// optional, a body parameter named body is left untouched, and a path parameter canvasId
        /// becomes optional.
        /// </summary>
        public void Process(DocumentProcessorContext context)
        {
            foreach (var apiOperation in context.Document.Operations)
            {    
                foreach (var parameter in apiOperation.Operation.Parameters)    
                {    
                    // treat nullable params as optional in the codegen
                    if (parameter.IsNullable(SchemaType.OpenApi3) || (parameter.Kind == OpenApiParameterKind.Query || parameter.Kind == OpenApiParameterKind.Body))
                    {    
                        if (parameter.Name != "body")
                        {
                            parameter.IsRequired = false;
                        }
                    }

                    // string.Equals here is ordinal and case-sensitive, so names such as CanvasId
                    // or canvasID keep their flags.
                    if (parameter.Name.Equals("canvasType") || parameter.Name.Equals("canvasId"))
                    {
                        parameter.IsRequired = false;
                    }
                }    
            }
        }    
    }

    // ReSharper disable once UnusedMember.Global
    public class MarkAsRequiredIfNonNullableSchemaProcessor : ISchemaProcessor
    {
        /// <summary>
        /// Marks each non-nullable schema property as required. Nullable properties are left as
        /// they were, not forced to optional. Example: a non-nullable Count and a nullable Name
        /// leave Count required and Name unchanged.
        /// </summary>
        public void Process(SchemaProcessorContext context)
        {
            // Properties is keyed by property name; only the value is needed here.
            foreach (var (_, property) in context.Schema.Properties)
            {
                if (!property.IsNullable(SchemaType.OpenApi3))
                {
                    property.IsRequired = true;
                }
            }
        }
    }

    /// <summary>
    /// Registers most services as singletons, so one instance per provider serves every request and
    /// job. Most job classes, the CSV import strategies, and the report and PDF builders are
    /// transient and are built fresh on each resolve. Any failure is logged and rethrown, which
    /// aborts BuildApplication.
    /// </summary>
    public static void RegisterCommonServices(IServiceCollection container)
    {
        try
        {
            Log.Debug("RegisterUnityContainer() starting");

            // Registration order does not control construction. Singletons are built on first
            // resolve, and the two start-up passes trigger those resolves in their own order.
            container.AddSingleton<ITimeTimerFactory, DefaultTimeTimerFactory>();
            // Registers the existing static instance, so services injecting ITelemetryService
            // share MetricsStaticService.Instance with code that uses it directly.
            container.AddSingleton<ITelemetryService>(MetricsStaticService.Instance);
            container.AddSingleton<IFrontendTelemetryService, FrontendTelemetryService>();
            container.AddSingleton<IFeatureToggleService, FeatureToggleService>();

            Log.Debug("RegisterUnityContainer() DTD DB Context Factory");
            // Built here from MSParameterInfo.SqlConnectionStringDtd rather than by the container.
            // The container hands out this one instance and, as with every instance passed in
            // directly, does not dispose it.
            var dtdDbContextFactory = new DtdDbContextFactory(MSParameterInfo.SqlConnectionStringDtd.connectionStringUseable);
            container.AddSingleton<IDtdDbContextFactory>(dtdDbContextFactory);

            Log.Debug("RegisterUnityContainer() Installer DB Context Factory");
            // Same pattern as the factory above, built from the installer connection string in
            // MSParameterInfo.
            var installerDbContextFactory = new InstallerDbContextFactory(MSParameterInfo.SqlConnectionStringInstaller.connectionStringUseable);
            container.AddSingleton<IInstallerDbContextFactory>(installerDbContextFactory);

            Log.Debug("RegisterUnityContainer() Semantic Engine");
            // The semantic engine is created immediately, during registration and before the
            // provider exists, and then shared as one instance.
            container.AddSingleton(SemanticEngineFactory.CreateSemanticEngine());
            container.AddSingleton<ISemanticEngineService, SemanticEngineService>();
            container.AddSingleton<ITranslationService, TranslationService>();

            Log.Debug("RegisterUnityContainer() Transaction server");
            container.AddSingleton<ITransactionEngine, TransactionEngine.TransactionEngine>();

            Log.Debug("RegisterUnityContainer() DB Services");
            container.AddSingleton<IDatabaseTableStatsFactory, DatabaseTableStatsFactory>();
            container.AddSingleton<ISettingsDatabaseService, SettingsDatabaseService>();
            container.AddSingleton<IProtocolsDatabaseService, ProtocolsDatabaseService>();
            container.AddSingleton<IDevicesDatabaseService, DevicesDatabaseService>();
            container.AddSingleton<IDeviceGroupsDatabaseService, DeviceGroupsDatabaseService>();
            container.AddSingleton<IDeviceTypesDatabaseService, DeviceTypesDatabaseService>();
            container.AddSingleton<IDeviceStatusFlagHistoriesDatabaseService, DeviceStatusFlagHistoriesDatabaseService>();
            container.AddSingleton<IRulesDatabaseService, RulesDatabaseService>();
            container.AddSingleton<INotesDatabaseService, NotesDatabaseService>();
            // Built directly so it receives the per-user refresh-token cap from
            // MSParameterInfo.OAuthRefreshTokenMaxPerUser.
            container.AddSingleton<IOAuthApiDatabaseService>(new OAuthApiDatabaseService(MSParameterInfo.OAuthRefreshTokenMaxPerUser));
            container.AddSingleton<IProtocolAdaptersDatabaseService, ProtocolAdaptersDatabaseService>();
            container.AddSingleton<ISavedReportQueryDatabaseService, SavedReportQueryDatabaseService>();
            container.AddSingleton<IHistoricalStateDatabaseService, HistoricalStateDatabaseService>();
            container.AddSingleton<ISecurityDatabaseService, SecurityDatabaseService>();
            container.AddSingleton<DbQueryExecutor>();
            container.AddSingleton<IUserRolesFilteringHelper, UserRolesFilteringHelper>();
            container.AddSingleton<IConditionEvaluator, ConditionEvaluator>();
            container.AddSingleton<IProtocolInstancesDatabaseService, ProtocolInstancesDatabaseService>();
            container.AddSingleton<IProtocolToProtocolAdapterDatabaseService, ProtocolToProtocolAdapterDatabaseService>();
            container.AddSingleton<IEmailTemplateDatabaseService, EmailTemplateDatabaseService>();
            container.AddSingleton<IAutoEnrollmentScheduleDatabaseService, AutoEnrollmentScheduleDatabaseService>();
            container.AddSingleton<IIdentityDatabaseService, IdentityDatabaseService>();
            container.AddSingleton<IReportScheduleDatabaseService, ReportScheduleDatabaseService>();
            container.AddSingleton<IDataFromDeviceDatabaseService, DataFromDeviceDatabaseService>();
            container.AddSingleton<IDeviceImagesDatabaseService, DeviceImagesDatabaseService>();
            container.AddSingleton<ICanvasDatabaseService, CanvasDatabaseService>();
            container.AddSingleton<ISMSLimitInfoDatabaseService, SMSLimitInfoDatabaseService>();
            container.AddSingleton<IGroupMappingsDatabaseService, GroupMappingsDatabaseService>();
            container.AddSingleton<ICATemplateDatabaseService, CATemplateDatabaseService>();
            container.AddSingleton<ICertificateTemplateDatabaseService, CertificateTemplateDatabaseService>();
            container.AddSingleton<IDeviceCertificateDatabaseService, DeviceCertificateDatabaseService>();
            container.AddSingleton<INetworkInventoryDatabaseService, NetworkInventoryDatabaseService>();
            container.AddSingleton<ILoggingServerSettingDatabaseService, LoggingServerSettingDatabaseService>();
            container.AddSingleton<ISlackMessageTemplateDatabaseService, SlackMessageTemplateDatabaseService>();
            container.AddSingleton<IAuditLoggingDatabaseService, AuditLoggingDatabaseService>();
            container.AddSingleton<IMacrosDatabaseService, MacrosDatabaseService>();
            container.AddSingleton<ICloudLinkDatabaseService, CloudLinkDatabaseService>();
            container.AddSingleton<IInstallerDatabaseService, InstallerDatabaseService>();
            container.AddSingleton<ISavedSearchesDatabaseService, SavedSearchesDatabaseService>();
            container.AddSingleton<IDeviceFirmwareDatabaseService, DeviceFirmwareDatabaseService>();
            container.AddSingleton<IActivityTrackingDatabaseService, ActivityTrackingDatabaseService>();
            container.AddSingleton<IStoredPropertyDeviceGroupDatabaseService, StoredPropertyDeviceGroupDatabaseService>();

            container.AddSingleton<IActivityTrackingDbSynchronizer, ActivityTrackingDbSynchronizer>();
            container.AddSingleton<IActivityTrackingService, ActivityTrackingService>();
            container.AddSingleton<IResourceMonitor, ResourceMonitor>();
            // Forwarding factory: resolving IResourceTracker returns the same ResourceMonitor
            // instance as IResourceMonitor, not a second one.
            container.AddSingleton<IResourceTracker>(s => s.GetRequiredService<IResourceMonitor>());
            Log.Debug("RegisterUnityContainer() Global Proxy Service");
            container.AddSingleton<IGlobalProxyService, GlobalProxyService>();
            container.AddSingleton<IExternalIntegrationLoggerService, ExternalIntegrationLoggerService>();
            container.AddSingleton<IEmailSender, EmailSender>();
            container.AddSingleton<ICertificateService, CertificateService>();
            container.AddSingleton<ICertificateEncryptionUtilities,CertificateEncryptionUtilities>();
            container.AddSingleton<ICertificateUtilities,CertificateUtilities>();
            container.AddSingleton<ICATemplateService, CATemplateService>();
            container.AddSingleton<ICertificateTemplateService, CertificateTemplateService>();
            container.AddSingleton<ICertificateManagementService, CertificateManagementService>();
            container.AddSingleton<ICertificateActionFiringService, CertificateActionFiringService>();
            container.AddSingleton<IDeviceActionFiringService, DeviceActionFiringService>();
            container.AddSingleton<IDataFromDeviceService, DataFromDeviceService>();
            container.AddSingleton<ICertificationAuthorityManagerFactory, CertificationAuthorityManagerFactory>();
            container.AddSingleton<IArchivalUtilities, ArchivalUtilities>();
            container.AddSingleton<IActionConfigurationService, ActionConfigurationService>();
            container.AddSingleton<IActionConfigurationDatabaseService, ActionConfigurationDatabaseService>();

            Log.Debug("RegisterUnityContainer() Device State");
            container.AddSingleton<IDeviceStateProcessingService, DeviceStateProcessingService>();

            Log.Debug("RegisterUnityContainer() Protocol Definitions and Device Views");
            container.AddSingleton<IDeviceViewService, DeviceViewService>();
            container.AddSingleton<IProtocolDefinitionService, ProtocolDefinitionService>();

            Log.Debug("RegisterUnityContainer() Profiles");
            container.AddSingleton<IPropertyService, PropertyService>();
            container.AddSingleton<IProfileAndStateParserService, ProfileAndStateParserService>();

            Log.Debug("RegisterUnityContainer() Communications");
            container.AddSingleton<ICommunicationService, CommunicationService>();
            container.AddSingleton<IBrowserNotificationService, BrowserNotificationService>();

            Log.Debug("RegisterUnityContainer() Data Collection");
            container.AddSingleton<IDataCollectionService, DataCollectionService>();
            container.AddSingleton<IDataReportingService, DataReportingService>();
            container.AddSingleton<IDataReportingAccessControl, DataReportingAccessControl>();

            Log.Debug("RegisterUnityContainer() Certified Devices");
            container.AddSingleton<ICertifiedDevicesService, CertifiedDevicesService>();

            Log.Debug("RegisterUnityContainer() Network Inventory Services");
            container.AddSingleton<INetworkInventoryService, NetworkInventoryService>();

            Log.Debug("RegisterUnityContainer() Services");
            container.AddSingleton<IRuleDeletionService, RuleDeletionService>();
            container.AddSingleton<IGroupDeletionService, GroupDeletionService>();
            container.AddSingleton<IMessageParser, MessageParser>();
            container.AddSingleton<IProtocolsService, ProtocolsService>();
            container.AddSingleton<IDeviceTypesService, DeviceTypesService>();
            container.AddSingleton<IDeviceApprovalService, DeviceApprovalService>();
            container.AddSingleton<IDevicesService, DevicesService>();
            container.AddSingleton<ISavedSearchesService, SavedSearchesService>();
            container.AddSingleton<IDeviceGroupService, DeviceGroupService>();
            container.AddSingleton<IDeviceRemoteControlService, DeviceRemoteControlService>();
            container.AddSingleton<IActionRulesService, ActionRulesService>();
            container.AddSingleton<IProtocolAdaptersService, ProtocolAdaptersService>();
            container.AddSingleton<IProtocolAdapterInMemoryService, ProtocolAdapterInMemoryService>();
            container.AddSingleton<IProtocolAdapterBossManagementService, ProtocolAdapterBossManagementService>();
            container.AddSingleton<IProtocolAdapterClusterStatusService, ProtocolAdapterClusterStatusService>();
            container.AddSingleton<IProtocolAdapterApiInstanceStatusConsensusService, ProtocolAdapterApiInstanceStatusConsensusService>();
            container.AddSingleton<IProtocolAdapterApiRegisteredConsensusService, ProtocolAdapterApiRegisteredConsensusService>();
            container.AddSingleton<IDeviceProtocolConnectionService, DeviceProtocolConnectionService>();
            container.AddSingleton<ISecurityService, SecurityService>();
            // Built by BuildPasswordHashingService on first resolve, which reads the hashing
            // settings from the database at that moment.
            container.AddSingleton<IPasswordHashingService>(BuildPasswordHashingService);
            container.AddSingleton<IEmailService, EmailService>();
            container.AddSingleton<IUserPasswordResetService, UserPasswordResetService>();
            container.AddSingleton<IHealthCheckService, HealthCheckService>();
            container.AddSingleton<IAuthenticationOptionsService, AuthenticationOptionsService>();
            container.AddSingleton<IIdentityService, IdentityService>();
            container.AddSingleton<ISAMLService, SAMLService>();
            container.AddSingleton<IIdentityClientAPI, IdentityClientAPI>();
            container.AddSingleton<ISAMLClientAPI, SAMLClientAPI>();
            container.AddSingleton<IDeviceTypesInMemoryService, DeviceTypesInMemoryService>();
            // Forwards to the IDeviceTypesInMemoryService singleton, so both interfaces share the
            // device types it loads during start-up.
            container.AddSingleton<IDevicePropertyTypeResolver>(sp => sp.GetService<IDeviceTypesInMemoryService>());
            container.AddSingleton<ICanvasService, CanvasService>();
            container.AddSingleton<ICanvasExportImportService, CanvasExportImportService>();
            container.AddSingleton<IDashboardImageService, DashboardImageService>();
            container.AddSingleton<IImageUploadRequestValidation, ImageUploadRequestValidation>();
            container.AddSingleton<IGroupMappingsService, GroupMappingsService>();
            container.AddSingleton<IFileStoreClient, FileStoreClient>();
            container.AddSingleton<IMsFileStoreService, MsFileStoreService>();
            container.AddSingleton<IDataFileCollector, DataFileCollector>();
            container.AddSingleton<IMsUrlService, MsUrlService>();
            container.AddSingleton<IConsistencyManager, ConsistencyManager>();
            container.AddSingleton<IPAClusterManager, PAClusterManagerService>();
            container.AddSingleton<IProtocolAdapterAssignedDevicesManagerService, ProtocolAdapterAssignedDevicesManagerService>();
            container.AddSingleton<IDevicePingActionInMemoryService, DevicePingActionInMemoryService>();
            container.AddSingleton<ISlackService, SlackService>();
            container.AddSingleton<ISlackApiClient, SlackApiClient>();
            container.AddSingleton<IAuditLogProcessorService, AuditLogProcessorService>();
            container.AddSingleton<IAuditLoggingService, AuditLoggingService>();
            container.AddSingleton<IMacrosService, MacrosService>();
            container.AddSingleton<ISyntheticPropertyResolveService, SyntheticPropertyResolveService>();
            container.AddSingleton<IAutoDiscoverDeviceService, AutoDiscoverDeviceService>();
            container.AddSingleton<IAuxiliaryPropertiesHelperService, AuxiliaryPropertiesHelperService>();
            container.AddSingleton<ISmsService, SmsService>();
            container.AddSingleton<IConnectSmsMessagingServiceClient, ConnectSmsMessagingServiceClient>();
            container.AddSingleton<ISMSTemplateDatabaseService, SMSTemplateDatabaseService>();
            container.AddSingleton<IGoogleCloudPubSubModuleFactory, GoogleCloudPubSubModule.GoogleCloudPubSubModuleFactory>();
            container.AddSingleton<IGoogleCloudPubSubService, GoogleCloudPubSubService>();
            container.AddSingleton<IGoogleCloudPubSubEventService, GoogleCloudPubSubEventService>();
            container.AddSingleton<IGoogleCloudPubSubEventCustomPropertyService, GoogleCloudPubSubEventCustomPropertyService>();
            container.AddSingleton<IActivationService, ActivationServiceClient>();
            container.AddSingleton<ILocationService, LocationServiceClient>();
            container.AddSingleton<IDratavoActivationServiceClient, DratavoActivationServiceClient>();
            container.AddSingleton<ILicenseDatabaseService, LicenseDatabaseService>();
            // Constructed at registration time with MSParameterInfo.NotificationServiceUri.
            container.AddSingleton<IDratavoNotificationServiceClient>(new DratavoNotificationServiceClient(MSParameterInfo.NotificationServiceUri));
            container.AddSingleton<INotificationService, Services.NotificationService>();
            container.AddSingleton<IDratavoLocationServiceClient, DratavoLocationServiceClient>();
            container.AddSingleton<ILicenseService, LicenseService>();
            container.AddSingleton<IFsJwtService, FsJwtService>();

            Log.Debug("RegisterUnityContainer() Logging");
            // The logging-service client has to be initialized before GetLsClient is called on the
            // next line. The instance returned at that point is the one the container hands out.
            GlobalLogManager.InitializeLsClient(() => new HttpLoggingServiceApiClient(MSParameterInfo.LoggingServiceAddress));
            container.AddSingleton(GlobalLogManager.GetLsClient());
            container.AddSingleton<ILogService, LogService>();

            Log.Debug("RegisterUnityContainer() Notes and Settings");
            container.AddSingleton<INotesService, NotesService>();
            container.AddSingleton<ISettingsService, SettingsService>();

            Log.Debug("RegisterUnityContainer() Scheduling");
            container.AddSingleton<IJobFactory, JobFactory>();
            container.AddSingleton<ISystemJobSchedulerServiceSync, SystemJobSchedulerServiceSync>();
            container.AddSingleton<IAutoEnrollmentJobsSchedulerService, AutoEnrollmentJobsSchedulerService>();
            container.AddSingleton<IReportJobsSchedulerService, ReportJobsSchedulerService>();
            container.AddSingleton<IDeviceConnectionStatusSchedulerService, DeviceConnectionStatusSchedulerService>();
            container.AddSingleton<ICertificateJobSchedulerService, CertificateJobSchedulerService>();
            container.AddSingleton<IBackgroundBufferizator, BackgroundBufferizator>();
            container.AddSingleton<IClaCertificateSchedulerService, ClaCertificateSchedulerService>();
            container.AddSingleton<IActivityTrackingDbSyncSchedulerService, ActivityTrackingDbSyncSchedulerService>();
            container.AddSingleton<ILdapCachePreloadSchedulerService, LdapCachePreloadSchedulerService>();
            // These four certificate jobs are singletons while the other jobs are transient, so
            // each of these four is a single instance reused across every run.
            container.AddSingleton<CertificateAutoDeployJob>();
            container.AddSingleton<CertificateDailyScheduleJob>();
            container.AddSingleton<CertificateExpiryNotifyJob>();
            container.AddSingleton<CertificateRenewJob>();
            container.AddTransient<DatabaseMaintenanceJob>();
            container.AddTransient<DeviceConnectionStatusCheckJob>();
            container.AddTransient<ExecuteProtocolAdapterActionJob>();
            container.AddTransient<IdentityCertificateRnewalJob>();
            container.AddTransient<LdapCachePreloadJob>();
            container.AddTransient<LicenseValidityCheckJob>();
            container.AddTransient<ReportScheduleJob>();
            container.AddTransient<RefreshRemotePaUpdateStatusJob>();
            container.AddTransient<RuleScheduleJob>();
            container.AddTransient<ActivityTrackingDbSyncJob>();
            container.AddTransient<SearchJob>();
            container.AddTransient<ClaCertificatesCheckJob>();

            Log.Debug("RegisterUnityContainer() Xsight");
            container.AddSingleton<IXsightTicketService, XsightTicketService>();
            container.AddSingleton<IXsightClientAPI, XsightClientAPI>();

            Log.Debug("RegisterUnityContainer() MobiControl");
            container.AddSingleton<IMobiControlClient, MobiControlClient>();

            Log.Debug("RegisterUnityContainer() Rules");
            container.AddSingleton<IRuleValidationProxyService, RuleValidationProxyService>();
            container.AddSingleton<IGlobalActionService, GlobalActionService>();
            container.AddSingleton<IActionCreationService, ActionCreationService>();
            container.AddSingleton<IActionFiringService, ActionFiringService>();
            container.AddSingleton<IActionInfoResolverService, ActionInfoResolverService>();
            container.AddSingleton<IRulesService, RulesService>();
            container.AddSingleton<IRuleEngineStateManagementService, RuleEngineStateManagementService>();
            container.AddSingleton<IGlobalActionFiringService, GlobalActionFiringService>();
            // RuleEngine is built here with no arguments and shared as one instance.
            container.AddSingleton(new RuleEngine());
            container.AddSingleton<ICacheDeviceActivityRepeats, CacheDeviceActivityRepeats>();
            container.AddSingleton<ICacheManager, CacheManager>();
            container.AddSingleton<IDeviceInfoResolver, DeviceInfoResolver>();
            container.AddSingleton<ICacheManagerDevice, CacheManagerDevice>();
            container.AddSingleton<IDeviceInternalInfoCache, DeviceInternalInfoCache>();
            container.AddSingleton<ICacheManagerDeviceGroup, CacheManagerDeviceGroup>();
            container.AddSingleton<IExecutionContextService, ExecutionContextService>();
            container.AddSingleton<IDeviceWorkflowFactoryService, DeviceWorkflowFactoryService>();
            container.AddSingleton<IWorkflowService, WorkflowService>();
            container.AddSingleton<IWorkflowSchedulerService, WorkflowSchedulerService>();
            container.AddSingleton<IDeviceActivityRepeatsService, DeviceActivityRepeatsService>();
            container.AddSingleton<IDeviceCertificateRenewalService, DeviceCertificateRenewalService>();

            Log.Debug("RegisterUnityContainer() Charts");
            container.AddSingleton<IChartsService, ChartsService>();

            Log.Debug("RegisterUnityContainer() Tenants");
            container.AddSingleton<ITenantsService, TenantsService>();

            Log.Debug("RegisterUnityContainer() Protocol Adapter Message Rollback");
            container.AddSingleton<IProtocolAdapterManagementMessageRollbackService, ProtocolAdapterManagementMessageRollbackService>();

            Log.Debug("RegisterUnityContainer() Message Handlers");
            container.AddSingleton<ICheckinUtilityService, CheckinUtilityService>();
            container.AddSingleton<IProtocolAdapterStateProcessorService, ProtocolAdapterStateProcessorService>();
            container.AddSingleton<INewDevicesProcessorService, NewDevicesProcessorService>();
            container.AddSingleton<IActionResponseProcessorService, ActionResponseProcessorService>();
            container.AddSingleton<IApiRegisteredProcessorService, ApiRegisteredProcessorService>();
            container.AddSingleton<IProtocolAdapterCustomAlertService, ProtocolAdapterCustomAlertService>();

            Log.Debug("RegisterUnityContainer() OAuth");
            container.AddSingleton<IOAuthApiService, OAuthApiService>();

            container.AddSingleton<IRegistryServiceClient, RegistryServiceClient>();

            container.AddSingleton<IPropertyConversionService, PropertyConversionService>();

            container.AddSingleton<IStoredPropertyService, StoredPropertyService>();
            container.AddTransient<StoredPropertyTypeLevelValuesCsvImportStrategy>();
            container.AddTransient<StoredPropertyGroupLevelValuesCsvImportStrategy>();
            container.AddTransient<StoredPropertyDefinitionsTypeLevelImportStrategy>();
            container.AddTransient<StoredPropertyDefinitionsGroupLevelImportStrategy>();
            container.AddSingleton<IStoredPropertyDeviceGroupValueService, StoredPropertyDeviceGroupValueService>();
            container.AddSingleton<IStoredPropertyExpressionService, StoredPropertyExpressionService>();
            container.AddSingleton<IDynamicPropertyValueInterceptor, StoredPropertyDeviceGroupValueService>();
            container.AddSingleton<ISemanticTagIndexBuilder, SemanticTagIndexBuilder>();
            container.AddSingleton<ISystemConfigurationService, SystemConfigurationService>();
            container.AddSingleton<IRulesService2, RulesService2>();
            
            container.AddSingleton<ISemanticTagProcessorService, SemanticTagProcessorService>();
            container.AddSingleton<IProtocolInstanceCleanupService, ProtocolInstanceCleanupService>();

            container.AddTransient<IReportGenerator, ReportGenerator>();
            container.AddTransient<IPdfBuilder, PdfBuilder>();
        
            container.AddSingleton<ICloudLinkService, CloudLinkService>();
            container.AddSingleton<ICloudLinkConfigurationProvider, CloudLinkConfigurationProvider>();
            // Adds the CloudLink integration's own registrations. It is paired with
            // serviceProvider.InitCloudLinkIntegration in StartupActiveMsInstanceServicesAsync.
            container.AddCloudLinkIntegration();
            container.AddSingleton<ILdapConfigurationManager, LdapConfigurationManager>();
            container.AddSingleton<IDirectoryService, DirectoryService>();
            container.AddSingleton<ILdapService, LdapService>();
            container.AddSingleton<ICloudLinkDirectoryContextFactory, CloudLinkDirectoryContextFactory>();
            container.AddSingleton<IJwtService, JwtService>();
            container.AddSingleton<IActionResultTracker, ActionResultTracker>();
            container.AddSingleton<IGraphProvider, GraphProvider>();
            container.AddSingleton<IActionScheduler, ActionScheduler>();
            container.AddSingleton<IActionInputFileUpdater, ActionInputFileUpdater>();
            container.AddSingleton<IInstallerService, InstallerService>();
            container.AddSingleton<IProtocolAdapterRemoteUpdateService, ProtocolAdapterRemoteUpdateService>();
            container.AddSingleton<IDeviceFirmwareService, DeviceFirmwareService>();
            container.AddSingleton<ICacheSyncScheduler, CacheSyncScheduler>();
            container.AddSingleton<IPrintServerService, PrintServerService>();
            container.AddSingleton<IPrintServerRequestHandlerService, PrintServerRequestHandlerService>();
        }
        catch (Exception ex)
        {
            // Concatenating the exception puts its full text, including the stack trace, into the
            // message. The bare throw keeps the original stack.
            Log.Error("Failed to register common service into IOC: " + ex);
            throw;
        }
    }

    /// <summary>
    /// Initializes the shared services in dependency order and starts their background loops;
    /// bossMode is passed only to IIdentityService.InitializeAsync. The steps run one after
    /// another, and any exception is logged and rethrown, leaving the services after it
    /// uninitialized.
    /// </summary>
    public static async Task StartupCommonServicesAsync(IServiceProvider serviceProvider, bool bossMode)
    {
        try
        {
            // Gives ActionResultCallback's static state the telemetry service before any other
            // service is initialized.
            ActionResultCallback.InitializeTelemetry(serviceProvider.GetService<ITelemetryService>());


            // A snapshot caches each flag's evaluation for its lifetime, so the DirectPrint check
            // near the end of this method sees the same value that is logged here.
            IFeatureManagerSnapshot featureManager = serviceProvider.GetService<IFeatureManagerSnapshot>();

            // Logs every defined flag with its state at start-up, so the log records which
            // features this run had.
            await foreach (var featureName in featureManager.GetFeatureNamesAsync())
            {
                var enabled = await featureManager.IsEnabledAsync(featureName);
                Log.Information("Feature flag {FeatureName} is {Status}", featureName, enabled);
            }

            // These Init calls give container-built services collaborators they only receive after
            // construction, such as the security service for LDAP and the workflow scheduler for
            // action firing.
            serviceProvider.GetService<ILdapConfigurationManager>().Init(serviceProvider.GetService<ISecurityService>());
            serviceProvider.GetService<ILdapService>().Init(serviceProvider.GetService<ISecurityService>());
            // Activity tracking gets the main connection string from MSParameterInfo before its
            // service and synchronizer are initialized.
            serviceProvider.GetService<IActivityTrackingDatabaseService>().Init(MSParameterInfo.SqlConnectionStringMain.connectionStringUseable);
            serviceProvider.GetService<IActivityTrackingService>().Init();
            serviceProvider.GetService<IActionScheduler>().Init();
            serviceProvider.GetService<IActionFiringService>().Init(serviceProvider.GetService<IWorkflowSchedulerService>());
            serviceProvider.GetService<IGlobalActionFiringService>().Init();
            serviceProvider.GetService<IActivityTrackingDbSynchronizer>().Init();

            // Device type definitions are checked and downloaded before device types are loaded
            // into memory further down.
            await serviceProvider.GetService<IDeviceTypesService>().CheckAndDownloadNewDtdFromDtdDbAsync().ConfigureAwait(false);
            // Reads translations for the current culture's name, for example en-US, from
            // MSParameterInfo.TranslationsBaseDir. A false result is only logged, and start-up
            // continues.
            var translationsLoaded =
                serviceProvider.GetService<ITranslationService>().ReadTranslationXML(CultureInfo.CurrentCulture.Name, MSParameterInfo.TranslationsBaseDir);
            Log.Information("Translation Dictionary Initialized:: {IsTranslationDictInitialized}", translationsLoaded);
            // Converters and semantic models load first, and then device profiles are written to
            // the database. Both finish before protocol definitions and device types are processed
            // below.
            serviceProvider.GetService<ISemanticEngineService>().LoadConvertersAndSemanticModels();
            await serviceProvider.GetService<ISemanticEngineService>().LoadDeviceProfilesIntoDatabaseAsync().ConfigureAwait(false);

            serviceProvider.GetService<IGlobalActionService>().Initialize();

            serviceProvider.GetService<IProtocolDefinitionService>().ProcessProtocolDefinitions();

            // Device types must be in memory before the synthetic profile properties can be read
            // from them.
            var deviceTypesInMemoryService = serviceProvider.GetService<IDeviceTypesInMemoryService>();
            deviceTypesInMemoryService.LoadDeviceTypesFromDatabase();

            // Annotation properties are filtered out, and only the ids of the remaining synthetic
            // properties go to the cache manager.
            List<string> syntheticPropertyIds = deviceTypesInMemoryService.GetSyntheticProfileProperties()
                .Where(p => !p.IsAnnotation).Select(p => p.Id).ToList();
          
            // Group mapping definitions are loaded before the cache manager starts and before
            // IDeviceGroupService.Init receives the mappings service.
            serviceProvider.GetService<IGroupMappingsService>().LoadGroupMappingDefinitions();

            // Sets the repeat queue size and limit from MSParameterInfo before the cache manager
            // initializes.
            serviceProvider.GetService<ICacheDeviceActivityRepeats>().Configure(MSParameterInfo.RuleRepeatsQueueSize, MSParameterInfo.RuleRepeatsLimit);
            // Receives the main connection string, the synthetic property ids from above, the
            // device info resolver and the cache sync scheduler.
            await serviceProvider.GetService<ICacheManager>().InitAsync(MSParameterInfo.SqlConnectionStringMain.connectionStringUseable,
                syntheticPropertyIds,
                serviceProvider.GetService<IDeviceInfoResolver>(),
                serviceProvider.GetService<ICacheSyncScheduler>()
            );

            await serviceProvider.GetService<IHistoricalStateDatabaseService>().InitAsync();

            serviceProvider.GetService<ICertifiedDevicesService>().LoadCertifiedDevices();

            await serviceProvider.GetService<IDevicePingActionInMemoryService>().InitializeInformationIntoMemoryAsync();

            // Startup passes true for bossMode, and that value arrives here.
            await serviceProvider.GetService<IIdentityService>().InitializeAsync(bossMode);

            await serviceProvider.GetService<IJwtService>().InitializeAsync();

            // Resolving these without using the result forces each singleton to be constructed
            // now, so its constructor work happens during start-up rather than on the first
            // request.
            serviceProvider.GetService<IEncryptionService>();
            serviceProvider.GetService<ISecurityService>();
            serviceProvider.GetService<ISecurityDatabaseService>();
            serviceProvider.GetService<ISettingsService>();

            await serviceProvider.GetService<ISAMLService>().InitializeAsync();

            serviceProvider.GetService<IDeviceRemoteControlService>();

            // One context created here is shared by the remaining steps of this method that take a
            // database context.
            var dbFactory = serviceProvider.GetService<IMsDbContextFactory>();
            var dbContext = dbFactory.CreateNewApplicationDbContext();
            // Receives MSParameterInfo.UseHttpCertificateFromTrustStore and
            // HttpCertificateThumbprint. This is the same instance whose
            // RunTimeHttpsCertificateSelector Kestrel uses.
            await serviceProvider.GetService<ICertificateService>().RunAsync(MSParameterInfo.UseHttpCertificateFromTrustStore, MSParameterInfo.HttpCertificateThumbprint);

            // Both stored property services are initialized from the shared start-up context.
            await serviceProvider.GetService<IStoredPropertyDeviceGroupValueService>().InitAsync(dbContext);

            await serviceProvider.GetService<IStoredPropertyExpressionService>().InitAsync(dbContext);
            // The two Initialize calls that follow go through casts to the concrete
            // ProtocolAdaptersService and ConsistencyManager. Those casts hold only while these
            // classes are the registered implementations, and each class receives its
            // collaborators after construction.
            serviceProvider.GetService<IExternalIntegrationLoggerService>().ConfigureExternalIntegrationLoggers();
            ((ProtocolAdaptersService)serviceProvider.GetService<IProtocolAdaptersService>()).Initialize(
                serviceProvider.GetService<ICommunicationService>(), 
                serviceProvider.GetService<IActionCreationService>(), 
                serviceProvider.GetService<IProfileAndStateParserService>(), 
                serviceProvider.GetService<IBrowserNotificationService>(), 
                serviceProvider.GetService<IConsistencyManager>(), 
                serviceProvider.GetService<IProtocolAdapterStateProcessorService>(), 
                serviceProvider.GetService<IMessageParser>(), 
                serviceProvider.GetService<IProtocolAdapterRemoteUpdateService>(),
                serviceProvider.GetService<IProtocolAdapterApiInstanceStatusConsensusService>(),
                serviceProvider.GetService<IProtocolAdapterClusterStatusService>(),
                serviceProvider.GetService<IDeviceProtocolConnectionService>());

            ((ConsistencyManager)serviceProvider.GetService<IConsistencyManager>()).Initialize(
                serviceProvider.GetService<INetworkInventoryService>(),
                serviceProvider.GetService<IDevicesService>(),
                serviceProvider.GetService<IDevicePingActionInMemoryService>(),
                serviceProvider.GetService<ITransactionEngine>(),
                serviceProvider.GetService<IProtocolAdapterBossManagementService>(),
                serviceProvider.GetService<IProtocolAdapterAssignedDevicesManagerService>(),
                serviceProvider.GetService<IProtocolAdapterStateProcessorService>(),
                serviceProvider.GetService<IProtocolAdapterClusterStatusService>(),
                serviceProvider.GetService<IProtocolAdapterApiInstanceStatusConsensusService>(),
                serviceProvider.GetService<IProtocolAdapterApiRegisteredConsensusService>(),
                serviceProvider.GetService<IDeviceProtocolConnectionService>());

            // The device action firing service gets the ping service first. It is then handed to
            // the certificate action firing, device approval and check-in utility services.
            var deviceActionFiringService = serviceProvider.GetService<IDeviceActionFiringService>();
            deviceActionFiringService.Init(serviceProvider.GetService<IDevicePingActionInMemoryService>());
            ((ProtocolAdapterApiRegisteredConsensusService)serviceProvider.GetService<IProtocolAdapterApiRegisteredConsensusService>()).Init(
                serviceProvider.GetService<IProtocolAdapterStateProcessorService>());
            ((CertificateActionFiringService)serviceProvider.GetService<ICertificateActionFiringService>()).Init(deviceActionFiringService);
            serviceProvider.GetService<IDeviceApprovalService>().Init(deviceActionFiringService);
            serviceProvider.GetService<ICheckinUtilityService>().Init(deviceActionFiringService);

            // Second round of wiring after construction. The parser gets rules service 2, stored
            // properties get certificate templates, groups get mappings, and settings get the
            // health check. Settings is initialized before it is handed to security.
            serviceProvider.GetService<IProfileAndStateParserService>().Initialize(serviceProvider.GetService<IRulesService2>());
            serviceProvider.GetService<IStoredPropertyService>().Init(serviceProvider.GetService<ICertificateTemplateService>());
            serviceProvider.GetService<IDeviceGroupService>().Init(serviceProvider.GetService<IGroupMappingsService>());
            serviceProvider.GetService<ISettingsService>().Init(serviceProvider.GetService<IHealthCheckService>());

            serviceProvider.GetService<ISecurityService>().Init(serviceProvider.GetService<ISettingsService>(), serviceProvider.GetService<IGraphProvider>());

            // Reloads protocol adapters into memory using the shared start-up context.
            serviceProvider.GetService<IProtocolAdapterInMemoryService>().Reload(dbContext);

            serviceProvider.GetService<IProtocolAdapterRemoteUpdateService>().Initialize();

            // Copies canvases from MSParameterInfo.CanvasesBaseDir into the database. The boolean
            // result is only logged.
            var canvasesLoaded = await serviceProvider.GetService<ICanvasService>().LoadCanvasesFromFileToDbAsync(dbContext, MSParameterInfo.CanvasesBaseDir);
            Log.Information("Canvas loaded in db : {IsCanvasLoaded}", canvasesLoaded);

            var settingsDatabaseService = serviceProvider.GetService<ISettingsDatabaseService>();
            // Reads the GlobalProxyConfig setting by name and passes the result to
            // ConfigureGlobalProxy without a null check.
            GlobalProxyConfig globalProxyConfig = settingsDatabaseService.FindSettingByName<GlobalProxyConfig>(dbContext, "GlobalProxyConfig");
            serviceProvider.GetService<IGlobalProxyService>().ConfigureGlobalProxy(globalProxyConfig);

            Log.Debug("IGlobalProxyService service created.");
            
            TEAvailableMSServices.Init(serviceProvider.GetService<IPAClusterManager>());

            // Each of these services starts its processing with Run, and a creation message is
            // logged once Run returns.
            serviceProvider.GetService<IActionResponseProcessorService>().Run();
            Log.Debug("IActionResponseProcessorService service created.");

            serviceProvider.GetService<INewDevicesProcessorService>().Run();
            Log.Debug("INewDevicesProcessorService service created.");

            serviceProvider.GetService<IApiRegisteredProcessorService>().Run();
            Log.Debug("IApiRegisteredProcessorService service created.");

            serviceProvider.GetService<IProtocolAdapterCustomAlertService>().Run();
            Log.Debug("IProtocolAdapterCustomAlertService service created.");

            serviceProvider.GetService<IDataFileCollector>().Run();
            Log.Debug("IDataFileCollector service created.");

            serviceProvider.GetService<IProtocolAdapterStateProcessorService>().Run();
            Log.Debug("IProtocolAdapterStateProcessorService service created.");

            // Awaited, so the communication service has finished starting before the health check
            // and the services after it run.
            await serviceProvider.GetService<ICommunicationService>().RunAsync();
            Log.Debug("Communication service created.");

            // The health check receives the certificate service, which already ran at its RunAsync
            // call above.
            serviceProvider.GetService<IHealthCheckService>().Run(serviceProvider.GetService<ICertificateService>());
            Log.Debug("IHealthCheckService service created.");
            
            serviceProvider.GetService<IXsightTicketService>().RefreshConfig(dbContext);
            
            serviceProvider.GetService<IProtocolInstanceCleanupService>().Run();
            Log.Debug("IProtocolInstanceCleanupService service created.");

            // The setting is looked up under the name RegistryServiceConfigName and passed to
            // Configure without a null check.
            var registryServiceConfig = settingsDatabaseService.FindSettingByName<RegistryServiceConfig>(dbContext, "RegistryServiceConfigName");
            serviceProvider.GetService<IRegistryServiceClient>().Configure(registryServiceConfig);

            serviceProvider.GetService<IDevicesService>().Run();

            await serviceProvider.GetService<IDeviceProtocolConnectionService>().RunAsync();

            // Resolving the engine only retrieves the singleton. StartAllowingConnectionsFromPA is
            // called only after both timeout settings below have been applied.
            var transactionEngine = serviceProvider.GetService<ITransactionEngine>();
            Log.Debug("Transaction engine created.");

            // Both methods read timeout rows from the database, bring the stored maximum in line
            // with MSParameterInfo, and push the values into static TransactionSettings. A missing
            // row is logged and skipped, leaving TransactionSettings as it was.
            ConfigureTransactionSettings(dbContext, settingsDatabaseService);
            ConfigureMetatransactionSettings(dbContext, settingsDatabaseService);

            transactionEngine.StartAllowingConnectionsFromPA();

            serviceProvider.GetService<IGroupMappingsService>().Run();

            await serviceProvider.GetService<IDeviceFirmwareService>().InitAsync();

            serviceProvider.GetService<IActionResultTracker>().Run();

            Log.Debug("Uploading installer package file during startup");
            // Awaited, so start-up waits until the installer files are uploaded before going on.
            await serviceProvider.GetService<IInstallerService>().UploadInstallerFilesAsync();
            Log.Debug("Uploaded installer package file during startup");

            // The URL is only written to the debug log at the end of this method.
            var serverAccessUrl = serviceProvider.GetService<IMsUrlService>().GetServerAccessUrl();
            
            serviceProvider.GetService<IDeviceCertificateRenewalService>().Initialize();
            // Uses the same snapshot as the flag log above. When DirectPrint is off, the print
            // server service is not initialized here.
            var isDirectPrintEnabled = await featureManager.IsEnabledAsync("DirectPrint");
            if (isDirectPrintEnabled)
            {
                await serviceProvider.GetService<IPrintServerService>().Initialize();
            }

            Log.Debug("ServerAccessURL: {ServerAccessUrl}", serverAccessUrl);
    
            Log.Debug("RegisterUnityContainer() finished");
        }
        catch (Exception ex)
        {
            // Logs the full exception text and rethrows, so Startup fails and no host is returned.
            Log.Error("Failed to initialize common service: " + ex);
            throw;
        }
    }

    /// <summary>
    /// Second start-up pass, run after StartupCommonServicesAsync. It loads macros, starts the file
    /// store client and browser notifications, restores Pub/Sub config and activates rules. It then
    /// starts CloudLink, schedules the system, enrollment, report, connection-status, certificate,
    /// activity-tracking and LDAP cache jobs, and finally sets up audit log processing. Unlike the
    /// common pass it has no catch block, so exceptions reach the caller without an extra log line.
    /// </summary>
    public static async ValueTask StartupActiveMsInstanceServicesAsync(IServiceProvider serviceProvider)
    {
        // Its own context, separate from the one in the common pass, is used for the Pub/Sub,
        // rules and audit log lookups.
        var dbFactory = serviceProvider.GetService<IMsDbContextFactory>();
        var dbContext = dbFactory.CreateNewApplicationDbContext();

        await serviceProvider.GetService<IMacrosService>().InitializeAsync();
        
        serviceProvider.GetService<IFileStoreClient>().Run();

        serviceProvider.GetService<IBrowserNotificationService>().Run();

        await serviceProvider.GetService<IGoogleCloudPubSubService>().LoadExistingConfigFromDbAsync(dbContext);
        
        // Forces these two singletons to be constructed before rules service 2 is initialized.
        serviceProvider.GetService<IRuleValidationProxyService>();
        serviceProvider.GetService<IActionCreationService>();
        // Rules service 2 receives action firing, the workflow scheduler and action configuration
        // before Run. Rules are loaded from the database and activated only after Run completes.
        serviceProvider.GetService<IRulesService2>().Init(serviceProvider.GetService<IActionFiringService>(), serviceProvider.GetService<IWorkflowSchedulerService>(), serviceProvider.GetService<IActionConfigurationService>());
        await serviceProvider.GetService<IRulesService2>().Run();
        await serviceProvider.GetService<IRulesService2>().LoadAndActivateRulesAsync(dbContext);
        Log.Debug("IRulesService service created.");

        serviceProvider.InitCloudLinkIntegration();
        Log.Debug("Cloud Link Integration initialized created.");
        
        // Most schedulers in this method start with Run or RunAsync and then schedule their jobs.
        await serviceProvider.GetService<ISystemJobSchedulerServiceSync>().RunAsync();
        await serviceProvider.GetService<ISystemJobSchedulerServiceSync>().ScheduleSystemJobsAsync();
        Log.Debug("ISystemJobSchedulerService service created.");

        serviceProvider.GetService<ITenantsService>();
        Log.Debug("ITenantsService service created.");

        serviceProvider.GetService<IDataCollectionService>();
        Log.Debug("IDataCollectionService service created.");

        serviceProvider.GetService<IRuleEngineStateManagementService>().Run();
        Log.Debug("IRuleEngineStateManagementService service created.");

        await serviceProvider.GetService<IAutoEnrollmentJobsSchedulerService>().RunAsync();
        await serviceProvider.GetService<IAutoEnrollmentJobsSchedulerService>().ScheduleAllJobsOnStartupAsync();
        Log.Debug("IAutoEnrollmentJobsSchedulerService service created.");

        await serviceProvider.GetService<IReportJobsSchedulerService>().Run();
        await serviceProvider.GetService<IReportJobsSchedulerService>().ScheduleAllJobsOnStartup();
        Log.Debug("IReportJobsSchedulerService service created.");

        await serviceProvider.GetService<IDeviceConnectionStatusSchedulerService>().Run();
        await serviceProvider.GetService<IDeviceConnectionStatusSchedulerService>().ScheduleConnectionStatusCheckJob();
        Log.Debug("IDeviceConnectionStatusSchedulerService service created.");
        
        await serviceProvider.GetService<ICertificateJobSchedulerService>().RunAsync();
        await serviceProvider.GetService<ICertificateJobSchedulerService>().ScheduleJobOnStartupAsync();
        Log.Debug("ICertificateJobSchedulerService service created.");

        await serviceProvider.GetService<IClaCertificateSchedulerService>().RunAsync();
        await serviceProvider.GetService<IClaCertificateSchedulerService>().ScheduleJobOnStartup();
        Log.Debug("IClaCertificateSchedulerService service created.");

        // This scheduler and the LDAP one below schedule their start-up job before RunAsync, the
        // reverse of the order used by the schedulers above.
        var activityTrackingDbSync = serviceProvider.GetService<IActivityTrackingDbSyncSchedulerService>();

        await activityTrackingDbSync.ScheduleJobOnStartupAsync();
        await activityTrackingDbSync.RunAsync();
        
        Log.Debug("IActivityTrackingDbSyncSchedulerService service created.");
        
        var ldapCachePreloadScheduler = serviceProvider.GetService<ILdapCachePreloadSchedulerService>();
        await ldapCachePreloadScheduler.ScheduleJobOnStartupAsync();
        await ldapCachePreloadScheduler.RunAsync();
        Log.Debug("ILdapCachePreloadSchedulerService service created.");

        var settingsDatabaseService = serviceProvider.GetService<ISettingsDatabaseService>();
        // Audit log processing is initialized last, with the AuditLogConfig setting read by name.
        AuditLogConfig auditLogConfig = settingsDatabaseService.FindSettingByName<AuditLogConfig>(dbContext, "AuditLogConfig");
        serviceProvider.GetService<IAuditLogProcessorService>().Initialize(auditLogConfig);
        Log.Debug("IAuditLogProcessorService service created.");

    }

    /// <summary>
    /// Brings the stored TransactionTimeoutConfig in line with
    /// MSParameterInfo.MaxTransactionTimeoutInMs: when they differ, the database maximum is
    /// overwritten, and then the maximum and the current timeout go into TransactionSettings.
    /// Example: a stored maximum of 60000 and a parameter of 120000 set the object to 120000 and
    /// try to save it. TransactionSettings.MaxTimeoutInMs then becomes 120000 even if the save
    /// throws, because the object was changed before UpdateSetting.
    /// </summary>
    private static void ConfigureTransactionSettings(ApplicationDbContext dbContext, ISettingsDatabaseService settingsDatabaseService)
    {
        var transactionTimeoutConfig = settingsDatabaseService.FindSettingByName<TransactionTimeoutConfig>(dbContext, "TransactionTimeoutConfig");
        // Without the row, nothing in TransactionSettings changes. The error is logged and
        // start-up continues.
        if (transactionTimeoutConfig is null)
        {
            Log.Error("Missing Transaction timeout config settings in database");
            return;
        }
        if (transactionTimeoutConfig.MaximumValueInMs != MSParameterInfo.MaxTransactionTimeoutInMs)
        {
            try
            {
                transactionTimeoutConfig.MaximumValueInMs = MSParameterInfo.MaxTransactionTimeoutInMs;
                settingsDatabaseService.UpdateSetting(dbContext, transactionTimeoutConfig, "TransactionTimeoutConfig");
                Log.Debug("Updated max transaction timeout value in Settings: {MaximumValueInMs}ms", transactionTimeoutConfig.MaximumValueInMs);
            }
            catch (Exception exception)
            {
                // A failed save is only logged as a warning. The in-memory value already holds the
                // parameter's maximum and is still applied below.
                Log.Warning("Failed to update max transaction timeout value in Settings: {EMessage}", exception.Message); 
            }
        }
        // Assigned before SetTransactionTimeout, so that call runs with the adjusted maximum
        // already in place.
        TransactionSettings.MaxTimeoutInMs = transactionTimeoutConfig.MaximumValueInMs;
        TransactionSettings.SetTransactionTimeout(transactionTimeoutConfig.TimeoutValueInMs);
    }

    /// <summary>
    /// Same steps as ConfigureTransactionSettings for the row stored under
    /// MetatransactionTimeoutConfig, which is read into the same TransactionTimeoutConfig type and
    /// compared with MSParameterInfo.MaxMetatransactionTimeoutInMs. Example: a stored 300000 and a
    /// parameter of 300000 skip the update, and TransactionSettings gets 300000 unchanged.
    /// </summary>
    private static void ConfigureMetatransactionSettings(ApplicationDbContext dbContext, ISettingsDatabaseService settingsDatabaseService)
    {
        var metatransactionTimeoutConfig = settingsDatabaseService.FindSettingByName<TransactionTimeoutConfig>(dbContext, 
            "MetatransactionTimeoutConfig");
        if (metatransactionTimeoutConfig is null)
        {
            Log.Error("Missing Metatransaction timeout config settings in database");
            return;
        }
        if (metatransactionTimeoutConfig.MaximumValueInMs != MSParameterInfo.MaxMetatransactionTimeoutInMs)
        {
            try
            {
                metatransactionTimeoutConfig.MaximumValueInMs = MSParameterInfo.MaxMetatransactionTimeoutInMs;
                settingsDatabaseService.UpdateSetting(dbContext, metatransactionTimeoutConfig, 
                    "MetatransactionTimeoutConfig");
                Log.Debug("Updated max metatransaction timeout value in Settings: {MaximumValueInMs}ms", metatransactionTimeoutConfig.MaximumValueInMs);
            }
            catch (Exception exception)
            {
                Log.Warning("Failed to update max metatransaction timeout value in Settings: {EMessage}", exception.Message); 
            }
        }
        // The maximum is assigned before SetMetatransactionTimeout, matching the order used for
        // ordinary transactions.
        TransactionSettings.MaxMetatransactionTimeoutInMs = metatransactionTimeoutConfig.MaximumValueInMs;
        TransactionSettings.SetMetatransactionTimeout(metatransactionTimeoutConfig.TimeoutValueInMs);
    }

    /// <summary>
    /// Registers telemetry only when settings exist and telemetry or tracing is enabled. Example:
    /// TelemetryEnabled false with TracingEnabled true still registers every hub and the traces
    /// logger. Both false returns before anything is registered, leaving CommonMetricsTeleHub and
    /// LogClientTelemetryHub untouched.
    /// </summary>
    private void ConfigureTelemetry(IServiceCollection services, TelemetrySettings telemetrySettings)
    {       
        if (telemetrySettings is null || (!telemetrySettings.TelemetryEnabled && !telemetrySettings.TracingEnabled))
            return;
        
        var instanceId = MSParameterInfo.ComponentId;
        var tenantId = MSParameterInfo.TenantId;
        // The first callback registers each hub type. The second builds the traces logger from
        // this instance's configuration. instanceId and tenantId come from MSParameterInfo.
        TelemetryStaticHelper.AddTelemetry(services, telemetrySettings, registrator =>
        {
            registrator.RegisterTelemetryHub<ProtocolAdapterServerBufferTelemetry>();
            registrator.RegisterTelemetryHub<MacrosCounterTeleHub>();
            registrator.RegisterTelemetryHub<CommonMetricsTeleHub>();
            registrator.RegisterTelemetryHub<RuleServiceTeleHub>();
            registrator.RegisterTelemetryHub<WorkflowTeleHub>();
            registrator.RegisterTelemetryHub<LogClientTelemetryHub>();
            registrator.RegisterTelemetryHub<ActionSchedulerTeleHub>();
            registrator.RegisterTelemetryHub<ActionTrackingTeleHub>();
            registrator.RegisterTelemetryHub<ActivityTrackingTelemetryHub>();
            registrator.RegisterTelemetryHub<DatabaseMaintenanceJobTelemetryHub>();
            registrator.RegisterTelemetryHub<FrontendTelemetryHub>();
            registrator.RegisterTelemetryHub<ResourceMonitorTeleHub>();
            registrator.RegisterTelemetryHub<ActionResultCallbackTeleHub>();
            registrator.RegisterTelemetryHub<ActivityRepeatCacheTeleHub>();
            registrator.RegisterTelemetryHub<DoubleBufferedCacheCollectionTeleHub>();
            registrator.RegisterTelemetryHub<DataCollectionServiceTeleHub>();
            registrator.RegisterTelemetryHub<MessagingTeleHub>();
            registrator.RegisterTelemetryHub<EmailRateLimitingTeleHub>();
            registrator.RegisterTelemetryHub<SmsRateLimitingTeleHub>();
            registrator.RegisterTelemetryHub<SlackRateLimitingTeleHub>();
            registrator.RegisterTelemetryHub<CommunicationServiceTeleHub>();
            registrator.RegisterTelemetryHub<CacheManagerTeleHub>();
            registrator.RegisterTelemetryHub<ActionFiringServiceTeleHub>();
        }, () =>
        {
            SerilogConfigHelper.ConfigureTracesLogger(configuration);
            return SerilogConfigHelper.TracesLogger;
        }, instanceId, tenantId);
        
        // Instance can still be null after Initialize, so the metrics are wired up only when it
        // exists. CommonMetricsHelper then counts and times through that hub's Increment and
        // GetStopWatchFor.
        CommonMetricsTeleHub.Initialize();  
        if (CommonMetricsTeleHub.Instance != null)
        {
            CommonMetricsTeleHub.Instance.Activate();
            CommonMetricsHelper.Initialize(CommonMetricsTeleHub.Instance.Increment, CommonMetricsTeleHub.Instance.GetStopWatchFor);
        }
        
        LogClientTelemetryHub.Reload();
    }
    /// <summary>
    /// Runs inside the container on the first resolve of IPasswordHashingService and opens and
    /// disposes its own context. A missing PasswordHashingConfig row falls back to a
    /// default-constructed config, so the service is still built.
    /// </summary>
    private static PasswordHashingService BuildPasswordHashingService(IServiceProvider sp)
    {
        var settingsDb = sp.GetRequiredService<ISettingsDatabaseService>();
        using var db = sp.GetRequiredService<IMsDbContextFactory>().CreateNewApplicationDbContext();

        var hashingConfig = settingsDb.FindSettingByName<PasswordHashingConfig>(db, "PasswordHashingConfig")
                           ?? new PasswordHashingConfig();
        return new PasswordHashingService(hashingConfig);
    }
    /// <summary>
    /// Binds the section to T and logs it as JSON at Information level. A missing section binds to
    /// null for reference types and is logged as the JSON text null. Every bound property goes into
    /// the log as it is.
    /// </summary>
    private static void LogConfigSection<T>(IConfigurationSection section, string id)
    {
        var config = section.Get<T>();
        Log.Information("Config for {Id}: {Serialize}", id, JsonSerializer.Serialize(config));
    }
}
