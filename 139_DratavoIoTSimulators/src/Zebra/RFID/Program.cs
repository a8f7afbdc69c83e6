/*
 * Starts the Zebra RFID MQTT simulator. It configures log4net from the log4net.config file beside
 * the executable and binds the AppSettings section of a JSON file into SettingsConfig. It corrects
 * the QoS and publish delay, and when devices are requested it builds an MQTTDeviceManager for
 * ZebraRFID and starts it on a background task. A generic host then runs either as a Windows
 * service or as a console loop. Both paths end on a shared cancellation token that the manager's
 * OnFinished callback cancels. Afterwards the manager is stopped so device connections close
 * before exit.
 */
using log4net.Config;
using log4net.Repository;
using MQTTnet.Protocol;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Dratavo.Connect.Simulators.Common;
using System.Reflection;
using Dratavo.Connect.Simulators.Common.Mqtt;
using Dratavo.Connect.Simulators.Zebra.RFID;
using Microsoft.Extensions.Logging;
using System;
using System.Net;
using System.Net.Security;

namespace Dratavo.IoT.Simulators.Zebra.RFID
{
    public class Program
    {

        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private static IHost? iHost = null;

        /// <summary>
        /// Shared between OnFinished, which cancels it, and RunAsync, which waits on it and
        /// disposes it at the end.
        /// </summary>
        private static CancellationTokenSource ShutdownTokenSrc = new CancellationTokenSource();
        /// <summary>
        /// Stays null when NumberOfRFIDDevices is zero or less, which is why RunAsync checks it
        /// before stopping.
        /// </summary>
        private static MQTTDeviceManager<ZebraRFID> RFIDManager;
        private static SettingsConfig Settings;

        /// <summary>
        /// Asynchronously starts the Zebra RFID MQTT Simulator based on the config.
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        private static async Task Main(string[] args)
        {
            // Loads the log4net settings into the calling assembly's repository, so logging works
            // before the config JSON is read.
            ILoggerRepository repo = log4net.LogManager.GetRepository(Assembly.GetCallingAssembly());
            FileInfo logConfigFile = new FileInfo(Path.Combine(AppContext.BaseDirectory, "log4net.config"));
            XmlConfigurator.Configure(repo, logConfigFile);


            Log.Info("---------- Simulator: MQTT Zebra RFID Starting...");

            try
            {

                var configPath = Dratavo.Connect.Common.LocalSettings.Paths.GetPathForAppConfigJson("Simulators.Mqtt.Rfid");
                Log.Info($"Reading config file at {configPath}");

                // The JSON file is optional and reloaded on change. If the file or the AppSettings
                // section is absent, Get returns null and the first use of Settings throws into
                // the catch below.
                Settings = new ConfigurationBuilder().AddJsonFile(configPath, true, true)
                      .Build()
                      .GetSection("AppSettings").Get<SettingsConfig>();
                Log.Info($"Will use server at {Settings.ServerAddress}:{Settings.Port}");
                Log.Info("Simulator RFIDManager starting with server address " + Settings.ServerAddress);

                MqttQualityOfServiceLevel qos;
                // Maps the numeric config value to MQTTnet's enum. For example, 2 becomes
                // ExactlyOnce, while 3 or -1 logs a warning and falls back to AtLeastOnce.
                switch (Settings.QOS)
                {
                    case 0:
                        qos = MqttQualityOfServiceLevel.AtMostOnce;
                        break;
                    case 1:
                        qos = MqttQualityOfServiceLevel.AtLeastOnce;
                        break;
                    case 2:
                        qos = MqttQualityOfServiceLevel.ExactlyOnce;
                        break;
                    default:
                        Log.Warn($"Qos in config is not valid, using qos of 1");
                        qos = MqttQualityOfServiceLevel.AtLeastOnce;
                        break;
                }
                // Keeps delays from 1 to 30 as given. Anything else, including 0 from a missing
                // key or 45, is replaced by 5.
                if (Settings.PublishDelay > 30 || Settings.PublishDelay < 1)
                {
                    Settings.PublishDelay = 5;
                }

                NetworkManager networkManager = new NetworkManager(Settings.IPAddressRangeStart, Settings.FQDNPrefix, Settings.FQDNSuffix, Settings.FQDNRangeMin, Settings.FQDNRangeMax);
                // With zero or fewer devices no manager is created, but the host below still
                // starts and waits for shutdown.
                if (Settings.NumberOfRFIDDevices > 0)
                {
                    var config = new MQTTConfiguration()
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
                    // OnFinished is the completion callback; it cancels ShutdownTokenSrc so
                    // RunAsync can leave its wait or loop.
                    RFIDManager = new MQTTDeviceManager<ZebraRFID>(config, OnFinished);
                    RFIDManager.Init("MqttRFIDSimulator", Settings.NumberOfRFIDDevices, Settings.StoreDevices, Settings.UseExistingDevices, networkManager, Settings.ParallelMultiplier, Settings.MqttBrokerConnectionRetry, Settings.StrictValidation, Settings.DynamicIP);
                    // Hands the whole settings object and the manager to ZebraRFID after Init, so
                    // device code can read fields that Program itself does not use.
                    ZebraRFID.SetStaticProperties(Settings, RFIDManager);
                    // Not awaited, so Main goes straight on to the host, and exceptions from
                    // StartAsync are not seen by the catch below.
                    _ = Task.Run(() => { return RFIDManager.StartAsync(); });
                    Log.Info("Simulator RFIDManager starting with server address " + Settings.ServerAddress);
                }

                // Adds a process-wide callback that accepts a server certificate only when
                // SslPolicyErrors is None.
                ServicePointManager.ServerCertificateValidationCallback += (sender, cert, chain, sslPolicyErrors) => { return sslPolicyErrors == SslPolicyErrors.None; };

                // Returns only after the host has shut down and the manager has been stopped.
                await RunAsync(args).ConfigureAwait(false);

            }
            catch (Exception ex)
            {
                // Logs the exception and lets Main return, ending the process.
                Log.Error($"Simulator stopped due to an exception!", ex);
            }

        }

        /// <summary>
        /// Builds a default host registered under a Windows service name. Clearing the logging
        /// providers leaves the host's own logging with no output, so messages here go through
        /// log4net.
        /// </summary>
        public static IHostBuilder CreateHostBuilder(string[] args) =>
                    Microsoft.Extensions.Hosting.Host.CreateDefaultBuilder(args)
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
            bool isService = Microsoft.Extensions.Hosting.WindowsServices.WindowsServiceHelpers.IsWindowsService();

            // Build the host
            iHost = CreateHostBuilder(args).Build();
            await iHost.StartAsync();

            if (isService)
            {
                Log.Info("Device Simulator started as Service");
                // Completes when the host is told to stop or the token is cancelled by OnFinished,
                // and it stops the host itself.
                await iHost.WaitForShutdownAsync(ShutdownTokenSrc.Token).ConfigureAwait(false);

            }
            else
            {
                Console.WriteLine("Startup Successful");
                string keypress = string.Empty;
                // Ends on "quit", on a null line at end of input, or on cancellation. Because
                // ReadLine blocks, cancellation is only noticed after a line is read.
                do
                {
                    Console.WriteLine("Type 'quit' to quit.");
                    keypress = Console.ReadLine();
                } while (!ShutdownTokenSrc.IsCancellationRequested && keypress != null && keypress != "quit");

                await iHost.StopAsync();
            }
            // After this, a late OnFinished call would make Cancel throw ObjectDisposedException,
            // which OnFinished swallows.
            ShutdownTokenSrc.Dispose();

            //Make sure that all devices close connection gracefully before exiting the app
            if (RFIDManager != null)
            {
                // Runs after the host has stopped, so devices disconnect before the process exits.
                await RFIDManager.StopAsync().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Called by the device manager when it finishes. Cancelling the shared token releases
        /// whichever wait RunAsync is in.
        /// </summary>
        private static void OnFinished()
        {
            try
            {
                ShutdownTokenSrc.Cancel();
            }
            catch
            {
                //Do Nothing
            }
        }
    }
}
