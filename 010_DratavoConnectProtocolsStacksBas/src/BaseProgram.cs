/*
 * Starts a protocol adapter process. It reads the JSON configuration first so that logging can be
 * set up with the component id. It then either runs a one-shot validation and exits, or builds a
 * generic host that runs as a Windows service or under systemd until shutdown. RunAsync fixes the
 * order of these steps, and subclasses supply the service name, configuration loading and parsing,
 * and the validation runner. The static Log field is assigned inside RunAsync, so RunHostAsync and
 * LogRuntimeInformation depend on RunAsync having reached that point.
 */
using System.Diagnostics;
using System.Runtime;
using System.Runtime.InteropServices;
using System.Security;

using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.FeatureManagement;

using Serilog;

using Dratavo.Connect.Common;
using Dratavo.Connect.Common.LocalSettings;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.Protocols.Stacks.Base.Statistics;
using Dratavo.Connect.Protocols.Utilities.PACommon;
using Dratavo.Connect.Telemetry;

namespace Dratavo.Connect.Protocols.Stacks.Base;

/// <summary>
///  Base program from which all protocol adapters should be started
/// </summary>
/// <typeparam name="TMainEngineParameters"></typeparam>
/// <typeparam name="TMainEngineRunner"></typeparam>
public abstract class BaseProgram<TMainEngineParameters,TMainEngineRunner>
    where TMainEngineParameters : class, IMainEngineParameters
    where TMainEngineRunner : BaseEngineRunner
{
    /// <summary>
    /// Null until RunAsync creates it after the logger factory is registered; failures before that
    /// point leave it null.
    /// </summary>
    private static ILogWrapper Log;

    /// <summary>
    /// Windows InventoryService used when running the PA as a windows service.
    /// </summary>
    protected abstract string WindowsServiceName { get; }
    
    /// <summary>
    /// May return null, as LoadAppSettingsConfigurationJson does when the file is missing;
    /// GetComponentId then yields a null id.
    /// </summary>
    protected abstract IConfigurationRoot LoadAppSettingsConfiguration(IHostBuilder hostBuilder);

    /// <summary>
    /// Called only outside validation mode, after GlobalConfigHelper is confirmed initialised.
    /// </summary>
    protected abstract TMainEngineParameters ParseAndValidateAppSettingsConfiguration(IConfigurationRoot configurationFromFile);

    /// <summary>
    /// Used only when the arguments contain --validate.
    /// </summary>
    protected abstract BaseEngineRunner CreateValidationEngineRunner(IValidationParameters validationParameters);

    /// <summary>
    /// Read from configuration before logging exists, then passed to logging, statistics and
    /// telemetry; null when no configuration was loaded.
    /// </summary>
    private string ComponentId { get; set; }

    /// <summary>
    /// Main entry point after all the mandatory .cs have been parsed
    /// </summary>
    public virtual async Task RunAsync(string[] args)
    {
        try
        {
            //static values required need to be read before serilog configuration is done (from appsettings.json)
            var hostBuilder = Host.CreateDefaultBuilder(args);
            // Pins the content root to the working directory, the same directory the relative
            // "appsettings.json" path resolves against.
            hostBuilder.UseContentRoot(Directory.GetCurrentDirectory());

            var configurationFromFile = LoadAppSettingsConfiguration(hostBuilder);

            ComponentId = GetComponentId(configurationFromFile);

            // The mode is decided here only to pick the Serilog setup, because Log cannot be
            // created until a factory exists.
            var loggerFactory = ShouldRunInValidationMode(args)
                ? ConfigureLoggingForValidation(hostBuilder, configurationFromFile, ComponentId)
                : ConfigureLogging(hostBuilder, configurationFromFile, ComponentId);

            // The factory must be registered globally before any log wrapper is created; from the
            // next line on, Log is non-null.
            GlobalLogManager.Initialize(loggerFactory);
            Log = GlobalLogManager.CreateLogWrapper<BaseProgram<TMainEngineParameters, TMainEngineRunner>>();

            Log.Info("---------- Starting protocol adapter");
            LogRuntimeInformation();

            StatisticsService.Initialize(ComponentId);
            
            //running in validation mode
            if (ShouldRunInValidationMode(args))
            {
                Log.Info("validation starting");
                // With --runWithDebugger, the process waits for Enter so a debugger can be
                // attached, then breaks into it.
                if (ShouldRunWithDebugger(args))
                {
                    Log.Info("running with debugger. After attaching the debugger, press Enter in the console window to continue validation");
                    Console.ReadLine();
                    Debugger.Break();
                }
                await RunValidationToCompletionAsync(args);
                Log.Info("validation successful");
                // Ends the process so that none of the host setup below runs for validation; a
                // failed validation throws into the catch instead.
                Environment.Exit(0);
            }
            
            // Fails when no configuration was loaded into GlobalConfigHelper, for example when
            // LoadAppSettingsConfigurationJson found no file.
            GlobalConfigHelper.Instance.ThrowIfNotInitialized();
            var parsedConfigFromFile = ParseAndValidateAppSettingsConfiguration(configurationFromFile);
            GlobalServiceNameHelper.ServiceName = WindowsServiceName;
            // Both UseWindowsService and UseSystemd are registered, and each only takes effect
            // when the process is started by that service manager.
            hostBuilder.UseWindowsService(options =>
            {
                options.ServiceName = WindowsServiceName;
            });

            hostBuilder.UseSystemd();

            ConfigureDependencyInjection(hostBuilder, parsedConfigFromFile);

            var host = hostBuilder.Build();
            await RunHostAsync(host);
        }
        catch(Exception ex)
        {
            // Uses Log? because an exception thrown before the log wrapper exists would otherwise
            // cause a second exception; the original is rethrown.
            Log?.Fatal("Exception when starting program", ex);
            throw;
        }
        finally
        {
            // Flushes buffered Serilog events whether startup returned or threw.
            await Serilog.Log.CloseAndFlushAsync();
        }
    }
    
    /// <summary>
    /// THs can be configured to run from ProgramData\Dratavo.Connect instead of the directory where the TH is installed
    /// In such case the appsettings.json (containing telemetry config for example) gets copied to
    /// ProgramData\Dratavo.Connect (see ConnectPaths.MsiCustomActions.Install)
    /// THs later getting upgraded then pickup settings from CustomAction.History.txt in ProgramData\Dratavo.Connect
    /// Also appsettings.json for example could be updated in ProgramData\Dratavo.Connect, and then THs would need to be restarted to pickup the latest appsettings.json
    /// </summary>
    protected virtual IConfigurationRoot LoadAppSettingsConfigurationJson(
        IHostBuilder hostBuilder, 
        bool loadFromProgramData)
    {
        var path = loadFromProgramData ? Paths.GetPathForAppConfigJson(null) : "appsettings.json";
        if (!File.Exists(path))
        {
            // Returns without registering anything or initialising GlobalConfigHelper, so the
            // component id stays null.
            return null;
        }

        // The file has just been checked to exist, so optional is false; reloadOnChange lets edits
        // to the file reach this root while running.
        var configurationFromFile = new ConfigurationBuilder()
            .AddJsonFile(path, optional: false, reloadOnChange: true)
            .Build();

        // Adds the same root to the host configuration so that hosted services see the values read
        // here.
        hostBuilder.ConfigureAppConfiguration(options =>
        {
            options.AddConfiguration(configurationFromFile);
        });
        
        GlobalConfigHelper.Initialize(configurationFromFile, path, true);

        return configurationFromFile;
    }

    /// <summary>
    /// Configure various IOC.
    /// </summary>
    /// <param name="hostBuilder"></param>
    protected virtual void ConfigureDependencyInjection(IHostBuilder hostBuilder, TMainEngineParameters configuration)
    {
        //https://learn.microsoft.com/en-us/dotnet/core/extensions/ hosted-services-windows-background-tasks#graceful-shutdown
        //Windows QueueServiceTimeout is 120 seconds
        hostBuilder.ConfigureServices(services =>
        {
            // Services start and stop concurrently, and the 90-second startup limit stays under
            // the 120-second Windows timeout noted above.
            services.Configure<HostOptions>(options =>
            {
                options.ServicesStartConcurrently = true;
                options.ServicesStopConcurrently = true;
                options.StartupTimeout = TimeSpan.FromSeconds(90);
            });
        });

        hostBuilder.ConfigureServices(options =>
        {
            options.AddFeatureManagement();

            // The same instance is registered under both the concrete type and the interface, so
            // either resolves to one object.
            options.AddSingleton(configuration);
            options.AddSingleton<IMainEngineParameters>(configuration);

            // The engine runner is started by host.StartAsync in RunHostAsync.
            options.AddHostedService<TMainEngineRunner>();

            // Add telemetry services
            options.AddTelemetry(configuration.TelemetrySettings, null, ComponentId, null, new[] { "dratavo.pa" });
        });
    }

    /// <summary>
    /// Reads "componentId" through GlobalConfigHelper rather than the passed root, and uses the
    /// root only for the null check.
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
            // The flag is written only after every hosted service has started.
            StartupSuccessful.OutputFlag();

            // Waits until the host receives a stop signal.
            await host.WaitForShutdownAsync();
        }
        finally
        {
            Log.Debug("Disposing the host");
            // Prefers asynchronous disposal when the host supports it, then falls back to Dispose.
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
    
    protected virtual async Task RunValidationToCompletionAsync(string[] args)
    {
        // Validation parameters come only from the command-line arguments.
        var validationConfiguration = ValidationConfiguration.Create(args);
        var validationEngineRunner = CreateValidationEngineRunner(validationConfiguration);
        await validationEngineRunner.RunAsync();
    }

    /// <summary>
    /// Whole-argument match that ignores case: "--VALIDATE" matches, but "--validate=true" does
    /// not.
    /// </summary>
    private static bool ShouldRunInValidationMode(string[] args) => args.Any(x => x.Equals("--validate", StringComparison.InvariantCultureIgnoreCase));

    private static bool ShouldRunWithDebugger(string[] args) => args.Any(x => x.Equals("--runWithDebugger", StringComparison.InvariantCultureIgnoreCase));
    
    /// <summary>
    /// Configure Logging
    /// </summary>
    /// <param name="hostBuilder"></param>
    protected ILoggerFactory ConfigureLogging(IHostBuilder hostBuilder, IConfigurationRoot configurationFromFile, string componentId)
    {
        // Configures the global Serilog logger; the factory below clears the default providers so
        // that Microsoft logging goes only to Serilog.
        SerilogConfigHelper.ConfigureForConnectComponent(componentId, configurationFromFile);

        // Create a factory that will be registered globally
        var factory = LoggerFactory.Create(builder =>
        {
            builder.ClearProviders();
            builder.AddSerilog();
        });

        return factory;
    }

    private ILoggerFactory ConfigureLoggingForValidation(
        IHostBuilder hostBuilder,
        IConfigurationRoot configurationFromFile,
        string componentId
        )
    {
        // Same as ConfigureLogging, but with the Serilog setup used for validation runs.
        SerilogConfigHelper.ConfigureForConnectComponentValidation(componentId, configurationFromFile);

        // Create a factory that will be registered globally
        var factory = LoggerFactory.Create(builder =>
        {
            builder.ClearProviders();
            builder.AddSerilog();
        });

        return factory;
    }

    /// <summary>
    /// Log information about the runtime and OS
    /// </summary>
    private static void LogRuntimeInformation()
    {
        // Written at startup so every log records the runtime identifier and operating system.
        Log.Info($"Runtime: {RuntimeInformation.RuntimeIdentifier}");
        Log.Info($"OS: {RuntimeInformation.OSDescription}");
    }
}
