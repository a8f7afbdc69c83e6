/*
 * Runs the sensor simulator either as a console program or as a Windows service. Main loads the
 * optional JSON config, configures Serilog and binds the AppSettings section. It then builds the
 * MQTT, download and network settings, initializes the device manager, hands the settings to
 * MqttDevice and starts the manager in the background. RunAsync keeps the host alive until the
 * service is stopped, a console user types quit, or the manager calls OnFinished to cancel the
 * shared token. Afterwards the manager is stopped and the logs are flushed.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Hosting.WindowsServices;
using Microsoft.Extensions.Logging;
using Serilog;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.LocalSettings;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.Simulators.Common;
using Dratavo.Connect.Simulators.Common.Mqtt;
using System.Reflection;

namespace Dratavo.Connect.Simulators.Mqtt.Sensors
{
    public class Program
    {
        private static SettingsConfig Settings;
        /// <summary>
        /// Until Main replaces it, this logger has no sinks, so anything written through it is
        /// discarded, including an exception caught before Serilog is configured.
        /// </summary>
        private static Serilog.ILogger Log = new LoggerConfiguration().CreateLogger();
        private static IHost iHost = null;
        private static MQTTSimulatorManager<MqttDevice> mqttManager;
        /// <summary>
        /// OnFinished cancels it to end the wait in RunAsync; RunAsync disposes it once its wait is
        /// over.
        /// </summary>
        private static CancellationTokenSource ShutdownTokenSrc = new CancellationTokenSource();

        private static async Task Main(string[] args)
        {
            try
            {
                // The file is optional, so a missing file gives an empty configuration rather than
                // an exception, and reloadOnChange watches the file for edits.
                var configFile = Paths.GetPathForAppConfigJson("Simulators.Mqtt.Sensors");
                var config = new ConfigurationBuilder()
                    .AddJsonFile(configFile, optional: true, reloadOnChange: true)
                    .Build();
                // Serilog is configured before the logger is bound to the Program type, so these
                // lines go to the configured global logger.
                SerilogHelper.ConfigureForComponentNoId(config);
                Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);
                Log.Information("---------- Simulator: MQTT Sensors Starting...");
                Log.Information("Reading config file at {ConfigFile}", configFile);

                // Get returns null when the AppSettings section is absent; the next line then
                // throws and control ends in the catch block below.
                Settings = config.GetSection("AppSettings").Get<SettingsConfig>();
                Log.Information("Will use server at {SettingsServerAddress}:{SettingsPort}", Settings.ServerAddress, Settings.Port);
                Log.Information("Device type {SettingsDeviceType}", Settings.DeviceType);
                Log.Information("Simulator {MqttManagerName} starting with server address {SettingsServerAddress} and tenant id {SettingsTenantId}", nameof(mqttManager), Settings.ServerAddress, Settings.TenantID);

                // Out-of-range delays fall back to 5: for example 0 or 45 become 5, while 30 is
                // kept.
                if (Settings.PublishDelay < 1 || Settings.PublishDelay > 30)
                    Settings.PublishDelay = 5;

                var fileSettings = new DownloadFileOptions
                {
                    WriteToDisk = Settings.WriteToDiskForFileDownloadAction,
                    TimeoutHttpClientSeconds = Settings.FileDownloadHttpClientTimeoutSeconds,
                    FileDownloadDelayMillis = Settings.FileDownloadDelayMillis,
                    SimulateFileDownloadFailure = Settings.SimulateFileDownloadFailure,
                    DeleteFileAfterWritingToDisk = Settings.DeleteFileAfterWritingToDisk
                };

                // OnFinished is passed in so the manager can end the run by cancelling the
                // shutdown token.
                mqttManager = new MQTTSimulatorManager<MqttDevice>(new MQTTConfiguration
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
                    PublishDelay = Settings.PublishDelay,
                    KeepAlive = Settings.KeepAlive
                }, OnFinished, fileSettings);

                var networkManager = new NetworkManager(Settings.IPAddressRangeStart,
                    Settings.FQDNPrefix,
                    Settings.FQDNSuffix,
                    Settings.FQDNRangeMin,
                    Settings.FQDNRangeMax);

                mqttManager.Init("MqttSensorSimulator",
                    Settings.NumberOfDevices,
                    Settings.PersistDevices,
                    Settings.UsePersistentDevices,
                    networkManager,
                    Settings.ParallelMultiplier,
                    Settings.MqttBrokerConnectionRetry,
                    Settings.StrictValidation
                    );

                // Set before the manager is started, since MqttDevice.Initialize reads these
                // static settings.
                MqttDevice.SetStaticProperties(Settings, mqttManager);

                // Started on the thread pool without awaiting, so the host and the console loop
                // come up while the manager is still starting.
                Task.Run(() => mqttManager.StartAsync());

                await RunAsync(args).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                // Any failure is logged and Main returns normally; the finally block still flushes
                // the logs.
                Log.Error(e, "Simulator stopped due to an exception!");
            }
            finally
            {
                await Serilog.Log.CloseAndFlushAsync();
            }
        }

        /// <summary>
        /// UseWindowsService takes effect only when the process runs as a Windows service. Clearing
        /// the providers leaves the host's own logging with no output, while the simulator logs
        /// through Serilog directly.
        /// </summary>
        public static IHostBuilder CreateHostBuilder(string[] args) =>
            Host.CreateDefaultBuilder(args)
                .UseWindowsService(options =>
                    {
                        options.ServiceName = "SOTICONNECTSIMMQTTSENS";
                    }
                )
                .ConfigureLogging((hostingContext, logging) =>
                {
                    logging.ClearProviders();
                    logging.SetMinimumLevel(LogLevel.Trace);
                });

        private static async Task RunAsync(string[] args)
        {
            // Checked before the host is built, to choose between the service wait and the console
            // loop.
            var isService = WindowsServiceHelpers.IsWindowsService();
            iHost = CreateHostBuilder(args).Build();
            await iHost.StartAsync().ConfigureAwait(false);
            if (isService)
            {
                Log.Information("Device Simulator started as Service");
                // Ends when the host is told to stop or when OnFinished cancels the token.
                await iHost.WaitForShutdownAsync(ShutdownTokenSrc.Token).ConfigureAwait(false);
            }
            else
            {
                Console.WriteLine("Startup Successful");
                var timeout = string.Empty;
                // The loop also ends at end of input, where ReadLine returns null. A cancellation
                // is noticed only after a line has been read, because ReadLine blocks.
                do
                {
                    Console.WriteLine("Type 'quit' to quit.");
                    timeout = Console.ReadLine();
                }
                while (!ShutdownTokenSrc.IsCancellationRequested && timeout is not null && !timeout.Equals("quit"));
                await iHost.StopAsync().ConfigureAwait(false);
            }

            // After this point, a call to OnFinished finds the token source already disposed.
            ShutdownTokenSrc.Dispose();
            await mqttManager.StopAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Cancelling ends the wait in RunAsync. The catch also absorbs the ObjectDisposedException
        /// thrown when this runs after RunAsync has disposed the token source.
        /// </summary>
        private static void OnFinished()
        {
            try
            {
                ShutdownTokenSrc.Cancel();
            }
            catch
            {
                // Nothing to do here
                // In case Onfinished method is called multiple time
            }
        }
    }
}
