/*
 * Runs the logging service as a Windows service that hosts an ASP.NET Core web application. Main
 * reads the JSON config file, decrypts the database settings in it, loads more configuration from
 * the database, sets up Serilog, and starts a generic host with a new Program instance as its
 * hosted service. That instance's StartAsync builds the web application from the host's merged
 * configuration, starts and schedules the system jobs, then starts Kestrel; StopAsync stops and
 * disposes it. The static fields carry state from Main to the hosted instance, so Main must set
 * them before the host starts.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Rewrite;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using NSwag.AspNetCore;
using Quartz;
using Quartz.Spi;
using Serilog;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.ApiRateLimit;
using Dratavo.Connect.Common.Archival;
using Dratavo.Connect.Common.Certificate;
using Dratavo.Connect.Common.Compression;
using Dratavo.Connect.Common.Encryption;
using Dratavo.Connect.Common.Installer;
using Dratavo.Connect.Common.JobSchedule;
using Dratavo.Connect.Common.Json;
using Dratavo.Connect.Common.LocalSettings;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.Common.SystemSynchronizedProcesses;
using Dratavo.Connect.LoggingService.Api;
using Dratavo.Connect.LoggingService.Api.Jobs;
using Dratavo.Connect.LoggingService.Api.Middleware;
using Dratavo.Connect.LoggingService.Api.Options;
using Dratavo.Connect.LoggingService.Api.Services;
using Dratavo.Connect.LoggingService.Database;
using Dratavo.Connect.LoggingService.Database.Ado;
using Dratavo.Connect.LoggingService.SelfHost.Configuration;
using Dratavo.Connect.LoggingService.Serialization;
using Dratavo.Connect.LoggingService.Serialization.Binary;
using Dratavo.Connect.LoggingService.Syslog;
using Dratavo.Connect.LoggingService.Utilities.Telemetry;
using Dratavo.Connect.Telemetry;

namespace Dratavo.Connect.LoggingService.SelfHost;

/// <summary>
/// Acts both as the entry point and as the hosted service; the instance holds no state of its own,
/// as all of it lives in the static fields.
/// </summary>
public class Program : IHostedService
{
    /// <summary>
    /// A logger with no sinks, so anything logged through it before Main replaces it is discarded;
    /// Main swaps in a Serilog context logger for this type once Serilog is configured.
    /// </summary>
    private static Serilog.ILogger Log = new LoggerConfiguration().CreateLogger();

    /// <summary>
    /// Assigned by Main after the host is built and before host.StartAsync, which is what calls
    /// StartAsync below and reads it.
    /// </summary>
    private static IConfigurationRoot InitialConfiguration = null!;
    private static string[] Args = null!;
    /// <summary>
    /// Assigned in StartAsync; it stays null if building the app fails, which is why StopAsync
    /// checks it.
    /// </summary>
    private static WebApplication App = null!;

    public static async Task Main(string[] args)
    {
        Args = args;

        try
        {
            // Optional is false, so a missing config file throws here and ends in the fatal catch.
            var configurationFromFile = new ConfigurationBuilder().AddJsonFile(LoggingServiceConstants.AppConfigPath, false, true).Build();
            // The database settings are decrypted first because the connection string is needed to
            // read the rest of the configuration from the database.
            var (dataProtector, connectionStringComponents) = ReadSensitiveDataFromConfig(configurationFromFile);
            var configurationFromDb = new ConfigurationBuilder().AddConfigurationFromDb(connectionStringComponents.ConnectionString).Build();

            // Serilog is configured only after both configuration sources have loaded, so a
            // failure above is reported through the field's initial logger.
            SerilogConfigHelper.ConfigureForConnectComponent(configurationFromFile.GetSection("AppSettings").GetValue<string>("ComponentId"), configurationFromFile);
            GlobalLogManager.InitializeWithSerilog();
            Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);

            Log.Information("--------- Logging Service Starting...");
            var builder = new HostBuilder();
            // The database configuration is added after the file configuration, so for a key
            // present in both, the database value wins.
            builder.ConfigureAppConfiguration(options =>
            {
                options.AddConfiguration(configurationFromFile);
                options.AddConfiguration(configurationFromDb);
            });
            builder.UseWindowsService(options =>
            {
                options.ServiceName = ServiceNamesEnum.SOTICONNECTLS.ToString();
            });
            builder.ConfigureServices(options =>
            {
                ConfigureTelemetry(options, configurationFromDb);
                options.AddHostedService(_ => new Program()); // Hosting for application part of self host.
            });

            var host = builder.Build();
            // Must be read after Build and before StartAsync, because the hosted Program's
            // StartAsync uses it; the cast expects the host's IConfiguration to be an
            // IConfigurationRoot.
            InitialConfiguration = (IConfigurationRoot)host.Services.GetRequiredService<IConfiguration>();
            await host.StartAsync().ConfigureAwait(false);
            // Waits until the host is asked to shut down, at which point the host calls StopAsync
            // on the hosted Program.
            await host.WaitForShutdownAsync().ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            Log.Fatal(ex, "starting windows service ");
            // Rethrows after logging so the process ends with the failure; the finally block still
            // flushes Serilog first.
            throw;
        }
        finally
        {
            // Capture logs until application exit
            await Serilog.Log.CloseAndFlushAsync();
        }
    }

    public async Task StartAsync(CancellationToken cancellationToken)
    {
        Log.Information("Start hosted service");

        // No database service is passed, so BuildAppAsync creates the ADO implementation from the
        // connection string.
        App = await BuildAppAsync(InitialConfiguration, Args).ConfigureAwait(false);

        try
        {
            // The scope is disposed once the scheduler has been started and the system jobs
            // scheduled, before Kestrel starts.
            using (var scope = App.Services.CreateScope())
            {
                await InitializeJobsAsync(scope.ServiceProvider).ConfigureAwait(false);
            }
        }
        catch (Exception ex)
        {
            Log.Fatal(ex, "Failed to initialize services");
            // Rethrowing makes host.StartAsync in Main fail, so the service does not start without
            // its jobs.
            throw;
        }

        // Startup is awaited so a failure to start the web application is rethrown; it then
        // keeps running until StopAsync.
        await App.StartAsync(cancellationToken).ConfigureAwait(false);
        Log.Information("Hosted service is started");
    }

    /// <summary>
    /// Builds the web application (services, Kestrel, pipeline) from the merged configuration; a
    /// given database service takes the place of the SQL Server one made from the connection string.
    /// </summary>
    public static async Task<WebApplication> BuildAppAsync(IConfigurationRoot configuration, string[] args, ILogDatabaseService logDatabaseService = null)
    {
        try
        {
            // Decrypts again from the configuration passed in rather than reusing Main's results,
            // so callers passing their own configuration get matching values.
            var (dataProtector, connectionStringComponents) = ReadSensitiveDataFromConfig(configuration);
            var loggingServiceOptions = configuration.GetSection("AppSettings").Get<LoggingServiceOptions>()!;
            Log.Information("Starting Logging Service on URL: {UrlHttps}", loggingServiceOptions.UrlHttps);
            var options = new WebApplicationOptions
            {
                ContentRootPath = AppContext.BaseDirectory,
                Args = args,
            };

            var builder = WebApplication.CreateBuilder(options);
            // Added after the defaults that CreateBuilder loads, so the merged configuration
            // overrides them.
            builder.Configuration.AddConfiguration(configuration);
            builder.WebHost.UseUrls(loggingServiceOptions.UrlHttps);

            // Kestrel gets the certificate through this storage's Select on each handshake, so
            // whatever UpdateHttpServerCertificate stored is what gets served.
            var certificateStorage = new CertificateInMemoryStorage();

            // A database service passed in by the caller is kept; otherwise the ADO one is built
            // from the decrypted connection string.
            logDatabaseService ??= new AdoLogDatabaseService(connectionStringComponents.ConnectionString);
            var dbDataProtector = LsConnectionStringDataProtector.GetDataProtector(
                connectionStringComponents.DataSource,
                connectionStringComponents.InitialCatalog,
                connectionStringComponents.UserID,
                connectionStringComponents.Password,
                connectionStringComponents.IntegratedSecurity
            );
            var dbCertificate = logDatabaseService.GetServerCertificate(dbDataProtector);
            // A missing certificate is only logged: null is still stored, and the Debug line below
            // prints a null thumbprint.
            if (dbCertificate == null)
            {
                Log.Error("Server certificate not found");
            }
            Log.Debug("Setting ServerCertificate for LS {ServerCertificateThumbprint}", dbCertificate?.Thumbprint);
            certificateStorage.UpdateHttpServerCertificate(dbCertificate);

            builder.WebHost.UseKestrel(serverOptions =>
            {
                // The same value as the multipart body limit set further down, so Kestrel and form
                // parsing bound uploads alike.
                serverOptions.Limits.MaxRequestBodySize = 2147483648L;
                serverOptions.ConfigureHttpsDefaults(opt =>
                {
                    opt.ServerCertificateSelector = certificateStorage.Select;
                    // Only TLS 1.2 and 1.3 are accepted for HTTPS.
                    opt.SslProtocols = SslProtocols.Tls12 | SslProtocols.Tls13;
                });
            });

            // Removes the default logging providers that CreateBuilder adds.
            builder.Logging.ClearProviders();

            var appSettingsSection = builder.Configuration.GetSection("AppSettings");
            builder.Services.Configure<LoggingServiceOptions>(appSettingsSection);
            // Instance registrations, so the container hands out the same objects built above.
            builder.Services.AddSingleton<IDataProtector>(dataProtector);
            builder.Services.AddSingleton(certificateStorage);
            builder.Services.AddSingleton<ILogWrapper>(Log.Wrap());
            builder.Services.AddSingleton<IArchivalUtilities, ArchivalUtilities>();
            builder.Services.AddSingleton<IUploadLogProcessor, UploadLogProcessor>();
            builder.Services.AddSingleton<ITelemetryService>(MetricsStaticService.Instance);
            // Blocks until schema validation finishes, so the database service is registered and
            // used below only after the check; GetResult rethrows the original exception into the
            // catch.
            Task.Run(() => logDatabaseService.ValidateDatabaseSchemaAsync()).GetAwaiter().GetResult();
            builder.Services.AddSingleton<ILogDatabaseService>(logDatabaseService);
            // Built directly, not resolved, because SetInitialLogLevelAsync needs it before the
            // container exists.
            var logLevelsService = new LogLevelsService(logDatabaseService);
            builder.Services.AddSingleton<ILogLevelsService>(logLevelsService);
            await SetInitialLogLevelAsync(logLevelsService).ConfigureAwait(false);
            var syslogConfigService = new SyslogConfigService(logDatabaseService);
            var syslogClientFactory = new SyslogClientFactory();
            // The syslog objects are created here and registered below as instances, so the
            // container serves these same objects.
            var syslogClientService = new SyslogClientService(syslogConfigService, syslogClientFactory, MetricsStaticService.Instance);

            // Print count of all logs
            var logCountsDictionary = logDatabaseService.CountLogsByLevelAsync(null, null, null, Array.Empty<string>(), null).Result;
            // Adds up the per-level counts from the unfiltered count call into a long; for
            // example, levels holding 10 and 5 logs give 15.
            var logCountsSum = 0L;
            foreach (var kvp in logCountsDictionary)
            {
                logCountsSum += kvp.Value;
            }
            Log.Information("DB contains {Count} logs.", logCountsSum);
            // The placeholder is named Disabled but receives either "enabled" or "disabled".
            Log.Information("Syslog client is {Disabled}", syslogConfigService.IsSyslogEnabled ? "enabled" : "disabled");

            builder.Services.AddSingleton<ISyslogConfigService>(syslogConfigService);
            builder.Services.AddSingleton<ISyslogClientFactory>(syslogClientFactory);
            builder.Services.AddSingleton<ISyslogClientService>(syslogClientService);

            // Scoped, so each request gets its own compressor, serializer and certificate
            // utilities.
            builder.Services.AddScoped<IFileCompressor, DeflateFileCompressor>();
            builder.Services.AddScoped<ILogFileStreamSerializer, MessagePackLogFileSerializer>();
            builder.Services.AddScoped<ICertificateStreamUtilities, CertificateStreamUtilities>();

            // Transient, so each resolution of a job type creates a new job object.
            builder.Services.AddTransient<DatabaseMaintenanceJob>();
            builder.Services.AddTransient<SyncHttpCertificateJob>();
            builder.Services.AddSingleton<IJobFactory, JobFactory>();
            builder.Services.AddSingleton<ISystemJobSchedulerService, SystemJobSchedulerService>();

            builder.Services.AddScoped<ISynchronizedProcessesService, SynchronizedProcessesService>();
            var synchronizedProcessService = new SynchronizedProcessesDatabaseService(connectionStringComponents.ConnectionString);
            // The factory returns the one instance created above, so every scope shares it even
            // though the registration is scoped.
            builder.Services.AddScoped<ISynchronizedProcessesDatabaseService>(x => synchronizedProcessService);
            builder.Services.AddScoped<ISettingsService, SettingsService>();

            // Controllers are picked up from the Api assembly that contains LogController.
            builder.Services
                .AddControllers()
                .AddApplicationPart(typeof(Api.Controllers.LogController).Assembly)
                .AddJsonOptions(options => JsonSerializerUtilities.UpdateOptionsWithDefaults(options.JsonSerializerOptions));

            builder.Services.AddSwaggerDocument();

            builder.Services.Configure<FormOptions>(x => x.MultipartBodyLengthLimit = 2147483648L);
            builder.Services.ConfigureConnectForwardedHeader(configuration);
            builder.Services.ConfigureConnectRateLimiters(configuration, ApiRateLimitHelper.ExistingRateLimitationPolicies);
            
            // Forwarded headers are applied first so later middleware sees the forwarded values;
            // the rewriter runs before routing so that the rewritten path is what gets routed.
            var app = builder.Build();
            app.UseConnectForwardedHeader(configuration);
            var rewriteOptions = new RewriteOptions()
                .Add(new SupportLeadingDoubleSlash());
            app.UseRewriter(rewriteOptions);
            app.UseRouting();
            app.UseMiddleware<LoggerMiddleware>();
            app.UseConnectExceptionHandler();
            app.UseConnectRateLimiters(configuration);
            app.UseOpenApi();
            app.UseSwaggerUi();
            app.UseEndpoints(endpoints =>
            {
                endpoints.MapControllers();
            });

            // The flag is output only when the application has actually started, not when the
            // build returns.
            app.Lifetime.ApplicationStarted.Register(StartupSuccessful.OutputFlag);

            return app;
        }
        catch (Exception ex)
        {
            var exceptionName = ex.GetType().Name;
            // Host-stopping exceptions, matched by type name ignoring case, are rethrown without a
            // fatal log; any other exception is logged and then rethrown.
            if (!new[] { "StopTheHostException", "HostAbortedException" }.Contains(exceptionName, StringComparer.OrdinalIgnoreCase))
            {
                Log.Fatal(ex, "Failed to start hosted service");
            }

            throw;
        }
    }

    /// <summary>
    /// Returns the data protector and a connection string builder whose protected values are
    /// decrypted with it; Main and BuildAppAsync both call it.
    /// </summary>
    private static (NgAESDataProtector dataProtector, SqlConnectionStringBuilder connectionStringBuilder) ReadSensitiveDataFromConfig(IConfigurationRoot configuration)
    {
        var component = configuration.GetSection("AppSettings").Get<LoggingServiceOptions>()!;
        var certificateFilePath = Paths.GetCertificateFilePath(ComponentType.LoggingService.ToString(), component.EncryptionCertificateFileName);
        // Uses the secured key from AppSettings and the certificate file from the logging
        // service's certificate path.
        var dataProtector = new NgAESDataProtector("decrypt configs", component.EncryptionKeySecured, certificateFilePath, Log.Wrap());

        var connectionStringBuilder = configuration.GetSection("AppSettings").Get<DbOptions>()!.GetStringBuilder(dataProtector);
        // Sets the Encrypt option to false on the returned builder, so every ConnectionString read
        // from it carries that setting.
        connectionStringBuilder.Encrypt = false;
        return (dataProtector, connectionStringBuilder);
    }
    public async Task StopAsync(CancellationToken cancellationToken)
    {
        Log.Information("Stop hosted service");
        // App is null when StartAsync failed before BuildAppAsync returned, and then there is
        // nothing to stop.
        if (App != null)
        {
            try
            {
                // The app is stopped before it is disposed; any failure is logged and rethrown to
                // the host.
                await App.StopAsync().ConfigureAwait(false);
                await App.DisposeAsync().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Faild to stop windows service");
                throw;
            }
        }
    }

    /// <summary>
    /// Makes the Settings table hold a usable log level. In test mode it forces DEBUG; otherwise an
    /// empty stored value, or one that is not a key of LogLevelMap, is replaced by INFO, and a
    /// known value is kept.
    /// </summary>
    private static async Task SetInitialLogLevelAsync(ILogLevelsService logLevelsService)
    {
        // Overwrite log levels at startup if Integration Tests is running
        if (ProgramUtilities.HasTestArgument())
        {
            Log.Debug("Integration Test Mode - will use DEBUG level");
            await logLevelsService.SaveLogLevelSettingAsync("DEBUG").ConfigureAwait(false);
            return;
        }
        var currLevel = await logLevelsService.GetLogLevelSettingAsync(false).ConfigureAwait(false);

        const string DefaultLogLevel = "INFO";
        // Null or empty counts as not set, which is the expected state on a first run.
        if (string.IsNullOrEmpty(currLevel))
        {
            Log.Debug("Using log level: {DefaultLogLevel} ({LogLevelDbConfigName} in Settings table not found. This is expected for the first run)", DefaultLogLevel, "LogLevel");
            await logLevelsService.SaveLogLevelSettingAsync(DefaultLogLevel).ConfigureAwait(false);
        }
        else
        {
            if (!ParseLogLevel(currLevel))
            {
                Log.Debug("Using log level {DefaultLogLevel}, could not parse level in Settings table", DefaultLogLevel);
                await logLevelsService.SaveLogLevelSettingAsync(DefaultLogLevel).ConfigureAwait(false);
            }

            Log.Debug("Using log level: {CurrLevel} (Using {LogLevelDbConfigName} in Settings table)", currLevel, "LogLevel");
        }
    }

    /// <summary>
    /// Only checks membership in LogLevelMap; whether case matters depends on that map's comparer.
    /// </summary>
    private static bool ParseLogLevel(string logLevel)
    {
        if (!LogLevelUpdater.LogLevelMap.ContainsKey(logLevel))
        {
            Log.Error("Unknown log level: {LogLevel}", logLevel);
            return false;
        }

        return true;
    }

    public static async Task InitializeJobsAsync(IServiceProvider services)
    {
        var systemJobSchedulerService = services.GetService<ISystemJobSchedulerService>()!;

        // The scheduler is started before the system jobs are scheduled onto it.
        await systemJobSchedulerService.RunAsync();
        await systemJobSchedulerService.ScheduleSystemJobsAsync();
    }

    /// <summary>
    /// Main passes the database configuration here, so telemetry settings are read from it and not
    /// from the file.
    /// </summary>
    private static void ConfigureTelemetry(IServiceCollection services, IConfiguration config)
    {
        var appSettingsSection = config.GetSection("AppSettings");
        var telemetrySettingsSection = appSettingsSection.GetSection("telemetrySettings");
        var telemetrySettings = telemetrySettingsSection.Get<TelemetrySettings>();

        // A missing telemetrySettings section binds to null, and telemetry is then not set up at
        // all.
        if (telemetrySettings is not null && telemetrySettings.TelemetryEnabled)
        {
            var componentId = appSettingsSection.GetValue<string>("ComponentId");
            TelemetryStaticHelper.AddTelemetry(services, telemetrySettings, registrator =>
            {
                registrator.RegisterTelemetryHub<LogServerTelemetryHub>();
            }, componentId);
            // The hub registered above is fetched from the static metrics service and activated,
            // which is the same instance BuildAppAsync registers as ITelemetryService.
            var logServerTelemetryHub = (TelemetryHub)MetricsStaticService.Instance.GetTelemetryHub<LogServerTelemetryHub>("LogServer");
            logServerTelemetryHub.Activate();
        }
    }
}
