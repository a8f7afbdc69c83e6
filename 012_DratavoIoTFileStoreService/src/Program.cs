using System.Reflection;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;

using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;

using Serilog;

using Dratavo.IoT.Common;
using Dratavo.IoT.Common.Caching;
using Dratavo.IoT.Common.Certificate;
using Dratavo.IoT.Common.Definitions.FileStoreModels;
using Dratavo.IoT.Common.Encryption;
using Dratavo.IoT.Common.Installer;
using Dratavo.IoT.Common.Jwt;
using Dratavo.IoT.Common.Json;
using Dratavo.IoT.Common.JobSchedule;
using Dratavo.IoT.Common.LocalSettings;
using Dratavo.IoT.Common.Logging;
using Dratavo.IoT.Common.SystemSynchronizedProcesses;
using Dratavo.IoT.FileStoreService;
using Dratavo.IoT.FileStoreService.DataAccess;
using Dratavo.IoT.FileStoreService.Helpers;
using Dratavo.IoT.FileStoreService.Options;
using Dratavo.IoT.FileStoreService.ConfigurationProviders;
using Dratavo.IoT.FileStoreService.ErrorHandling;
using Dratavo.IoT.FileStoreService.Jobs;
using Dratavo.Iot.FileStoreService.Middleware;
using Dratavo.IoT.FileStoreService.Services;
using Dratavo.IoT.FileStoreService.Services.FileManagement;
using Dratavo.IoT.FileStoreService.Services.Hosted;
using Dratavo.IoT.LoggingService.Client;
using Dratavo.IoT.LoggingService.Utilities.Telemetry;
using Dratavo.IoT.Telemetry;

using Log = Serilog.Log;
using ILogger = Serilog.ILogger;
using ServiceDescriptor = Microsoft.Extensions.DependencyInjection.ServiceDescriptor;
using HostBuilder = Microsoft.Extensions.Hosting.HostBuilder;
using IHost = Microsoft.Extensions.Hosting.IHost;
using IHostedService = Microsoft.Extensions.Hosting.IHostedService;
using ConfigurationBuilder = Microsoft.Extensions.Configuration.ConfigurationBuilder;
using IConfiguration = Microsoft.Extensions.Configuration.IConfiguration;
using IConfigurationRoot = Microsoft.Extensions.Configuration.IConfigurationRoot;

namespace Dratavo.IoT.FileStoreService
{
  public class Program : IHostedService
  {
    private static Microsoft.Extensions.Configuration.IConfigurationRoot ConfigurationFromFile;
    private static string ComponentId;
    private static ILogger Log = new LoggerConfiguration().CreateLogger();
    private static string[] Args;

    private static WebApplication App;

    public static async Task Main(string[] args)
    {
      Args = args;


      try
      {
        ConfigurationFromFile = new ConfigurationBuilder()
                      .AddJsonFile(FileStoreConstants.AppConfigPath, optional: false, reloadOnChange: true)
                      .Build();

        (var sqlDataProtector, var connectionStringComponents) = ReadSensitiveDataFromConfig(ConfigurationFromFile);

        void configDb(DbContextOptionsBuilder options) => options.UseSqlServer(connectionStringComponents.ConnectionString);

        var configurationFromDbRoot = new ConfigurationBuilder()
            .AddConfigurationFromDb(configDb)
            .Build();

        ComponentId = ConfigurationFromFile.GetSection("AppSettings").GetValue<string>("ComponentId");
        SerilogConfigHelper.ConfigureForConnectComponent(ComponentId, ConfigurationFromFile);
        Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);

        Log.Information("--------- File Store Service Starting...");

        // WARNING: Must configureThreadPool before any method that returns System.Threading.Tasks.Task is executed.
        Program.ConfigureThreadPool(configurationFromDbRoot);

        var host = new HostBuilder()
            .ConfigureAppConfiguration(options => options.AddConfiguration(ConfigurationFromFile))
#if DEBUG
            .UseConsoleLifetime()
#else
            .UseWindowsService(options => options.ServiceName = ServiceNamesEnum.FileStoreService.ToString())
#endif            
            .ConfigureServices(options =>
            {
              options.AddHostedService(_ => new Program());
            })
            .Build();

        await host.StartAsync().ConfigureAwait(false);
        await host.WaitForShutdownAsync().ConfigureAwait(false);
      }
      catch (Exception ex)
      {
        Log.Fatal(ex, "starting windows service ");

        throw;
      }
      finally
      {
        await Serilog.Log.CloseAndFlushAsync();
      }


    }

    static void ConfigureThreadPool(IConfiguration config)
    {
      var firstValue = config.GetValue<string>("minThreadPoolMultiplier");
      var secondValue = config.GetValue<string>("minThreadPoolMultiplier");
      if ((Int32.TryParse(firstValue, out Int32 firstMultiplier)) && (firstMultiplier > 1) &&
          (Int32.TryParse(secondValue, out Int32 secondMultiplier)) && (secondMultiplier > 1))
      {
        ThreadPoolHelper.ConfigureThreadPool(firstMultiplier, secondMultiplier);
      }
    }

    public async Task StartAsync(CancellationToken cancellationToken)
    {
      Log.Information("Start hosted service");

      try
      {
        var (sqlDataProtector, connectionStringComponents) = ReadSensitiveDataFromConfig(ConfigurationFromFile);

        void configDb(DbContextOptionsBuilder options) => options.UseSqlServer(connectionStringComponents.ConnectionString);

        var configurationFromDbRoot = new ConfigurationBuilder()
            .AddConfigurationFromDb(configDb)
            .Build();


        var hostOptions = configurationFromDbRoot.GetSection("AppSettings").Get<FileStoreHostOptions>();

        Log.Information("Starting File Storage Service on URL: {HostOptionsUrlHttps}", hostOptions.UrlHttps);
        var componentSetNameDictionary = new Dictionary<string, string>
        {
          {"AppSettings:ComponentId", ComponentId},
        };

        var decryptionData = Convert.FromBase64String(hostOptions.DekSecured);


        var decryptedDekData = sqlDataProtector.Decrypt(decryptionData);
        var dataProtector = new NgAESDataProtector(
            "secure FileStore data",
            decryptedDekData,
            Log.Wrap());

        var builder = WebApplication.CreateBuilder(new WebApplicationOptions
        {
          ContentRootPath = AppContext.BaseDirectory,
          Args = Args
        });

        builder.Configuration.AddConfiguration(configurationFromDbRoot);
        builder.Configuration.AddInMemoryCollection(componentSetNameDictionary);
        builder.Configuration.AddJsonFile(FileStoreConstants.AppConfigPath, optional: false, reloadOnChange: true);
        builder.WebHost.UseUrls(hostOptions.UrlHttps, hostOptions.UrlHttp);


        var certificateStorage = new CertificateInMemoryStorage();


        builder.WebHost.UseKestrel(serverOptions =>
        {
          serverOptions.Limits.MaxRequestBodySize = 2_147_483_648L;
          serverOptions.Limits.KeepAliveTimeout = TimeSpan.FromSeconds(hostOptions.KeepAlive);
          serverOptions.ConfigureHttpsDefaults(opt =>
          {
            opt.ServerCertificateSelector = certificateStorage.Select;
            opt.SslProtocols = SslProtocols.Tls12 | SslProtocols.Tls13;
          });
        });


        builder.Logging.ClearProviders();
        // Note: This usage is used to inject service/local setting configuration.
        var configurationSection = builder.Configuration.GetSection("AppSettings");
        builder.Services.Configure<FileStoreOptions>(configurationSection)
            .PostConfigure<FileStoreOptions>((x) =>
            {
              x.RootFolderName = Paths.AddConnectRootIfMisssing(x.RootFolderName);
              Log.Debug("File Storage FolderPath: {ObjRootFolderName}", x.RootFolderName);
            });

        var rateLimitConfig = builder.Configuration.GetSection("AppSettings").GetSection("RateLimit");
        builder.Services.Configure<RateLimitConfig>(rateLimitConfig);


        builder.Services.AddDbContext<FileStoreDbContext>(
            configDb,
            contextLifetime: ServiceLifetime.Scoped,
            optionsLifetime: ServiceLifetime.Scoped
        );

        builder.Services.AddSingleton<ILogWrapper>(Log.Wrap());
        builder.Services.AddSingleton<IDataProtector>(dataProtector);
        builder.Services.AddSingleton(certificateStorage);

        builder.Services.AddSingleton<IFileCache<FileStoreEntry>>((services) =>
        {
          var options = services.GetService<IOptions<FileStoreOptions>>().Value;

          return new FileCache<FileStoreEntry>(
              enableCaching: options.EnableFileCaching,
              configuredSizeLimit: options.FileCacheSizeLimitInBytes,
              minSize: options.FileCacheMinSizeInBytes,
              garbageCollectionMinimumFreeSystemMemory: options.FileCacheMinFreeSystemMemoryInBytes,
              evictionPolicy: FileCacheEvictionPolicy.LessFrequentlyUsed,
              logger: Log.Wrap(),
              maximumPercentageOfTotalMemoryAllocated: 3,
              startCompacting: true);
        });
        var jwtService = new FsJwtService();
        builder.Services.AddSingleton<IFsJwtService>(jwtService);

        builder.Services.AddScoped<IFileManagement, FileManagement>();
        builder.Services.AddScoped<IFileService, FileService>();
        builder.Services.AddScoped<IHealthCheckService, HealthCheckService>();
        builder.Services.AddScoped<ICertificateService, CertificateService>();
        builder.Services.AddScoped<IFileUrlOverrideService, FileUrlOverrideService>();
        builder.Services.AddScoped<IServiceInstancesService, ServiceInstancesService>();
        builder.Services.AddScoped<IConfigurationUpdateService, ConfigurationUpdateService>();
        builder.Services.AddSingleton<ICertificateUtilities, CertificateUtilities>();
        builder.Services.AddHostedService<RecurringJob>(sp => new RecurringJob(sp, configurationFromDbRoot));
        builder.Services.AddScoped<ISynchronizedProcessesService, SynchronizedProcessesService>();


        var synchronizedProcessService = new SynchronizedProcessesDatabaseService(connectionStringComponents.ConnectionString);
        builder.Services.AddScoped<ISynchronizedProcessesDatabaseService>(_ => synchronizedProcessService);

        // Scheduler for  Jobs
        builder.Services.AddTransient<RemoveFilesJob>();
        builder.Services.AddSingleton<Quartz.Spi.IJobFactory, JobFactory>();
        builder.Services.AddSingleton<ISystemJobSchedulerService, SystemJobSchedulerService>();

        builder.Services.AddHttpClient<IFsApiClient, FsApiClient>(client => client.Timeout = HealthCheckService.HealthCheckTimeout)
        .ConfigurePrimaryHttpMessageHandler(() => FsApiClient.BuildHttpClientHandler(certificateStorage.HttpRootCertificate));

        builder.Services.AddAuthentication(options => {
                              options.DefaultAuthenticateScheme= JwtBearerDefaults.AuthenticationScheme;
                              options.DefaultChallengeScheme = JwtBearerDefaults.AuthenticationScheme;
                              options.DefaultScheme = JwtBearerDefaults.AuthenticationScheme;
                             })
                         .AddJwtBearer(options => NgJwtBearer.OptionsCallback(options, jwtService));

        builder.Services.AddAutoMapper(typeof(Program));
        
        builder.Services.AddControllers().AddJsonOptions(options =>
        {
          options.JsonSerializerOptions.UpdateOptionsWithDefaults();
        });

        builder.Services.Configure<Microsoft.AspNetCore.Http.Features.FormOptions>(x =>
        {
          x.MultipartBodyLengthLimit = 2_147_483_648L;
        });

        //start Telemetry Service
        TelemetrySettings telemetrySettings = builder.Configuration
            .GetSection("AppSettings")
            .GetSection("telemetrySettings").Get<TelemetrySettings>();

        ConfigureTelemetry(builder.Services, telemetrySettings);

        // Note: Do not clean. required for work with Moq from telemetry hub
        IFileStoreApiTeleHub teleHub = MetricsStaticService.Instance?.GetTelemetryHub<FileStoreApiTeleHub>("FileStoreApi")
                                                              ?? new FileStoreApiTeleHubDummy();
        builder.Services.AddSingleton<IFileStoreApiTeleHub>(teleHub);

        //rateLimiter config
        var rateLimitConfigObj = rateLimitConfig.Get<RateLimitConfig>();
        RateLimiterHelper.ConfigRateLimiter(builder.Services, rateLimitConfigObj, teleHub);

        App = builder.Build();

        App.UsePathBase("/cm/api");

        App.UseRouting();
        App.UseMiddleware<LoggerMiddleware>();

        // configure global exception handler
        App.UseConnectExceptionHandler();

        App.UseMiddleware<AllowHttpMiddleware>();

        App.UseAuthentication();
        App.UseAuthorization();
        RateLimiterHelper.ActivateRateLimiterIfRequired(App, rateLimitConfigObj);
        App.UseEndpoints(endpoints => endpoints.MapControllers());


        var applicationStarted = App.Lifetime.ApplicationStarted;
        applicationStarted.Register(StartupSuccessful.OutputFlag);


        try
        {
          using var scope = App.Services.CreateScope();
          await InitializeSingletonServicesAsync(scope.ServiceProvider);
          await InitializeJobsAsync(scope.ServiceProvider);
        }
        catch (Exception ex)
        {
          Log.Fatal(ex, "Failed to initialize services");
          throw;
        }

        await App.StartAsync(cancellationToken);

        Log.Information("Hosted service is started");
      }
      catch (Exception ex)
      {
        var exType = ex.GetType().Name;
        if (!(new[] { "StopTheHostException", "HostAbortedException" }.Contains(exType, StringComparer.OrdinalIgnoreCase)))
        {
          Log.Fatal(ex, "Failed to start hosted service");
        }

        throw;
      }

    }

    public async Task StopAsync(CancellationToken cancellationToken)
    {
      LogLevelUpdater.UpdateLocalLogLevelsToDebug();

      Log.Information("Stop windows service");
      if (App != null)
      {
        try
        {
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

    public static async Task InitializeSingletonServicesAsync(IServiceProvider services)
    {
      var certificateService = services.GetService<ICertificateService>();

      var fileStoreOptions = services.GetService<IOptionsSnapshot<FileStoreOptions>>();

      await certificateService.ApplyCertificateSettingsFromConfigAsync(fileStoreOptions.Value);

      var jwtService = services.GetService<IFsJwtService>();
      var encryptionCert = await certificateService.GetApiTokenEncryptionCertificateAsync().ConfigureAwait(false);
      if (encryptionCert == null)
      {
        throw new Exception("Api token encryption certificate is not defined");
      }
      jwtService.InitializeTokenConsumer(encryptionCert);
    }

    public static async Task InitializeJobsAsync(IServiceProvider services)
    {
      var systemJobSchedulerService = services.GetService<ISystemJobSchedulerService>();
      await systemJobSchedulerService.RunAsync();
      await systemJobSchedulerService.ScheduleSystemJobsAsync();
    }


    /// <summary>
    /// Reads the sensitive data (DB connection string from the onfiguration file.
    /// </summary>
    /// <param name="configuration">The configuration.</param>
    static (NgAESDataProtector SqlDataProtector, SqlConnectionStringBuilder) ReadSensitiveDataFromConfig(IConfigurationRoot configuration)
    {
      var encryptionOptions = configuration
          .GetSection("AppSettings")
          .Get<EncryptionOptions>();

      var certFile = Paths.GetCertificateFilePath(ComponentType.FileService.ToString(), encryptionOptions.EncryptionCertificateFileName);
      var sqlDataProtector = new NgAESDataProtector("decrypt configs", encryptionOptions.encryptionKeySecured, certFile, Log.Wrap());

      var connectionStringComponents = configuration
          .GetSection("AppSettings")
          .Get<DbOptions>()
          .GetStringBuilder(sqlDataProtector);

      // does not need to decrypt for now
      connectionStringComponents.Encrypt = false;

      return (sqlDataProtector, connectionStringComponents);
    }

    private static void ConfigureTelemetry(IServiceCollection services, TelemetrySettings telemetrySettings)
    {
      if (telemetrySettings is not null && telemetrySettings.TelemetryEnabled)
      {
        services.AddTelemetry(
            telemetrySettings,
            registrator =>
            {
              registrator.RegisterTelemetryHub<LogClientTelemetryHub>();
              registrator.RegisterTelemetryHub<FileStoreApiTeleHub>();
            },
            ComponentId
        );

        LogClientTelemetryHub.Reload();
      }
    }
  }
}
