/*
 * Entry point of the simulator: loads a JSON config, sets up Serilog, builds an ASP.NET Core host
 * that Kestrel serves over HTTPS, initializes the simulator services and then runs either as a
 * Windows service or as a console app. Main fills the static configuration and Settings that
 * CreateHostBuilder and RunAsync later read, so they must be set before RunAsync is called.
 * RunAsync builds the host into the static iHost, configures services taken from its container,
 * starts device initialization in background tasks, starts the host and waits for shutdown. Main's
 * finally block flushes the logs and disposes the host whether startup succeeded or threw.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using System;
using System.IO;
using System.Security.Authentication;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Hosting.WindowsServices;
using ILogger = Serilog.ILogger;
using LogLevel = Microsoft.Extensions.Logging.LogLevel;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.Common.Encryption;
using LocalSettings = Dratavo.Connect.Common.LocalSettings;
using Dratavo.Connect.Simulators.GenericThermal.Config;
using Dratavo.Connect.Simulators.GenericThermal.Services;
using System.Security.Cryptography.X509Certificates;
using Serilog;
using System.Reflection;
using Microsoft.AspNetCore.Server.Kestrel.Core;

namespace Dratavo.Connect.Simulators.GenericThermal;

/// <summary>
/// Represents the main program for the generic thermal simulator.
/// </summary>
public class Program
{
    /// <summary>
    /// The logger for this class.
    /// </summary>
    private static ILogger Log = new LoggerConfiguration().CreateLogger();

    /// <summary>
    /// The configuration for the logger.
    /// </summary>
    private static IConfigurationRoot? configuration;

    /// <summary>
    /// Gets or sets the settings.
    /// </summary>
    /// <value>
    /// The settings.
    /// </value>
    private static Config.AppSettings Settings { get; set; }

    // Represents the host for the simulator.
    private static IHost iHost = null !;

    /// <summary>
    /// The encryption certificate path.
    /// </summary>
    private static readonly string EncryptionCertPath = "Simulators.GenericThermal";

    /// <summary>
    /// The encryption certificate path.
    /// </summary>
    private static readonly string EncryptionCertificateFileName = "encryption-certificate.pfx";

    /// <summary>
    /// Defines the entry point of the application.
    /// </summary>
    /// <param name="args">The arguments.</param>
    /// <returns>Returns an asynchronous task.</returns>
    public static async Task Main(string[] args)
    {
        try
        {
            var genericPrinterConfigFile = LocalSettings.Paths.GetPathForAppConfigJson("Simulators.GenericThermal");

            // The file is optional and reloads on change, but Settings is bound only once below,
            // so later edits do not reach it.
            configuration = new ConfigurationBuilder()
                .AddJsonFile(genericPrinterConfigFile, true, true)
                .Build();
            Settings = configuration.GetSection("AppSettings").Get<Config.AppSettings>();
            SerilogHelper.ConfigureForComponentNoId(configuration);
            GlobalLogManager.InitializeWithSerilog();
            // Until this point the static logger is one built with no sinks, so an exception
            // thrown before here is logged through it.
            Log = Serilog.Log
                .ForContext(MethodBase.GetCurrentMethod()!.DeclaringType);

            Log.Information("------------ DRATAVO Generic Thermal simulator starting");
            Log.Information("Reading config file at {ConfigFile}", genericPrinterConfigFile);

            // Only a multiplier above 1 changes the thread pool; a missing, non-numeric or smaller
            // value keeps the defaults.
            if (int.TryParse(configuration.GetSection("AppSettings")["maxThreadPoolMultiplier"], out var maxThreadPoolMultiplier) && maxThreadPoolMultiplier > 1)
            {
                ThreadPoolHelper.ConfigureThreadPool(null, maxThreadPoolMultiplier);
            }

            Helpers.DeviceStateSampleProcessor.ProgramStarted = true;
            //start initialization
            Log.Information("Generic Printer simulator data initialization started");
            var directory = Path.Combine(LocalSettings.Paths.GetPathConnect(), "Simulators.GenericThermal");
            // CreateDirectory does nothing if the directory already exists.
            Directory.CreateDirectory(directory);

            await RunAsync(args).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Stopped program because of exception");
        }
        finally
        {
            // Logs are flushed before the host is disposed; iHost can still be null here if the
            // exception came before RunAsync built it.
            await Serilog.Log.CloseAndFlushAsync();
            iHost?.Dispose();
        }
    }

    /// <summary>
    /// Creates the host builder.
    /// </summary>
    /// <param name="args">The arguments.</param>
    /// <returns>Returns an <see cref="IHostBuilder"/> object.</returns>
    public static IHostBuilder CreateHostBuilder(string[] args)
    {
        var path = LocalSettings.Paths.GetCertificateFilePath(EncryptionCertPath, EncryptionCertificateFileName);
        // One utility instance is both registered as a singleton and used to decrypt the
        // certificate password in the Kestrel callback.
        var configEncryptionUtility = new ConfigEncryptionUtility(Settings.EncryptionKeySecured, path);
        return Host.CreateDefaultBuilder(args)
            .ConfigureAppConfiguration(builder => { builder.AddConfiguration(configuration!); })
            .ConfigureServices(
                (services) =>
                {
                    // Setup services here
                    services.AddSingleton<IConfigEncryptionUtility>(configEncryptionUtility!);
                }
            ).ConfigureWebHostDefaults(
                (webBuilder) =>
                {
                    // In multiprotocol mode the host listens on both Port and SatoPort; otherwise
                    // only on Port, and both use HTTPS.
                    if (Settings.MultiprotocolMode)
                    {
                        //Adding interception layer using port SatoPort for MFMA simulator
                        webBuilder.UseUrls($"https://*:{Settings.Port}/", $"https://*:{Settings.SatoPort}/");
                    }
                    else
                    {
                        webBuilder.UseUrls($"https://*:{Settings.Port}/");
                    }

                    webBuilder.UseStartup<Startup>()
                        .ConfigureKestrel((serverOptions) =>
                        {
                            // The certificate path is relative to the application's base
                            // directory, and its stored password is decrypted before loading.
                            var cert = new X509Certificate2(Path.Combine(AppContext.BaseDirectory, Settings!.Cert),
                                configEncryptionUtility!.DecryptConfigValue(Settings!.CertPasswordSecured));
                            serverOptions.ConfigureHttpsDefaults(opt =>
                            {
                                opt.ServerCertificate = cert;
                                // HTTPS connections on every endpoint are limited to TLS 1.2 and
                                // 1.3.
                                opt.SslProtocols = SslProtocols.Tls12 | SslProtocols.Tls13;
                            });
                            // Setting these limits to null removes the response buffer cap and the
                            // minimum data rates, so slow clients are not disconnected for low
                            // throughput.
                            serverOptions.Limits.MaxResponseBufferSize = null;
                            serverOptions.Limits.MinRequestBodyDataRate = null;
                            serverOptions.Limits.MinResponseDataRate = null;
                        })
                        ;
                })
            .UseWindowsService(options =>
            {
                options.ServiceName = "SOTICONNECTSIMGENTHERMAL";
            })
            .ConfigureLogging((hostingContext, logging) =>
            {
                // All default providers are removed, so host logging does not reach the default
                // providers; the application logs through the static Serilog loggers instead.
                logging.ClearProviders();
                logging.SetMinimumLevel(LogLevel.Trace);
            });
    }

    /// <summary>
    /// Executes the as an asynchronous operation.
    /// </summary>
    /// <param name="args">The arguments.</param>
    /// <returns>A Task.</returns>
    private static async Task RunAsync(string[] args)
    {
        // The service check runs before the host is built and decides at the end whether to wait
        // for shutdown or read console input.
        var isService = WindowsServiceHelpers.IsWindowsService();

        //Have to make sure iHost is populated correctly before any dependency is called
        iHost = CreateHostBuilder(args).Build();

        // Get the instante of IChannelService
        iHost.Services.GetService<IChannelService>().InitHttpClient(Settings.StrictWebhookValidation);
        // Get the instance of IBluetoothDeviceService
        iHost.Services.GetService<IBluetoothDeviceService>()
            .ConfigureConnectionStatusAlerts(Settings.BluetoothSimulatorConfig.ConnectionStatusAlertsPeriodMilliseconds,
                Settings.BluetoothSimulatorConfig.ConnectionStatusAlertsBucketSizeInPercentage);

        // The root certificate update is awaited, so it completes before any device initialization
        // task starts.
        await iHost.Services.GetService<IDeviceService>().UpdateConnectRootCertificate();
        //Starts the thermal processing set initial config data started
        _ = Task.Run(() => iHost.Services.GetService<IDeviceService>().InitializeDevices(Settings));
        if (Settings.MultiprotocolMode)
        {
            // In multiprotocol mode Bluetooth and Sato devices are initialized one after the other
            // in a single task; otherwise they run in two parallel tasks.
            _ = Task.Run(async () =>
            {
                iHost.Services.GetService<IBluetoothDeviceService>().InitializeDevices(Settings);
                iHost.Services.GetService<ISatoDeviceService>().InitializeDevices(Settings);
            });
        }
        else
        {
            _ = Task.Run(() => iHost.Services.GetService<IBluetoothDeviceService>().InitializeDevices(Settings));
            _ = Task.Run(() => iHost.Services.GetService<ISatoDeviceService>().InitializeDevices(Settings));
        }
        //Starts the thermal error processing
        iHost.Services.GetService<IDeviceService>().ConfigureErrorAlert(Settings.ErrorAlertPeriod);

        if (Settings.EpsonConfig.Enabled)
        {
            if (!string.IsNullOrEmpty(Settings.EpsonConfig.PICSerialNumber))
            {
                iHost.Services.GetService<IEpsonService>().InitPic(Settings.EpsonConfig.PICSerialNumber);
            }

            // The file listener runs in its own background task and is not stopped when the host
            // shuts down.
            var listnError = new Helpers.HttpFileListener();
            _ = Task.Run(() =>
            {
                listnError.Listen();
            });

            _ = Task.Run(() => iHost.Services.GetService<IEpsonService>()
                .StartRegistrationTaskAsync(Settings.EpsonConfig.RegistrationUrl, Settings.EpsonConfig.TenantId));
        }
        // The host starts after the services are configured, though the background initialization
        // tasks may still be running.
        await iHost.StartAsync();

        if (isService)
        {
            Log.Information("Device Simulator started as Service");
            // As a service, the process stays here until the service host signals shutdown.
            await iHost.WaitForShutdownAsync().ConfigureAwait(false);
        }
        else
        {
            Console.WriteLine("Startup Successful");
            string line;
            do
            {
                Console.WriteLine("Type 'quit' to quit.");
                line = Console.ReadLine()!;
            }
            while (!(line is null or "quit"));

            // Stopping here lets the host shut down gracefully before Main's finally block flushes
            // the logs and disposes it.
            await iHost.StopAsync();
        }
    }
}
