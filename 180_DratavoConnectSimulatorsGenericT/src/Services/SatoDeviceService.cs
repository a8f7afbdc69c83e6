/*
 * Keeps an in-memory set of simulated SATO printers keyed by serial and answers state, settings,
 * directory, firmware and certificate requests against it. Devices exist only after
 * InitializeDevices has run. In multiprotocol mode it maps every Bluetooth simulator device to a
 * SATO device. Otherwise it loads persisted devices, tops up to the configured count with new
 * devices addressed by a NetworkManager, and saves them when it added any. In multiprotocol mode
 * the constructor also subscribes to Bluetooth update notifications, so later Bluetooth changes
 * are copied onto the matching SATO device.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO.Pipelines;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using Serilog;
using Serilog.Events;
using Dratavo.Connect.Simulators.Common;
using Dratavo.Connect.Simulators.Common.BluetoothDevice;
using Dratavo.Connect.Simulators.Common.Sato;
using Dratavo.Connect.Simulators.Common.Sato.DTO;
using Dratavo.Connect.Simulators.GenericThermal.Config;
using Dratavo.Connect.Simulators.GenericThermal.Helpers;
using Dratavo.Connect.Simulators.GenericThermal.Models.Bodies;

namespace Dratavo.Connect.Simulators.GenericThermal.Services
{
    public class SatoDeviceService : ISatoDeviceService
    {
        #region Static Fields

        private static readonly ILogger Logger = Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Static, so each InitializeDevices call on any instance replaces the manager that all
        /// instances share.
        /// </summary>
        private static NetworkManager networkManager;

        /// <summary>
        /// Counts devices added through either AddDevice overload. It is static, incremented with
        /// Interlocked and never decremented in this class. InitializeDevices subtracts it from the
        /// configured total to find how many devices to create.
        /// </summary>
        public static int deviceCount = 0;

        #endregion

        #region Fields

        private readonly IFileService FileService;

        private readonly IBluetoothDeviceService BluetoothDeviceService;
        private static DownloadFileOptions downloadFileOptions;

        /// <summary>
        /// Settings values from appsettings
        /// </summary>
        private AppSettings Settings;

        #endregion

        #region Constructors
        public SatoDeviceService(IChannelService channelService, IBluetoothDeviceService bluetoothDeviceService, IConfiguration configuration, IFileService fileService)
        {
            BluetoothDeviceService = bluetoothDeviceService;
            FileService = fileService;

            AppSettings appSettings = configuration.GetSection("AppSettings").Get<AppSettings>();
            Settings = appSettings;

            // DirectorySizeCap is a static member, so this limit applies to every SATO directory
            // in the process, not only to this service's devices.
            DirectoryDetails.DirectorySizeCap = appSettings.altSimSatoDirectoryFileLimit;

            // Without multiprotocol mode there is no subscription, and Bluetooth edits never reach
            // SATO devices.
            if (Settings != null && Settings.MultiprotocolMode)
            {
                DeviceUpdateNotifier.BluetoothDeviceUpdated += OnBluetoothDeviceUpdated;
            }
        }
        #endregion

        #region Private Variables
        /// <summary>
        /// Keyed by the device's serial number with the default case-sensitive ordinal string
        /// comparison. Every deviceId parameter in this class is looked up as that serial.
        /// </summary>
        private ConcurrentDictionary<string, SatoDevice> devices = new ConcurrentDictionary<string, SatoDevice>();
        #endregion

        #region Public Methods
        /// <summary>
        /// Get details about all devices
        /// </summary>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task<IEnumerable<GeneralInfo>> DiscoverDevicesAsync(CancellationToken cancellationToken = default)
        {
            // An empty set only logs a warning; the method still returns an empty list.
            if (devices.IsEmpty)
            {
                Logger.Warning("No devices found");
            }

            // ToList snapshots the current values, so devices added later do not appear in the
            // returned sequence.
            return devices.Values.Select(x => x.SatoInfo.GeneralInfo).ToList();
        }

        /// <summary>
        /// Get details about the specified device
        /// </summary>
        /// <param name="deviceId"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task<SatoInfo> GetDeviceStateAsync(string deviceId, CancellationToken cancellationToken = default)
        {
            // An empty id and an unknown device both give null rather than an exception. The
            // settings and directory getters below follow the same pattern.
            if (string.IsNullOrEmpty(deviceId))
            {
                Logger.Error("Device id is null or empty");
                return null;
            }

            SatoDevice device = GetDevice(deviceId);
            if (device == null)
            {
                Logger.Error("Could not find device {DeviceId}", deviceId);
                return null;
            }

            return device.SatoInfo;
        }

        /// <summary>
        /// Install a firmware on the printer
        /// </summary>
        /// <param name="body"></param>
        /// <param name="deviceId"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task<bool> InstallFirmwareAsync(InstallFirmwareDTO body, string deviceId, CancellationToken cancellationToken = default)
        {
            try
            {
                if (string.IsNullOrEmpty(deviceId))
                {
                    Logger.Error("DeviceId is null or empty.");
                    return false;
                }
                Logger.Information("Installing firmware for deviceId: {DeviceId}", deviceId);

                // Only a known device starts an install. The DTO's File value becomes the download
                // URL, and the device's model is passed along.
                if (devices.TryGetValue(deviceId, out SatoDevice device))
                {
                    var newBody = new DownloadFileBody
                    {
                        url = body.File
                    };
                    // The install runs fire-and-forget on the thread pool, so true means only that
                    // it was started. Exceptions thrown inside the task are not seen by the catch
                    // below.
                    _ = Task.Run(async () =>
                    {
                        await FileService.InstallFirmwareAsync(body: newBody, Protocol.sato, deviceId: deviceId, device.SatoInfo.GeneralInfo.Model, false);
                    });
                    return true;
                }
                else
                {
                    Logger.Error("Device not found for deviceId: {DeviceId}", deviceId);
                    return false;
                }
            }
            catch (Exception e)
            {
                Logger.Error(e, "InstallFirmwareAsync exception");
                return false;
            }
        }

        /// <summary>
        /// Change the settings of a printer, stored by the device instance
        /// </summary>
        /// <param name="body"></param>
        /// <param name="deviceId"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task<SatoSettings> ChangeSettingsAsync(SatoSettingsDTO body, string deviceId, CancellationToken cancellationToken = default)
        {
            if (string.IsNullOrEmpty(deviceId))
            {
                Logger.Error("Device id is null or empty");
                return null;
            }

            SatoDevice device = GetDevice(deviceId);
            if (device == null)
            {
                Logger.Error("Could not find device {DeviceId}", deviceId);
                return null;
            }

            // The notification is raised after UpdateSettings returns, so listeners receive the
            // device in its updated state, and the same settings object is then returned.
            SatoSettings settings = device.UpdateSettings(body);
            DeviceUpdateNotifier.NotifySatoDeviceUpdated(deviceId, device);

            return settings;
        }

        /// <summary>
        /// Retrieve the current settings of a printer stored by the device instance
        /// </summary>
        /// <param name="deviceId"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task<SatoSettings> GetSettingsAsync(string deviceId, CancellationToken cancellationToken = default)
        {
            if (string.IsNullOrEmpty(deviceId))
            {
                Logger.Error("Device id is null or empty");
                return null;
            }

            SatoDevice device = GetDevice(deviceId);
            if (device == null)
            {
                Logger.Error("Could not find device {DeviceId}", deviceId);
                return null;
            }

            return device.SatoSetting;
        }

        /// <summary>
        /// Get the file directory of the printer
        /// </summary>
        /// <param name="deviceId"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task<SatoDirectory> GetSatoDirectory(string deviceId, CancellationToken cancellationToken = default)
        {
            if (string.IsNullOrEmpty(deviceId))
            {
                Logger.Error("Device id is null or empty");
                return null;
            }

            SatoDevice device = GetDevice(deviceId);
            if (device == null)
            {
                Logger.Error("Could not find device {DeviceId}", deviceId);
                return null;
            }

            return device.SatoDirectory;
        }




        /// <summary>
        /// Add a file to the directory of the printer
        /// </summary>
        /// <param name="deviceId"></param>
        /// <param name="fileName"></param>
        /// <param name="fileSize"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public bool AddFile(string deviceId, string fileName, int fileSize, string type = "File")
        {
            // Returns false both for an unknown device and when DirectoryDetails.AddFile rejects
            // the file. The file name is stored as the file's Path.
            SatoDevice device = GetSatoDevice(deviceId);
            if (device == null)
            {
                return false;
            }

            var result = device.SatoDirectory.DirectoryDetails.AddFile(new Simulators.Common.Sato.File
            {
                Path = fileName,
                Size = fileSize,
                Type = type,
            });
            if (result == false)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Delete a file from the directory of the printer
        /// </summary>
        /// <param name="deviceId"></param>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public bool DeleteFile(string deviceId, string fileName)
        {
            SatoDevice device = GetSatoDevice(deviceId);
            if (device == null)
            {
                return false;
            }
            // RemoveFile's result is returned as is; an unknown device also gives false.
            bool result = device.SatoDirectory.DirectoryDetails.RemoveFile(fileName);
            return result;
        }

        /// <summary>
        /// Validates the length and sha-256 hash of a certificate
        /// </summary>
        /// <param name="deviceId"></param>
        /// <param name="content">Cert Contents in BASE-64 Encoded string</param>
        /// <param name="length">File Length - Bytes</param>
        /// <param name="hash">SHA-256 hash</param>
        /// <returns>Validation of certificate successful</returns>
        public bool ValidateCert(string deviceId, string content, int length, string hash, string fileName)
        {
            SatoDevice device = GetSatoDevice(deviceId);
            if (device == null)
            {
                return false;
            }
            // Convert.FromBase64String throws FormatException on invalid base-64. Nothing here
            // catches it, so the exception reaches the caller.
            byte[] bytes = Convert.FromBase64String(content);
            // The length is compared with the decoded byte count, not with the text length. For
            // example, four base-64 characters with no padding decode to 3 bytes, so length must
            // be 3.
            if (bytes.Length != length)
            {
                return false;
            }

            using (var sha256 = System.Security.Cryptography.SHA256.Create())
            {
                // The expected hash must be the base-64 form of the 32-byte SHA-256 digest, which
                // is 44 characters. The comparison is exact and case-sensitive, so a hex digest
                // never matches.
                string calculatedHash = Convert.ToBase64String(sha256.ComputeHash(bytes));
                if (calculatedHash != hash)
                {
                    return false;
                }
            }


            // The certificate is recorded only after both the length and the hash checks pass.
            // AddFile's result is ignored here, so true is returned even if the directory rejects
            // the file.
            AddFile(deviceId: deviceId, fileName: fileName, fileSize: length, type: "Certificate");
            return true;
        }

        /// <summary>
        /// Common getter for sato device in directory service
        /// </summary>
        /// <param name="deviceId"></param>
        /// <returns></returns>
        private SatoDevice GetSatoDevice(string deviceId)
        {
            // Shared lookup for the file and certificate methods. It logs the problem and returns
            // null for an empty id or an unknown device.
            if (string.IsNullOrEmpty(deviceId))
            {
                Logger.Error("Device id is null or empty");
                return null;
            }

            SatoDevice device = GetDevice(deviceId);
            if (device == null)
            {
                Logger.Error("Could not find device {DeviceId}", deviceId);
                return null;
            }

            return device;
        }

        #endregion

        #region Initialize the Network + Device States

        public void InitializeDevices(AppSettings settingsConfig)
        {
            // A null config returns before the network manager or the download options are
            // touched.
            if (settingsConfig == null)
            {
                Logger.Warning("Failed to initialize devices; settings config is null");
                return;
            }

            FileService.InitDownloadFileOptions(settingsConfig);

            // Initialize the Network Manager
            var watch = new Stopwatch();
            // Rebuilt on every call from the configured IP start, FQDN prefix and suffix, and FQDN
            // range. InitDeviceState draws one address and one FQDN from it for each new device.
            networkManager = new NetworkManager(
                settingsConfig.IpAddressRangeStart,
                settingsConfig.FqdnPrefix,
                settingsConfig.FqdnSuffix,
                settingsConfig.FqdnRangeMin,
                settingsConfig.FqdnRangeMax);
            // The stopwatch starts only after the manager is built, so the manager's construction
            // is not included in the logged time.
            watch.Start();

            int deviceTotal = 0;

            // Multiprotocol Mode Enabled
            if (settingsConfig.MultiprotocolMode)
            {
                Logger.Information("Multiprotocol mode is enabled. Loading device states from bluetooth devices");
                // The total is the sum of the three Bluetooth availability counts, for example 5 +
                // 3 + 2 = 10. InitMultiprotocolDevice only logs this number and maps every
                // Bluetooth device it finds, whatever the total.
                deviceTotal = settingsConfig.BluetoothSimulatorConfig.AvailabilityImmediateCount +
                    settingsConfig.BluetoothSimulatorConfig.AvailabilityMiddleCount +
                    settingsConfig.BluetoothSimulatorConfig.AvailabilityNeverCount;

                InitMultiprotocolDevice(deviceTotal);

            }
            else
            {
                // Load persisted device info
                if (settingsConfig.UsePersistentDeviceInfoOnStart)
                {
                    Logger.Information("Loading Devices From File");
                    // Each loaded device whose serial is new increments deviceCount.
                    LoadDevicesFromFile();

                    // When persisted devices exist, the manager's starting address is set to the
                    // highest loaded IP before any new devices are created.
                    if (devices.Count > 0)
                    {
                        string maxIpSerial = FindLargestIpAddressInDeviceDictionary();
                        networkManager.ChangeStartingIpAddress(devices[maxIpSerial].SatoInfo.Network.Ipaddress);
                    }
                }

                // for each missing device, add a new device with a new IP
                deviceTotal = settingsConfig.RESTSimulatorType6Count - deviceCount;

                // deviceCount includes the devices loaded from file and, being static, any added
                // earlier. For example, 10 configured with 7 loaded creates 3, while a zero or
                // negative difference creates none.
                if (deviceTotal > 0)
                {
                    InitDeviceState(deviceTotal);
                }
            }

            // only save at the end if we added devices
            if (!settingsConfig.MultiprotocolMode && settingsConfig.PersistDeviceInfo && deviceTotal > 0)
            {
                // Persist all of the devices (synchronously)
                Logger.Information("saving new devices to disk");
                // Writes every device in the set, including those loaded from file, not only the
                // new ones.
                Simulator.SaveSimulatorsToFile(devices.Values, false);
            }
            watch.Stop();
            Logger.Information("Finished Initialize in {WatchElapsedMilliseconds} Milliseconds", watch.ElapsedMilliseconds);
        }

        public void LoadDevicesFromFile()
        {
            // Reads from the GenericSatoSimulator directory. AddDevice skips any device whose
            // serial is already present, and a skipped device is not counted.
            IEnumerable<SatoDevice> loadedDevices = Simulator.LoadSimulatorsFromDir<SatoDevice>("GenericSatoSimulator", true);
            foreach (SatoDevice device in loadedDevices)
            {
                AddDevice(device);
            }
        }
        #endregion

        #region Device Management
        /// <summary>
        /// Gets simulator instance of a device
        /// </summary>
        /// <param name="deviceId">deviceId</param>
        /// <returns>Device</returns>
        public SatoDevice GetDevice(string deviceId)
        {
            // Returns null for an unknown serial. A null id makes ConcurrentDictionary.TryGetValue
            // throw ArgumentNullException instead of returning null.
            return devices.TryGetValue(deviceId, out var device) ? device : null;
        }
        #endregion

        #region Event Handlers
        private void OnBluetoothDeviceUpdated(object sender, BluetoothDeviceUpdatedEventArgs e)
        {
            // The update runs on the thread pool, so the thread raising the event does not wait
            // for it. Bluetooth ids with no matching SATO serial are ignored.
            _ = Task.Run(() =>
            {
                SatoDevice targetDevice = GetDevice(e.DeviceId);

                if (targetDevice != null)
                {
                    // The Bluetooth state is mapped to a temporary SATO device and its properties
                    // are copied onto the existing instance. The dictionary entry itself is never
                    // replaced.
                    SatoDevice updatedBluetoothDevice = SimulatorMappingHelper.MapBluetoothToSato(e.UpdatedBluetoothDevice);
                    SimulatorMappingHelper.UpdateProperties(targetDevice, updatedBluetoothDevice);

                    Logger.Information("Sato device {EDeviceId} updated from Bluetooth changes.", e.DeviceId);

                }
            });
        }
        #endregion

        #region Device Add Helper
        private SatoDevice AddDevice(SatoDevice device)
        {
            if (device == null)
            {
                return null;
            }

            // A duplicate serial makes TryAdd fail. The device is then dropped, null is returned
            // and deviceCount stays unchanged.
            if (!devices.TryAdd(device.SatoInfo.GeneralInfo.Serial, device))
            {
                return null;
            }

            // Interlocked is needed because the counter is static and may be updated from more
            // than one thread.
            Interlocked.Increment(ref deviceCount);
            return device;
        }

        private SatoDevice AddDevice(string deviceType, string ip, string fqdn)
        {
            try
            {
                var device = SatoDevice.AddDevice();
                device.InitDevice(deviceType, ip, true, fqdn);

                devices.TryAdd(device.SatoInfo.GeneralInfo.Serial, device);
                Interlocked.Increment(ref deviceCount);
                return device;
            }
            catch (Exception e)
            {
                // Any exception during creation or initialization is logged and null is returned.
                // InitDeviceState logs the failure and continues with the next device.
                Logger.Error(e, "Failed to add device");
            }

            return null;
        }

        private string FindLargestIpAddressInDeviceDictionary()
        {
            // First throws on an empty set, so this method is only called after InitializeDevices
            // has confirmed the count is positive.
            string maxIpSerial = devices.First().Key;
            foreach (KeyValuePair<string, SatoDevice> device in devices)
            {
                // The stored address must parse, or IPAddress.Parse throws. Each device is
                // compared against the current best, with only a larger address replacing it.
                int IPComparison = IPExtensions.Compare(IPAddress.Parse(device.Value.SatoInfo.Network.Ipaddress), IPAddress.Parse(devices[maxIpSerial].SatoInfo.Network.Ipaddress));
                // Only a comparison result of exactly 1 replaces the current best, so for equal
                // addresses the one found first is kept.
                if (IPComparison == 1)
                {
                    maxIpSerial = device.Key;
                }
            }

            return maxIpSerial;
        }
        #endregion

        #region Multiprotocol Support


        private void InitMultiprotocolDevice(int totalDeviceCount)
        {
            Logger.Information("Loading {TotalDeviceCount} devices of type SATO REST from BT devices", totalDeviceCount);
            // If no Bluetooth devices are returned, an error is logged and no SATO devices are
            // added.
            var btDevices = BluetoothDeviceService.GetAllDevices();

            if (!btDevices.Any())
            {
                Logger.Error("No Bluetooth devices found");
                return;
            }

            foreach (var btDevice in btDevices)
            {
                SatoDevice device = SimulatorMappingHelper.MapBluetoothToSato(btDevice);
                // The model is overwritten with the fixed SATO model string after mapping,
                // whatever the mapper set.
                device.SatoInfo.GeneralInfo.Model = "SATO@@PW208NX@@8";
                // A Bluetooth device whose mapped serial is already present is dropped by
                // AddDevice.
                AddDevice(device);
            }
        }
        #endregion

        #region Classic Approach

        private void InitDeviceState(int totalDeviceCount)
        {
            Logger.Information("Adding {TotalDeviceCount} devices of type SATO@@PW208NX@@8 (SATO REST)", totalDeviceCount);
            // A new IP and FQDN are taken on every iteration, even when creation fails, so a
            // failed device still uses up its address.
            for (var i = 0; i < totalDeviceCount; i++)
            {
                var ip = networkManager.GetIpAddress();
                var fqdn = networkManager.GetFQDN();

                var newDevice = AddDevice("SATO@@PW208NX@@8", ip, fqdn);
                if (newDevice == null)
                {
                    Logger.Error("Failed to create a device (returned null). IP: {Ip}", ip);
                }
            }
        }

        #endregion
    }
}
