/*
 * Starts the simulator. It reads a JSON config file into the static Settings, configures Serilog,
 * builds a web host that serves HTTPS through Kestrel, initializes the device services, and then
 * runs until service shutdown or until "quit" is typed at the console. Settings must be loaded in
 * Main before CreateHostBuilder or RunAsync read it. iHost is set in RunAsync and disposed in
 * Main's finally block. Any startup or runtime exception is logged rather than rethrown, and the
 * log is always flushed before exit.
 */
namespace Dratavo.IoT.Simulators.GenericThermal
{
    using System;
    using System.IO;
    using System.Reflection;
    using System.Security.Authentication;
    using System.Security.Cryptography.X509Certificates;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Hosting;
    using Microsoft.Extensions.Configuration;
    using Microsoft.Extensions.DependencyInjection;
    using Microsoft.Extensions.Hosting;
    using Microsoft.Extensions.Hosting.WindowsServices;
    using Microsoft.Extensions.Logging;
    using Serilog;
    using Dratavo.IoT.Common;
    using Dratavo.IoT.Common.Encryption;
    using Dratavo.IoT.Common.Logging;
    using Dratavo.IoT.Simulators.GenericThermal.Config;
    using Dratavo.IoT.Simulators.GenericThermal.Helpers;
    using Dratavo.IoT.Simulators.GenericThermal.Services;
    using LogLevel = Microsoft.Extensions.Logging.LogLevel;

    public class Program
    {
        /// <summary>
        /// Has no sinks until Main replaces it after Serilog is configured, so anything logged
        /// before that point is dropped.
        /// </summary>
        private static Serilog.ILogger Log = new LoggerConfiguration().CreateLogger();
        /// <summary>
        /// Null until RunAsync builds the host, which is why the dispose in Main's finally block
        /// uses a null-conditional call.
        /// </summary>
        private static IHost iHost = null;

        private static readonly string EncryptionCertPath = $"Simulators.GenericThermal";
        private static readonly string EncryptionCertificateFileName = "encryption-certificate.pfx";

        public static async Task Main(string[] args)
        {
            try
            {
                try
                {
                    var configPath = LocalSettings.Paths.GetPathForAppConfigJson($"Simulators.GenericThermal");
                    // The file is optional, so a missing config file gives an empty configuration
                    // instead of throwing. The file is also reloaded when it changes.
                    var configuration = new ConfigurationBuilder().AddJsonFile(configPath, true, true)
                        .Build();

                    Settings = configuration.GetSection("AppSettings").Get<AppSettings>();
                    SerilogHelper.ConfigureForComponentNoId(configuration);
                    GlobalLogManager.InitializeWithSerilog();
                    Log = Serilog.Log.ForContext(MethodInfo.GetCurrentMethod().DeclaringType);
                    Log.Information("------------ DRATAVO Generic Thermal simulator starting");
                    Log.Information("Reading config file at {ConfigFile}", configPath);
                    
                    // Applied only when the value parses and is greater than 1. Missing,
                    // non-numeric, 0 or 1 leave the thread pool unchanged.
                    if (int.TryParse(configuration.GetSection("AppSettings")["maxThreadPoolMultiplier"], out var multiplier) && multiplier > 1)
                    {
                        ThreadPoolHelper.ConfigureThreadPool(maxMultiplier: multiplier);
                    }
                    DeviceStateSampleProcessor.ProgramStarted = true;
                    Log.Information("Generic Printer simulator data initialization started");
                    // Does nothing if the directory already exists.
                    Directory.CreateDirectory(Path.Combine(LocalSettings.Paths.GetPathConnect(), "Simulators.GenericThermal"));
                    await RunAsync(args).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    // The exception is not rethrown, so the process ends normally after the
                    // finally block runs.
                    Log.Error(ex, "Stopped program because of exception");
                }
            }
            finally
            {
                // Flushes pending log events before the host is disposed.
                await Serilog.Log.CloseAndFlushAsync();
                iHost?.Dispose();
            }
        }

        /// <summary>
        /// Reads the static Settings, so it needs Main to have loaded them first. The data
        /// protector is created once and captured by the Kestrel callback, which uses it to decrypt
        /// the certificate password.
        /// </summary>
        public static IHostBuilder CreateHostBuilder(string[] args)
        {
            var certPath = LocalSettings.Paths.GetCertificateFilePath(EncryptionCertPath, EncryptionCertificateFileName);
            var aesDataProtector = new NgAESDataProtector("decrypt configs", Settings.EncryptionKeySecured, certPath, Log.Wrap());

            return Host.CreateDefaultBuilder(args)
            .ConfigureWebHostDefaults(
                    webBuilder =>
                    {
                        if (Settings.MultiprotocolMode)
                        {
                            // Listens on two HTTPS ports. Startup.Configure routes each request by
                            // the local port it arrived on.
                            webBuilder.UseUrls($"https://*:{Settings.Port}/", $"https://*:{Settings.SatoPort}/");
                        }
                        else
                        {
                            webBuilder.UseUrls($"https://*:{Settings.Port}/");
                        }

                        webBuilder.ConfigureKestrel(
                        serverOptions =>
                        {
                            // The certificate file path is relative to the application base
                            // directory. Its password is stored encrypted in settings and is
                            // decrypted here.
                            var cert = new X509Certificate2(Path.Combine(AppContext.BaseDirectory, Settings.Cert), aesDataProtector.Decrypt(Settings.CertPasswordSecured));
                            serverOptions.ConfigureHttpsDefaults(
                                opt =>
                                    {
                                        opt.ServerCertificate = cert;
                                        // Allows only TLS 1.2 and TLS 1.3 on the HTTPS endpoints.
                                        opt.SslProtocols = SslProtocols.Tls12 | SslProtocols.Tls13;
                                    });
                            serverOptions.Limits.MaxResponseBufferSize = null;
                            // With the minimum data rates cleared, Kestrel does not drop slow
                            // clients for sending or reading too slowly.
                            serverOptions.Limits.MinRequestBodyDataRate = null;
                            serverOptions.Limits.MinResponseDataRate = null;
                        })
                        .UseStartup<Startup>();
                    }).UseWindowsService(options =>
                    {
                        options.ServiceName = "SOTICONNECTSIMGENTHERMAL";
                    })
                    .ConfigureLogging((hostingContext, logging) =>
                    {
                        // Removes the default logging providers, so framework messages are not
                        // written through them. The minimum level is then set to Trace.
                        logging.ClearProviders();
                        logging.SetMinimumLevel(LogLevel.Trace);
                    });
        }

        /// <summary>
        /// The host is built before any services are resolved, because they come from its
        /// container. The root certificate update is awaited before any device initialization
        /// begins. The initialization tasks that follow are started but not awaited, so the host
        /// may start serving while devices are still initializing.
        /// </summary>
        private static async Task RunAsync(string[] args)
        {
            var isService = WindowsServiceHelpers.IsWindowsService();
            iHost = CreateHostBuilder(args).Build();

            var channelService = iHost.Services.GetService<IChannelService>();
            channelService.InitHttpClient(Settings.StrictWebhookValidation);
            var btDeviceService = iHost.Services.GetService<IBluetoothDeviceService>();
            btDeviceService.ConfigureConnectionStatusAlerts(Settings.BluetoothSimulatorConfig.ConnectionStatusAlertsPeriodMilliseconds, Settings.BluetoothSimulatorConfig.ConnectionStatusAlertsBucketSizeInPercentage);
            var deviceService = iHost.Services.GetService<IDeviceService>();
            await deviceService.UpdateConnectRootCertificate();
            
            // Runs in the background without being awaited. An exception thrown here does not
            // reach Main's catch block.
            Task.Run(() =>
            {
                var deviceService = iHost.Services
                .GetService<IDeviceService>();
                deviceService.InitializeDevices(Settings);
            });

            // In multiprotocol mode, Bluetooth and Sato initialization run one after the other in
            // a single task. Otherwise they run as two separate concurrent tasks.
            if (Settings.MultiprotocolMode)
            {
                Task.Run(async () =>
                {
                    var btDeviceService = iHost.Services
                    .GetService<IBluetoothDeviceService>();
                    btDeviceService.InitializeDevices(Settings);

                    var satoDeviceService = iHost.Services
                    .GetService<ISatoDeviceService>();
                    satoDeviceService.InitializeDevices(Settings);
                });
            }
            else
            {
                Task.Run(() =>
                {
                    var btDeviceService = iHost.Services
                    .GetService<IBluetoothDeviceService>();
                    btDeviceService.InitializeDevices(Settings);
                });

                Task.Run(() =>
                {
                    var satoDeviceService = iHost.Services
                    .GetService<ISatoDeviceService>();
                    satoDeviceService.InitializeDevices(Settings);
                });
            }
            // Runs right after the initialization tasks are launched, not after they finish.
            deviceService.ConfigureErrorAlert(Settings.ErrorAlertPeriod);

            if (Settings.EpsonConfig.Enabled)
            {
                // The PIC is initialized only when a serial number is configured. The file
                // listener and registration task start either way once Epson is enabled.
                if (!string.IsNullOrEmpty(Settings.EpsonConfig.PICSerialNumber))
                {
                    var epsonService = iHost.Services.GetService<IEpsonService>();
                    epsonService.InitPic(Settings.EpsonConfig.PICSerialNumber);
                }

                HttpFileListener listener = new HttpFileListener();

                Task.Run(() =>
                {
                    listener.Listen();
                });

                Task.Run(() =>
                {
                    var epsonService = iHost.Services.GetService<IEpsonService>();
                    // Task.Run unwraps the returned Task, but the result is not awaited here.
                    return epsonService.StartRegistrationTaskAsync(Settings.EpsonConfig.RegistrationUrl, Settings.EpsonConfig.TenantId);
                });
            }

            // Returns once the server has started, and then the method waits for a stop signal
            // below.
            await iHost.StartAsync();

            if (isService)
            {
                Log.Information("Device Simulator started as Service");
                await iHost.WaitForShutdownAsync().ConfigureAwait(false);
            }
            else
            {
                Console.WriteLine("Startup Successful");
                var input = string.Empty;
                do
                {
                    Console.WriteLine("Type 'quit' to quit.");
                    input = Console.ReadLine();
                } while (input != null && input != "quit");

                await iHost.StopAsync();
            }
        }

        /// <summary>
        /// Written in Main and read by CreateHostBuilder and RunAsync. Startup binds its own copy.
        /// </summary>
        private static AppSettings Settings { get; set; }
    }
}
