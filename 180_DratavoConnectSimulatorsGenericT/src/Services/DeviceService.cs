using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Certificate;
using Dratavo.Connect.Common.Extensions;
using Dratavo.Connect.Simulators.Common;
using SimulatorAlertsHandler = Dratavo.Connect.Simulators.Common.SimulatorAlertsHandler;
using Protocol = Dratavo.Connect.Simulators.GenericThermal.Helpers.Protocol;
using ErrorAlert = Dratavo.Connect.Simulators.GenericThermal.Models.Alerts.ErrorAlert;
using LocalSettings = Dratavo.Connect.Common.LocalSettings;
using Dratavo.Connect.Simulators.GenericThermal.Config;
using Dratavo.Connect.Simulators.GenericThermal.Helpers;
using Dratavo.Connect.Simulators.GenericThermal.Models.Bodies;
using Dratavo.Connect.Simulators.GenericThermal.Models.Alerts;
using Dratavo.Connect.Simulators.Common.GenericSim;
using Dratavo.Connect.Simulators.Common.Sato.DTO;
using Response = Dratavo.Connect.Simulators.Common.GenericSim.Response;
using Error = Dratavo.Connect.Simulators.Common.GenericSim.Error;

namespace Dratavo.Connect.Simulators.GenericThermal.Services
{
    /// <summary>
    /// Service that manages Device states.
    /// </summary>
    public class DeviceService : IDeviceService
    {
        private static readonly Serilog.ILogger Logger = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Static, so every DeviceService instance shares one device set. The per-type counters and
        /// wifiCounter are static for the same reason.
        /// </summary>
        private static ConcurrentDictionary<string, Dratavo.Connect.Simulators.Common.GenericSim.Device> devices = new();
        /// <summary>
        /// Per instance, unlike devices, so the taken-device reservations are not shared between
        /// service instances.
        /// </summary>
        private ConcurrentDictionary<string, string> takenDevices = new();

        private IChannelService channelService { get; }
        private IFileService fileService { get; }

        private static int wifiCounter = 0;
        private static string rootCertName = "rootcert.pem";
        private static CertificateHandler certificateHandler =
            new CertificateHandler("ConnectRootCertificate");
        private static Dratavo.Connect.Simulators.Common.NetworkManager networkManager;
        private static System.Timers.Timer errorTimer = new();
        private static bool sendClearErrorToggle;
        private static SimulatorAlertsHandler simulatorAlertsHandler = SimulatorAlertsHandler.Instance;
        private static bool RealisticAlertMode = false;

        private static bool disconnectDevicesRandomly = false;
        private static int asyncResponseDelayMilliseconds;

        SimulatorSettingsHelper simulatorSettingsHelper = SimulatorSettingsHelper.GetInstance();

        public static int deviceType1Count = 0;
        public static int deviceType2Count = 0;
        public static int deviceType3Count = 0;
        public static int deviceType5Count = 0;

        /// <summary>
        /// The setter ignores assigned values, so the root certificate file name is fixed.
        /// </summary>
        public static string RootCertName { get => rootCertName; set { } }

        public DeviceService(IChannelService channelService, IFileService fileService)
        {
            this.channelService = channelService;
            this.fileService = fileService;
        }

        /// <summary>
        /// Initialize all the simulators that should be active on first start.
        /// </summary>
        /// <param name="settingsConfig"></param>
        public void InitializeDevices(AppSettings settingsConfig)
        {
            if (settingsConfig is null)
            {
                Logger.Warning("Failed to initialize devices; settings config is null");
                return;
            }

            fileService.InitDownloadFileOptions(settingsConfig);
            disconnectDevicesRandomly = settingsConfig.DisconnectDevicesRandomly;
            // Stored in milliseconds, because Task.Delay in PushDeviceStateAsync
            // takes milliseconds. A setting of 3 becomes 3000. Negative settings are clamped to 0,
            // so there is no delay.
            asyncResponseDelayMilliseconds = settingsConfig.AsyncResponseDelaySeconds < 0 ? 0 : settingsConfig.AsyncResponseDelaySeconds * 1000;

            Stopwatch watch = new Stopwatch();

            networkManager = new Dratavo.Connect.Simulators.Common.NetworkManager(
                settingsConfig.IpAddressRangeStart,
                settingsConfig.FqdnPrefix,
                settingsConfig.FqdnSuffix,
                settingsConfig.FqdnRangeMin,
                settingsConfig.FqdnRangeMax
            );

            // These values must be set before InitAlerts so the alert handler starts with the
            // configured settings.
            simulatorAlertsHandler.percentageOfDevice = settingsConfig.RealisticAlertConfig.RandomDevicePercentage;

            simulatorAlertsHandler.InitAlerts(settingsConfig.ErrorAlertPeriod);

            watch.Start();

            if (settingsConfig.UsePersistentDeviceInfoOnStart)
            {
                Logger.Information("Loading Devices From File");
                LoadDevicesFromFile();
                //Obtaining device with the largest Ip and configuring networkManager to continue
                if (devices.Count > 0)
                {
                    // Loading must happen before the to-add counts are computed and before new IPs
                    // are handed out. The network manager then continues from the highest loaded
                    // address instead of reusing addresses held by persisted devices.
                    var largestIpAddress = FindLargestIpAddressInDeviceDictionary();
                    networkManager.ChangeStartingIpAddress(devices[largestIpAddress].networking.wlan.ipAddress);
                }
            }

            // NOTE: The logic below is accounting for the fact that we load devices from file, if we don't the load the device count will be (count before adding) - (existing) 
            var deviceType1ToAdd = settingsConfig.RESTSimulatorType1Count - deviceType1Count;
            // The per-type counters already include devices loaded from file, so only the
            // shortfall is created. With a setting of 10 and 4 loaded, 6 are added. If more are
            // loaded than configured, nothing is added and nothing is removed.
            if (deviceType1ToAdd > 0)
            {
                InitDeviceState(
                    "DRATAVO@@RESTPrinterSimulator@@1",
                    deviceType1ToAdd,
                    settingsConfig.WiFiDeviceNumber,
                    settingsConfig.ServerAddress,
                    settingsConfig.FileCountType1,
                    settingsConfig.LocationCountType1
                );
            }

            var deviceType2ToAdd = settingsConfig.RESTSimulatorType2Count - deviceType2Count;
            if (deviceType2ToAdd > 0)
            {
                InitDeviceState(
                    "DRATAVO@@RESTPrinterSimulator@@2",
                    deviceType2ToAdd,
                    settingsConfig.WiFiDeviceNumber,
                    settingsConfig.ServerAddress,
                    settingsConfig.FileCountType2,
                    settingsConfig.LocationCountType2
                );
            }

            var deviceType3ToAdd = settingsConfig.RESTSimulatorType3Count - deviceType3Count;
            if (deviceType3ToAdd > 0)
            {
                InitDeviceState(
                    "DRATAVO@@RESTPrinterSimulator@@3",
                    deviceType3ToAdd,
                    settingsConfig.WiFiDeviceNumber,
                    settingsConfig.ServerAddress,
                    settingsConfig.FileCountType3,
                    settingsConfig.LocationCountType3
                );
            }
 
            var deviceType5ToAdd = settingsConfig.RESTSimulatorType5Count - deviceType5Count;
            if (deviceType5ToAdd > 0)
            {
                InitDeviceState(
                    "DRATAVO@@RESTPrinterSimulator@@5",
                    deviceType5ToAdd,
                    settingsConfig.WiFiDeviceNumber,
                    settingsConfig.ServerAddress,
                    settingsConfig.FileCountType3,
                    settingsConfig.LocationCountType3
                );
            }
            //Saving to disc in case persist device is on and persist device on start is off
            if (settingsConfig.PersistDeviceInfo)
            {
                // The device set is saved only when new devices were created. Loaded-only devices
                // are already on disk.
                if (deviceType1ToAdd > 0 || deviceType2ToAdd > 0 || deviceType3ToAdd > 0 || deviceType5ToAdd > 0)
                {
                    Logger.Information("saving new devices to disk");
                    SaveDevicesToFile();
                }
            }

            watch.Stop();
            Logger.Information("Finished Initialize in {WatchElapsedMilliseconds} Milliseconds", watch.ElapsedMilliseconds);
        }

        private static void InitDeviceState(string deviceType, int num, int wifiNum, string address, int fileNum, int locationNum)
        {
            Logger.Information("Adding {Num} devices of type {DeviceType}", num, deviceType);
            for (int i = 0; i < num; i++)
            {
                string ip = networkManager.GetIpAddress();
                string fqdn = networkManager.GetFQDN();
                var device = AddDevice(wifiNum, address, deviceType, ip, fqdn);
                Logger.Debug("Device {DeviceDeviceId} has ip: {Ip} and fqdn: {Fqdn}", device.deviceId, ip, fqdn);
                device?.InitFolder(fileNum);
                device?.InitLocations(locationNum);
            }
        }

        public static void SaveDevicesToFile()
        {
            Simulator.SaveSimulatorsToFile(devices.Values);
        }

        public static void LoadDevicesFromFile()
        {
            //Fill devices list with saved files from disk
            var loadedDevices = Simulator.LoadSimulatorsFromDir<Dratavo.Connect.Simulators.Common.GenericSim.Device>("GenericThermalSimulator");
            foreach (var device in loadedDevices)
            {
                AddDevice(device);
            }
        }

        /// <summary>
        /// Get list devices
        /// </summary>
        /// <remarks>
        /// Get list devices
        /// </remarks>
        /// <param name="cancellationToken"></param>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        public async Task<IEnumerable<GeneralInfo>> DiscoverDevicesAsync(CancellationToken cancellationToken = default)
        {
            Logger.Debug("Discover devices request");
            return await Task.FromResult(GetDevicesGeneralInformation());
        }

        /// <summary>
        /// Do a factory reset
        /// </summary>
        /// <remarks>
        /// Do a factory reset
        /// </remarks>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        public async Task<bool> FactoryResetAsync(FactoryResetBody body, string deviceId, CancellationToken cancellationToken = default)
        {
            Logger.Debug("Factory reset request");
            var device = GetDeviceById(deviceId);
            // Factory reset succeeds only when the device exists and a configuration is supplied.
            if (device is not null && body.configuration is not null)
            {
                Logger.Information("Succesfull factory reset for {DeviceId}", deviceId);
                return await Task.FromResult(true);
            }
            Logger.Warning("Device with id {DeviceId} found: {B}. configuration file present: {B1}", deviceId, device is not null, body.configuration is not null);
            return await Task.FromResult(false);
        }

        /// <summary>
        /// Get Device state by deviceId
        /// </summary>
        /// <remarks>
        /// Get Device state
        /// </remarks>
        /// <param name="cancellationToken"></param>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        public async Task<Dratavo.Connect.Simulators.Common.GenericSim.Device> GetDeviceStateAsync(string deviceId, CancellationToken cancellationToken = default)
        {
            return await Task.FromResult(GetDeviceById(deviceId));
        }

        /// <summary>
        /// Get all device states
        /// </summary>
        /// <remarks>
        /// Get all device states
        /// </remarks>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        public async Task<List<Dratavo.Connect.Simulators.Common.GenericSim.Device>> GetAllDeviceStatesAsync()
        {
            return devices.Values.ToList();
        }

        /// <summary>
        /// Change the settings of a given device.
        /// </summary>
        /// <remarks>
        /// Change the settings of a given device.
        /// </remarks>
        /// <param name="body">Timeout is set in seconds</param>
        /// <param name="cancellationToken"></param>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        public async Task<Settings> ChangeSettingsAsync(SettingsRequestBody body, string deviceId, CancellationToken cancellationToken = default)
        {
            Logger.Debug("Change settings request. id = {DeviceId}", deviceId);
            var device = GetDeviceById(deviceId);
            if (device is not null)
            {
                return await Task.FromResult(device.UpdateSettings(body));
            }
            Logger.Warning("Device with id {DeviceId} not found.", deviceId);
            return await Task.FromResult(null as Settings);
        }

        /// <summary>
        /// Install a firmware upgrade
        /// </summary>
        /// <remarks>
        /// Initiate a firmware download and installation.
        /// * In partial network download mode (field _partialDownload_ set to true)
        ///   * Download is initiated.
        ///   * Network has less need to be stable
        ///   * Simulator will consider download was stopped) after timeout given by _remainingWatchdogTime_ field
        ///   * After remainingWatchdogTime:
        ///     * Simulator will respond back with DRATAVO Connect with error json defined
        ///     * Test should modify firmware endpoint to continue with download sending next request
        ///   * Repeat until simulator will complete firmware download
        /// * In full network download mode (field _partialDownload_ set to false)
        ///   * Simulators requests firmware
        ///   * Firmware endpoint should return firmware file and Simulator execute firmware.
        ///   * Network issues should be handled by its own in the test.
        /// </remarks>
        /// <param name="body">Provides file url to download and remaining time for partial network download</param>
        /// <param name="cancellationToken"></param>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        public async Task<bool> InstallFirmwareUpdateAsync(DownloadFileBody body, string deviceId, string deviceType, bool partialDownload = false)
        {
            // The call returns true at once. The firmware version changes only if the background
            // install succeeds, and an unknown device id is dropped silently.
            _ = Task.Run(async () =>
            {
                Logger.Debug("Install Firmware request");
                var device = GetDeviceById(deviceId);
                if (device is null)
                {
                    return;
                }

                var installed = await fileService.InstallFirmwareAsync(
                    body, Protocol.generic, deviceId, deviceType, partialDownload);
                if (installed)
                {
                    device.UpdateFirmwareVersion();
                }
            });

            return true;
        }

        /// <summary>
        /// Command a test page to be printed
        /// </summary>
        /// <remarks>
        /// Command a test page to be printed
        /// </remarks>
        /// <param name="cancellationToken"></param>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        public async Task<bool> PrintTestPageAsync(string deviceId, CancellationToken cancellationToken = default)
        {
            Logger.Debug("Print test page request");
            var device = GetDeviceById(deviceId);
            if (device is not null)
            {
                Logger.Information("Print Test Page success for device {DeviceId}", deviceId);
                return await Task.FromResult(true);
            }

            Logger.Warning("Device with id {DeviceId} not found.", deviceId);
            return await Task.FromResult(false);
        }

        /// <summary>
        /// Reboot a given device.
        /// </summary>
        /// <remarks>
        /// Reboot a given device.
        /// </remarks>
        /// <param name="cancellationToken"></param>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        public async Task<bool> RebootDeviceAsync(string deviceId, CancellationToken cancellationToken = default)
        {
            Logger.Debug("Reboot device request");
            var device = GetDeviceById(deviceId);
            if (device is not null)
            {
                var gI = device.generalInfo;
                ErrorAlert lowBatteryAlert = new ErrorAlert
                {
                    deviceId = gI.deviceId,
                    deviceType = gI.deviceType,
                    description = "Low Battery due to Reboot",
                    eventId = ErrorAlertID.BATTERY_LOW
                };
                //Sending a fake alert in order to not keep at 1/10 forever
                channelService.SendAlert(lowBatteryAlert, Protocol.generic, cancellationToken);

                Logger.Information("Reboot success for device {DeviceId}", deviceId);
                return await Task.FromResult(true);
            }

            Logger.Warning("Reboot fail for device {DeviceId}", deviceId);
            return await Task.FromResult(false);
        }

        /// <summary>
        /// Search for new devices
        /// </summary>
        /// <remarks>
        /// Search for new devices
        /// </remarks>
        /// <param name="cancellationToken"></param>
        /// <param name="maxNumberNewDevices"></param>
        /// <param name="serverAddress"></param>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        public async Task<bool> SearchDevicesAsync(int maxNumberNewDevices, string serverAddress, CancellationToken cancellationToken = default)
        {
            Logger.Debug("Search devices request");
            // The upper bound keeps maxNumberNewDevices + 1 from overflowing on the next line.
            if (maxNumberNewDevices > 0 && maxNumberNewDevices < int.MaxValue)
            {
                Random r = new();
                // Random.Next excludes its upper bound, so the result is between 0 and
                // maxNumberNewDevices inclusive. Zero new devices is a possible outcome.
                int result = r.Next(0, maxNumberNewDevices + 1);
                Logger.Information("Starting search for {RandomResult} new devices", result);

                // One-shot timer. Devices appear about 5 seconds after the call returns true, so
                // callers must wait for the DEVICE_DISCOVERED alert.
                var timer = new System.Timers.Timer { AutoReset = false, Interval = 5000 };
                timer.Elapsed += async (sender, args) =>
                {
                    Logger.Information("Search device timer even triggered at {ArgsSignalTime}", args.SignalTime);
                    // The random count is split between type 1 and type 2, with the odd one going
                    // to type 2. A result of 5 gives 2 of type 1 and 3 of type 2.
                    var deviceCount = result / 2;
                    var deviceCount2 = result - deviceCount;

                    for (var i = 0; i < deviceCount; i++)
                    {
                        var ipResult = networkManager.GetIpAddress();
                        var fqdnResult = networkManager.GetFQDN();
                        // Devices added by search get no folders or locations and are not saved to
                        // disk.
                        AddDevice(0, serverAddress, "DRATAVO@@RESTPrinterSimulator@@1", ipResult, fqdnResult);
                    }

                    for (var i = 0; i < deviceCount2; i++)
                    {
                        var ipResult = networkManager.GetIpAddress();
                        var fqdnResult = networkManager.GetFQDN();
                        AddDevice(0, serverAddress, "DRATAVO@@RESTPrinterSimulator@@2", ipResult, fqdnResult);
                    }

                    var devicesDiscoveredAlert = new NotificationAlert
                    {
                        eventId = NotificationAlertID.DEVICE_DISCOVERED,
                        description = "Finished adding new device"
                    };

                    channelService.SendAlert(devicesDiscoveredAlert, Protocol.generic);
                    Logger.Information("Finished adding new devices.");
                };
                timer.Start();
                Logger.Information("Search for new devices started, waiting for results.");
                return await Task.FromResult(true);
            }
            else
            {
                Logger.Warning("Search of new devices failed to start due to improper configuration, " +
                               "maxNumberNewDevices={MaxNumberNewDevices}",
                    maxNumberNewDevices);
                return await Task.FromResult(false);
            }
        }

        /// <summary>
        /// Shutdown a given device.
        /// </summary>
        /// <remarks>
        /// Shutdown a given device.
        /// </remarks>
        /// <param name="cancellationToken"></param>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        public async Task<bool> ShutdownDeviceAsync(string deviceId, CancellationToken cancellationToken = default)
        {
            Logger.Debug("Shutdown request");
            var device = GetDeviceById(deviceId);
            if (device is not null)
            {
                Logger.Information("Succesfull shutdown for {DeviceId}", deviceId);
                return await Task.FromResult(true);
            }

            Logger.Warning("Device with id {DeviceId} not found.", deviceId);
            return await Task.FromResult(false);
        }

        /// <summary>
        /// Update firmware download (or webhook) certificate
        /// </summary>
        /// <remarks>
        /// Update download/webhook certificate to simulator. Only the simulator main certificate store folder
        /// executable directory):
        /// * rootcert.pem - for downloads
        /// * webhookcert.pem - for webhook
        /// </remarks>
        /// <param name="cancellationToken"></param>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        public async Task<bool> UpdateCertificatesAsync(UpdateCertificatesBody body, string deviceId, string deviceType, CertificateFormat format)
        {
            var device = GetDeviceById(deviceId);
            if (device is null)
            {
                Logger.Warning("Certificate Update fail - Device with id {DeviceId} not found.", deviceId);
                return false;
            }

            // This also returns true as soon as the background download is queued, not when the
            // certificates are stored.
            _ = Task.Run(async () =>
            {
                fileService.DownloadCertificatesAsync(body, Protocol.generic, deviceId, deviceType, format);
            });

            return true;
        }

        /// <summary>
        /// Validates a base64 certificate and cert's password
        /// </summary>
        /// <remarks>
        /// Validates a base64 certificate and cert's password
        /// </remarks>
        /// <param name="body">The encoded certificate and it's password</param>
        /// <param name="cancellationToken"></param>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        public async Task<bool> ValidateCertificateBase64(UpdateCertificatesInBase64Body body, string deviceId)
        {
            var device = GetDeviceById(deviceId);
            if (device is null)
            {
                Logger.Warning("Certificate Update fail - Device with id {DeviceId} not found.", deviceId);
                return false;
            }

            try
            {
                // A wrong password, bad base64 or an unreadable certificate all throw and end up
                // as false. Nothing is stored.
                var encodedCert = new X509Certificate2(Convert.FromBase64String(body.encodedCert), body.password);
                Logger.Debug("Certificate loaded successfully.");
                return true;
            }
            catch (Exception exc)
            {
                Logger.Error("Invalid certificate or wrong password: " + exc.Message);
            }
            return false;
        }

        /// <summary>
        /// Updates the simulator's root certificate.
        /// </summary>
        /// <remarks>
        /// Updates the simulator's root certificate. Look for certificate under:
        /// &lt;App data&gt;\Dratavo Connect
        /// App data = C:\Users\&lt;user&gt;\AppData\Local
        /// <pre>
        /// ├── Dratavo Connect
        /// │      ├──Simulators.GenericThermal
        /// │         ├──rootcert.pem
        /// </pre>
        /// Simulator will update its root certificate.
        /// </remarks>
        public async Task UpdateConnectRootCertificate()
        {
            var folderPath = Path.Combine(LocalSettings.Paths.GetPathConnect(),
                "Simulators.GenericThermal",
                rootCertName);
            // A missing file only logs a warning and sends no alert, unlike a load failure.
            if (!System.IO.File.Exists(folderPath))
            {
                Logger.Warning("Root Certificate file {RootPath} doesn't exist", folderPath);
                return;
            }

            try
            {
                var certificate = new X509Certificate2(folderPath);
                certificateHandler.AddCACertificate(certificate);
                NotificationAlert certInstallationSuccess = new NotificationAlert
                {
                    eventId = NotificationAlertID.CERTIFICATE_INSTALLATION_SUCCESS,
                    description = "Adding the new root certificate to the certificate handler is successful: " + folderPath
                };

                channelService.SendAlert(certInstallationSuccess, Protocol.generic);
                Logger.Information("Adding the new root certificate to the certificate handler is successful: {RootPath}", folderPath);
            }
            catch (Exception exc)
            {
                NotificationAlert certInstallationFailure = new NotificationAlert
                {
                    eventId = NotificationAlertID.CERTIFICATE_INSTALLATION_FAILURE,
                    description = $"Adding Root Certificate error {exc} for certificate: {folderPath}"
                };

                channelService.SendAlert(certInstallationFailure, Protocol.generic);
                Logger.Warning(exc, "Adding Root Certificate error for certificate: {RootPath}", folderPath);
            }
        }

        /// <summary>
        /// Updates the simulator's root certificate and returns an object if it has been successful
        /// </summary>
        /// <remarks>
        /// Updates the simulator's root certificate. Look for certificate under:
        /// &lt;App data&gt;\Dratavo Connect
        /// App data = C:\Users\&lt;user&gt;\AppData\Local
        /// <pre>
        /// ├── Dratavo Connect
        /// │      ├──Simulators.GenericThermal
        /// │         ├──rootcert.pem
        /// </pre>
        /// Simulator will update its root certificate.
        /// </remarks>
        public async Task<bool?> UpdateConnectRootCertificateAsync(UpdateConnectRootCertificateBody body,
            string deviceId, string deviceType, CancellationToken cancellationToken = default)
        {
            var downloadFileBody = new DownloadFileBody();
            downloadFileBody.url = body.url;

            // The callback is registered before the download starts, so the downloaded file is
            // loaded as the root certificate once the download finishes.
            fileService.UpdateDownloadCallback(UpdateConnectRootCertificate);
            return await DownloadFileAsync(downloadFileBody, deviceId, deviceType, partialDownload: false);
        }

        /// <summary>
        /// Update webhook certificate
        /// </summary>
        /// <remarks>
        /// Update webhook certificate. Look for certificate under:
        /// &lt;App data&gt;\Dratavo Connect
        /// App data = C:\Users\&lt;user&gt;\AppData\Local
        /// <pre>
        /// ├── Dratavo Connect
        /// │      ├──Simulators.GenericThermal
        /// │         ├──webhookcert.pem
        /// </pre>
        /// </remarks>
        /// <param name="certificateAlias"></param>
        /// <param name="cancellationToken"></param>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        public async Task<bool> UpdateWebhookCertificateAsync(UpdateWebhookCertificateBody body, string deviceId, string deviceType, CancellationToken cancellationToken = default)
        {
            return fileService.UpdateWebhookCertificate(body);
        }

        /// <summary>
        /// Download the firmware
        /// </summary>
        /// <remarks>
        /// Initiate a firmware download and installation.
        /// * In partial network download mode (field _partialDownload_ set to true)
        ///   * Download is initiated.
        ///   * Network has less need to be stable
        ///   * Simulator will consider download was stopped) after timeout given by _remainingWatchdogTime_ field
        ///   * After remainingWatchdogTime:
        ///     * Simulator will respond back with DRATAVO Connect with error json defined
        ///     * Test should modify firmware endpoint to continue with download sending next request
        ///   * Repeat until simulator will complete firmware download
        /// * In full network download mode (field _partialDownload_ set to false)
        ///   * Simulators requests firmware
        ///   * Firmware endpoint should return firmware file and Simulator execute firmware.
        ///   * Network issues should be handled by its own in the test.
        /// </remarks>
        /// <param name="body">Provides file url to download and remaining time for partial network download</param>
        /// <param name="deviceId"></param>
        /// <param name="deviceType"></param>
        /// <param name="type"></param>
        /// <param name="partialDownload"></param>
        public async Task<bool?> DownloadFileAsync(DownloadFileBody body, string deviceId = null, string deviceType = null,
            FileDownloadType type = default, bool partialDownload = false)
        {
            return await fileService.ExecuteFileDownloadAsync(body.url, Protocol.generic, deviceId, deviceType, type,
                partialDownload);
        }

        /// <summary>
        /// Installs a certificate onto the device
        /// </summary>
        /// <remarks>
        /// Looks for a certificate file in {ApplicationData}/Dratavo Connect/ on the client and uses the specified password
        /// to install the certificate onto the device using CertStoreManage
        /// </remarks>
        /// <param name="body">Contains the certificate name and password of that certificate</param>
        public async Task<bool> InstallCertificateAsync(PushCertificateBody body, string deviceId, CancellationToken cancellationToken = default)
        {
            return await fileService.InstallCertificateAsync(body);
        }

        /// <summary>
        /// Get all of the devices' general information, if the are any devices.
        /// </summary>
        public IEnumerable<GeneralInfo> GetDevicesGeneralInformation()
        {
            return devices.Select(l => l.Value.generalInfo).ToList();
        }

        /// <summary>
        /// Get the device corresponding to the device id
        /// </summary>
        /// <param name="id"></param>
        /// <returns>The device with the given id</returns>
        public Dratavo.Connect.Simulators.Common.GenericSim.Device GetDeviceById(string id)
        {
            Dratavo.Connect.Simulators.Common.GenericSim.Device? result = null;
            if (devices.TryGetValue(id, out result))
            {
                // When random disconnection is on, every lookup rerolls the connected flag with
                // about a 50/50 chance. Two lookups of the same device can therefore disagree.
                if (disconnectDevicesRandomly)
                {
                    var rand = new Random();
                    // NextInt64 is non-negative, so checking the remainder by 2 splits the results
                    // evenly.
                    result.generalInfo.connected = (rand.NextInt64() % 2) == 0;
                }

            }
            return result;
        }

        public void ConfigureErrorAlert(int period)
        {
            if (period <= 0)
                return;
            try
            {
                // Assigning a new timer replaces the field each call. The period is given in
                // seconds, so 30 gives a 30000 ms interval. Periods of zero or less leave alerts
                // off.
                errorTimer = new System.Timers.Timer
                {
                    AutoReset = true,
                    Interval = period * 1000
                };
                errorTimer.Elapsed += SendPeriodicError;
                errorTimer.Start();
                Logger.Information("Started periodic Error Alert for every {Period} seconds", period);
            }
            catch (Exception exc)
            {
                Logger.Error(exc, "Could not start Error Alert");
            }
        }

        public async Task<List<Dratavo.Connect.Simulators.Common.GenericSim.Device>> ObtainDeviceAsync(ObtainDeviceRequest request, CancellationToken cancellationToken)
        {
            var deviceResult = new List<Dratavo.Connect.Simulators.Common.GenericSim.Device>();

            // Three request shapes are handled. A device type returns one untaken device of that
            // type. A list of ids returns those devices. An empty id list returns all untaken
            // devices. Anything else returns null, not an empty list.
            if (request.ObtainNewDevice && !string.IsNullOrEmpty(request.DeviceType))
            {
                var device = devices.Values.FirstOrDefault(x =>
                    !takenDevices.ContainsKey(x.generalInfo?.deviceId!) &&
                    x.generalInfo?.deviceType == request.DeviceType);

                if (device != null)
                {
                    // Marking a device as taken makes later type-based or all-devices requests
                    // skip it until DropUsedDeviceAsync releases it.
                    takenDevices.TryAdd(device.generalInfo?.deviceId!, "");
                    deviceResult.Add(device);
                }
                return deviceResult;
            }

            if (!request.ObtainNewDevice && request.DeviceIds != null && request.DeviceIds.Count > 0)
            {
                foreach (var id in request.DeviceIds)
                {
                    // Explicit ids are returned even if the device is already taken. GetOrAdd only
                    // ensures the id ends up marked as taken.
                    var device = devices.Values.FirstOrDefault(x => x.generalInfo?.deviceId == id);

                    if (device != null)
                    {
                        takenDevices.GetOrAdd(device.generalInfo?.deviceId!, "");
                        deviceResult.Add(device);
                    }
                    else
                    {
                        Logger.Error("Device with id {Id} not found or already taken.", id);
                    }
                }
                return deviceResult;
            }

            if (!request.ObtainNewDevice && request.DeviceIds != null && request.DeviceIds.Count == 0)
            {
                // Return all devices that are not yet taken
                var matchingDevices = devices.Values.Where(x =>
                    !takenDevices.ContainsKey(x.generalInfo?.deviceId!)).ToList();

                foreach (var device in matchingDevices)
                {
                    takenDevices.TryAdd(device.generalInfo?.deviceId!, "");
                }
                return matchingDevices;
            }

            Logger.Error("Invalid request: either deviceIds or DeviceType must be provided.");
            return null;
        }

        public async Task<bool> DropUsedDeviceAsync(string deviceId, CancellationToken cancellationToken)
        {
            if (string.IsNullOrEmpty(deviceId))
            {
                Logger.Error("Device id is null or empty");
                return false;
            }

            // Returns false when the id was not reserved, including when it was never obtained or
            // was already dropped.
            return takenDevices.TryRemove(deviceId, out var _);
        }

        public async void SendPeriodicError(object source, ElapsedEventArgs e)
        {
            if (RealisticAlertMode)
            {
                await simulatorAlertsHandler.SendRandomAlertsAsync(devices, SendBatteryAlert);
            }
            else
            {
                foreach (var device in devices)
                {
                    SendBatteryAlert(device.Value.deviceId);
                }

                // The toggle flips after this tick's alerts are queued, and SendBatteryAlert reads
                // it when each alert is built. Each tick therefore sends the opposite of the
                // previous tick: first BATTERY_LOW, then BATTERY_DEFAULT, and so on.
                sendClearErrorToggle = !sendClearErrorToggle;
                var result = $"Sending {devices.Count} Battery Low Error {(sendClearErrorToggle ? "Clear" : "")} alerts";
                Logger.Information(result);
            }
        }

        public void SendBatteryAlert(string deviceId)
        {
            if (!devices.TryGetValue(deviceId, out var device))
            {
                Logger.Error("Could not find device with id {DeviceId}", deviceId);
                return;
            }

            var deviceType = device.generalInfo.deviceType;
            ErrorAlert errorAlert = new()
            {
                description = "Battery Low Error " + (sendClearErrorToggle ? "Clear" : ""),
                eventId = sendClearErrorToggle ? ErrorAlertID.BATTERY_LOW_CLEAR : ErrorAlertID.BATTERY_LOW,
                deviceId = deviceId,
                deviceType = deviceType
            };
            // Fire-and-forget, so the send result and any exception are not observed by the timer
            // callback.
            _ = Task.Run(() => channelService.SendAlertAsync(errorAlert, Protocol.generic).ConfigureAwait(false));
        }

        private static Dratavo.Connect.Simulators.Common.GenericSim.Device AddDevice(Dratavo.Connect.Simulators.Common.GenericSim.Device device)
        {
            if (device is null)
            {
                return null;
            }
            // Loaded devices are validated against their own type before being registered. Invalid
            // ones are skipped and are not counted.
            if (!device.Initialized(device.generalInfo.deviceType))
            {
                Logger.Error("Failed to initialize existing device state {DeviceDeviceId} because state object is invalid", device.deviceId);
                return null;
            }
            // The per-type counters drive how many devices InitializeDevices still creates, so
            // each registered device must be counted by its type.
            devices.TryAdd(device.generalInfo.deviceId, device);
            if (device.generalInfo.deviceType == "DRATAVO@@RESTPrinterSimulator@@1")
            {
                Interlocked.Increment(ref deviceType1Count);
            }
            else if (device.generalInfo.deviceType == "DRATAVO@@RESTPrinterSimulator@@2")
            {
                Interlocked.Increment(ref deviceType2Count);
            }
            else if (device.generalInfo.deviceType == "DRATAVO@@RESTPrinterSimulator@@3")
            {
                Interlocked.Increment(ref deviceType3Count);
            }
            else if (device.generalInfo.deviceType == "DRATAVO@@RESTPrinterSimulator@@5")
            {
                Interlocked.Increment(ref deviceType5Count);
            }
            return device;
        }

        /// <summary>
        /// Inits a single device with the ip address, http methods and device type associated with index i
        /// </summary>
        private static Dratavo.Connect.Simulators.Common.GenericSim.Device AddDevice(int wifiDeviceNumber, string serverAddress, string deviceType, string ip, string fqdn)
        {
            Dratavo.Connect.Simulators.Common.GenericSim.Device? device = null;
            try
            {
                // On an exception the partly built device may already exist, and it is returned
                // instead of null. It is only registered if InitDevice succeeded.
                device = Dratavo.Connect.Simulators.Common.GenericSim.Device.CreateDevice(deviceType);
                var isWifi = false;

                // wifiCounter is static and never reset, so only the first wifiDeviceNumber
                // devices created over the whole process are WiFi. Search passes 0, so devices it
                // adds are never WiFi.
                if (wifiCounter < wifiDeviceNumber)
                {
                    isWifi = true;
                    wifiCounter++;
                }

                device.InitDevice(deviceType, ip, isWifi, fqdn);
                devices.TryAdd(device.generalInfo.deviceId, device);

                if (deviceType == "DRATAVO@@RESTPrinterSimulator@@1")
                {
                    Interlocked.Increment(ref deviceType1Count);
                }
                else if (deviceType == "DRATAVO@@RESTPrinterSimulator@@2")
                {
                    Interlocked.Increment(ref deviceType2Count);
                }
                else if (deviceType == "DRATAVO@@RESTPrinterSimulator@@3")
                {
                    Interlocked.Increment(ref deviceType3Count);
                }
                else if (deviceType == "DRATAVO@@RESTPrinterSimulator@@5")
                {
                    Interlocked.Increment(ref deviceType5Count);
                }
                return device;
            }
            catch (Exception e)
            {
                Logger.Error(e, "Failed to add device");
            }
            return device;
        }

        /// <summary>
        /// Failure and timeout modes are mutually exclusive. Setting one disables the other and
        /// clears the previous id list.
        /// </summary>
        public void SetActionFailure(string messageIds)
        {
            simulatorSettingsHelper.ErrorSimulationOptions.ActionFailureConfig.ActionFailureSimulationEnabled = true;
            simulatorSettingsHelper.ErrorSimulationOptions.ActionFailureConfig.ActionTimeOutSimulationEnabled = false;
            simulatorSettingsHelper.ErrorSimulationOptions.ActionFailureConfig.ListOfActionsToFail.Clear();
            // A null or empty id list leaves the fail list empty, which means every action is
            // affected.
            if (messageIds.IsNullOrEmpty())
            {
                Logger.Information("Activating Action failure mode for simulator for all actions");
                return;
            }
            SetActionIdsToFail(messageIds);
        }

        public void SetActionTimeOut(string messageIds)
        {
            simulatorSettingsHelper.ErrorSimulationOptions.ActionFailureConfig.ActionTimeOutSimulationEnabled = true;
            simulatorSettingsHelper.ErrorSimulationOptions.ActionFailureConfig.ActionFailureSimulationEnabled = false;
            simulatorSettingsHelper.ErrorSimulationOptions.ActionFailureConfig.ListOfActionsToFail.Clear();
            if (messageIds.IsNullOrEmpty())
            {
                Logger.Information("Activating Action timeout mode for simulator for all actions");
                return;
            }
            SetActionIdsToFail(messageIds);
        }

        private void SetActionIdsToFail(string messageIds)
        {
            // Splits on commas, trims, drops blanks and removes duplicates. " a, ,b,a" becomes {a,
            // b}.
            var ids = new HashSet<string>(messageIds.Split(',').Select(id => id.Trim()).Where(id => !string.IsNullOrEmpty(id)));
            Logger.Information("Activating Action failure mode for messageIds: {Join}", string.Join(", ", ids));
            simulatorSettingsHelper.ErrorSimulationOptions.ActionFailureConfig.ListOfActionsToFail.UnionWith(ids);
        }

        public async Task<bool> ShouldActionFail(string actionId)
        {
            //Check if the actionId is contained in the list of actions to fail
            //If there is no action, fail all
            return await simulatorSettingsHelper.ErrorSimulationOptions.ShouldActionSimulateError(actionId);
        }

        public async Task ShouldActionTimeOut(string actionId)
        {
            if (simulatorSettingsHelper.ErrorSimulationOptions.ShouldActionSimulateTimeOut(actionId))
            {
                await simulatorSettingsHelper.ErrorSimulationOptions.SimulateTimeOutForRestSim();
            }
        }

        public Response BuildErrorResponse(string errorMessage, ErrorId errorId)
        {
            Logger.Warning(errorMessage);
            return new Response
            {
                error = new Error
                {
                    errorId = errorId,
                    errorMessage = errorMessage
                }
            };
        }

        /// <summary>
        /// Precondition: devices must be non-empty, because First() throws on an empty dictionary.
        /// The only caller checks Count &gt; 0 first.
        /// </summary>
        private static string FindLargestIpAddressInDeviceDictionary()
        {
            var deviceWithLargestIpAddress = devices.First().Key;
            foreach (var device in devices)
            {
                // Every device is parsed, so a missing or malformed wlan IP on any loaded device
                // throws here and aborts initialization.
                if (System.Net.IPAddress.Parse(device.Value.networking.wlan.ipAddress).Compare(
                        System.Net.IPAddress.Parse(devices[deviceWithLargestIpAddress].networking.wlan.ipAddress)) == 1)
                {
                    deviceWithLargestIpAddress = device.Key;
                }
            }
            return deviceWithLargestIpAddress;
        }
        public async Task PushDeviceStateAsync(RequestDeviceIdMap request, CancellationToken token)
        {
            // STEP 1. Retrieve the device state
            var state = await GetDeviceStateAsync(request.DeviceId).ConfigureAwait(false);

            // STEP 2. Set the response status accordingly:
            var responseStatus = "Success";
            // A missing device is still pushed to the webhook, with status "error" and a null
            // state. The simulated failure flag forces the same status for an existing device.
            if (state is null || await ShouldActionFail("Device_GetDeviceStateAsync").ConfigureAwait(false))
            {
                responseStatus = "error";
            }

            // STEP 3. Send state back to Webhook (send notification)
            try
            {
                // The delay runs before the push, so a configured response delay postpones every
                // webhook answer. It is inside the try, so a cancelled or failed send is only
                // logged.
                await Task.Delay(asyncResponseDelayMilliseconds).ConfigureAwait(false);
                await channelService.PushDeviceStateAsync(responseStatus, state, Protocol.generic, request.RequestId, token).ConfigureAwait(false);
            }
            catch (Exception exc)
            {
                Logger.Error(exc, "Failed to send state to webhook");
            }
        }

        public DeviceLogsResult GetLogs(string deviceId, long? sizeOverride, bool isBinary, CancellationToken cancellationToken)
        {
            return fileService.GetLogs(deviceId, sizeOverride, isBinary, cancellationToken);
        }
    }
}
