using System.Reflection;
using System.Security.Authentication;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.IdentityModel.Tokens;
using Quartz.Spi;
using Serilog;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.ApiRateLimit;
using Dratavo.Connect.Common.Caching;
using Dratavo.Connect.Common.Certificate;
using Dratavo.Connect.Common.Definitions.FileStoreModels;
using Dratavo.Connect.Common.Encryption;
using Dratavo.Connect.Common.JobSchedule;
using Dratavo.Connect.Common.Json;
using Dratavo.Connect.Common.Jwt;
using Dratavo.Connect.Common.LocalSettings;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.FileStoreService.ConfigurationProviders;
using Dratavo.Connect.FileStoreService.DataAccess;
using Dratavo.Connect.FileStoreService.ErrorHandling;
using Dratavo.Connect.FileStoreService.Helpers;
using Dratavo.Connect.FileStoreService.Jobs;
using Dratavo.Connect.FileStoreService.Middleware;
using Dratavo.Connect.FileStoreService.Options;
using Dratavo.Connect.FileStoreService.Services;
using Dratavo.Connect.FileStoreService.Services.FileManagement;
using Dratavo.Connect.FileStoreService.Services.Hosted;
using Dratavo.Connect.LoggingService.Utilities.Telemetry;
using Dratavo.Connect.Telemetry;
using ILogger = Serilog.ILogger;

namespace Dratavo.Connect.FileStoreService;

/// <summary>
/// Start of the file store service: the settings file gives the SQL Server connection; the
/// ApplicationConfigs table gives the other settings and the data encryption key; then the web host
/// is built, the certificates and the API token key are read from the database, and the jobs start.
/// </summary>
public class Program
{
    private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);

    /// <summary>
    /// The rate limiting policies the controllers name.
    /// </summary>
    public static readonly ExistingRatePolicyInfo[] RateLimitPolicies = [new("Common", false), new("FileStoreIo", false)];

    public static async Task Main(string[] args)
    {
        try
        {
            // The settings file is required; a missing file throws here and is logged as fatal
            // below.
            var configurationFromFile = new ConfigurationBuilder()
                .AddJsonFile(FileStoreConstants.AppConfigPath, optional: false, reloadOnChange: true)
                .Build();
            // Logging is set up first so that a failure in any later step is logged.
            SerilogConfigHelper.ConfigureForConnectComponent(configurationFromFile["AppSettings:ComponentId"], configurationFromFile);
            Log.Information("--------- File Store Service Starting...");

            // The SQL connection must be known before the database settings can be read.
            var (sqlDataProtector, connectionString) = ReadSensitiveDataFromConfig(configurationFromFile);
            void configDb(DbContextOptionsBuilder options) => options.UseSqlServer(connectionString.ConnectionString);
            var configurationFromDbRoot = new ConfigurationBuilder().AddConfigurationFromDb(configDb).Build();

            // The data key is stored base64 and encrypted with the same protector as the SQL
            // password; a missing entry throws and startup fails.
            var dek = sqlDataProtector.Decrypt(Convert.FromBase64String(configurationFromDbRoot[$"AppSettings:{nameof(FileStoreOptions.DekSecured)}"]));
            var app = BuildApp(args, configurationFromFile, configurationFromDbRoot, configDb, new NgAESDataProtector("secure FileStore data", dek, Log.Wrap()));

            // A scope is needed because ICertificateService and IOptionsSnapshot are scoped.
            using (var scope = app.Services.CreateScope())
            {
                // Runs before the host starts, so the certificates and the token key are in place
                // for the first request.
                await InitializeCertificatesAsync(scope.ServiceProvider);
            }

            await InitializeJobsAsync(app.Services);
            // The startup flag is written only once the host has started.
            app.Lifetime.ApplicationStarted.Register(StartupSuccessful.OutputFlag);
            await app.RunAsync();
        }
        catch (Exception ex)
        {
            Log.Fatal(ex, "File Store Service failed to start");
            // Rethrown so the process ends in failure; the finally block still flushes the log.
            throw;
        }
        finally
        {
            await Serilog.Log.CloseAndFlushAsync();
        }
    }

    /// <summary>
    /// The web host: Kestrel on HTTPS (certificate from CertificateInMemoryStorage) and HTTP (root
    /// certificate download only), path base /cm/api, JWT bearer, rate limiting, EF Core.
    /// </summary>
    public static WebApplication BuildApp(string[] args, IConfiguration configurationFromFile, IConfigurationRoot configurationFromDbRoot,
        Action<DbContextOptionsBuilder> configDb, IDataProtector dataProtector)
    {
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory, Args = args });
        // A source added later wins for the same key, so settings-file values override the table,
        // and both override the builder's defaults and args.
        builder.Configuration.AddConfiguration(configurationFromDbRoot);
        builder.Configuration.AddConfiguration(configurationFromFile);
        builder.Logging.ClearProviders().AddSerilog();

        var appSettings = builder.Configuration.GetSection("AppSettings");
        // Read once here; later edits do not change the URLs, keep-alive or throttle.
        var options = appSettings.Get<FileStoreOptions>();
        var certificateStorage = new CertificateInMemoryStorage();

        builder.WebHost.UseUrls($"https://{options.HostName}:{options.PortHttps}", $"http://{options.HostName}:{options.PortHttp}");
        builder.WebHost.UseKestrel(serverOptions =>
        {
            // 2_147_483_648 bytes is 2 GiB (2^31), the same as the multipart limit below; keep
            // both equal.
            serverOptions.Limits.MaxRequestBodySize = 2_147_483_648L;
            serverOptions.Limits.KeepAliveTimeout = TimeSpan.FromSeconds(options.KeepAlive);
            serverOptions.ConfigureHttpsDefaults(https =>
            {
                // The certificate is picked at each TLS handshake, so certificates loaded after
                // the build are used.
                https.ServerCertificateSelector = certificateStorage.Select;
                https.SslProtocols = SslProtocols.Tls12 | SslProtocols.Tls13;
            });
        });

        builder.Services.Configure<FileStoreOptions>(appSettings)
               .PostConfigure<FileStoreOptions>(x => x.RootFolderName = x.RootFolderName.AddConnectRootIfMisssing());
        builder.Services.Configure<FormOptions>(x => x.MultipartBodyLengthLimit = 2_147_483_648L);
        builder.Services.AddDbContext<FileStoreDbContext>(configDb);
        builder.Services.AddSingleton(dataProtector);
        builder.Services.AddSingleton(certificateStorage);
        // A singleton, built on first use from the options of that moment.
        builder.Services.AddSingleton<IFileCache<FileStoreEntry>>(services =>
        {
            var o = services.GetRequiredService<IOptions<FileStoreOptions>>().Value;
            return new FileCache<FileStoreEntry>(o.EnableFileCaching, o.FileCacheSizeLimitInBytes, o.FileCacheMinSizeInBytes,
                o.FileCacheMinFreeSystemMemoryInBytes, FileCacheEvictionPolicy.LeastRecentlyUsed, Log.Wrap());
        });

        // The same instance is registered and gives the signing key resolver, so
        // InitializeTokenConsumer on it feeds bearer validation.
        var jwtService = new FsJwtService();
        builder.Services.AddSingleton<IFsJwtService>(jwtService);
        builder.Services.AddSingleton<ICertificateUtilities, CertificateUtilities>();
        builder.Services.AddScoped<IFileManagement, FileManagement>();
        builder.Services.AddScoped<IFileService, FileService>();
        builder.Services.AddScoped<IHealthCheckService, HealthCheckService>();
        builder.Services.AddScoped<ICertificateService, CertificateService>();
        builder.Services.AddScoped<IFileUrlOverrideService, FileUrlOverrideService>();
        builder.Services.AddScoped<IServiceInstancesService, ServiceInstancesService>();
        builder.Services.AddScoped<IConfigurationUpdateService, ConfigurationUpdateService>();
        builder.Services.AddHostedService(services => new RecurringJob(services, configurationFromDbRoot));
        // The handler is built when the client factory needs one, reading the root certificate
        // held at that time.
        builder.Services.AddHttpClient<IFsApiClient, FsApiClient>(client => client.Timeout = HealthCheckService.HealthCheckTimeout)
               .ConfigurePrimaryHttpMessageHandler(() => FsApiClient.BuildHttpClientHandler(certificateStorage.HttpRootCertificate));

        builder.Services.AddTransient<RemoveFilesJob>();
        builder.Services.AddSingleton<IJobFactory, JobFactory>();
        builder.Services.AddSingleton<ISystemJobSchedulerService, SystemJobSchedulerService>();

        // The management server signs the tokens (FsJwtService) with the API token certificate; they
        // carry neither issuer nor audience.
        builder.Services.AddAuthentication(JwtBearerDefaults.AuthenticationScheme)
               .AddJwtBearer(jwt => jwt.TokenValidationParameters = new TokenValidationParameters
               {
                   ValidateIssuer = false,
                   ValidateAudience = false,
                   ValidateLifetime = true,
                   ValidateIssuerSigningKey = true,
                   IssuerSigningKeyResolver = jwtService.IssuerSigningKeyResolver
               });
        builder.Services.AddAuthorization();
        builder.Services.AddAutoMapper(typeof(Program));
        builder.Services.AddControllers().AddApplicationPart(typeof(Program).Assembly).AddJsonOptions(x => JsonSerializerUtilities.UpdateOptionsWithDefaults(x.JsonSerializerOptions));

        var telemetrySettings = appSettings.GetSection(TelemetrySettings.ConfigName).Get<TelemetrySettings>();
        // A missing telemetry section gives null and skips telemetry.
        if (telemetrySettings is { TelemetryEnabled: true })
        {
            builder.Services.AddTelemetry(telemetrySettings, registrator =>
            {
                registrator.RegisterTelemetryHub<LogClientTelemetryHub>();
                registrator.RegisterTelemetryHub<FileStoreApiTeleHub>();
            }, options.ComponentId);
        }

        // Without a hub, a dummy keeps ThrottledStream and the services working with telemetry
        // off.
        IFileStoreApiTeleHub teleHub = (IFileStoreApiTeleHub)MetricsStaticService.Instance?.GetTelemetryHub<FileStoreApiTeleHub>(FileStoreApiTeleHub.HubId)
                                       ?? new FileStoreApiTeleHubDummy();
        builder.Services.AddSingleton(teleHub);
        ThrottledStream.TeleHub = teleHub;
        // Static, so it applies to every stream wrapped from here on; 0 turns throttling off.
        ThrottledStream.MaxBytesPerSecond = options.ThrottleBytesPerSecond;

        var rateLimitConfig = RateLimitConfig.GetConfig(builder.Configuration);
        builder.Services.ConfigureConnectRateLimiters(rateLimitConfig, RateLimitPolicies);

        var app = builder.Build();
        // Before routing, so routes match the path after /cm/api.
        app.UsePathBase("/cm/api");
        app.UseRouting();
        // After routing, and before authentication and the controllers, so their exceptions become
        // ErrorView answers.
        app.UseConnectExceptionHandler();
        app.UseMiddleware<AllowHttpMiddleware>();
        // Authentication must run before authorization reads the user.
        app.UseAuthentication();
        app.UseAuthorization();
        app.UseConnectRateLimiters(rateLimitConfig);
        app.MapControllers();
        return app;
    }

    /// <summary>
    /// Loads the HTTP certificates and the API token certificate (database or trust store).
    /// </summary>
    public static async Task InitializeCertificatesAsync(IServiceProvider services)
    {
        var certificateService = services.GetRequiredService<ICertificateService>();
        await certificateService.ApplyCertificateSettingsFromConfigAsync(services.GetRequiredService<IOptionsSnapshot<FileStoreOptions>>().Value);

        var encryptionCert = await certificateService.GetApiTokenEncryptionCertificateAsync()
                             ?? throw new Exception("Api token encryption certificate is not defined");
        services.GetRequiredService<IFsJwtService>().InitializeTokenConsumer(encryptionCert);
    }

    public static async Task InitializeJobsAsync(IServiceProvider services)
    {
        var systemJobSchedulerService = services.GetRequiredService<ISystemJobSchedulerService>();
        // The scheduler runs before the system jobs are scheduled on it.
        await systemJobSchedulerService.RunAsync();
        await systemJobSchedulerService.ScheduleSystemJobsAsync();
    }

    /// <summary>
    /// The settings file keeps the SQL password encrypted with a key that the component's
    /// encryption certificate unwraps.
    /// </summary>
    private static (IDataProtector sqlDataProtector, SqlConnectionStringBuilder connectionString) ReadSensitiveDataFromConfig(IConfiguration configuration)
    {
        var appSettings = configuration.GetSection("AppSettings");
        var encryptionOptions = appSettings.Get<EncryptionOptions>();
        var certFile = Paths.GetCertificateFilePath(ComponentType.FileStoreService.ToString(), encryptionOptions.EncryptionCertificateFileName);
        var sqlDataProtector = new NgAESDataProtector("decrypt configs", encryptionOptions.encryptionKeySecured, certFile, Log.Wrap());

        var connectionString = appSettings.Get<DbOptions>().GetStringBuilder(sqlDataProtector);
        connectionString.Encrypt = false;
        return (sqlDataProtector, connectionString);
    }
}
