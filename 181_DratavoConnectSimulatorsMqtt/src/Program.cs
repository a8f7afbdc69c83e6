/*
 * Starts the simulator host: Main loads the app's JSON config, sets up Serilog and the config
 * decryption helper, and optionally raises thread pool limits. RunAsync then builds the host
 * through CreateHostBuilder. The static Settings, ConfigurationRoot and configEncryptionUtility
 * must be filled in Main first, because the builder lambdas read them when the host is built.
 * RunAsync wires up telemetry, starts device setup in the background and initializes the message
 * processor. It then starts the host and waits for either service shutdown or a console 'quit',
 * and Main disposes the host at the end either way.
 */
using System;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Threading.Tasks;

using Microsoft.AspNetCore;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

using Serilog;

using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Encryption;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.Common.LocalSettings;
using Dratavo.Connect.Simulators.Common;
using Dratavo.Connect.Simulators.Mqtt.Config;
using Dratavo.Connect.Simulators.Mqtt.Services;
using Dratavo.Connect.Simulators.Tcp.Services;
using Dratavo.Connect.Telemetry;

namespace Dratavo.Connect.Simulators.Mqtt
{
    public class Program
    {
        /// <summary>
        /// This logger has no sinks configured, so it writes nowhere until Main replaces it with a
        /// context logger once Serilog is set up.
        /// </summary>
        private static Serilog.ILogger Log = new LoggerConfiguration().CreateLogger();
        /// <summary>
        /// Set by RunAsync and disposed in Main's finally block; it stays null if startup fails
        /// before the host is built, which the null-conditional dispose tolerates.
        /// </summary>
        private static IHost iHost = null;

        private static readonly string EncryptionCertPath = "Simulators.Mqtt";
        private static readonly string EncryptionCertificateFileName = "encryption-certificate.pfx";

        private static ConfigEncryptionUtility configEncryptionUtility;

        public static AppSettings Settings { get; private set; }
        private static IConfigurationRoot ConfigurationRoot;

        public static async Task Main(string[] args)
        {
            try
            {
                var configUrl = Paths.GetPathForAppConfigJson("Simulators.Mqtt");

                // Read config file sot this can be done before initialising serilog
                ConfigurationRoot = new ConfigurationBuilder()
                    .AddJsonFile(configUrl, optional: true, reloadOnChange: true)
                    .Build();
                // With optional: true, a missing config file does not throw at this point.
                Settings = ConfigurationRoot.GetSection("AppSettings").Get<AppSettings>();

                // Configure Serilog
                SerilogHelper.ConfigureForComponentNoId(ConfigurationRoot);
                GlobalLogManager.InitializeWithSerilog();
                // From here on, log entries carry the Program type as their source context.
                Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);

                Log.Information("------------ DRATAVO MQTT printer simulator starting");
                Log.Information("Reading config file at " + configUrl);


                var EncryptionCertFilePath = Paths.GetCertificateFilePath(EncryptionCertPath, EncryptionCertificateFileName);
                // Built before the host because the Kestrel certificate setup and the DI
                // registration below both use this same instance to decrypt secured settings.
                configEncryptionUtility = new ConfigEncryptionUtility(Settings.HttpEncryptionKeySecured, EncryptionCertFilePath);

                // Apply thread pool settings from configuration
                var configSection = ConfigurationRoot.GetSection("AppSettings");
                // Only a value that parses as an integer above 1 changes the pool: "4" passes a
                // max multiplier of 4, while a missing, non-numeric or "1" value leaves the
                // defaults. Passing null for the minimum leaves it untouched.
                if (int.TryParse(configSection["maxThreadPoolMultiplier"], out int maxMultiplier) && maxMultiplier > 1)
                {
                    ThreadPoolHelper.ConfigureThreadPool(minMultiplier: null, maxMultiplier: maxMultiplier);
                }

                await RunAsync(args).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Stopped program because of exception");
            }
            finally
            {
                // Runs both on normal exit and after a caught exception.
                iHost?.Dispose();
            }
        }

        public static IHostBuilder CreateHostBuilder(string[] args) =>
            Host.CreateDefaultBuilder(args)
                .ConfigureAppConfiguration(options => options.AddConfiguration(ConfigurationRoot))
                .ConfigureWebHostDefaults(webBuilder =>
                {
                    webBuilder.UseUrls(string.Format("https://*:{0}/", Settings.HttpPort));

                    webBuilder.ConfigureKestrel(serverOptions =>
                    {
                        // The certificate path is resolved against the application base directory,
                        // and its password is stored encrypted in settings and decrypted here. The
                        // loaded certificate is also kept on Settings.
                        Settings.ServerCertificateObject = new System.Security.Cryptography.X509Certificates.X509Certificate2(System.IO.Path.Combine(AppContext.BaseDirectory, Settings.HttpCert), configEncryptionUtility.DecryptConfigValue(Settings.HttpCertPasswordSecured));
                        serverOptions.ConfigureHttpsDefaults(opt =>
                        {
                            opt.ServerCertificate = Settings.ServerCertificateObject;
                            // Limits HTTPS connections to TLS 1.2 and 1.3.
                            opt.SslProtocols = System.Security.Authentication.SslProtocols.Tls12 | System.Security.Authentication.SslProtocols.Tls13;
                        });
                        // Null removes Kestrel's cap on buffered response data.
                        serverOptions.Limits.MaxResponseBufferSize = null;
                        // Set minimum data rate to null to disable timeout-based connection killing
                        serverOptions.Limits.MinRequestBodyDataRate = null;
                        serverOptions.Limits.MinResponseDataRate = null;
                    });

                    webBuilder.UseStartup<Startup>();
                })
                .ConfigureServices(services =>
                {
                    // Registers the instance created in Main so that DI consumers share it.
                    services.AddSingleton<IConfigEncryptionUtility>(configEncryptionUtility);
                })
                .UseWindowsService(options =>
                {
                    options.ServiceName = "SOTICONNECTSIMGENTHERMAL";
                })
                .ConfigureLogging((hostingContext, logging) =>
                {
                    // Removes the default host logging providers, and the Trace minimum stops
                    // Microsoft logging from filtering any level before it reaches providers.
                    logging.ClearProviders();
                    logging.SetMinimumLevel(LogLevel.Trace);
                });

        private static async Task RunAsync(string[] args)
        {
            // Decides below whether to wait for service shutdown or run the interactive console
            // loop.
            var isService = Microsoft.Extensions.Hosting.WindowsServices.WindowsServiceHelpers.IsWindowsService();
            iHost = CreateHostBuilder(args).Build();

            var services = iHost.Services;

            // Initialize telemetry for TCP simulator
            var teleHub = services.GetService<ITelemetryService>()
                .GetTelemetryHub<TcpDevicesTeleHub>(TcpDevicesTeleHub.HubId);
            var teleState = services.GetService<TcpSimulatorMetricsState>();
            // Binds the TCP device telemetry hub to its metrics state before the host starts, with
            // no cancellation token.
            teleHub.InitializeWithState(teleState, System.Threading.CancellationToken.None);

            // to avoid delaying the startup of ASP.NET Core code modules, 
            // I'm running device-initialization in a separate Task in a fire and forget manner.
            var devices = services.GetService<IDeviceService>();
            // Not awaited: startup carries on while devices initialize, and the returned task is
            // discarded.
            _ = Task.Run(() => devices.InitializeSimulatorsAsync(Settings));

            // Initialize DeviceMessageProcessor during startup for heartbeat and monitoring updates
            var messageProcessor = services.GetService<TcpDeviceMessageProcessor>();
            messageProcessor.Initialize();

            await iHost.StartAsync();
            if (isService)
            {
                Log.Information("MQTT Simulator started as Service");
                // Blocks until the host lifetime signals shutdown.
                await iHost.WaitForShutdownAsync().ConfigureAwait(false);
            }
            else
            {
                Console.WriteLine("Startup Successful");
                string input = string.Empty;
                do
                {
                    Console.WriteLine("Type 'quit' to quit.");
                    // ReadLine returns null when input ends, for example when redirected stdin
                    // closes, which also ends the loop. The comparison with "quit" is
                    // case-sensitive.
                    input = Console.ReadLine();
                } while (input != null && input != "quit");
                // Stops the host gracefully; disposal then follows in Main's finally block.
                await iHost.StopAsync();
            }
        }
    }
}
