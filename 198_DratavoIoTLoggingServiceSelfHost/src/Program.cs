/*
 * Runs the logging service as a Windows service. Main reads the JSON config file, decrypts the
 * database connection details, loads more settings from that database, configures Serilog and
 * builds a generic host whose only hosted service is a new Program. When the host starts,
 * StartAsync builds a separate ASP.NET Core WebApplication with Kestrel, a certificate read from
 * the database, singleton and scoped services, and scheduled jobs, then starts it. StopAsync stops
 * and disposes that application. The static fields Args, InitialConfiguration, App and Log pass
 * state between these methods, so Main must fill them before the host starts the hosted service.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Rewrite;
using Microsoft.AspNetCore.Routing;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using NSwag.AspNetCore;
using Quartz.Spi;
using Serilog;
using Dratavo.IoT.Common;
using Dratavo.IoT.Common.Archival;
using Dratavo.IoT.Common.Certificate;
using Dratavo.IoT.Common.Encryption;
using Dratavo.IoT.Common.Installer;
using Dratavo.IoT.Common.JobSchedule;
using Dratavo.IoT.Common.Json;
using Dratavo.IoT.Common.Logging;
using Dratavo.IoT.Common.LocalSettings;
using Dratavo.IoT.Common.StarUpMonitors;
using Dratavo.IoT.Common.SystemSynchronizedProcesses;
using Dratavo.IoT.LoggingService.Api;
using Dratavo.IoT.LoggingService.Api.Controllers;
using Dratavo.IoT.LoggingService.Api.Jobs;
using Dratavo.IoT.LoggingService.Api.Middleware;
using Dratavo.IoT.LoggingService.Api.Options;
using Dratavo.IoT.LoggingService.Api.Services;
using Dratavo.IoT.LoggingService.Client;
using Dratavo.IoT.LoggingService.Database;
using Dratavo.IoT.LoggingService.Database.Ado;
using Dratavo.IoT.LoggingService.SelfHost.Configuration;
using Dratavo.IoT.LoggingService.Serialization;
using Dratavo.IoT.LoggingService.Serialization.Binary;
using Dratavo.IoT.LoggingService.Syslog;
using Dratavo.IoT.LoggingService.Utilities.Compression;
using Dratavo.IoT.LoggingService.Utilities.Telemetry;
using Dratavo.IoT.Telemetry;
using System.Reflection;

using static Dratavo.IoT.Common.Logging.WrappingExtensions;

namespace Dratavo.IoT.LoggingService.SelfHost
{
    /// <summary>
    /// Program is both the entry point and the hosted service; the instance created in
    /// ConfigureServices holds no state of its own and works only through the static fields.
    /// </summary>
    public class Program : IHostedService
    {
        /// <summary>
        /// Merged file and database configuration taken from the built host; StartAsync reads it,
        /// which is why it is assigned before host.StartAsync runs.
        /// </summary>
        private static IConfigurationRoot InitialConfiguration;
        private static string[] Args;
        private static WebApplication App;
        /// <summary>
        /// A logger with no sinks, so logging before Serilog is configured (for example the Fatal
        /// call when the config file cannot be read) writes nowhere instead of failing on null; it
        /// is replaced once Serilog is set up.
        /// </summary>
        private static ILogger Log = new LoggerConfiguration().CreateLogger();

        public static async Task Main(string[] args)
        {
            Args = args;
            try
            {
                // The file is not optional, so a missing file throws here and ends startup through
                // the catch below; reloadOnChange makes later edits to the file visible.
                var configurationFromFile = new ConfigurationBuilder().AddJsonFile(LoggingServiceConstants.AppConfigPath, false, true).Build();
                // Only the connection details are needed here; StartAsync builds the protector
                // again from the merged configuration.
                var (_, connectionStringComponents) = ReadSensitiveDataFromConfig(configurationFromFile);
                // Database settings can only be loaded after the file settings have been decrypted
                // into a connection string, which fixes this order.
                var configurationFromDb = new ConfigurationBuilder().AddConfigurationFromDb(connectionStringComponents.ConnectionString).Build();

                SerilogConfigHelper.ConfigureForConnectComponent(configurationFromFile.GetSection(SettingNames.AppSettings).GetValue<string>(SettingNames.ComponentId), configurationFromFile);
                GlobalLogManager.InitializeWithSerilog();
                // Swaps the placeholder for a Serilog logger tagged with the Program type, so
                // later messages, including those from StartAsync, carry that context.
                Log = Serilog.Log.ForContext(MethodInfo.GetCurrentMethod().DeclaringType);
                Log.Information("--------- Logging Service Starting...");

                // Sources added later win on equal keys, so a database value overrides the same
                // key from the file.
                var hostBuilder = new HostBuilder()
                    .ConfigureAppConfiguration(options =>
                        {
                            options.AddConfiguration(configurationFromFile);
                            options.AddConfiguration(configurationFromDb);
                        })
                    .UseWindowsService(options =>
                    {
                        options.ServiceName = ServiceNamesEnum.LoggingService.ToString();
                    })
                    .ConfigureServices(options =>
                    {
                        // Configure telemetry
                        ConfigureTelemetry(options, configurationFromDb);

                        // Add Hosted Service
                        options.AddHostedService(_ => new Program());
                    });

                var host = hostBuilder.Build();
                InitialConfiguration = (IConfigurationRoot)host.Services.GetRequiredService<IConfiguration>();

                // StartAsync on the host calls Program.StartAsync; WaitForShutdownAsync then
                // blocks until the service is stopped, after which the host calls StopAsync.
                await host.StartAsync().ConfigureAwait(false);
                await host.WaitForShutdownAsync().ConfigureAwait(false);
            }
            catch (Exception e)
            {
                // Any startup failure is logged as fatal and rethrown so the process ends with an
                // error; the finally block still flushes buffered log events.
                Log.Fatal(e, "starting windows service ");
                throw;
            }
            finally
            {
                await Serilog.Log.CloseAndFlushAsync();
            }
        }

        /// <summary>
        /// Builds the web application from the configuration Main stored; any failure is rethrown,
        /// which makes the host fail to start.
        /// </summary>
        public async Task StartAsync(CancellationToken cancellationToken)
        {
            Log.Information("Start hosted service");

            try
            {
                //Init configuration related object.
                (var bootstrapProtector, var connectionStringComponents) = ReadSensitiveDataFromConfig(InitialConfiguration);
                var loggingServiceOptions = InitialConfiguration.GetSection(SettingNames.AppSettings).Get<LoggingServiceOptions>();

                Log.Information("Starting Logging Service on URL: {UrlHttps}", loggingServiceOptions.UrlHttps);

                //Build the WebApplication.
                var configBuilder = new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory, Args = Args };
                var builder = WebApplication.CreateBuilder(configBuilder);
                builder.Configuration.AddConfiguration(InitialConfiguration);
                // Kestrel listens only on the URL from LoggingServiceOptions.UrlHttps.
                builder.WebHost.UseUrls(loggingServiceOptions.UrlHttps);

                //Certificate storage.
                var certificateStorage = new CertificateInMemoryStorage();

                //Database.
                var logDatabaseService = new AdoLogDatabaseService(connectionStringComponents.ConnectionString);
                // This protector, built from the connection details, decrypts the server
                // certificate stored in the database.
                var protector = LsConnectionStringDataProtector.GetDataProtector(
                    connectionStringComponents.DataSource,
                    connectionStringComponents.InitialCatalog,
                    connectionStringComponents.UserID,
                    connectionStringComponents.Password,
                    connectionStringComponents.IntegratedSecurity);

                //add Certificate.
                var serverCertificate = logDatabaseService.GetServerCertificate(protector);
                // A missing certificate is only logged; startup goes on and null is passed to the
                // certificate storage.
                if (serverCertificate == null)
                {
                    Log.Error("Server certificate not found");
                }
                Log.Debug("Setting ServerCertificate for LS {ServerCertificateThumbprint}", serverCertificate?.Thumbprint);
                // Kestrel asks the storage for a certificate on each TLS handshake through Select,
                // so the certificate is not fixed when Kestrel is configured.
                certificateStorage.UpdateHttpServerCertificate(serverCertificate);
                builder.WebHost.UseKestrel(serverOptions =>
                {
                    // 2147483648 bytes is 2 GiB, the largest request body Kestrel accepts; the
                    // multipart limit below uses the same value.
                    serverOptions.Limits.MaxRequestBodySize = 2147483648;
                    serverOptions.ConfigureHttpsDefaults(opt =>
                    {
                        opt.ServerCertificateSelector = certificateStorage.Select;
                        // Only TLS 1.2 and TLS 1.3 are accepted for HTTPS.
                        opt.SslProtocols = System.Security.Authentication.SslProtocols.Tls12 | System.Security.Authentication.SslProtocols.Tls13;
                    });
                });

                //Configure services.
                builder.Logging.ClearProviders();
                var appSettings = builder.Configuration.GetSection(SettingNames.AppSettings);
                // Binds the AppSettings section to IOptions<LoggingServiceOptions> for the
                // services resolved from the container.
                builder.Services.Configure<LoggingServiceOptions>(appSettings);
                builder.Services.AddSingleton<IDataProtector>(bootstrapProtector);
                builder.Services.AddSingleton(certificateStorage);
                builder.Services.AddSingleton(Log.Wrap());
                builder.Services.AddSingleton<IArchivalUtilities, ArchivalUtilities>();
                builder.Services.AddSingleton<IUploadLogProcessor, UploadLogProcessor>();
                builder.Services.AddSingleton<ITelemetryService>(MetricsStaticService.Instance);


                //Init Database
                Task.Run(() => logDatabaseService.ValidateDatabaseSchemaAsync()).GetAwaiter().GetResult();
                builder.Services.AddSingleton<ILogDatabaseService>(logDatabaseService);

                var logLevelsService = new LogLevelsService(logDatabaseService);
                builder.Services.AddSingleton<ILogLevelsService>(logLevelsService);
                // Makes sure a valid log level is stored in the database before the application
                // starts.
                await SetInitialLogLevelAsync(logLevelsService).ConfigureAwait(false);

                var syslogConfigService = new SyslogConfigService(logDatabaseService);
                var syslogClientFactory = new SyslogClientFactory();
                var syslogClientService = new SyslogClientService(syslogConfigService, syslogClientFactory, MetricsStaticService.Instance);
                // Blocks on the count and adds up the per-level values, e.g. 10 INFO and 2 ERROR
                // entries give 12.
                var count = logDatabaseService.CountLogsByLevelAsync().Result.Sum(x => x.Value);
                Log.Information("DB contains {Count} logs.", count);
                // Read once, only for this startup message.
                Log.Information("Syslog client is {Disabled}", syslogConfigService.IsSyslogEnabled ? "enabled" : "disabled");
                builder.Services.AddSingleton<ISyslogConfigService>(syslogConfigService);
                builder.Services.AddSingleton<ISyslogClientFactory>(syslogClientFactory);
                builder.Services.AddSingleton<ISyslogClientService>(syslogClientService);

                //Configure DI for application services
                builder.Services.AddScoped<IFileCompressor, DeflateFileCompressor>();
                builder.Services.AddScoped<ILogFileStreamSerializer, MessagePackLogFileSerializer>();
                builder.Services.AddScoped<ICertificateStreamUtilities, CertificateStreamUtilities>();
                builder.Services.AddTransient<DatabaseMaintenanceJob>();
                builder.Services.AddTransient<SyncHttpCertificateJob>();
                builder.Services.AddSingleton<IJobFactory, JobFactory>();
                builder.Services.AddSingleton<ISystemJobSchedulerService, SystemJobSchedulerService>();

                // Configure DI for application Syncronized Processes services
                builder.Services.AddScoped<ISynchronizedProcessesService, SynchronizedProcessesService>();
                // One instance is created here and the factory returns it in every scope, so all
                // scopes share the same object despite the scoped registration.
                var synchronizedProcessService = new SynchronizedProcessesDatabaseService(connectionStringComponents.ConnectionString);
                builder.Services.AddScoped<ISynchronizedProcessesDatabaseService>(x => synchronizedProcessService);

                //Settings service for applying settings
                builder.Services.AddScoped<ISettingsService, SettingsService>();

                // using special JSON Serializer options

                builder.Services.AddControllers()
                    .AddApplicationPart(typeof(LogController).Assembly)
                    .AddJsonOptions(options =>
                    {
                        JsonSerializerUtilities.UpdateOptionsWithDefaults(options.JsonSerializerOptions);
                    });

                builder.Services.AddSwaggerDocument();

                builder.Services.Configure<FormOptions>(x =>
                {
                    // Matches the Kestrel body limit so multipart uploads up to 2 GiB are not cut
                    // off by the lower form default.
                    x.MultipartBodyLengthLimit = 2147483648;
                });

                App = builder.Build();

                // The rewriter is added before routing so that routing matches the rewritten path.
                var rewriteOptions = new RewriteOptions()
                    .Add(new SupportLeadingDoubleSlash());
                App.UseRewriter(rewriteOptions);

                App.UseRouting();
                // Placed after UseRouting, so the endpoint is already selected when this
                // middleware runs.
                App.UseMiddleware<LoggerMiddleware>();

                App.UseConnectExceptionHandler();

                App.UseOpenApi();
                App.UseSwaggerUi();
                App.UseEndpoints(endpoints =>
                {
                    endpoints.MapControllers();
                });
                // Calls StartupSuccessful.OutputFlag once the application reports that it has
                // started.
                App.Lifetime.ApplicationStarted.Register(StartupSuccessful.OutputFlag);

                try
                {
                    // Jobs are scheduled before the web application starts; the scope is disposed
                    // as soon as initialization returns.
                    using (var scope = App.Services.CreateScope())
                        await InitializeJobsAsync(scope.ServiceProvider).ConfigureAwait(false);
                }
                catch (Exception e)
                {
                    Log.Fatal(e, "Failed to initialize services");
                    throw;
                }

                // Startup is awaited so a failure to start the web application is rethrown. The
                // web application then keeps running, StartAsync returns, and StopAsync shuts the
                // application down.
                await App.StartAsync(cancellationToken).ConfigureAwait(false);
                Log.Information("Hosted service is started");
            }
            catch (Exception ex)
            {
                // The exception is matched by type name; host stop and abort exceptions are
                // rethrown without a fatal log entry, everything else is logged first.
                var exName = ex.GetType().Name;
                if (!new[] { "StopTheHostException", "HostAbortedException" }.Contains(exName, StringComparer.OrdinalIgnoreCase))
                {
                    Log.Fatal(ex, "Failed to start hosted service");
                }
                throw;
            }
        }

        /// <summary>
        /// Finds the encryption certificate file, builds an AES protector from the secured key in
        /// AppSettings and uses it to decrypt the database options into a connection string
        /// builder. Main calls it with the file configuration, StartAsync with the merged
        /// configuration.
        /// </summary>
        private static (NgAESDataProtector dataProtector, SqlConnectionStringBuilder connectionString) ReadSensitiveDataFromConfig(IConfigurationRoot configuration)
        {
            var loggingServiceOptions = configuration.GetSection(SettingNames.AppSettings).Get<LoggingServiceOptions>();
            var certFilePath = Paths.GetCertificateFilePath(ComponentType.LoggingService.ToString(), loggingServiceOptions.EncryptionCertificateFileName);
            var bootstrapProtector = new NgAESDataProtector("decrypt configs", loggingServiceOptions.EncryptionKeySecured, certFilePath, Log.Wrap());

            var dbOptions = configuration.GetSection(SettingNames.AppSettings).Get<DbOptions>();
            var connectionStringComponents = dbOptions.GetStringBuilder(bootstrapProtector);
            // Set after decryption, so this value applies whatever encryption setting the options
            // held.
            connectionStringComponents.Encrypt = SqlConnectionEncryptOption.Optional;

            return (bootstrapProtector, connectionStringComponents);
        }

        /// <summary>
        /// App stays null if StartAsync failed before the application was built; in that case there
        /// is nothing to stop.
        /// </summary>
        public async Task StopAsync(CancellationToken cancellationToken)
        {
            Log.Information("Stop hosted service");

            if (App != null)
            {
                try
                {
                    // The application is stopped before it is disposed; a failure in either step
                    // is logged and rethrown to the host.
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
        /// Three cases: with the test argument DEBUG is stored; with no stored level INFO is
        /// stored; with a stored level that ParseLogLevel rejects INFO is stored in its place.
        /// </summary>
        private static async Task SetInitialLogLevelAsync(ILogLevelsService logLevelsService)
        {
            if (ProgramUtilities.HasTestArgument())
            {
                Log.Debug("Integration Test Mode - will use DEBUG level");
                await logLevelsService.SaveLogLevelSettingAsync("DEBUG").ConfigureAwait(false);
                return;
            }

            var currLevel = await logLevelsService.GetLogLevelSettingAsync().ConfigureAwait(false);

            var defaultLogLevel = "INFO";
            if (string.IsNullOrEmpty(currLevel))
            {
                Log.Debug("Using log level: {DefaultLogLevel} ({LogLevelDbConfigName} in Settings table not found. This is expected for the first run)",
                    defaultLogLevel, LogLevelUpdater.LogLevelDbConfigName);
                await logLevelsService.SaveLogLevelSettingAsync(defaultLogLevel).ConfigureAwait(false);
            }
            else
            {
                // A stored value that is not a key of LogLevelMap is replaced by the default.
                if (!ParseLogLevel(currLevel))
                {
                    Log.Debug("Using log level {DefaultLogLevel}, could not parse level in Settings table", defaultLogLevel);
                    await logLevelsService.SaveLogLevelSettingAsync(defaultLogLevel).ConfigureAwait(false);
                }

                Log.Debug("Using log level: {CurrLevel} (Using {LogLevelDbConfigName} in Settings table)", currLevel, LogLevelUpdater.LogLevelDbConfigName);
            }
        }

        /// <summary>
        /// Returns true only when the value is a key in LogLevelMap; otherwise it logs an error and
        /// returns false.
        /// </summary>
        private static bool ParseLogLevel(string logLevel)
        {
            if (LogLevelUpdater.LogLevelMap.ContainsKey(logLevel))
            {
                return true;
            }
            Log.Error("Unknown log level: {LogLevel}", logLevel);
            return false;
        }

        /// <summary>
        /// The scheduler is run before the system jobs are scheduled on it; GetService returns null
        /// for a missing registration, and the null-forgiving operator only hides the warning, so a
        /// missing service would throw here.
        /// </summary>
        public static async Task InitializeJobsAsync(IServiceProvider services)
        {
            var systemJobSchedulerService = services.GetService<ISystemJobSchedulerService>();
            await systemJobSchedulerService!.RunAsync();

            await systemJobSchedulerService!.ScheduleSystemJobsAsync();
        }

        /// <summary>
        /// Configure telemetry
        /// </summary>
        private static void ConfigureTelemetry(IServiceCollection services, IConfiguration config)
        {
            var appSettings = config.GetSection(SettingNames.AppSettings);
            var telemetrySettings = appSettings.GetSection("telemetrySettings").Get<TelemetrySettings>();
            // With no telemetry section or telemetry disabled, nothing is registered and no hub is
            // activated.
            if (telemetrySettings == null || !telemetrySettings.TelemetryEnabled)
            {
                return;
            }
            var componentId = appSettings.GetValue<string>(SettingNames.ComponentId);

            TelemetryStaticHelper.AddTelemetry(services, telemetrySettings, registrator =>
            {
                registrator.RegisterTelemetryHub<LogServerTelemetryHub>();
            },
            componentId: componentId);
            // Activates the hub on the shared static metrics instance, the same one StartAsync
            // later registers as ITelemetryService.
            MetricsStaticService.Instance.GetTelemetryHub<LogServerTelemetryHub>("LogServer").Activate();
        }
    }
}
