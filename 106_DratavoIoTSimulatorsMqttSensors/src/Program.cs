/*
 * Reads the simulator's JSON settings, sets up Serilog, and builds an MQTT simulator manager for
 * MqttDevice with a network address generator. The manager starts on a background task while a
 * generic host runs either as a Windows service or as a console loop. Static fields hold the
 * settings, manager, logger and a shutdown token source shared between the startup path and the
 * manager's finish callback. The manager is initialised, then device static properties are set,
 * then it is started. When the host stops, the token source is disposed and the manager is
 * stopped.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Hosting.WindowsServices;
using Microsoft.Extensions.Logging;
using Dratavo.IoT.Common.LocalSettings;
using Dratavo.IoT.Common.Logging;

using Serilog;
using Dratavo.IoT.Simulators.Common;

using System.Net;
using System.Net.Security;
using System.Reflection;

using ILogger = Serilog.ILogger;
using Dratavo.IoT.Simulators.Common.MQTT;

namespace Dratavo.IoT.Simulators.Mqtt.Sensors;

public class Program
{
    /// <summary>
    /// Starts as a Serilog logger with no sinks, so events are dropped until Main replaces it with
    /// one bound to the configured global logger.
    /// </summary>
    static ILogger Log = new LoggerConfiguration().CreateLogger();
    static SettingsConfig Settings = default!;
    static IHost iHost = null!;
    static MQTTSimulatorManager<MqttDevice> mqttManager = default!;
    /// <summary>
    /// Cancelled by OnFinished, which ends either the service wait or the console loop in RunAsync.
    /// </summary>
    static CancellationTokenSource ShutdownTokenSrc = new CancellationTokenSource();
    static async Task Main(string[] args)
    {
        try
        {
            string path = Paths.GetPathForAppConfigJson("Simulators.Mqtt.Sensors");
            // Because the file is optional, a missing file does not throw here. Settings is bound
            // once below, so a reload does not change the values already copied.
            var configurationBuilder = new ConfigurationBuilder().AddJsonFile(path, optional: true, reloadOnChange: true);
            var configuration = configurationBuilder.Build();


            // Has to run before Log is reassigned, since ForContext derives from the global
            // Serilog logger configured here.
            SerilogHelper.ConfigureForComponentNoId(configuration);

            // Before we do anything give Log some context.
            Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType!);

            Log.Information("---------- Simulator: MQTT Sensors Starting...");

            Log.Information("Reading config file at {ConfigFile}", path);

            Settings = configuration.GetSection("AppSettings").Get<SettingsConfig>()!;

            

            Log.Information("Will use server at {SettingsServerAddress}:{SettingsPort}", Settings.ServerAddress, Settings.Port);

            Log.Information("Device type {SettingsDeviceType}", Settings.DeviceType);

            Log.Information("Simulator {MqttManagerName} starting with server address {SettingsServerAddress} and tenant id {SettingsTenantId}", nameof(mqttManager), Settings.ServerAddress, Settings.TenantID);

            #region validatePublishDealyConfig

            // Any delay outside 1 to 30 falls back to 5. For example, 0 or 45 becomes 5, while 1
            // and 30 are kept.
            if (Settings.PublishDelay < 1 || Settings.PublishDelay > 30)
            {
                Settings.PublishDelay = 5;
            }

            #endregion

            // Constructing DownloadFileOptions with configured params

            DownloadFileOptions downloadFileOptions = new DownloadFileOptions()
            {
                WriteToDisk = Settings.WriteToDiskForFileDownloadAction,
                TimeoutHttpClientSeconds = Settings.FileDownloadHttpClientTimeoutSeconds,
                FileDownloadDelayMillis = Settings.FileDownloadDelayMillis,
                SimulateFileDownloadFailure = Settings.SimulateFileDownloadFailure,
                DeleteFileAfterWritingToDisk = Settings.DeleteFileAfterWritingToDisk
            };

            // OnFinished is passed in so the manager can request application shutdown through
            // ShutdownTokenSrc.
            mqttManager = new MQTTSimulatorManager<MqttDevice>(
                new MQTTConfiguration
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
                }, OnFinished, downloadFileOptions);

            NetworkManager networkManager = new NetworkManager(
                Settings.IPAddressRangeStart,
                Settings.FQDNPrefix,
                Settings.FQDNSuffix,
                Settings.FQDNRangeMin,
                Settings.FQDNRangeMax);

                mqttManager.Init("MqttSensorSimulator", Settings.NumberOfDevices, Settings.PersistDevices,
                Settings.UsePersistentDevices, networkManager, Settings.ParallelMultiplier,
                Settings.MqttBrokerConnectionRetry, Settings.StrictValidation, false);

            MqttDevice.SetStaticProperties(Settings, mqttManager);

            // The task is discarded, so Main goes on to host startup without waiting, and
            // exceptions from StartAsync do not reach this try block.
            _ = Task.Run(() => mqttManager.StartAsync());

            // Adds a handler that accepts a server certificate only when there are no SSL policy
            // errors.
            ServicePointManager.ServerCertificateValidationCallback += (sender, cert, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None;

            await RunAsync(args).ConfigureAwait(false);
        }
        catch (Exception e)
        {
            Log.Error(e, "Simulator stopped due to an exception!");
        }
        finally
        {
            // Runs on both normal exit and failure, so buffered log events are written before the
            // process ends.
            await Serilog.Log.CloseAndFlushAsync();
        }
    }

    /// <summary>
    /// UseWindowsService only changes behaviour when the process runs as a service. Clearing
    /// providers leaves Microsoft logging with no output of its own.
    /// </summary>
    public static IHostBuilder CreateHostBuilder(string[] args) =>
        Host.CreateDefaultBuilder(args)
            .UseWindowsService(options =>
            {
                options.ServiceName = "SOTICONNECTSIMMQTTSENS";
            })
            .ConfigureLogging((hostingContext, logging) =>
            {
                // clear all previously registered providers
                logging.ClearProviders();
                // Set the minimum filter level to trace from all (where more specific providers can set their own filter levels).
                logging.SetMinimumLevel(Microsoft.Extensions.Logging.LogLevel.Trace);
            });

    static async Task RunAsync(string[] args)
    {
        var isService = WindowsServiceHelpers.IsWindowsService();

        iHost = CreateHostBuilder(args).Build();

        await iHost.StartAsync();

        // A service has no console, so it blocks until the host shuts down or the shutdown token
        // is cancelled.
        if (isService == true)
        {
            Log.Information("Device Simulator started as Service");
            await iHost.WaitForShutdownAsync(ShutdownTokenSrc.Token).ConfigureAwait(false);
        }
        else
        {
            Console.WriteLine("Startup Successful");
            string text = String.Empty;

            // Ends on "quit", on end of input (ReadLine returns null), or on cancellation.
            // Cancellation is only noticed after ReadLine returns.
            do
            {
                Console.WriteLine("Type 'quit' to quit.");
                text = Console.ReadLine();
            } while (!ShutdownTokenSrc.IsCancellationRequested && text != null && text != "quit");

            await iHost.StopAsync();
        }
        // Disposed before the manager is stopped, so a later OnFinished call hits a disposed
        // source.
        ShutdownTokenSrc.Dispose();

        await mqttManager.StopAsync().ConfigureAwait(false);
    }

    static void OnFinished()
    {
        try
        {
            // The empty catch absorbs the ObjectDisposedException thrown when the source was
            // already disposed in RunAsync.
            ShutdownTokenSrc.Cancel();
        }
        catch {}
    }
}
