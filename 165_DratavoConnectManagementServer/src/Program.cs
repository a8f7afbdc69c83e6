/*
 * Boots the management server as a generic host that can also run as a Windows service. Main fixes
 * the working directory and culture, loads the JSON app config, and builds a database-backed
 * configuration from a connection string derived from that file. It then configures Serilog with
 * the component id, tunes the thread pool, and starts a host that merges both configurations. The
 * host runs a Program instance whose StartAsync initializes and runs the MainEngineRunner, using
 * the static hostConfiguration that Main assigns before starting the host.
 */
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Hosting;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.LocalSettings;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.ManagementServer.ConfigurationProviders;
using Dratavo.Connect.ManagementServer.Utilities;
using Dratavo.Connect.Pdf;
using ILogger = Serilog.ILogger;

namespace Dratavo.Connect.ManagementServer
{
    using System.Runtime;
    using Microsoft.Extensions.Hosting;

    class Program : IHostedService
    {
        /// <summary>
        /// Static so that Main's test-mode loop can read the engine created inside the
        /// hosted-service instance; it is null until StartAsync runs.
        /// </summary>
        private static MainEngineRunner mainEngine;

        private static string WindowsServiceName => "SOTICONNECTMS";

        private const int MaxSecondsToWaitBossMs = 60;

        private static IConfigurationRoot hostConfiguration;

        /// <summary>
        /// Placeholder logger with no sinks, so anything logged before Main replaces it is
        /// discarded.
        /// </summary>
        private static ILogger Log = new Serilog.LoggerConfiguration().CreateLogger();

        public async Task StartAsync(CancellationToken cancellationToken)
        {
            Log.Information("Start called.");
            mainEngine = new MainEngineRunner();
            // hostConfiguration is non-null here because Main assigns it after builder.Build() and
            // before host.StartAsync(), which is what triggers this method.
            await mainEngine.InitializeAsync(hostConfiguration).ConfigureAwait(false);
            await mainEngine.RunAsync().ConfigureAwait(false);
            Log.Information("Start done.");
        }

        public async Task StopAsync(CancellationToken cancellationToken)
        {
            LogLevelUpdater.UpdateLocalLogLevelsToDebug();
            Log.Fatal("Stop called. disposing webApp...");
            await mainEngine.StopAsync().ConfigureAwait(false);
            Log.Information("Stop called. webApp disposed.");
            // Reached only after the engine's StopAsync has completed.
            ProgramUtilities.ForcefullyKillService();
        }

        static async Task Main(string[] args)
        {
            try
            {
                // Makes relative file paths resolve against the application folder, however the
                // process was launched.
                Directory.SetCurrentDirectory(AppContext.BaseDirectory);
                // set the culture to be Invariant so dateTimes and othert utilities work the same way across different culture machines as it does on the developer machine
                CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
                CultureInfo.DefaultThreadCurrentUICulture = CultureInfo.InvariantCulture;
                PdfBuilder.RegisterExtendedEncodings();
                var builder = new HostBuilder()
                    .UseContentRoot(AppContext.BaseDirectory);

                var configurationFromFile = new ConfigurationBuilder()
                    .AddJsonFile(Paths.GetPathForAppConfigJson("ManagementServer"), optional: false, reloadOnChange: true)
                    .Build();
                // The database configuration source depends on values from the JSON file, so the
                // file must load first; optional:false makes a missing file throw.
                string connectionString = DbAppConfigHelper.BuildVerifyMsConnectionString(configurationFromFile);
                var configurationFromDb = new ConfigurationBuilder().AddConfigurationFromDb(o => o.UseSqlServer(connectionString)).Build();

                //set up logging
                var componentStore = new ComponentIdStore(Log.Wrap());
                // The component id is fetched with the placeholder logger because Serilog cannot
                // be configured until this id is known.
                MSParameterInfo.ComponentId = componentStore.GetComponentId();
                SerilogConfigHelper.ConfigureForConnectComponent(MSParameterInfo.ComponentId, configurationFromFile);
                SerilogConfigHelper.ConfigureFrontendLogger(configurationFromFile);
                GlobalLogManager.InitializeWithSerilog();
                // Replaces the placeholder with a real logger tagged with Program's type.
                Log = Serilog.Log.ForContext(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
                Log.Information("---------- Management Service Starting...");
                SerilogHelper.IfDebug(Log, "Compiled with DEBUG flag", "Compiled with RELEASE flag");
                Log.Information($"GC Mode Server?: {GCSettings.IsServerGC} LOH Compaction Mode: {GCSettings.LargeObjectHeapCompactionMode} Latency Mode: {GCSettings.LatencyMode}");
                var appSettingsSection = configurationFromDb.GetSection("AppSettings"); ;
                // minThreadPoolMultiplier takes precedence, and threadPoolMultiplier is read only
                // when it is null or empty. For example, "4" sets the minimum multiplier to 4,
                // while "1", "0" or non-numeric text leave the thread pool untouched.
                var threadPoolMultiplierStr = appSettingsSection["minThreadPoolMultiplier"];
                if (string.IsNullOrEmpty(threadPoolMultiplierStr))
                {
                    threadPoolMultiplierStr = appSettingsSection["threadPoolMultiplier"];
                }
                if (int.TryParse(threadPoolMultiplierStr, out var multiplierStr))
                {
                    if (multiplierStr > 1)
                    {
                        ThreadPoolHelper.ConfigureThreadPool(minMultiplier: multiplierStr, maxMultiplier: null);
                    }
                }

                builder.ConfigureAppConfiguration(options =>
                {
                    // The database configuration is added after the file configuration, so on
                    // duplicate keys the database value wins.
                    options.AddConfiguration(configurationFromFile);
                    options.AddConfiguration(configurationFromDb);
                })
                .UseWindowsService(options => { options.ServiceName = WindowsServiceName; })
                .ConfigureServices(options =>
                {
                    // The host calls StartAsync and StopAsync on this instance; it shares state
                    // with Main only through the static fields.
                    options.AddHostedService(_ => new Program());
                });

                var host = builder.Build();
                hostConfiguration = host.Services.GetRequiredService<IConfiguration>() as IConfigurationRoot;
                await host.StartAsync().ConfigureAwait(false);

                // in test mode wait until the management server is activated, so a test script can stop cleanly
                if (ProgramUtilities.HasTestArgument())
                {
                    Log.Information("Test mode is detected, wait for a MS is activated");
                    // Polls every 500 ms for up to 60 seconds; on timeout it continues without
                    // error. mainEngine is already set because host.StartAsync awaits the hosted
                    // service's StartAsync.
                    var waitUntil = DateTime.UtcNow.AddSeconds(MaxSecondsToWaitBossMs);
                    do
                    {
                        if (mainEngine.IsComponentStarted)
                        {
                            break;
                        }
                        Thread.Sleep(500);
                    } while (DateTime.UtcNow < waitUntil);
                }

                Log.Debug("Startup Successful");
                StartupSuccessful.OutputFlag();
                await host.WaitForShutdownAsync().ConfigureAwait(false);
            }
            catch (Exception e)
            {
                Log.Fatal(e, "unhandled exception in Main");
                // Rethrown so the process still fails after logging; the finally block flushes
                // buffered log events in every outcome.
                throw;
            }
            finally
            {
                await Serilog.Log.CloseAndFlushAsync();
            }
        }

        public static IHostBuilder CreateHostBuilder(string[] args) =>
           Host.CreateDefaultBuilder(args)
               .ConfigureWebHostDefaults(webBuilder =>
               {
                   webBuilder.UseStartup<ServerStartup>();
               });
    }
}
