/*
 * Starts a protocol adapter process. RunAsync builds a generic host, lets the subclass load the
 * settings file, sets up logging for either validation or normal mode, and then either runs one
 * validation pass and exits or builds the host as a Windows service and runs it. Subclasses supply
 * the service name, settings loading and parsing, and the validation runner. The base class
 * registers the parsed parameters and the TMainEngineRunner hosted service in DI.
 * GlobalConfigHelper must be initialized during settings loading, because both the component id
 * lookup and the normal-mode startup check read it.
 */
using System.Diagnostics;
using CsvHelper.Configuration;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Serilog;
using Dratavo.IoT.Common;
using Dratavo.IoT.Common.HealthCheck;
using Dratavo.IoT.Common.LocalSettings;
using Dratavo.IoT.Common.Logging;
using Dratavo.IoT.LoggingService.Client;
using Dratavo.IoT.Protocols.Stacks.Base.Communication;
using Dratavo.IoT.Protocols.Stacks.Base.Statistics;
using Dratavo.IoT.Protocols.Utilities.Messages.Settings;
using Dratavo.IoT.Protocols.Utilities.PACommon;
using Dratavo.IoT.Protocols.Utilities.PACommon.Extensions;
using Dratavo.IoT.Telemetry;
using Dratavo.IoT.Telemetry.Extensions;
using AspNetExtensions = Dratavo.IoT.Telemetry.Extensions.AspNetExtensions;
using HostOptions = Microsoft.Extensions.Hosting.HostOptions;

namespace Dratavo.IoT.Protocols.Stacks.Base
{
  /// <summary>
  /// TMainEngineParameters is registered as a singleton under its own type and as
  /// IMainEngineParameters, and TMainEngineRunner becomes the hosted service.
  /// </summary>
  public abstract class BaseProgram<TMainEngineParameters, TMainEngineRunner>
    where TMainEngineParameters : class, IMainEngineParameters
    where TMainEngineRunner : BaseEngineRunner
  {
    public virtual async Task RunAsync(string[] args)
    {
      try
      {
        var hostBuilder = Host.CreateDefaultBuilder(args).UseContentRoot(Directory.GetCurrentDirectory());

        // This may be null when no settings file is found. In that case ComponentId stays null,
        // and the null configuration is still passed to logging setup.
        var configurationFromFile = LoadAppSettingsConfiguration(hostBuilder);

        ComponentId = GetComponentId(configurationFromFile);

        ILoggerFactory loggerFactory;
        // The validation flag is checked here to choose the logging setup, and checked again after
        // logging exists to run the validation itself.
        if (ShouldRunInValidationMode(args))
        {
          loggerFactory = ConfigureLoggingForValidation(hostBuilder, configurationFromFile, ComponentId);
        }
        else
        {
          loggerFactory = ConfigureLogging(hostBuilder, configurationFromFile, ComponentId);
        }

        GlobalLogManager.Initialize(loggerFactory);
        // Log stays null until this point, which is why the catch block uses Log?.
        Log = GlobalLogManager.CreateLogWrapper<BaseProgram<TMainEngineParameters, TMainEngineRunner>>();
        Log.Info("---------- Starting protocol adapter");

        StatisticsService.Initialize(ComponentId);

        if (ShouldRunInValidationMode(args))
        {
          Log.Info("validation starting");
          // --runWithDebugger only matters together with --validate. The process blocks on
          // Console.ReadLine so a debugger can attach, then Debugger.Break stops inside it.
          if (ShouldRunWithDebugger(args))
          {
            Log.Info("running with debugger. After attaching the debugger, press Enter in the console window to continue validation");
            Console.ReadLine();
            Debugger.Break();
          }

          RunValidationToCompletion(args);

          Log.Info("validation successful");
          // The process ends here, so the host is never built or run in validation mode.
          Environment.Exit(0);
        }

        // Normal mode needs loaded configuration. Validation mode has already exited above without
        // this check.
        GlobalConfigHelper.Instance.ThrowIfNotInitialized();

        var mainEngineParameters = ParseAndValidateAppSettingsConfiguration(configurationFromFile);

        // The same name is stored globally and passed to UseWindowsService, so both always agree.
        GlobalServiceNameHelper.ServiceName = WindowsServiceName;

        hostBuilder.UseWindowsService(options =>
        {
          options.ServiceName = WindowsServiceName;
        });

        ConfigureDependencyInjection(hostBuilder, mainEngineParameters);

        var host = hostBuilder.Build();

        await RunHostAsync(host);
      }
      catch (Exception ex)
      {
        // The exception is logged if logging was already set up, then rethrown to the caller.
        Log?.Fatal("Exception when starting program", ex);
        throw;
      }
      finally
      {
        // Flushes Serilog sinks on both the success path and the failure path.
        await Serilog.Log.CloseAndFlushAsync();
      }
    }

    protected abstract string WindowsServiceName { get; }

    protected virtual IConfigurationRoot LoadAppSettingsConfigurationJson(IHostBuilder hostBuilder, bool loadFromProgramData)
    {
      // The relative "appsettings.json" path is resolved against the current directory, which
      // RunAsync also uses as the content root.
      var appSettingsFilePath = loadFromProgramData
        ? Paths.GetPathForAppConfigJson()
        : "appsettings.json";

      // A missing file returns null instead of throwing. GlobalConfigHelper is then left
      // uninitialized.
      if (!File.Exists(appSettingsFilePath))
      {
        return null;
      }

      // The same reloadable root is added to the host configuration and handed to
      // GlobalConfigHelper, so both read the same values.
      var configurationFromFile = new ConfigurationBuilder()
        .AddJsonFile(appSettingsFilePath, optional: false, reloadOnChange: true)
        .Build();

      hostBuilder.ConfigureAppConfiguration(options => options.AddConfiguration(configurationFromFile));

      GlobalConfigHelper.Initialize(configurationFromFile, appSettingsFilePath, true);
      return configurationFromFile;
    }

    protected virtual void ConfigureDependencyInjection(IHostBuilder hostBuilder, TMainEngineParameters configuration)
    {
      hostBuilder.ConfigureServices(
        services =>
        {
          // Hosted services start and stop in parallel, and startup gets 90 seconds.
          services.Configure<HostOptions>(options =>
          {
            options.ServicesStartConcurrently = true;
            options.ServicesStopConcurrently = true;
            options.StartupTimeout = TimeSpan.FromSeconds(90);
          });
        });

      //Configures the DI container to look for the instantiated objects.
      hostBuilder.ConfigureServices(options =>
      {
        // The same instance is registered under both the concrete type and the interface, so every
        // consumer sees one object.
        options.AddSingleton(configuration);
        options.AddSingleton<IMainEngineParameters>(configuration);
        options.AddHostedService<TMainEngineRunner>();
        options.AddTelemetry(
          configuration.TelemetrySettings,
          null,
          ComponentId,
          serviceNames: ["dratavo.pa"]);
      });
    }

    /// <summary>
    /// Returns null when nothing was loaded, so GlobalConfigHelper is never queried in that case.
    /// </summary>
    private static string GetComponentId(IConfigurationRoot configurationFromFile)
    {
      if (configurationFromFile == null)
      {
        return null;
      }

      return GlobalConfigHelper.Instance.GetConfigValue<string>("componentId");
    }

    protected virtual async Task RunHostAsync(IHost host)
    {
      Log.Debug("Starting the host/application");
      try
      {
        await host.StartAsync();
        Log.Debug("Startup Successful");
        // The flag is written only after StartAsync completes without throwing.
        StartupSuccessful.OutputFlag();
        await host.WaitForShutdownAsync();
      }
      finally
      {
        Log.Debug("Disposing the host");
        // Disposal runs even if StartAsync fails. Async disposal is preferred when the host
        // supports it.
        if (host is IAsyncDisposable asyncDisposable)
        {
          await asyncDisposable.DisposeAsync();
        }
        else
        {
          host.Dispose();
        }
      }
    }

    protected virtual void RunValidationToCompletion(string[] args)
    {
      // The command-line arguments become the IValidationParameters for the subclass's validation
      // runner.
      var validationConfiguration = ValidationConfiguration.Create(args);
      var validationEngineRunner = CreateValidationEngineRunner(validationConfiguration);
      validationEngineRunner.Run();
    }

    protected abstract IConfigurationRoot LoadAppSettingsConfiguration(IHostBuilder hostBuilder);

    protected abstract TMainEngineParameters ParseAndValidateAppSettingsConfiguration(IConfigurationRoot configurationFromFile);

    private static bool ShouldRunInValidationMode(string[] args)
    {
      // Matches whole arguments, ignoring case: "--VALIDATE" matches, but "--validate=true" does
      // not.
      return args.Any(x => x.Equals("--validate", StringComparison.InvariantCultureIgnoreCase));
    }

    private static bool ShouldRunWithDebugger(string[] args)
    {
      return args.Any(x => x.Equals("--runWithDebugger", StringComparison.InvariantCultureIgnoreCase));
    }

    /// <summary>
    /// Configures programs logging.
    /// </summary>
    protected ILoggerFactory ConfigureLogging(IHostBuilder hostBuilder, IConfigurationRoot configurationFromFile, string componentId)
    {
      // Serilog's global configuration is set by the helper. Clearing providers leaves Serilog as
      // the only output.
      SerilogConfigHelper.ConfigureForConnectComponent(componentId, configurationFromFile);

      //Explicitly clearing the logging providers, including the default console and debug.
      return LoggerFactory.Create(builder =>
      {
        builder.ClearProviders();
        builder.AddSerilog();
      });
    }

    private ILoggerFactory ConfigureLoggingForValidation(IHostBuilder hostBuilder, IConfigurationRoot configurationFromFile, string componentId)
    {
      // Differs from ConfigureLogging only in which Serilog helper is called.
      SerilogConfigHelper.ConfigureForConnectComponentValidation(componentId, configurationFromFile);

      //Explicitly clearing the logging providers, including the default console and debug.
      return LoggerFactory.Create(builder =>
      {
        builder.ClearProviders();
        builder.AddSerilog();
      });
    }

    protected abstract BaseEngineRunner CreateValidationEngineRunner(IValidationParameters validationParameters);

    private static ILogWrapper Log;
    private string ComponentId { get; set; }
  }
}
