/*
 * Runs an MQTT printer device simulator. Main sets up log4net from a file beside the executable
 * and binds the "AppSettings" section of a JSON file into SettingsConfig. It clamps QoS and
 * publish delay, builds the MQTT configuration and device manager, calls
 * MqttDevice.SetStaticProperties after Init, and then starts the manager on a background task.
 * RunAsync hosts the process either as a Windows service or as a console loop. ShutdownTokenSrc is
 * the shared stop signal: the manager's OnFinished callback cancels it, which ends the wait so the
 * host and then the manager are stopped.
 */
using log4net;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Dratavo.Connect.Simulators.Common;
using Dratavo.Connect.Simulators.Common.Mqtt;
using System;
using System.Net;
using System.Net.Security;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.Connect.Common.LocalSettings;
using Dratavo.Connect.Simulators.Mqtt.Printers;

namespace Dratavo.IoT.Simulators.Mqtt.Printers
{
    public class Program
    {
        /// <summary>
        /// The logger is named after the declaring type found by reflection; the null-conditional
        /// passes null if no method info is available.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod()?.DeclaringType);
        /// <summary>
        /// Stays null until Main binds the configuration; SetStaticProperties passes it on to the
        /// devices.
        /// </summary>
        private static SettingsConfig Settings;

        /// <summary>
        /// Created in Main and stopped at the end of RunAsync, so both methods rely on this one
        /// shared instance.
        /// </summary>
        private static MQTTDeviceManager<MqttDevice> mqttManager;

        static async Task Main(string[] args)
        {
            var v = LogManager.GetRepository(Assembly.GetCallingAssembly());
            // The path is built from AppContext.BaseDirectory, not the current directory, so a
            // service started from a system folder still finds log4net.config.
            var logConfigFile = new System.IO.FileInfo(System.IO.Path.Combine(AppContext.BaseDirectory, "log4net.config"));
            log4net.Config.XmlConfigurator.Configure(v, logConfigFile);

            Log.Info("---------- Simulator: MQTT Printer Starting...");

            try
            {

                string configFile = Paths.GetPathForAppConfigJson(@"Simulators.Mqtt.Printers");
                Log.Info("Reading config file at " + configFile);

                // Because the file is optional, a missing file gives an empty configuration. Get
                // then returns null, and the first use of Settings throws; the catch below logs
                // that. reloadOnChange watches the file, but Settings is bound only once, so later
                // edits change nothing already read.
                IConfiguration config = new ConfigurationBuilder()
                    .AddJsonFile(configFile, optional: true, reloadOnChange: true)
                    .Build();

                Settings = config.GetSection("AppSettings").Get<SettingsConfig>();

                Log.Info($"Will use server at {Settings.ServerAddress}:{Settings.Port}");
                Log.Info("Device type " + Settings.DeviceType);

                Log.Info($"Simulator {nameof(mqttManager)} starting with server address {Settings.ServerAddress} and tenant id {Settings.TenantID}");

                MQTTnet.Protocol.MqttQualityOfServiceLevel qos;

                // Only 0, 1 and 2 map directly; any other value, such as 3 or -1, logs a warning
                // and falls back to AtLeastOnce.
                switch (Settings.QOS)
                {
                    case 0: qos = MQTTnet.Protocol.MqttQualityOfServiceLevel.AtMostOnce; break;
                    case 1: qos = MQTTnet.Protocol.MqttQualityOfServiceLevel.AtLeastOnce; break;
                    case 2: qos = MQTTnet.Protocol.MqttQualityOfServiceLevel.ExactlyOnce; break;
                    default:
                        Log.Warn("Qos in config is not valid, using qos of 1");
                        qos = MQTTnet.Protocol.MqttQualityOfServiceLevel.AtLeastOnce;
                        break;
                }

                // Values outside 1 to 30 become 5. For example, a missing key binds as 0 and
                // becomes 5, 31 also becomes 5, and 30 is kept.
                if (Settings.PublishDelay < 1 || Settings.PublishDelay > 30)
                {
                    Settings.PublishDelay = 5;
                }

                MQTTConfiguration mqttConfiguration = new MQTTConfiguration
                {
                    Address = Settings.ServerAddress,
                    Port = Settings.Port,
                    TenantId = Settings.TenantID,
                    CaCertificatePath = Settings.CACertPath,
                    CaCertPassword = Settings.CACertPassword,
                    ClientCertificatePath = Settings.CertPath,
                    ClientCertPassword = Settings.CertPassword,
                    Username = Settings.Username,
                    Password = Settings.Password,
                    Qos = qos,
                    PublishDelay = Settings.PublishDelay,
                    KeepAlive = Settings.KeepAlive
                };

                // OnFinished is handed to the manager as its completion callback; it is the only
                // path here, besides typing "quit", that ends the console loop.
                mqttManager = new MQTTDeviceManager<MqttDevice>(mqttConfiguration, OnFinished);

                NetworkManager networkManager = new NetworkManager(Settings.IPAddressRangeStart, Settings.FQDNPrefix, Settings.FQDNSuffix, Settings.FQDNRangeMin, Settings.FQDNRangeMax);
                mqttManager.Init("MqttPrinterSimulator", Settings.NumberOfDevices, Settings.PersistDevices, Settings.UsePersistedDevices, networkManager, Settings.ParallelMultiplier, Settings.MqttBrokerConnectionRetry, Settings.StrictValidation, false);

                MqttDevice.SetStaticProperties(Settings, mqttManager);
                // The start is fire-and-forget: the task is discarded, so an exception from
                // StartAsync does not reach the catch in Main.
                _ = Task.Run(() => mqttManager.StartAsync());

                // Adds a process-wide callback that accepts a server certificate only when the
                // platform reports no SSL policy errors.
                ServicePointManager.ServerCertificateValidationCallback += (sender, cert, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None;

                // Blocks until shutdown; exceptions thrown by RunAsync are logged by the catch
                // below.
                await RunAsync(args).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Log.Error("Simulator stopped due to an exception!", ex);
            }
        }

        public static IHostBuilder CreateHostBuilder(string[] args)
        {
            // UseWindowsService gives the host a service lifetime only when the process is running
            // as a Windows service.
            return Host.CreateDefaultBuilder(args)
                .UseWindowsService(options =>
                {
                    options.ServiceName = "SOTICONNECTSIMMQTTPRINT";
                })
                .ConfigureLogging((hostingContext, logging) =>
                {
                    // Clearing the providers means the host's Microsoft logging has no output;
                    // this program's messages go through log4net instead.
                    logging.ClearProviders();
                    logging.SetMinimumLevel(LogLevel.Trace);
                });
        }

        private static IHost iHost = null;
        /// <summary>
        /// Shared shutdown signal: cancelled by OnFinished, awaited in service mode and checked by
        /// the console loop.
        /// </summary>
        private static CancellationTokenSource ShutdownTokenSrc = new CancellationTokenSource();
        private static async Task RunAsync(string[] args)
        {
            bool isService = Microsoft.Extensions.Hosting.WindowsServices.WindowsServiceHelpers.IsWindowsService();
            iHost = CreateHostBuilder(args).Build();

            await iHost.StartAsync().ConfigureAwait(false);

            if (isService)
            {
                Log.Info("Device Simulator started as Service");
                // Returns on a host stop request or when OnFinished cancels the token.
                await iHost.WaitForShutdownAsync(ShutdownTokenSrc.Token).ConfigureAwait(false);//Waits here for Ctrl-C/SIGINT/SIGTERM.   
            }
            else
            {
                Console.WriteLine("Startup Successful");
                var input = string.Empty;
                // The loop ends on "quit", on a null line (end of input, as when stdin is closed)
                // or on cancellation. Cancellation is only checked after ReadLine returns, so a
                // cancelled run still waits for one more line of input.
                do
                {
                    Console.WriteLine("Type 'quit' to quit.");
                    input = Console.ReadLine();
                } while (!ShutdownTokenSrc.IsCancellationRequested && input != null && input != "quit");

                await iHost.StopAsync().ConfigureAwait(false);
            }

            // Disposed before the manager is stopped; if OnFinished fires after this, Cancel
            // throws ObjectDisposedException, which the empty catch below swallows.
            ShutdownTokenSrc.Dispose();
            await mqttManager.StopAsync().ConfigureAwait(false);
        }
        private static void OnFinished()
        {
            // May be called from the manager's thread at any time, including after disposal, so
            // any exception is ignored.
            try { ShutdownTokenSrc.Cancel(); }
            catch { }
        }
    }

    /// <summary>
    /// Bound from the "AppSettings" section using the snake_case and camelCase keys named in the
    /// attributes. A key absent from the file leaves the property at its default: 0, false or null.
    /// </summary>
    public class SettingsConfig
    {
        [ConfigurationKeyName("server")]
        public string ServerAddress { get; set; }
        [ConfigurationKeyName("port")]
        public int Port { get; set; }
        [ConfigurationKeyName("device_type")]
        public string DeviceType { get; set; }
        [ConfigurationKeyName("number_of_devices")]
        public int NumberOfDevices { get; set; }
        [ConfigurationKeyName("parallel_multiplier")]
        public int ParallelMultiplier { get; set; }
        [ConfigurationKeyName("ip_address_range_start")]
        public string IPAddressRangeStart { get; set; }
        [ConfigurationKeyName("fqdn_prefix")]
        public string FQDNPrefix { get; set; }
        [ConfigurationKeyName("fqdn_suffix")]
        public string FQDNSuffix { get; set; }
        [ConfigurationKeyName("fqdn_range_min")]
        public int FQDNRangeMin { get; set; }
        [ConfigurationKeyName("fqdn_range_max")]
        public int FQDNRangeMax { get; set; }
        [ConfigurationKeyName("use_existing_device_state_on_start")]
        public bool UsePersistedDevices { get; set; }
        [ConfigurationKeyName("store_devices")]
        public bool PersistDevices { get; set; }
        [ConfigurationKeyName("software_error_alerts_enabled")]
        public bool AlertsEnabled { get; set; }
        [ConfigurationKeyName("software_error_alerts_period")]
        public int AlertsPeriod { get; set; }
        [ConfigurationKeyName("cert")]
        public string CertPath { get; set; }
        [ConfigurationKeyName("cert_password")]
        public string CertPassword { get; set; }
        [ConfigurationKeyName("cacert")]
        public string CACertPath { get; set; }
        [ConfigurationKeyName("cacert_password")]
        public string CACertPassword { get; set; }
        [ConfigurationKeyName("tenant_id")]
        public string TenantID { get; set; }
        [ConfigurationKeyName("qos")]
        public int QOS { get; set; }
        [ConfigurationKeyName("file_count")]
        public int FileCount { get; set; }
        [ConfigurationKeyName("encryptionKeySecured")]
        public string EncryptionKey { get; set; }
        [ConfigurationKeyName("strict_validation")]
        public bool StrictValidation { get; set; }
        [ConfigurationKeyName("login")]
        public string Username { get; set; }
        [ConfigurationKeyName("passw")]
        public string Password { get; set; }
        [ConfigurationKeyName("fileDownloadHttpClientTimeoutSeconds")]
        public int FileDownloadHttpClientTimeoutSeconds { get; set; }
        [ConfigurationKeyName("fileDownloadDelayMillis")]
        public int FileDownloadDelayMillis { get; set; }
        [ConfigurationKeyName("WriteToDiskForFileDownloadAction")]
        public bool WriteToDiskForFileDownloadAction { get; set; }
        [ConfigurationKeyName("deleteFileAfterWritingToDisk")]
        public bool DeleteFileAfterWritingToDisk { get; set; }
        [ConfigurationKeyName("simulateFileDownloadFailure")]
        public bool SimulateFileDownloadFailure { get; set; }
        [ConfigurationKeyName("publishDelay")]
        public int PublishDelay { get; set; }

        /// <summary>
        /// Binds from a TimeSpan string such as "00:01:00"; if the key is absent, it stays
        /// TimeSpan.Zero.
        /// </summary>
        [ConfigurationKeyName("keepAlive")]
        public TimeSpan KeepAlive { get; set; }

        /// <summary>
        /// Initialised here so it is not null when the key is missing from the configuration.
        /// </summary>
        [ConfigurationKeyName("mqttBrokerConnectionRetry")]
        public RetryConfig MqttBrokerConnectionRetry { get; set; } = new RetryConfig();

    }
}
