/*
 * Starts the MQTT device simulator host. Main reads the optional AppSettings JSON into the static
 * Settings, configures Serilog and, when asked, the thread pool, then RunAsync builds the host
 * from CreateHostBuilder. The host serves HTTPS through Kestrel with a certificate whose password
 * is decrypted using a separate encryption certificate, and it can run as a Windows service.
 * Settings must be loaded before CreateHostBuilder runs, because the port, certificate and secured
 * secrets all come from it. Any exception is logged, and the host, kept in a static field, is
 * disposed on the way out.
 */
using Microsoft.AspNetCore;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Hosting.WindowsServices;
using Microsoft.Extensions.Logging;
using Serilog;
using Dratavo.IoT.Common;
using Dratavo.IoT.Common.Encryption;
using Dratavo.IoT.Common.HostAccess;
using Dratavo.IoT.Common.LocalSettings;
using Dratavo.IoT.Common.Logging;
using Dratavo.IoT.Simulators.Common;
using Dratavo.IoT.Simulators.Common.MQTT;
using Dratavo.IoT.Simulators.Mqtt.Config;
using Dratavo.IoT.Simulators.Mqtt.Printers;
using Dratavo.IoT.Simulators.Mqtt.Services;
using Dratavo.IoT.Simulators.MqttRpc.Zebra;
using Dratavo.IoT.Simulators.Zebra.RFID;
using System;
using System.IO;
using System.Reflection;
using System.Security;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;

namespace Dratavo.IoT.Simulators.Mqtt
{
    public class Program
    {
        /// <summary>
        /// Built with no sinks, so anything logged before Main reassigns it goes nowhere.
        /// </summary>
        private static Serilog.ILogger Log = new LoggerConfiguration().CreateLogger();

        /// <summary>
        /// Static so the finally block in Main can dispose whatever host RunAsync built, even when
        /// start-up throws.
        /// </summary>
        private static IHost iHost = null;

        private static readonly string EncryptionCertPath = "Simulators.Mqtt";
        private static readonly string EncryptionCertificateFileName = "encryption-certificate.pfx";
        public static AppSettings Settings { get; private set; }

        public static async Task Main(string[] args)
        {
            try
            {
                // Find the config file and start setting up application configs and logging
                string cfgFilePath = Paths.GetPathForAppConfigJson("Simulators.Mqtt");
                // The two true arguments make the JSON file optional and reload it when it changes
                // on disk.
                var builder = new ConfigurationBuilder().AddJsonFile(cfgFilePath, true, true);
                var config = builder.Build();
                Settings = config.GetSection("AppSettings").Get<AppSettings>();

                // Configure and turn on logging
                SerilogHelper.ConfigureForComponentNoId(config);
                // Pass initialized Log so Connect libraries use the same in
                GlobalLogManager.InitializeWithSerilog();
                // Now that SerilogHelper has configured the global logger, this takes it with
                // Program as the source context.
                Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType!);
                
                Log.Information("------------ DRATAVO MQTT printer simulator starting");
                Log.Information($"Reading config file at {cfgFilePath}");

                int parallelMultiplier;
                // Read from the raw configuration key rather than from Settings; a missing or
                // non-numeric value, or one of 1 or less, leaves the thread pool at its defaults.
                if (int.TryParse(config.GetSection("AppSettings")["maxThreadPoolMultiplier"], out parallelMultiplier) && parallelMultiplier > 1)
                {
                    ThreadPoolHelper.ConfigureThreadPool(maxMultiplier: parallelMultiplier);
                }

                await RunAsync(args).ConfigureAwait(false);
            }
            catch(Exception ex)
            {
                Log.Error(ex, $"Stopped program because of exception");
            }
            finally
            {
                iHost?.Dispose();
            }
        }


        /// <summary>
        /// Configure the web host to use Kestrel
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public static IHostBuilder CreateHostBuilder(string[] args)
        {
            // Joins the Simulators.Mqtt directory name and the certificate file name into the
            // certificate location that the data protector uses to decrypt secured settings.
            string encryptionCertificateFilePath = Paths.GetCertificateFilePath(EncryptionCertPath, EncryptionCertificateFileName);

            var aesDataProtector = new NgAESDataProtector(
                                            "decrypt configs",
                                           Settings.HttpEncryptionKeySecured,
                                            encryptionCertificateFilePath,
                                            Log.Wrap());
            return Host.CreateDefaultBuilder(args)
                .ConfigureWebHostDefaults(webBuilder =>
                {
                    
                    webBuilder.UseUrls("https://*:" + Settings.HttpPort.ToString() + "/"); // Binds to all interfaces on both IPv4 and IPv6
                    webBuilder.ConfigureKestrel(serverOptions =>
                    {
                        // Runs when Kestrel options are configured, not when the builder is
                        // created. The certificate file is resolved from the application
                        // directory, and its password is decrypted from the secured setting.
                        var cert = new X509Certificate2(Path.Combine(AppContext.BaseDirectory, Settings.HttpCert), aesDataProtector.Decrypt(Settings.HttpCertPasswordSecured));
                        serverOptions.ConfigureHttpsDefaults(opt =>
                        {
                            opt.ServerCertificate = cert;
                            opt.SslProtocols = SslProtocols.Tls12 | SslProtocols.Tls13;
                        });

                        // Setting these to null removes the buffered response size limit and the
                        // minimum data rates, so Kestrel does not cut off slow or large transfers.
                        serverOptions.Limits.MaxResponseBufferSize = null;
                        
                        // Disable data rates applied to the connection
                        serverOptions.Limits.MinRequestBodyDataRate = null;
                        serverOptions.Limits.MinResponseDataRate = null;
                    }).UseStartup<Startup>();
                })
                .UseWindowsService(options => {
                    options.ServiceName = "SOTICONNECTSIMGENTHERMAL";
                })
                .ConfigureLogging((hostingContext, logging) =>
                {
                    // Removes the default Microsoft logging providers, leaving output to the
                    // Serilog setup done in Main.
                    logging.ClearProviders();
                    logging.SetMinimumLevel(LogLevel.Trace);
                });
        }

        private static async Task RunAsync(string[] args)
        {
            var isService = WindowsServiceHelpers.IsWindowsService();

            
            iHost = CreateHostBuilder(args).Build();
            var deviceService = (IDeviceService)iHost.Services.GetService(typeof(IDeviceService));

            
            // Started on the thread pool and not awaited, so device initialization runs alongside
            // host start-up.
            Task.Run<bool>(() => deviceService.InitializeSimulatorsAsync(Settings)); 
            await iHost.StartAsync();
            if (isService)
            {
                
                Log.Information("MQTT Simulator started as Service");
                await iHost.WaitForShutdownAsync().ConfigureAwait(false);
            }else
            {
                Console.WriteLine("Startup Successful");
                var input = string.Empty;
                do
                {
                    Console.WriteLine("Type 'quit' to quit.");
                    // ReadLine returns null when input ends, which also ends the loop and stops
                    // the host.
                    input = Console.ReadLine();

                } while (input != null && input != "quit");
                await iHost.StopAsync();
            }
           
        }

    }
}
