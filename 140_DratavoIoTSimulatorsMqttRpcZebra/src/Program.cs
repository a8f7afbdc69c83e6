/*
 * Starts the Zebra MQTT simulator. It first configures log4net from a file beside the executable,
 * then reads the "AppSettings" JSON section into SettingsConfig and normalises the QoS and publish
 * delay. For each device family (ZD and ZQ) whose count is above zero, it builds a device manager;
 * the managers share one NetworkManager, and each is initialised, pushes the settings into its
 * device class's static properties and is started on an unawaited background task. Main then runs
 * a generic host, either as a Windows service or as a console loop. Shutdown comes from the host,
 * from the user typing quit, or from a manager's OnFinished callback cancelling the shared token;
 * afterwards both managers are stopped.
 */
using log4net;
using log4net.Config;
using log4net.Repository;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Hosting.WindowsServices;
using Microsoft.Extensions.Logging;
using MQTTnet.Protocol;
using Dratavo.Connect.Common.LocalSettings;
using Dratavo.Connect.Simulators.Common;
using Dratavo.Connect.Simulators.Common.Mqtt;
using Dratavo.Connect.Simulators.MqttRpc.Zebra;
using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.IoT.Simulators.MqttRpc.Zebra
{
    /// <summary>
    /// Binding target for the AppSettings section. Each ConfigurationKeyName attribute sets the
    /// JSON key that fills the property, so the config file must use those keys, not the property
    /// names. Keys missing from the JSON leave their defaults (0, false or null), except
    /// MqttBrokerConnectionRetry, which starts as a new RetryConfig.
    /// </summary>
    public class SettingsConfig
    {
        [ConfigurationKeyName("server")]
        public string ServerAddress { get; set; }

        [ConfigurationKeyName("port")]
        public int Port { get; set; }

        [ConfigurationKeyName("device_type")]
        public string DeviceType { get; set; }

        [ConfigurationKeyName("number_of_zq_devices")]
        public int NumberOfZQDevices { get; set; }

        [ConfigurationKeyName("number_of_zd_devices")]
        public int NumberOfZDDevices { get; set; }

        [ConfigurationKeyName("parallel_multiplier")]
        public int ParallelMultiplier { get; set; }

        [ConfigurationKeyName("ip_address_range_start")]
        public string IPAddressRangeStart { get; set; }

        [ConfigurationKeyName("dynamic_ip")]
        public bool DynamicIP { get; set; }

        [ConfigurationKeyName("fqdn_prefix")]
        public string FQDNPrefix { get; set; }

        [ConfigurationKeyName("fqdn_suffix")]
        public string FQDNSuffix { get; set; }

        [ConfigurationKeyName("fqdn_range_min")]
        public int FQDNRangeMin { get; set; }

        [ConfigurationKeyName("fqdn_range_max")]
        public int FQDNRangeMax { get; set; }

        [ConfigurationKeyName("use_existing_device_state_on_start")]
        public bool UsePersistentDevices { get; set; }

        [ConfigurationKeyName("store_devices")]
        public bool UseDevices { get; set; }

        [ConfigurationKeyName("alerts_enabled")]
        public bool AlertsEnabled { get; set; }

        [ConfigurationKeyName("alerts_period")]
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

        [ConfigurationKeyName("encryptionKeySecured")]
        public string EncryptionKey { get; set; }

        [ConfigurationKeyName("strict_validation")]
        public bool StrictValidation { get; set; }

        [ConfigurationKeyName("login")]
        public string Username { get; set; }

        [ConfigurationKeyName("passw")]
        public string Password { get; set; }

        [ConfigurationKeyName("publishDelay")]
        public int PublishDelay { get; set; }

        /// <summary>
        /// The configuration binder converts this from a TimeSpan string such as "00:00:30", not
        /// from a plain number.
        /// </summary>
        [ConfigurationKeyName("keepAlive")]
        public TimeSpan KeepAlive { get; set; }

        [ConfigurationKeyName("mqttBrokerConnectionRetry")]
        public RetryConfig MqttBrokerConnectionRetry { get; set; } = new RetryConfig();

        [ConfigurationKeyName("fileDownloadHttpClientTimeoutSeconds")]
        public int FileDownloadHttpClientTimeoutSeconds { get; set; }

        [ConfigurationKeyName("fileDownloadDelayMillis")]
        public int FileDownloadDelayMillis { get; set; }

        [ConfigurationKeyName("writeToDiskForFileDownloadAction")]
        public bool WriteToDiskForFileDownloadAction { get; set; }

        [ConfigurationKeyName("deleteFileAfterWritingToDisk")]
        public bool DeleteFileAfterWritingToDisk { get; set; }

        [ConfigurationKeyName("simulateFileDownloadFailure")]
        public bool SimulateFileDownloadFailure { get; set; }
    }

    public class Program
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private static IHost iHost = null;
        /// <summary>
        /// Shared between OnFinished, which cancels it, and RunAsync, which waits on it and then
        /// disposes it.
        /// </summary>
        private static CancellationTokenSource ShutdownTokenSrc = new CancellationTokenSource();

        /// <summary>
        /// Stays null when the matching device count is zero; RunAsync checks for null before
        /// stopping it.
        /// </summary>
        private static MQTTDeviceManager<MqttRpcZD> ZdManager;
        private static MQTTDeviceManager<MqttRpcZQ> ZqManager;
        private static SettingsConfig Settings;

        private static async Task Main(string[] args)
        {
            // log4net is configured before the try block, so every later Log call, including
            // errors caught below, reaches the configured appenders.
            ILoggerRepository log4NetRepository = LogManager.GetRepository(Assembly.GetCallingAssembly());
            FileInfo xmlFile = new FileInfo(Path.Combine(AppContext.BaseDirectory, "log4net.config"));
            XmlConfigurator.Configure(log4NetRepository, xmlFile);
            Log.Info($"---------- Simulator: MQTT Zebra Starting...");
            try
            {
                var ConfigFilePath = Paths.GetPathForAppConfigJson("Simulators.MqttRpc.Zebra");
                Log.Info($"Reading config file at {ConfigFilePath}");

                // With optional: true a missing file does not throw here. If there is no
                // AppSettings section, Get returns null, the next Settings access throws, and the
                // catch below logs it and Main ends. The bound object is a one-time snapshot, so
                // later file edits do not change Settings.
                Settings = new ConfigurationBuilder()
                .AddJsonFile(ConfigFilePath, optional: true, reloadOnChange: true)
                .Build()
                .GetSection("AppSettings")
                .Get<SettingsConfig>();

                Log.Info($"Will use server at {Settings.ServerAddress}:{Settings.Port}");
                Log.Info($"Device type " + Settings.DeviceType);
                Log.Info($"Simulator ZdManager starting with server address " + Settings.ServerAddress);

                MqttQualityOfServiceLevel qosLevel;
                // Maps the numeric setting to an MQTT level. Any other value, for example 3 or -1,
                // falls back to AtLeastOnce and logs a warning.
                switch (Settings.QOS)
                {
                    case 0: qosLevel = MqttQualityOfServiceLevel.AtMostOnce; break;

                    case 1: qosLevel = MqttQualityOfServiceLevel.AtLeastOnce; break;
                    case 2: qosLevel = MqttQualityOfServiceLevel.ExactlyOnce; break;
                    default:
                        qosLevel = MqttQualityOfServiceLevel.AtLeastOnce;
                        Log.Warn("Qos in config is not valid, using qos of 1");
                        break;
                }

                // Values 1 to 30 inclusive are kept; anything else, for example 0 or 31, becomes
                // 5.
                if(Settings.PublishDelay <1 || Settings.PublishDelay > 30)
                {
                    Settings.PublishDelay = 5;
                }

                // Create the shared Network Manager for the simulators. The config file settings are added here
                // and will be used for all simulators
                NetworkManager sharedNetworkManager = new NetworkManager(Settings.IPAddressRangeStart, Settings.FQDNPrefix,
                    Settings.FQDNSuffix, Settings.FQDNRangeMin, Settings.FQDNRangeMax);

                // The ZD manager is built only for a positive count. It gets an MQTTConfiguration
                // identical to the ZQ one, and OnFinished as its completion callback.
                if (Settings.NumberOfZDDevices > 0)
                {
                    ZdManager = new MQTTDeviceManager<MqttRpcZD>(new MQTTConfiguration()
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
                        Qos = qosLevel,
                        PublishDelay = Settings.PublishDelay,
                        KeepAlive = Settings.KeepAlive
                    }, OnFinished);

                    // The manager is initialised with the device count, storage flags, shared
                    // network manager, parallelism and retry settings before the static properties
                    // are set and it is started.
                    ZdManager.Init("MqttZebraSimulatorZD", Settings.NumberOfZDDevices, Settings.UseDevices,
                        Settings.UsePersistentDevices, sharedNetworkManager, Settings.ParallelMultiplier,
                        Settings.MqttBrokerConnectionRetry, Settings.StrictValidation, Settings.DynamicIP);

                    MqttRpcZD.SetStaticProperties(Settings, ZdManager);

                    // StartAsync runs without being awaited, so Main goes straight on to start the
                    // host. An exception from StartAsync does not reach the catch in Main.
                    _ = Task.Run(() => { return ZdManager.StartAsync(); });

                    Log.Info($"Simulator ZdManager starting with server address " + Settings.ServerAddress);
                }

                if (Settings.NumberOfZQDevices > 0)
                {
                    ZqManager = new MQTTDeviceManager<MqttRpcZQ>(new MQTTConfiguration()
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
                        Qos = qosLevel,
                        PublishDelay = Settings.PublishDelay,
                        KeepAlive = Settings.KeepAlive
                    }, OnFinished);

                    ZqManager.Init("MqttZebraSimulatorZQ", Settings.NumberOfZQDevices, Settings.UseDevices,
                        Settings.UsePersistentDevices, sharedNetworkManager, Settings.ParallelMultiplier,
                        Settings.MqttBrokerConnectionRetry, Settings.StrictValidation, Settings.DynamicIP);

                    MqttRpcZQ.SetStaticProperties(Settings, ZqManager);

                    _ = Task.Run(() => { return ZqManager.StartAsync(); });

                    Log.Info($"Simulator ZqManager starting with server address " + Settings.ServerAddress);
                }

                // The added delegate accepts a server certificate only when SslPolicyErrors is
                // None. It is registered after both managers have been launched.
                ServicePointManager.ServerCertificateValidationCallback += delegate (object sender, X509Certificate cert, X509Chain chain, SslPolicyErrors sslPolicyErrors) { return sslPolicyErrors == SslPolicyErrors.None; };

                // Returns only once the host has shut down and both managers have been stopped.
                await RunAsync(args).ConfigureAwait(false);
            }
            catch (Exception exp)
            {
                // Any exception from config loading through RunAsync ends here; Main logs it and
                // returns normally.
                Log.Error($"Simulator stopped due to an exception!", exp);
            }
        }

        /// <summary>
        /// UseWindowsService takes effect only when the process runs as a service, under the given
        /// service name. Clearing the providers leaves the host's own ILogger output with nowhere
        /// to go, so the program's logging comes only from its direct log4net calls.
        /// </summary>
        public static IHostBuilder CreateHostBuilder(string[] args) =>
            Host.CreateDefaultBuilder(args)
                .UseWindowsService(options =>
                {
                    options.ServiceName = "SOTICONNECTSIMMQTTRPCZEBRA";
                })
                .ConfigureLogging((hostingContext, logging) =>
                {
                    logging.ClearProviders();
                    logging.SetMinimumLevel(LogLevel.Trace);
                });

        private static async Task RunAsync(string[] args)
        {
            // Checked before the host is built, so the same host setup serves both the service
            // mode and the console mode.
            bool isService = WindowsServiceHelpers.IsWindowsService();
            iHost = CreateHostBuilder(args).Build();
            await iHost.StartAsync();

            if (isService)
            {
                Log.Info("Device Simulator started as Service");
                // Returns when the service controller stops the host or when OnFinished cancels
                // the token.
                await iHost.WaitForShutdownAsync(ShutdownTokenSrc.Token).ConfigureAwait(false);
            }
            else
            {
                Console.WriteLine("Startup Successful");
                string input = string.Empty;
                // The loop ends on "quit", on end of input (ReadLine returns null), or once the
                // token is cancelled. Because ReadLine blocks, a cancellation is noticed only
                // after the next line arrives.
                do
                {
                    Console.WriteLine("Type 'quit' to quit.");
                    input = Console.ReadLine();
                } while (!ShutdownTokenSrc.IsCancellationRequested && input != null && input != "quit");

                await iHost.StopAsync();
            }

            // The source is disposed before the managers stop, so an OnFinished call made during
            // StopAsync meets a disposed source. The catch in OnFinished absorbs the resulting
            // ObjectDisposedException.
            ShutdownTokenSrc.Dispose();
            // A manager exists only if its device count was positive, hence the null checks.
            if (ZdManager != null)
            {
                await ZdManager.StopAsync().ConfigureAwait(false);
            }
            if (ZqManager != null)
            {
                await ZqManager.StopAsync().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Callback handed to both managers. It cancels the shared token, which ends the service
        /// wait or the console loop in RunAsync. Exceptions from Cancel are ignored, for example
        /// when the source has already been disposed at shutdown.
        /// </summary>
        private static void OnFinished()
        {
            try
            {
                ShutdownTokenSrc.Cancel();
            }
            catch
            {
            }
        }
    }
}
