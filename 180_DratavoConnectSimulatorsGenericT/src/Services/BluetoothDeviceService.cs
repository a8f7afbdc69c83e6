/*
 * Keeps an in-memory set of simulated Bluetooth printers keyed by GuidId and answers client and
 * webhook operations against them. InitializeDevices must run first: it can reload saved devices,
 * pass the largest loaded LAN IPv4 address to the network manager, generate enough new devices to
 * reach the sum of the availability counts, and save the result. Clients claim devices through
 * ObtainDeviceAsync, which records each claim in takenDevices. Each operation method looks up the
 * device, builds a WebhookQueuebleMessage marked Complete or Error, and sends it over the
 * Bluetooth protocol, logging failures instead of throwing. A timer can send connection-status
 * updates for a random share of devices, and in multiprotocol mode SATO updates are copied into
 * matching devices while settings changes made here are announced to the other simulator.
 */
using Microsoft.Extensions.Configuration;
using Serilog;
using Dratavo.Connect.Simulators.Common;
using Dratavo.Connect.Simulators.Common.BluetoothDevice;
using Dratavo.Connect.Simulators.Common.BluetoothDevice.Requests;
using Dratavo.Connect.Simulators.Common.BluetoothDevice.Responses;
using Dratavo.Connect.Simulators.Common.GenericSim;
using Dratavo.Connect.Simulators.Common.Sato.DTO;
using Dratavo.Connect.Simulators.GenericThermal.Config;
using Dratavo.Connect.Simulators.GenericThermal.Helpers;
using Dratavo.Connect.Simulators.GenericThermal.Models.BluetoothDevice;
using Dratavo.Connect.Simulators.GenericThermal.Models.Bodies;
using Dratavo.Connect.Simulators.GenericThermal.Models.Webhook;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Net;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Timers;

namespace Dratavo.Connect.Simulators.GenericThermal.Services
{
    public class BluetoothDeviceService : IBluetoothDeviceService
    {
        /// <summary>
        /// The logger context is the declaring type, found by reflection, so every entry written
        /// here carries this class's name.
        /// </summary>
        private static readonly ILogger Logger = Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType);

        private readonly IChannelService ChannelService;
        private readonly IFileService FileService;
        AppSettings Settings;

        /// <summary>
        /// Keys are each device's GuidId, so every deviceId argument below must be a GuidId to be
        /// found. Timer callbacks and Task.Run work read this map alongside request calls, which is
        /// why concurrent dictionaries are used.
        /// </summary>
        private ConcurrentDictionary<string, Simulators.Common.BluetoothDevice.BluetoothDevice> devices = new ConcurrentDictionary<string, Simulators.Common.BluetoothDevice.BluetoothDevice>();
        /// <summary>
        /// The keys are the GuidIds of claimed devices, and the values are always empty strings.
        /// Nothing in this class removes a key, so a claim lasts as long as the service instance.
        /// </summary>
        private ConcurrentDictionary<string, string> takenDevices = new ConcurrentDictionary<string, string>();
        /// <summary>
        /// InitializeDevices recreates this manager on every call, and InitDeviceStateType4 draws
        /// each new device's IP and FQDN from it. Because the field is static, all instances share
        /// whichever manager was created last.
        /// </summary>
        static NetworkManager networkManager;
        private System.Timers.Timer ConnectionStatusTimer { get; set; }
        /// <summary>
        /// Holds the percentage of devices, 0 to 100, that each timer tick reports on. It is set by
        /// ConfigureConnectionStatusAlerts.
        /// </summary>
        private int ConnectionStatusBucketSizeInPercent { get; set; }

        /// <summary>
        /// Both AddDevice overloads increment this counter with Interlocked. InitializeDevices
        /// subtracts it from the target total to decide how many devices to generate. It is static
        /// and nothing here resets it, so it is shared by all instances.
        /// </summary>
        public static int deviceTypeCount = 0;

        /// <summary>
        /// Settings read here come from the "AppSettings" configuration section and only decide the
        /// multiprotocol subscription. Device setup uses the settings object passed to
        /// InitializeDevices instead.
        /// </summary>
        public BluetoothDeviceService(IChannelService channelService, IConfiguration configuration, IFileService fileService)
        {
            ChannelService = channelService;
            FileService = fileService;

            Settings = configuration.GetSection("AppSettings").Get<AppSettings>();

            // The SATO update handler is attached only in multiprotocol mode. Otherwise SATO
            // changes never reach these devices.
            if (Settings != null && Settings.MultiprotocolMode)
            {
                DeviceUpdateNotifier.SatoDeviceUpdated += OnSatoDeviceUpdated;
            }
        }

        /// <summary>
        /// The steps run in a fixed order: download options, a new network manager, optional reload
        /// from disk, generation of the shortfall, then optional save. With null settings, only a
        /// warning is logged and nothing is set up.
        /// </summary>
        public void InitializeDevices(AppSettings settingsConfig)
        {
            if (settingsConfig != null)
            {
                // Initialize Download Files
                FileService.InitDownloadFileOptions(settingsConfig);

                // The stopwatch times the whole initialization, including file loading, for the
                // closing log entry.
                Stopwatch watch = new Stopwatch();
                networkManager = new NetworkManager(settingsConfig.IpAddressRangeStart,
                    settingsConfig.FqdnPrefix,
                    settingsConfig.FqdnSuffix,
                    settingsConfig.FqdnRangeMin,
                    settingsConfig.FqdnRangeMax);
                watch.Start();

                // Load devices from file first
                if (settingsConfig.UsePersistentDeviceInfoOnStart)
                {
                    Logger.Information("Loading Devices From File");
                    // Loaded devices pass through the validating AddDevice overload. That overload
                    // raises deviceTypeCount, which lowers the number generated below.
                    LoadDevicesFromFile();

                    if (devices.Count > 0)
                    {
                        // This runs only when at least one device loaded, because
                        // FindLargestIpAddressInDeviceDictionary needs a non-empty map. The
                        // manager's starting address becomes the highest LAN address already in
                        // use.
                        var lastDevice = FindLargestIpAddressInDeviceDictionary();
                        networkManager.ChangeStartingIpAddress(devices[lastDevice].Interface.Network.Wifi.Lan4IpAddress);
                    }
                }

                // Calculate total device count from all availability buckets
                int totalAvailabilityDeviceCount = settingsConfig.BluetoothSimulatorConfig.AvailabilityImmediateCount +
                                                   settingsConfig.BluetoothSimulatorConfig.AvailabilityMiddleCount +
                                                   settingsConfig.BluetoothSimulatorConfig.AvailabilityNeverCount;

                // Loaded devices count toward the target. For example, with 3 + 4 + 2 = 9
                // configured and 5 loaded, 4 are generated; with 12 loaded, the result is negative
                // and nothing is generated.
                int numberToGenerate = totalAvailabilityDeviceCount - deviceTypeCount;
                if (numberToGenerate > 0)
                {
                    // Generate devices with availability settings
                    InitDeviceStateType4(numberToGenerate, settingsConfig);
                }

                // Persist devices if enabled
                if (settingsConfig.PersistDeviceInfo && deviceTypeCount > 0)
                {
                    Logger.Information("saving new devices to disk");
                    Simulator.SaveSimulatorsToFile(devices.Values);
                }

                watch.Stop();
                Logger.Information("Finished Initialize in {WatchElapsedMilliseconds} Milliseconds", watch.ElapsedMilliseconds);
            }
            else
            {
                Logger.Warning("Failed to initialize devices; settings config is null");
            }
        }

        /// <summary>
        /// The request selects one of three modes. With ObtainNewDevice and a DeviceType, it claims
        /// the first unclaimed device of that model. With explicit DeviceIds, it returns those
        /// devices. With an empty id list, it claims every unclaimed device. Any other combination
        /// logs an error and returns null rather than an empty list.
        /// </summary>
        public async Task<List<Simulators.Common.BluetoothDevice.BluetoothDevice>> ObtainDeviceAsync(ObtainDeviceRequest request, CancellationToken cancellationToken)
        {
            List<Simulators.Common.BluetoothDevice.BluetoothDevice> obtainDeviceList = new List<Simulators.Common.BluetoothDevice.BluetoothDevice>();
            if (request.ObtainNewDevice && !string.IsNullOrEmpty(request.DeviceType))
            {
                // Model is compared with the requested type using exact string equality. If
                // nothing matches, the mode returns an empty list.
                var device = devices.Values.FirstOrDefault(x => !takenDevices.ContainsKey(x.GuidId) && x.Model == request.DeviceType);

                if (device != null)
                {
                    takenDevices.TryAdd(device.GuidId, "");
                    obtainDeviceList.Add(device);
                }
                return obtainDeviceList;
            }
            else if (!request.ObtainNewDevice && request.DeviceIds != null && request.DeviceIds.Count > 0)
            {
                foreach (var id in request.DeviceIds)
                {
                    // This lookup does not check takenDevices, so a device already claimed is
                    // returned again. GetOrAdd leaves an existing claim unchanged.
                    var device = devices.Values.FirstOrDefault(x => x.GuidId == id);
                    if (device != null)
                    {
                        takenDevices.GetOrAdd(device.GuidId, "");
                        obtainDeviceList.Add(device);
                    }
                    else
                    {
                        // An unknown id is logged and skipped, and the remaining ids are still
                        // processed. The returned list can therefore be shorter than DeviceIds.
                        Logger.Error("Device with id {Id} not found or already taken.", id);
                    }
                }

                return obtainDeviceList;
            }
            else if (!request.ObtainNewDevice && request.DeviceIds != null && request.DeviceIds.Count == 0)
            {
                // ToList takes a snapshot first, so the returned list holds exactly the devices
                // that were unclaimed when the scan ran.
                var availableDevices = devices.Values.Where(x => !takenDevices.ContainsKey(x.GuidId)).ToList();

                foreach (var device in availableDevices)
                {
                    takenDevices.TryAdd(device.GuidId, "");
                }
                return availableDevices;
            }

            Logger.Error("Invalid request: device ids is null and obtain new device is false");
            return null;
        }

        /// <summary>
        /// Every generated device gets the same model string plus an IP and FQDN from the network
        /// manager. The buckets are filled strictly in order: Immediate first, then Middle, then
        /// Never. For example, with counts 2, 3 and 1 and six devices, devices 1–2 are Immediate,
        /// 3–5 are Middle and 6 is Never. If three devices were already loaded and only three are
        /// generated, two are Immediate, one is Middle and none is Never.
        /// </summary>
        private void InitDeviceStateType4(int totalDeviceCount, AppSettings settingsConfig)
        {
            Logger.Information("Adding {TotalDeviceCount} devices of type SATO@@PW208NX@@8", totalDeviceCount);

            Random rng = new Random();
            int wifiDeviceNumber = settingsConfig.WiFiDeviceNumber;
            string serverAddress = settingsConfig.ServerAddress;

            int immediateCount = settingsConfig.BluetoothSimulatorConfig.AvailabilityImmediateCount;
            int middleCount = settingsConfig.BluetoothSimulatorConfig.AvailabilityMiddleCount;
            int neverCount = settingsConfig.BluetoothSimulatorConfig.AvailabilityNeverCount;

            for (int i = 0; i < totalDeviceCount; i++)
            {
                // An address and FQDN are taken even when AddDevice later fails. A failed creation
                // therefore still uses up one value from the manager.
                string deviceIp = networkManager.GetIpAddress();
                string deviceFqdn = networkManager.GetFQDN();
                // This overload returns null only when creation or InitDevice throws, and that
                // case is logged below.
                var device = AddDevice(wifiDeviceNumber, serverAddress, "SATO@@PW208NX@@8", deviceIp, deviceFqdn);

                if (device != null)
                {
                    if (immediateCount > 0)
                    {
                        device.AvailabilityGroup = "Immediate";
                        device.AvailabilityTime = DateTime.UtcNow;
                        immediateCount--;
                    }
                    else if (middleCount > 0)
                    {
                        device.AvailabilityGroup = "Middle";
                        // Random.Next excludes its upper bound, so adding 1 makes the configured
                        // maximum reachable. For example, min 2 and max 5 give offsets of 2 to 5
                        // hours. The minimum must not exceed the maximum plus one, or Random.Next
                        // throws and initialization stops.
                        int h = rng.Next(
                            settingsConfig.BluetoothSimulatorConfig.AvailabilityMiddleMinTime,
                            settingsConfig.BluetoothSimulatorConfig.AvailabilityMiddleMaxTime + 1
                        );
                        device.AvailabilityTime = DateTime.UtcNow.AddHours(h);
                        middleCount--;
                    }
                    else if (neverCount > 0)
                    {
                        device.AvailabilityGroup = "Never";
                        // DateTime.MaxValue marks a device that never becomes available.
                        device.AvailabilityTime = DateTime.MaxValue;
                        neverCount--;
                    }
                    else
                    {
                        Logger.Warning("No more availability buckets left for device {DeviceDeviceId}. Defaulting to Immediate.", device.deviceId);
                        device.AvailabilityGroup = "Immediate";
                        device.AvailabilityTime = DateTime.UtcNow;
                    }
                }
                else
                {
                    Logger.Error("Failed to create a device (returned null). IP: {Ip}", deviceIp);
                }
            }
        }

        /// <summary>
        /// Devices are read from the "BluetoothSimulator" directory. Entries that are null, not
        /// initialized or that repeat an existing GuidId are rejected by AddDevice and dropped
        /// without a log entry.
        /// </summary>
        public void LoadDevicesFromFile()
        {
            foreach (var device in Simulator.LoadSimulatorsFromDir<Simulators.Common.BluetoothDevice.BluetoothDevice>("BluetoothSimulator"))
            {
                AddDevice(device);
            }
        }

        /// <summary>
        /// This returns null for an unknown id. A null id would make
        /// ConcurrentDictionary.TryGetValue throw ArgumentNullException, so callers must pass a
        /// non-null id.
        /// </summary>
        public Simulators.Common.BluetoothDevice.BluetoothDevice GetDevice(string deviceId)
        {
            if (devices.TryGetValue(deviceId, out var device))
            {
                return device;
            }
            return null;
        }

        /// <summary>
        /// Each device is reduced to GuidId, SerialNumber, Model and Cloud under a "printers"
        /// array. An empty map still produces an empty array and logs a warning.
        /// </summary>
        public BluetoothDiscoveryResponse GetDevices()
        {
            BluetoothDiscoveryResponse response = new BluetoothDiscoveryResponse();
            if (devices.IsEmpty)
            {
                Logger.Warning("No devices found");
                response.Success = false;
            }
            var reducedDevices = devices.Values.Select(d => new { d.GuidId, d.SerialNumber, d.Model, d.Cloud });
            response.Success = true;

            var jsonOptions = new JsonSerializerOptions
            {
                PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
            };
            // The camelCase policy turns the projected names into guidId, serialNumber, model and
            // cloud. The serialized text is parsed back into a JsonNode so it can be stored inside
            // the JsonObject.
            response.Value = new JsonObject() { ["printers"] = JsonNode.Parse(JsonSerializer.Serialize(reducedDevices, jsonOptions)) };

            return response;
        }

        public List<Simulators.Common.BluetoothDevice.BluetoothDevice> GetAllDevices()
        {
            // The caller gets a snapshot copy, so later additions to the map do not appear in it.
            return devices.Values.ToList();
        }

        /// <summary>
        /// A negative period is treated as zero. Zero stops any running timer but keeps it
        /// undisposed. The bucket size is clamped before it is stored, so 150 becomes 100 and -5
        /// becomes 0. The new percentage applies even when the timer is stopped.
        /// </summary>
        public void ConfigureConnectionStatusAlerts(int periodMs, int bucketSize)
        {
            if (periodMs < 0)
            {
                periodMs = 0; // disable timer
            }

            bucketSize = Math.Clamp(bucketSize, 0, 100);

            Logger.Debug("Bluetooth connection status alerts will come ever {PeriodMs} milliseconds for {BucketSize} percent of bluetooth devices", periodMs, bucketSize);

            ConnectionStatusBucketSizeInPercent = bucketSize;
            if (periodMs == 0)
            {
                ConnectionStatusTimer?.Stop();
                return;
            }
            // Each call with a positive period stops and disposes any previous timer, then
            // creates and starts a new one.
            ConnectionStatusTimer?.Stop();
            ConnectionStatusTimer?.Dispose();
            ConnectionStatusTimer = new System.Timers.Timer(TimeSpan.FromMilliseconds(periodMs));
            // System.Timers.Timer raises Elapsed repeatedly on thread-pool threads. If one run
            // takes longer than the period, runs can overlap.
            ConnectionStatusTimer.Elapsed += async (sender, e) => await SendConnectionStatusAlerts(sender, e);
            ConnectionStatusTimer.Start();
        }

        /// <summary>
        /// When the device exists, the Complete message carries the whole device serialized to
        /// JSON. When it does not, an Error message with no device is sent. An empty id returns
        /// without sending anything. Any exception, including cancellation during sending, is
        /// logged and not rethrown.
        /// </summary>
        public async Task GetDeviceStateAsync(string deviceId, Operation operation, CancellationToken cancellationToken)
        {
            try
            {
                if (string.IsNullOrEmpty(deviceId))
                {
                    Logger.Error("DeviceId is null or empty.");
                    return;
                }

                Logger.Information("Retrieving device state for deviceId: {DeviceId}", deviceId);

                WebhookQueuebleMessage message;

                if (devices.TryGetValue(deviceId, out var device))
                {
                    message = new WebhookQueuebleMessage("Complete", operation, device, JsonSerializer.SerializeToNode(device));
                }
                else
                {
                    Logger.Error("Device not found for deviceId: {DeviceId}", deviceId);
                    message = new WebhookQueuebleMessage("Error", operation, null, "", "Device not found");
                }

                Logger.Information("Sending WebhookQueuebleMessage for device: {DeviceId}", deviceId);
                await ChannelService.SendWebhookMessageAsync(message, Protocol.bt, cancellationToken).ConfigureAwait(false);
                Logger.Information("WebhookQueuebleMessage sent for device: {DeviceId}", deviceId);
            }
            catch (Exception e)
            {
                Logger.Error(e, "GetDeviceStateAsync exception");
            }
        }

        public async Task GetDeviceFolderAsync(string deviceId, Operation operation, CancellationToken cancellationToken)
        {
            try
            {
                if (string.IsNullOrEmpty(deviceId))
                {
                    Logger.Error("DeviceId is null or empty.");
                    return;
                }

                Logger.Information("Retrieving device folder for deviceId: {DeviceId}", deviceId);

                WebhookQueuebleMessage message;

                if (devices.TryGetValue(deviceId, out var device))
                {
                    BluetoothFileList files = new BluetoothFileList();

                    // The listing always holds ten default-constructed FileItem entries, whatever
                    // device is asked.
                    for (int i = 0; i < 10; i++)
                        files.files.Add(new FileItem());

                    message = new WebhookQueuebleMessage("Complete", operation, device, JsonSerializer.SerializeToNode(files));
                }
                else
                {
                    Logger.Error("Device not found for deviceId: {DeviceId}", deviceId);
                    message = new WebhookQueuebleMessage("Error", operation, null, "", "Device not found");
                }

                Logger.Information("Sending WebhookQueuebleMessage for device folder: {DeviceId}", deviceId);
                await ChannelService.SendWebhookMessageAsync(message, Protocol.bt, cancellationToken).ConfigureAwait(false);
                Logger.Information("WebhookQueuebleMessage sent for device folder: {DeviceId}", deviceId);
            }
            catch (Exception e)
            {
                Logger.Error(e, "GetDeviceFolderAsync exception");
            }
        }

        public async Task GetDeviceCertificatesAsync(string deviceId, Operation operation, CancellationToken cancellationToken)
        {
            try
            {
                if (string.IsNullOrEmpty(deviceId))
                {
                    Logger.Error("DeviceId is null or empty.");
                    return;
                }

                Logger.Information("Retrieving device folder for deviceId: {DeviceId}", deviceId);

                WebhookQueuebleMessage message;

                if (devices.TryGetValue(deviceId, out var device))
                {
                    BluetoothCertificateList certificates = new BluetoothCertificateList();

                    // As with the folder listing, the response is always ten default-constructed
                    // CertificateItem entries.
                    for (int i = 0; i < 10; i++)
                        certificates.certificates.Add(new CertificateItem());

                    message = new WebhookQueuebleMessage("Complete", operation, device, JsonSerializer.SerializeToNode(certificates));
                }
                else
                {
                    Logger.Error("Device not found for deviceId: {DeviceId}", deviceId);
                    message = new WebhookQueuebleMessage("Error", operation, null, "", "Device not found");
                }

                Logger.Information("Sending WebhookQueuebleMessage for device folder: {DeviceId}", deviceId);
                await ChannelService.SendWebhookMessageAsync(message, Protocol.bt, cancellationToken).ConfigureAwait(false);
                Logger.Information("WebhookQueuebleMessage sent for device folder: {DeviceId}", deviceId);
            }
            catch (Exception e)
            {
                Logger.Error(e, "GetDeviceFolderAsync exception");
            }
        }

        /// <summary>
        /// This only acknowledges the request: the device is left unchanged and a Complete message
        /// with an empty payload is sent.
        /// </summary>
        public async Task RebootDeviceAsync(string deviceId, Operation operation, CancellationToken cancellationToken)
        {
            try
            {
                if (string.IsNullOrEmpty(deviceId))
                {
                    Logger.Error("DeviceId is null or empty.");
                    return;
                }

                Logger.Information("Rebooting device for deviceId: {DeviceId}", deviceId);

                WebhookQueuebleMessage message;

                if (devices.TryGetValue(deviceId, out var device))
                {
                    message = new WebhookQueuebleMessage("Complete", operation, device, "");
                }
                else
                {
                    Logger.Error("Device not found for deviceId: {DeviceId}", deviceId);
                    message = new WebhookQueuebleMessage("Error", operation, null, "", "Device not found");
                }

                Logger.Information("Sending WebhookQueuebleMessage for device reboot: {DeviceId}", deviceId);
                await ChannelService.SendWebhookMessageAsync(message, Protocol.bt, cancellationToken).ConfigureAwait(false);
                Logger.Information("WebhookQueuebleMessage sent for device reboot: {DeviceId}", deviceId);
            }
            catch (Exception e)
            {
                Logger.Error(e, "RebootDeviceAsync exception");
            }
        }

        /// <summary>
        /// This acknowledges like RebootDeviceAsync: the stored device is not altered and a
        /// Complete message with an empty payload is sent.
        /// </summary>
        public async Task FactoryResetAsync(string deviceId, BluetoothFactoryResetBody body, Operation operation, CancellationToken cancellationToken)
        {
            try
            {
                if (string.IsNullOrEmpty(deviceId))
                {
                    Logger.Error("DeviceId is null or empty.");
                    return;
                }

                Logger.Information("Performing factory reset for deviceId: {DeviceId}", deviceId);

                WebhookQueuebleMessage message;

                if (devices.TryGetValue(deviceId, out var device))
                {
                    message = new WebhookQueuebleMessage("Complete", operation, device, "");
                }
                else
                {
                    Logger.Error("Device not found for deviceId: {DeviceId}", deviceId);
                    message = new WebhookQueuebleMessage("Error", operation, null, "", "Device not found");
                }

                Logger.Information("Sending WebhookQueuebleMessage for device factory reset: {DeviceId}", deviceId);
                await ChannelService.SendWebhookMessageAsync(message, Protocol.bt, cancellationToken).ConfigureAwait(false);
                Logger.Information("WebhookQueuebleMessage sent for device factory reset: {DeviceId}", deviceId);
            }
            catch (Exception e)
            {
                Logger.Error(e, "FactoryResetAsync exception");
            }
        }

        public async Task InstallFirmwareAsync(string deviceId, DownloadFileBody body, Operation operation, CancellationToken cancellationToken)
        {
            try
            {
                if (string.IsNullOrEmpty(deviceId))
                {
                    Logger.Error("DeviceId is null or empty.");
                    return;
                }

                Logger.Information("Installing firmware for deviceId: {DeviceId}", deviceId);

                WebhookQueuebleMessage message;

                if (devices.TryGetValue(deviceId, out var device))
                {
                    // The firmware version moves only when FileService reports success. The Error
                    // message on failure still carries the device, unlike the not-found case.
                    if (await FileService.InstallFirmwareAsync(body, Protocol.bt, deviceId, device.Model))
                    {
                        device.UpdateFirmwareVersion();
                        message = new WebhookQueuebleMessage("Complete", operation, device, "");
                    }
                    else
                    {
                        message = new WebhookQueuebleMessage("Error", operation, device, "", "Error during Firmware Update");
                    }
                }
                else
                {
                    Logger.Error("Device not found for deviceId: {DeviceId}", deviceId);
                    message = new WebhookQueuebleMessage("Error", operation, null, "", "Device not found");
                }

                Logger.Information("Sending WebhookQueuebleMessage for firmware installation: {DeviceId}", deviceId);
                await ChannelService.SendWebhookMessageAsync(message, Protocol.bt, cancellationToken).ConfigureAwait(false);
                Logger.Information("WebhookQueuebleMessage sent for firmware installation: {DeviceId}", deviceId);
            }
            catch (Exception e)
            {
                Logger.Error(e, "InstallFirmwareAsync exception");
            }
        }

        /// <summary>
        /// This is acknowledged only: the device stays in the map and keeps appearing in listings
        /// and connection-status alerts.
        /// </summary>
        public async Task ShutdownDeviceAsync(string deviceId, Operation operation, CancellationToken cancellationToken)
        {
            try
            {
                if (string.IsNullOrEmpty(deviceId))
                {
                    Logger.Error("DeviceId is null or empty.");
                    return;
                }

                Logger.Information("Shutting down device for deviceId: {DeviceId}", deviceId);

                WebhookQueuebleMessage message;

                if (devices.TryGetValue(deviceId, out var device))
                {
                    message = new WebhookQueuebleMessage("Complete", operation, device, "");
                }
                else
                {
                    Logger.Error("Device not found for deviceId: {DeviceId}", deviceId);
                    message = new WebhookQueuebleMessage("Error", operation, null, "", "Device not found");
                }

                Logger.Information("Sending WebhookQueuebleMessage for device shutdown: {DeviceId}", deviceId);
                await ChannelService.SendWebhookMessageAsync(message, Protocol.bt, cancellationToken).ConfigureAwait(false);
                Logger.Information("WebhookQueuebleMessage sent for device shutdown: {DeviceId}", deviceId);
            }
            catch (Exception e)
            {
                Logger.Error(e, "ShutdownDeviceAsync exception");
            }
        }

        public async Task PrintTestPageAsync(string deviceId, Operation operation, CancellationToken cancellationToken)
        {
            try
            {
                if (string.IsNullOrEmpty(deviceId))
                {
                    Logger.Error("DeviceId is null or empty.");
                    return;
                }

                Logger.Information("Printing test page for deviceId: {DeviceId}", deviceId);

                WebhookQueuebleMessage message;

                if (devices.TryGetValue(deviceId, out var device))
                {
                    message = new WebhookQueuebleMessage("Complete", operation, device, "");
                }
                else
                {
                    Logger.Error("Device not found for deviceId: {DeviceId}", deviceId);
                    // TryGetValue sets device to null when the lookup fails, so this Error message
                    // carries no device, just like the other methods.
                    message = new WebhookQueuebleMessage("Error", operation, device, "", "Device not found");
                }

                Logger.Information("Sending WebhookQueuebleMessage for printing test page: {DeviceId}", deviceId);
                await ChannelService.SendWebhookMessageAsync(message, Protocol.bt, cancellationToken).ConfigureAwait(false);
                Logger.Information("WebhookQueuebleMessage sent for printing test page: {DeviceId}", deviceId);
            }
            catch (Exception e)
            {
                Logger.Error(e, "PrintTestPageAsync exception");
            }
        }

        /// <summary>
        /// Only the Printing and Interface sections of the body are applied; the rest of the body
        /// is ignored. Each section is serialized, merged with the incoming one through
        /// MergeJsonNode, and deserialized back. Printing is assigned before Interface is merged,
        /// so a failure in the second step leaves the new Printing in place.
        /// </summary>
        public async Task ChangeSettingsAsync(string deviceId, Simulators.Common.BluetoothDevice.BluetoothDevice body, Operation operation, CancellationToken cancellationToken)
        {
            try
            {
                if (string.IsNullOrEmpty(deviceId))
                {
                    Logger.Error("DeviceId is null or empty.");
                    return;
                }

                Logger.Information("Changing settings for deviceId: {DeviceId}", deviceId);

                WebhookQueuebleMessage message;

                if (devices.TryGetValue(deviceId, out var device))
                {
                    try
                    {
                        // Update Printing section
                        JsonNode mergedValue = JsonSerializer.SerializeToNode(device.Printing);
                        JsonNode newPrinting = JsonSerializer.SerializeToNode(body.Printing);
                        mergedValue = device.MergeJsonNode(mergedValue, newPrinting);
                        device.Printing = JsonSerializer.Deserialize<Simulators.Common.BluetoothDevice.Printing>(mergedValue);

                        // Update Interface section
                        mergedValue = JsonSerializer.SerializeToNode(device.Interface);
                        JsonNode newInterface = JsonSerializer.SerializeToNode(body.Interface);
                        mergedValue = device.MergeJsonNode(mergedValue, newInterface);
                        device.Interface = JsonSerializer.Deserialize<Interface>(mergedValue);

                        message = new WebhookQueuebleMessage("Complete", operation, device, JsonSerializer.SerializeToNode(device));

                        // Notify WiFi simulator about Bluetooth device update
                        DeviceUpdateNotifier.NotifyBluetoothDeviceUpdated(deviceId, device);
                    }
                    catch (Exception e)
                    {
                        Logger.Error(e, "Failed to update settings for device {DeviceId}", deviceId);
                        message = new WebhookQueuebleMessage("Error", operation, null, "", "Error during reboot");
                    }
                }
                else
                {
                    Logger.Error("Device not found for deviceId: {DeviceId}", deviceId);
                    // Here device is null from the failed TryGetValue, so the message carries no
                    // device.
                    message = new WebhookQueuebleMessage("Error", operation, device, "", "Device not found");
                }

                Logger.Information("Sending WebhookQueuebleMessage for changing settings: {DeviceId}", deviceId);
                await ChannelService.SendWebhookMessageAsync(message, Protocol.bt, cancellationToken).ConfigureAwait(false);
                Logger.Information("WebhookQueuebleMessage sent for changing settings: {DeviceId}", deviceId);
            }
            catch (Exception e)
            {
                Logger.Error(e, "ChangeSettingsAsync exception");
            }
        }

        public async Task UpdateCertificatesAsync(string deviceId, UpdateCertificatesBody body, Operation operation, CancellationToken cancellationToken)
        {
            try
            {
                if (string.IsNullOrEmpty(deviceId))
                {
                    Logger.Error("DeviceId is null or empty.");
                    return;
                }

                Logger.Information("Updating certificates for deviceId: {DeviceId}", deviceId);

                WebhookQueuebleMessage message;

                if (devices.TryGetValue(deviceId, out var device))
                {
                    // Certificates are fetched through FileService in PEM format. Either result is
                    // reported with the device attached.
                    if (await FileService.DownloadCertificatesAsync(body, Protocol.bt, deviceId, device.Model, CertificateFormat.Pem))
                    {
                        message = new WebhookQueuebleMessage("Complete", operation, device, "");
                    }
                    else
                    {
                        message = new WebhookQueuebleMessage("Error", operation, device, "", "Error during reboot");
                    }
                }
                else
                {
                    Logger.Error("Device not found for deviceId: {DeviceId}", deviceId);
                    message = new WebhookQueuebleMessage("Error", operation, null, "", "Device not found");
                }

                Logger.Information("Sending WebhookQueuebleMessage for updating certificates: {DeviceId}", deviceId);
                await ChannelService.SendWebhookMessageAsync(message, Protocol.bt, cancellationToken).ConfigureAwait(false);
                Logger.Information("WebhookQueuebleMessage sent for updating certificates: {DeviceId}", deviceId);
            }
            catch (Exception e)
            {
                Logger.Error(e, "UpdateCertificatesAsync exception");
            }
        }

        /// <summary>
        /// With install false, nothing is changed and true is returned. The method never awaits, so
        /// the returned task already holds its result when it comes back.
        /// </summary>
        public async Task<bool> UpdateRootCertificateAsync(UpdateWebhookCertificateBody body, bool install, CancellationToken cancellationToken = default)
        {
            if (install)
            {
                return FileService.UpdateWebhookCertificate(body);
            }

            return true;
        }

        /// <summary>
        /// This differs from the other operations: for an unknown device, nothing is sent and only
        /// an error naming the operation token is logged. A known device gets an Error message with
        /// a null payload.
        /// </summary>
        public async Task ActionExpiredAsync(string deviceId, Operation operation, CancellationToken cancellationToken)
        {
            try
            {
                if (string.IsNullOrEmpty(deviceId))
                {
                    Logger.Error("DeviceId is null or empty.");
                    return;
                }

                if (!devices.TryGetValue(deviceId, out var device))
                {
                    Logger.Error("Failed to find a device with id {DeviceId} for expired operation {OperationOperationToken}", deviceId, operation.OperationToken);
                    return;
                }

                var message = new WebhookQueuebleMessage("Error", operation, device, null, "Transaction expired");

                Logger.Information("Sending WebhookQueuebleMessage for transaction expiration: {DeviceId}", deviceId);
                await ChannelService.SendWebhookMessageAsync(message, Protocol.bt, cancellationToken).ConfigureAwait(false);
                Logger.Information("WebhookQueuebleMessage sent for transaction expiration: {DeviceId}", deviceId);
            }
            catch (Exception e)
            {
                Logger.Error(e, "ShutdownDeviceAsync exception");
            }
        }

        /// <summary>
        /// Matching uses e.DeviceId as a key of the device map, so a SATO device id must equal a
        /// Bluetooth GuidId for the update to apply. Unknown ids are ignored. The work is mapped
        /// first to a Bluetooth device, then copied property by property onto the stored instance.
        /// </summary>
        private void OnSatoDeviceUpdated(object sender, SatoDeviceUpdatedEventArgs e)
        {
            // Fire-and-forget to avoid blocking the SATO update path
            _ = Task.Run(() =>
            {
                var dev = GetDevice(e.DeviceId);
                if (dev != null)
                {
                    var btDevice = SimulatorMappingHelper.MapSatoToBluetooth(e.UpdatedSatoDevice);
                    SimulatorMappingHelper.UpdateProperties(dev, btDevice);
                    Logger.Information("Bluetooth device {EDeviceId} updated from Sato changes.", e.DeviceId);
                }
            });
        }

        private async Task SendConnectionStatusAlerts(object sender, ElapsedEventArgs e)
        {
            // Integer division rounds down: 7 devices at 50 percent gives 3, and 1 device at 50
            // percent gives 0, so no alert is sent.
            int numClients = (devices.Count() * ConnectionStatusBucketSizeInPercent) / 100;

            var rng = new Random();
            // Ordering by random keys shuffles the devices, so each tick reports on a different
            // random subset. ToList takes the snapshot before any update is sent.
            foreach (var device in devices.Values.OrderBy(x => rng.Next()).Take(numClients).ToList())
            {
                ChannelService.SendConnectionStatusUpdate(device, Protocol.bt, default);
            }
        }

        /// <summary>
        /// This rejects null devices, devices whose Initialized check fails, and duplicate GuidIds,
        /// returning null for each. The counter rises only when the device was inserted.
        /// </summary>
        private Simulators.Common.BluetoothDevice.BluetoothDevice AddDevice(Simulators.Common.BluetoothDevice.BluetoothDevice device)
        {
            if (device == null || !device.Initialized())
            {
                return null;
            }
            if (!devices.TryAdd(device.GuidId, device))
            {
                return null;
            }
            Interlocked.Increment(ref deviceTypeCount);
            return device;
        }

        /// <summary>
        /// This creates a fresh device, initializes it with the model, IP and FQDN, and stores it
        /// under its GuidId. Any exception from creation or InitDevice is logged and null is
        /// returned, so the caller only sees null.
        /// </summary>
        private Simulators.Common.BluetoothDevice.BluetoothDevice AddDevice(int wifiDeviceNumber, string serverAddress, string deviceType, string ip, string fqdn)
        {
            try
            {
                var device = Simulators.Common.BluetoothDevice.BluetoothDevice.CreateDevice();
                device.InitDevice(deviceType, ip, true, fqdn);
                devices.TryAdd(device.GuidId, device);
                Interlocked.Increment(ref deviceTypeCount);
                return device;
            }
            catch (Exception e)
            {
                Logger.Error(e, "Failed to add device");
            }

            return null;
        }

        private string FindLargestIpAddressInDeviceDictionary()
        {
            // The map must be non-empty, because First throws otherwise. Every device must also
            // hold a parseable LAN IPv4 address, or IPAddress.Parse throws and initialization
            // stops. The starting entry is arbitrary, since enumeration order is unspecified.
            var key = devices.First().Key;
            foreach (var device in devices)
            {
                // Each device's address is compared with the current pick, and the key moves
                // whenever it is the larger one.
                if (IPExtensions.Compare(IPAddress.Parse(device.Value.Interface.Network.Wifi.Lan4IpAddress), IPAddress.Parse(devices[key].Interface.Network.Wifi.Lan4IpAddress)) == 1)
                {
                    key = device.Key;
                }
            }

            return key;
        }
    }
}
