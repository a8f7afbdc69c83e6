/*
 * Runs the shared startup sequence for protocol adapter programs. Derived classes supply config
 * loading, logging setup, parameter validation and engine-runner creation, and RunAsync calls them
 * in a fixed order on one HostBuilder. Config is loaded before logging because GetComponentId
 * reads through GlobalConfigHelper, which the JSON loader initializes. A "--validate" argument
 * runs a validation runner and ends the process. Otherwise the main runner is registered as a
 * hosted Windows service and the host runs until shutdown.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Dratavo.IoT.NetStandardCommon;
using Dratavo.IoT.NetStandardCommon.Helpers;
using Dratavo.IoT.NetStandardCommon.LocalSettings;
using Dratavo.IoT.NetStandardCommon.Logging;
using Dratavo.IoT.NGCommon.GetParameters;
using Dratavo.IoT.Protocols.Utilities.PACommon;
using Dratavo.IoT.Protocols.Utilities.PACommon.Statistics;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Dratavo.IoT.Protocols.Stacks.Base
{
    public abstract class BaseProgram
    {
        /// <summary>
        /// Static and null until RunAsync initializes logging, so failures before that point reach
        /// the catch block with no logger.
        /// </summary>
        private static ILogWrapper Log;
        protected abstract string WindowsServiceName { get; }

        /// <summary>
        /// Load the configuration from the appropriate config file (its path may vary based upon the installation environment)
        /// </summary>
        protected abstract IConfigurationRoot LoadAppSettingsConfiguration(IHostBuilder hostBuilder);

        /// <summary>
        /// Configure the logging for program execution
        /// </summary>
        protected abstract ILoggerFactory ConfigureLogging(IHostBuilder hostBuilder, IConfigurationRoot configurationFromFile);

        /// <summary>
        /// Validate the configuration and return it as IMainEngineParameters
        /// </summary>
        /// <param name="configurationFromFile">configuration loaded from the appsettings file</param>
        protected abstract IMainEngineParameters ParseAndValidateAppSettingsConfiguration(IConfigurationRoot configurationFromFile);

        /// <summary>
        /// Create instance of BaseEngineRunner using passed config IMainEngineParameters
        /// </summary>
        protected abstract BaseEngineRunner CreateMainEngineRunner(IMainEngineParameters mainEngineParameters);

        /// <summary>
        /// Create instance of BaseEngineRunner that will use validation config
        /// </summary>
        protected abstract BaseEngineRunner CreateValidationEngineRunner(IValidationParameters validationParameters);

        public virtual async Task RunAsync(string[] args)
        {
            try
            {
                var hostBuilder = new HostBuilder()
                                  .UseContentRoot(Directory.GetCurrentDirectory());

                var configurationFromFile = LoadAppSettingsConfiguration(hostBuilder);
                
                // Must come before CreateLogWrapper, which builds its wrapper from the factory
                // registered here.
                GlobalLogManager.Initialize(ConfigureLogging(hostBuilder, configurationFromFile));
                Log = GlobalLogManager.CreateLogWrapper<BaseProgram>();

                Log.Info("---------- Starting protocol adapter");

                if (ShouldRunInValidationMode(args))
                {
                    // Environment.Exit(0) ends the process, so nothing below runs in validation
                    // mode. Exit code 0 is used whenever Run returns; an exception from Run still
                    // goes to the catch block.
                    RunValidationToCompletion(args);
                    Environment.Exit(0);
                }

                // LoadAppSettingsConfigurationJson skips initializing GlobalConfigHelper when the
                // settings file is missing, so that case is checked here before parsing.
                GlobalConfigHelper.Instance.ThrowIfNotInitialized();
                var configuration = ParseAndValidateAppSettingsConfiguration(configurationFromFile);
                
                StatisticsService.Initialize(configuration.StatisticsPrintingInterval);

                hostBuilder.UseWindowsService(options =>
                {
                    options.ServiceName = WindowsServiceName;
                })
                .ConfigureServices(options =>
                {
                    // The container calls this factory, and the runner receives the validated
                    // configuration captured above.
                    options.AddHostedService(_ =>
                        CreateMainEngineRunner(configuration));
                });

                var host = hostBuilder.Build();

                await RunHostAsync(host).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Log?.Fatal("Exception when starting program", ex);
                // A bare throw rethrows the original exception with its stack trace after it is
                // logged.
                throw;
            }
        }

        #region Logging and configuration
        protected virtual IConfigurationRoot LoadAppSettingsConfigurationJson(IHostBuilder hostBuilder, bool loadFromProgramData)
        {
            // The relative name resolves against the current working directory, which is also the
            // content root set in RunAsync.
            var settingsFilePath = loadFromProgramData ? Paths.GetPathForAppConfigJson() : "appsettings.json";
            if (!File.Exists(settingsFilePath))
            {
                // Returns null without initializing GlobalConfigHelper; GetComponentId then yields
                // null.
                return null;
            }

            // With reloadOnChange, edits to the file update the values returned by this root.
            var configurationFromFile = new ConfigurationBuilder()
                .AddJsonFile(settingsFilePath, optional: false, reloadOnChange: true)
                .Build();

            hostBuilder.ConfigureAppConfiguration(options =>
            {
                options.AddConfiguration(configurationFromFile);
            });

            // Receives the same root and path, so later GetConfigValue calls read this file.
            GlobalConfigHelper.Initialize(configurationFromFile, settingsFilePath, initializeFromServerConfigFile: true);
            
            return configurationFromFile;
        }

        protected virtual ILoggerFactory ConfigureLoggingLog4Net(IHostBuilder hostBuilder, IConfigurationRoot configurationFromFile)
        {
            Log4NetConfigurator.ConfigureOnStartup(GetComponentId(configurationFromFile));
            LogLevelUpdater.SetLogLevelOnStartup();
            
            // Log4Net is added twice: once to a standalone factory handed to GlobalLogManager, and
            // once to the host's own logging pipeline.
            var loggerFactory = new LoggerFactory();
            loggerFactory.AddLog4Net();

            hostBuilder.ConfigureLogging(options =>
            {
                options.AddLog4Net();
            });

            return loggerFactory;
        }

        private string GetComponentId(IConfigurationRoot configurationFromFile)
        {
            if (configurationFromFile == null)
            {
                return null;
            }

            // Reads through GlobalConfigHelper rather than the passed root, which only serves as a
            // null check.
            return GlobalConfigHelper.Instance.GetConfigValue<string>("componentId");
        }
        #endregion

        protected virtual async Task RunHostAsync(IHost host)
        {
            await host.StartAsync().ConfigureAwait(false);
            Log.Debug("Startup Successful");
            // Raised only after StartAsync completes, so it signals that the hosted services have
            // started.
            StartupSuccessful.OutputFlag();

            await host.WaitForShutdownAsync().ConfigureAwait(false);
        }

        protected virtual void RunValidationToCompletion(string[] args)
        {
            var config = ValidationConfiguration.Create(args);
            var validationRunner = CreateValidationEngineRunner(config);
            validationRunner.Run();
        }

        /// <summary>
        /// Requires an exact, case-insensitive match. For example, "--VALIDATE" matches but
        /// "--validate=true" does not.
        /// </summary>
        private static bool ShouldRunInValidationMode(string[] args) => args.Any(x => x.Equals("--validate", StringComparison.InvariantCultureIgnoreCase));
    }
}
