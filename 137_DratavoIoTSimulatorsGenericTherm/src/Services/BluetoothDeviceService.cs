/*
 * Simulates a pool of Bluetooth devices and answers device operations by queueing webhook messages
 * through the channel service. InitializeDevices must run first: it sets up the file service and
 * the static NetworkManager, optionally reloads saved devices, and creates enough new devices to
 * reach the configured total. The devices dictionary is keyed by GuidId and shared by every public
 * method; takenDevices records which of those keys ObtainDeviceAsync has handed out. Each
 * operation handler looks up the device, builds a "Complete" or "Error" message, and sends it with
 * Protocol.bt. In multiprotocol mode, Sato device updates are copied into matching Bluetooth
 * devices, and settings changes here are announced back through DeviceUpdateNotifier.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Net;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;

using Serilog;

using Dratavo.IoT.Simulators.Common;
using Dratavo.IoT.Simulators.Common.BluetoothDevice;
using Dratavo.IoT.Simulators.Common.BluetoothDevice.Requests;
using Dratavo.IoT.Simulators.Common.BluetoothDevice.Responses;
using Dratavo.IoT.Simulators.Common.GenericSim;
using Dratavo.IoT.Simulators.Common.Telrivia.DTO;
using Dratavo.IoT.Simulators.GenericThermal.Config;
using Dratavo.IoT.Simulators.GenericThermal.Helpers;
using Dratavo.IoT.Simulators.GenericThermal.Models.Bodies;
using Dratavo.IoT.Simulators.GenericThermal.Models.BluetoothDevice;
using Dratavo.IoT.Simulators.GenericThermal.Models.Webhook;

using IConfiguration = Microsoft.Extensions.Configuration.IConfiguration;
using Timer = System.Timers.Timer;

namespace Dratavo.IoT.Simulators.GenericThermal.Services;

public class BluetoothDeviceService : IBluetoothDeviceService
{
    /// <summary>
    /// Logger tagged with this class as its source context, shared by all instances.
    /// </summary>
    private static readonly ILogger Logger = Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType);
    /// <summary>
    /// Replaced on every ConfigureConnectionStatusAlerts call, and the old timer is stopped and
    /// disposed first; null until that method runs.
    /// </summary>
    private Timer? ConnectionStatusTimer { get; set; }
    /// <summary>
    /// Percentage from 0 to 100 of devices that get a connection status alert on each timer tick;
    /// set before the timer starts.
    /// </summary>
    private int ConnectionStatusBucketSizeInPercent { get; set; }

    /// <summary>
    /// Static, so it is shared by every instance of this service. It is raised through
    /// Interlocked.Increment each time an AddDevice overload registers a device, and
    /// InitializeDevices subtracts it from the configured total.
    /// </summary>
    public static int deviceTypeCount = 0;
    /// <summary>
    /// All simulated devices, keyed by GuidId, which is also the deviceId that the operation
    /// handlers look up.
    /// </summary>
    private readonly ConcurrentDictionary<string, BluetoothDevice> devices = [];
    /// <summary>
    /// Used as a set of GuidIds already handed out by ObtainDeviceAsync; the string value is always
    /// empty.
    /// </summary>
    private readonly ConcurrentDictionary<string, string> takenDevices = [];
    private readonly IChannelService ChannelService;
    private readonly IFileService FileService;
    private AppSettings Settings;
    /// <summary>
    /// Static and rebuilt on every InitializeDevices call; InitDeviceStateType4 draws each new
    /// device's IP address and FQDN from it, so it must exist before that method runs.
    /// </summary>
    private static NetworkManager networkManager;

    public BluetoothDeviceService(
        IChannelService channelService,
        IConfiguration configuration,
        IFileService fileService)
    {
        ChannelService = channelService;
        FileService = fileService;
        // Settings are read once here; InitializeDevices works from the AppSettings passed to it
        // instead.
        Settings = configuration.GetSection("AppSettings").Get<AppSettings>();
        if (Settings != null && Settings.MultiprotocolMode)
        {
            // The Sato update handler is attached only when the settings load and
            // MultiprotocolMode is on; otherwise Sato changes never reach these devices.
            DeviceUpdateNotifier.SatoDeviceUpdated += OnSatoDeviceUpdated;
        }
    }

    public void InitializeDevices(AppSettings settingsConfig)
    {
        if (settingsConfig != null)
        {
            // File download options are set before any device exists, so later firmware and
            // certificate calls use this configuration.
            FileService.InitDownloadFileOptions(settingsConfig);
            var stopwatch = new Stopwatch();
            // The network manager is built before devices are loaded, because the reload step
            // below moves its starting address.
            networkManager = new(settingsConfig.IpAddressRangeStart, settingsConfig.FqdnPrefix, settingsConfig.FqdnSuffix, settingsConfig.FqdnRangeMin, settingsConfig.FqdnRangeMax);
            stopwatch.Start();

            // add devices from persitent storage
            if (settingsConfig.UsePersistentDeviceInfoOnStart)
            {
                Logger.Information("Loading Devices From File");
                // Loading first lets the saved devices count toward deviceTypeCount, so the
                // subtraction below creates only the shortfall.
                LoadDevicesFromFile();

                if (devices.Count > 0)
                {
                    // The returned value is a dictionary key, and the indexer below reads that
                    // device's WiFi LAN address so new addresses continue after it.
                    string largestIp = FindLargestIpAddressInDeviceDictionary();
                    // now that we have the largets ip, we need to update the NetworkManager to start generating after that ip
                    networkManager.ChangeStartingIpAddress(devices[largestIp].Interface.Network.Wifi.Lan4IpAddress);
                }
            }


            // Target total minus devices already registered. Example: counts 5, 3 and 2 with 4
            // devices loaded gives 10 - 4 = 6 new devices; if more were loaded than configured,
            // the result is zero or negative and nothing is created.
            int toBeAdded = settingsConfig.BluetoothSimulatorConfig.AvailabilityImmediateCount + settingsConfig.BluetoothSimulatorConfig.AvailabilityMiddleCount +
                            settingsConfig.BluetoothSimulatorConfig.AvailabilityNeverCount - deviceTypeCount;

            #region device initializers

            // The type-4 initializer is the only device type created here, so every generated
            // device gets the same model string.
            if (toBeAdded > 0)
                InitDeviceStateType4(toBeAdded, settingsConfig);
            
            #endregion

            // only save if there are any devices
            if (settingsConfig.PersistDeviceInfo && deviceTypeCount > 0)
            {
                Logger.Information("saving new devices to disk");
                // Saves the whole dictionary, loaded devices included, once any device is
                // registered.
                Simulator.SaveSimulatorsToFile(devices.Values, false);
            }
            stopwatch.Stop();
            Logger.Information("Finished Initialize in {WatchElapsedMilliseconds} Milliseconds", stopwatch.ElapsedMilliseconds);
        }
        else
        {
            // With no settings nothing is created, and networkManager keeps whatever value it had
            // before.
            Logger.Warning("Failed to initialize devices; settings config is null");
            
        }
    }

    /// <summary>
    /// Locks new(not taken) devices with passed query parameters.
    /// </summary>
    ////obtainNewDevice: required. If true simulator will lock unused device(not obtained in the past).
    ////deviceType: required if obtainNewDevice is true. Obtains a simulator with a specified device type.
    ////deviceIds: required if obtainNewDevice is false. An array of devices to obtain, or empty to obtain all devices not yet taken.
    public async Task<List<BluetoothDevice>> ObtainDeviceAsync(ObtainDeviceRequest request, CancellationToken cancellationToken)
    {
        // Each successful branch returns a list, possibly empty; only a request that matches no
        // branch gets null.
        var returnDevices = new List<BluetoothDevice>();

        // New-device mode takes the first untaken device whose Model equals the requested type and
        // marks it taken; if none match, an empty list is returned.
        if (request.ObtainNewDevice && !string.IsNullOrEmpty(request.DeviceType))
        {
            var device = devices.Values.FirstOrDefault(x => !takenDevices.ContainsKey(x.GuidId) && x.Model == request.DeviceType);
            if (device != null)
            {
                takenDevices.TryAdd(device.GuidId, "");
                returnDevices.Add(device);
            }
            return returnDevices;
        }
        else if (!request.ObtainNewDevice && request.DeviceIds != null && request.DeviceIds.Count > 0)
        {
            // Explicit-id mode looks up each id by GuidId and marks it taken. GetOrAdd leaves an
            // existing entry unchanged, so ids that were already taken are still returned.
            foreach (var id in request.DeviceIds)
            {
                var device = devices.Values.FirstOrDefault(x => x.GuidId == id);
                if (device != null)
                {
                    takenDevices.GetOrAdd(device.GuidId, "");
                    returnDevices.Add(device);
                }
                else
                {
                    Logger.Error("Device with id {Id} not found or already taken.", id);
                }
            }
            return returnDevices;
        }
        else if (!request.ObtainNewDevice && request.DeviceIds != null && request.DeviceIds.Count == 0)
        {
            // An empty id list takes every device not yet taken, marks each of them, and returns
            // that snapshot.
            var untaken = devices.Values.Where(x => !takenDevices.ContainsKey(x.GuidId)).ToList();
            foreach (var dev in untaken)
            {
                takenDevices.TryAdd(dev.GuidId, "");
            }
            return untaken;
        }

        // Reached when ObtainNewDevice is true with an empty DeviceType, or when it is false and
        // DeviceIds is null.
        Logger.Error("Invalid request: device ids is null and obtain new device is false");

        return null;
    }

    /// <summary>
    /// Creates totalDeviceCount devices and gives each an availability group in order: all
    /// Immediate slots first, then Middle, then Never. The counters start from the full configured
    /// counts, not from counts reduced by loaded devices.
    /// </summary>
    private void InitDeviceStateType4(int totalDeviceCount, AppSettings settingsConfig)
    {
        Logger.Information("Adding {TotalDeviceCount} devices of type SATO@@PW208NX@@8", totalDeviceCount);
        // One Random instance for the whole loop, so the Middle offsets come from one sequence.
        Random rng = new();

        int wifiDeviceNumber = settingsConfig.WiFiDeviceNumber;
        string serverAddress = settingsConfig.ServerAddress;

        // Create local counters from config
        int immediateCount = settingsConfig.BluetoothSimulatorConfig.AvailabilityImmediateCount;
        int middleCount = settingsConfig.BluetoothSimulatorConfig.AvailabilityMiddleCount;
        int neverCount = settingsConfig.BluetoothSimulatorConfig.AvailabilityNeverCount;

        // The IP address and FQDN are drawn from the network manager on every pass, including
        // passes whose device creation then fails.
        for (int i = 0; i < totalDeviceCount; i++)
        {
            // Ensure that ipAddress and fqdn are defined before calling AddDevice.
            string ipAddress = networkManager.GetIpAddress();
            string fqdn = networkManager.GetFQDN();

            // A null result means device creation threw and was logged inside AddDevice; that
            // device is skipped and gets no bucket.
            var device = AddDevice(wifiDeviceNumber, serverAddress, "SATO@@PW208NX@@8", ipAddress, fqdn);
            if (device == null)
            {
                Logger.Error("Failed to create a device (returned null). IP: {Ip}", ipAddress);
                continue;
            }

            // Assign availability bucket based on respective counts from config:
            if (immediateCount > 0)
            {
                device.AvailabilityGroup = "Immediate";
                device.AvailabilityTime = DateTime.UtcNow;
                // Example with counts 5, 3 and 2 and 6 devices to add: devices 1 to 5 become
                // Immediate and device 6 becomes Middle, so no device here becomes Never.
                immediateCount--;
            }
            else if (middleCount > 0)
            {
                device.AvailabilityGroup = "Middle";
                // Random offset between the configured min and max hours.
                int offsetHours = rng.Next(settingsConfig.BluetoothSimulatorConfig.AvailabilityMiddleMinTime, settingsConfig.BluetoothSimulatorConfig.AvailabilityMiddleMaxTime + 1);
                device.AvailabilityTime = DateTime.UtcNow.AddHours(offsetHours);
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
                // This should not happen if totalDeviceCount equals the sum of bucket counts.
                Logger.Warning("No more availability buckets left for device {DeviceDeviceId}. Defaulting to Immediate.", device.deviceId);
                device.AvailabilityGroup = "Immediate";
                device.AvailabilityTime = DateTime.UtcNow;
            }
        }
    }

    public void LoadDevicesFromFile()
    {
        // Each loaded device goes through the validating AddDevice overload, so uninitialized
        // entries and duplicate GuidIds are dropped without raising the count.
        foreach (BluetoothDevice bluetoothDevice in Simulator.LoadSimulatorsFromDir<BluetoothDevice>("BluetoothSimulator", true))
        {
            AddDevice(bluetoothDevice);
        }
    }

    /// <summary>
    /// Returns null when no device has this GuidId.
    /// </summary>
    public BluetoothDevice? GetDevice(string deviceId)
    {
        if (devices.TryGetValue(deviceId, out BluetoothDevice? GenericThermalDevice))
            return GenericThermalDevice;

        return null;
    }

    public BluetoothDiscoveryResponse GetDevices()
    {
        BluetoothDiscoveryResponse response = new();
        // An empty pool is only logged; Success is set to true below in both cases, and "printers"
        // then holds an empty array.
        if (devices.IsEmpty)
        {
            Logger.Warning("No devices found");
            response.Success = false;
        }

        // Only GuidId, SerialNumber, Model and Cloud are exposed, in camelCase, under a "printers"
        // property.
        var devicesList = devices.Values.Select(d => new { d.GuidId, d.SerialNumber, d.Model, d.Cloud });

        response.Success = true;
        var options = new JsonSerializerOptions { PropertyNamingPolicy = JsonNamingPolicy.CamelCase };
        response.Value = new JsonObject
        {
            ["printers"] = JsonNode.Parse(JsonSerializer.Serialize(devicesList, options))
        };

        return response;
    }

    /// <summary>
    /// Returns a new list copied from the dictionary's values at call time, so later adds do not
    /// change it.
    /// </summary>
    public List<BluetoothDevice> GetAllDevices()
    {
        return devices.Values.ToList();
    }

    public void ConfigureConnectionStatusAlerts(int periodMs, int bucketSize)
    {
        // Negative periods are raised to 0, and the bucket is clamped to 0 to 100 percent before
        // it is stored.
        if (periodMs < 0)
            periodMs = 0;

        bucketSize = Math.Clamp(bucketSize, 0, 100);

        Logger.Debug("Bluetooth connection status alerts will come ever {PeriodMs} milliseconds for {BucketSize} percent of bluetooth devices", periodMs, bucketSize);

        ConnectionStatusBucketSizeInPercent = bucketSize;
        ConnectionStatusTimer?.Stop();
        ConnectionStatusTimer?.Dispose();
        ConnectionStatusTimer = new Timer(TimeSpan.FromMilliseconds(periodMs));
        // The handler is an async lambda on a System.Timers event, so ticks run on thread-pool
        // threads and may overlap if one send takes longer than the period.
        ConnectionStatusTimer.Elapsed += async (sender, e) => await SendConnectionStatusAlerts(sender, e);
        ConnectionStatusTimer.Start();
    }

    /// <summary>
    /// Sends the full serialized device as the webhook payload, or an Error message with no device
    /// when the id is unknown. Every exception is caught and logged, so the returned task always
    /// completes normally.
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

            WebhookQueuebleMessage webhookQueueableMessage;
            if (devices.TryGetValue(deviceId, out var device))
            {
                webhookQueueableMessage = new WebhookQueuebleMessage("Complete", operation, device, JsonSerializer.SerializeToNode(device, JsonSerializerOptions.Default));
            }
            else
            {
                Logger.Error("Device not found for deviceId: {DeviceId}", deviceId);
                webhookQueueableMessage = new WebhookQueuebleMessage("Error", operation, null, "", "Device not found");
            }

            Logger.Information("Sending WebhookQueuebleMessage for device: {DeviceId}", deviceId);
            // The same send step ends every operation handler: the message goes to the channel
            // service tagged Protocol.bt.
            await ChannelService.SendWebhookMessageAsync(webhookQueueableMessage, Protocol.bt, cancellationToken).ConfigureAwait(false);
            Logger.Information("WebhookQueuebleMessage sent for device: {DeviceId}", deviceId);
        }
        catch (Exception ex)
        {
            Logger.Error(ex, "GetDeviceStateAsync exception");
        }
    }

    /// <summary>
    /// Does not read any real folder: a known device gets a list of ten default FileItem entries as
    /// its payload.
    /// </summary>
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

            WebhookQueuebleMessage webhookQueueableMessage;
            if (devices.TryGetValue(deviceId, out var device))
            {
                BluetoothFileList bluetoothFileList = new();
                for (int i = 0; i < 10; i++)
                {
                    bluetoothFileList.files.Add(new FileItem());
                }

                webhookQueueableMessage = new WebhookQueuebleMessage("Complete", operation, device, JsonSerializer.SerializeToNode(bluetoothFileList, JsonSerializerOptions.Default));
            }
            else
            {
                Logger.Error("Device not found for deviceId: {DeviceId}", deviceId);
                webhookQueueableMessage = new WebhookQueuebleMessage("Error", operation, null, "", "Device not found");
            }

            Logger.Information("Sending WebhookQueuebleMessage for device folder: {DeviceId}", deviceId);
            await ChannelService.SendWebhookMessageAsync(webhookQueueableMessage, Protocol.bt, cancellationToken).ConfigureAwait(false);
            Logger.Information("WebhookQueuebleMessage sent for device folder: {DeviceId}", deviceId);
        }
        catch (Exception ex)
        {
            Logger.Error(ex, "GetDeviceFolderAsync exception");
        }
    }
    /// <summary>
    /// Works like the folder handler, but sends ten default CertificateItem entries under
    /// certificates.
    /// </summary>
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

            WebhookQueuebleMessage webhookQueueableMessage;
            if (devices.TryGetValue(deviceId, out var device))
            {
                BluetoothCertificateList bluetoothCertificateList = new();
                for (int i = 0; i < 10; i++)
                {
                    bluetoothCertificateList.certificates.Add(new CertificateItem());
                }

                webhookQueueableMessage = new WebhookQueuebleMessage("Complete", operation, device, JsonSerializer.SerializeToNode(bluetoothCertificateList, JsonSerializerOptions.Default));
            }
            else
            {
                Logger.Error("Device not found for deviceId: {DeviceId}", deviceId);
                webhookQueueableMessage = new WebhookQueuebleMessage("Error", operation, null, "", "Device not found");
            }

            Logger.Information("Sending WebhookQueuebleMessage for device folder: {DeviceId}", deviceId);
            await ChannelService.SendWebhookMessageAsync(webhookQueueableMessage, Protocol.bt, cancellationToken).ConfigureAwait(false);
            Logger.Information("WebhookQueuebleMessage sent for device folder: {DeviceId}", deviceId);
        }
        catch (Exception ex)
        {
            Logger.Error(ex, "GetDeviceFolderAsync exception");
        }
    }

    /// <summary>
    /// Only acknowledges the request: a known device gets a Complete message with an empty payload,
    /// and the device itself is not changed.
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

            WebhookQueuebleMessage webhookQueueableMessage;
            if (devices.TryGetValue(deviceId, out var device))
            {
                webhookQueueableMessage = new WebhookQueuebleMessage("Complete", operation, device, "");
            }
            else
            {
                Logger.Error("Device not found for deviceId: {DeviceId}", deviceId);
                webhookQueueableMessage = new WebhookQueuebleMessage("Error", operation, null, "", "Device not found");
            }
            Logger.Information("Sending WebhookQueuebleMessage for device reboot: {DeviceId}", deviceId);
            await ChannelService.SendWebhookMessageAsync(webhookQueueableMessage, Protocol.bt, cancellationToken).ConfigureAwait(false);
            Logger.Information("WebhookQueuebleMessage sent for device reboot: {DeviceId}", deviceId);
        }
        catch (Exception ex)
        {
            Logger.Error(ex, "RebootDeviceAsync exception");
        }
    }

    /// <summary>
    /// The reset body is not read; a known device gets a Complete message with an empty payload.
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

            WebhookQueuebleMessage webhookQueueableMessage;
            if (devices.TryGetValue(deviceId, out var device))
            {
                webhookQueueableMessage = new WebhookQueuebleMessage("Complete", operation, device, "");
            }
            else
            {
                Logger.Error("Device not found for deviceId: {DeviceId}", deviceId);
                webhookQueueableMessage = new WebhookQueuebleMessage("Error", operation, null, "", "Device not found");
            }
            Logger.Information("Sending WebhookQueuebleMessage for device factory reset: {DeviceId}", deviceId);
            await ChannelService.SendWebhookMessageAsync(webhookQueueableMessage, Protocol.bt, cancellationToken).ConfigureAwait(false);
            Logger.Information("WebhookQueuebleMessage sent for device factory reset: {DeviceId}", deviceId);
        }
        catch (Exception ex)
        {
            Logger.Error(ex, "FactoryResetAsync exception");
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

            WebhookQueuebleMessage webhookQueueableMessage;
            if (devices.TryGetValue(deviceId, out var device))
            {
                // The download and install are left to FileService. UpdateFirmwareVersion runs
                // only when it reports success, and a failure still sends the device along with
                // its error text.
                if (await FileService.InstallFirmwareAsync(body, Protocol.bt, deviceId, device.Model, false))
                {
                    device.UpdateFirmwareVersion();
                    webhookQueueableMessage = new WebhookQueuebleMessage("Complete", operation, device, "");
                }
                else
                {
                    webhookQueueableMessage = new WebhookQueuebleMessage("Error", operation, device, "", "Error during Firmware Update");
                }
            }
            else
            {
                Logger.Error("Device not found for deviceId: {DeviceId}", deviceId);
                webhookQueueableMessage = new WebhookQueuebleMessage("Error", operation, null, "", "Device not found");
            }
            Logger.Information("Sending WebhookQueuebleMessage for firmware installation: {DeviceId}", deviceId);
            await ChannelService.SendWebhookMessageAsync(webhookQueueableMessage, Protocol.bt, cancellationToken).ConfigureAwait(false);
            Logger.Information("WebhookQueuebleMessage sent for firmware installation: {DeviceId}", deviceId);
        }
        catch (Exception ex)
        {
            Logger.Error(ex, "InstallFirmwareAsync exception");
        }
    }

    /// <summary>
    /// Acknowledges only; no device state changes. When the lookup fails, the device variable is
    /// null, so the Error message carries no device.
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

            WebhookQueuebleMessage webhookQueueableMessage;
            if (devices.TryGetValue(deviceId, out var device))
            {
                webhookQueueableMessage = new WebhookQueuebleMessage("Complete", operation, device, "");
            }
            else
            {
                Logger.Error("Device not found for deviceId: {DeviceId}", deviceId);
                webhookQueueableMessage = new WebhookQueuebleMessage("Error", operation, device, "", "Device not found");
            }
            Logger.Information("Sending WebhookQueuebleMessage for device shutdown: {DeviceId}", deviceId);
            await ChannelService.SendWebhookMessageAsync(webhookQueueableMessage, Protocol.bt, cancellationToken).ConfigureAwait(false);
            Logger.Information("WebhookQueuebleMessage sent for device shutdown: {DeviceId}", deviceId);
        }
        catch (Exception ex)
        {
            Logger.Error(ex, "ShutdownDeviceAsync exception");
        }
    }

    /// <summary>
    /// Acknowledges only, in the same way as the shutdown handler.
    /// </summary>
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

            WebhookQueuebleMessage webhookQueueableMessage;
            if (devices.TryGetValue(deviceId, out var device))
            {
                webhookQueueableMessage = new WebhookQueuebleMessage("Complete", operation, device, "");
            }
            else
            {
                Logger.Error("Device not found for deviceId: {DeviceId}", deviceId);
                webhookQueueableMessage = new WebhookQueuebleMessage("Error", operation, device, "", "Device not found");
            }
            Logger.Information("Sending WebhookQueuebleMessage for printing test page: {DeviceId}", deviceId);
            await ChannelService.SendWebhookMessageAsync(webhookQueueableMessage, Protocol.bt, cancellationToken).ConfigureAwait(false);
            Logger.Information("WebhookQueuebleMessage sent for printing test page: {DeviceId}", deviceId);
        }
        catch (Exception ex)
        {
            Logger.Error(ex, "PrintTestPageAsync exception");
        }
    }

    /// <summary>
    /// Merges only the Printing and Interface sections of body into the stored device, then replies
    /// with the whole updated device.
    /// </summary>
    public async Task ChangeSettingsAsync(string deviceId, BluetoothDevice body, Operation operation, CancellationToken cancellationToken)
    {
        try
        {
            if (string.IsNullOrEmpty(deviceId))
            {
                Logger.Error("DeviceId is null or empty.");
                return;
            }
            Logger.Information("Changing settings for deviceId: {DeviceId}", deviceId);

            WebhookQueuebleMessage webhookQueueableMessage;
            if (devices.TryGetValue(deviceId, out var device))
            {
                try
                {
                    // Update Printing object.
                    JsonNode existingPrintingNode = JsonSerializer.SerializeToNode(device.Printing);
                    JsonNode newPrintingNode = JsonSerializer.SerializeToNode(body.Printing);
                    existingPrintingNode = device.MergeJsonNode(existingPrintingNode, newPrintingNode);
                    device.Printing = JsonSerializer.Deserialize<Printing>(existingPrintingNode);

                    // Now update Interface object.
                    JsonNode existingInterfaceNode = JsonSerializer.SerializeToNode(device.Interface);
                    JsonNode newInterfaceNode = JsonSerializer.SerializeToNode(body.Interface);
                    existingInterfaceNode = device.MergeJsonNode(existingInterfaceNode, newInterfaceNode);
                    device.Interface = JsonSerializer.Deserialize<Interface>(existingInterfaceNode);

                    webhookQueueableMessage = new WebhookQueuebleMessage("Complete", operation, device, JsonSerializer.SerializeToNode(device, JsonSerializerOptions.Default));

                    // Notify that this device has been updated locally.
                    DeviceUpdateNotifier.NotifyBluetoothDeviceUpdated(deviceId, device);
                }
                catch (Exception ex)
                {
                    // A failure in either merge step is handled here, so the outer catch is not
                    // reached and an Error message is still sent.
                    Logger.Error(ex, "Failed to update settings for device {DeviceId}", deviceId);
                    webhookQueueableMessage = new WebhookQueuebleMessage("Error", operation, null, "", "Error during reboot");
                }
            }
            else
            {
                Logger.Error("Device not found for deviceId: {DeviceId}", deviceId);
                webhookQueueableMessage = new WebhookQueuebleMessage("Error", operation, device, "", "Device not found");
            }
            Logger.Information("Sending WebhookQueuebleMessage for changing settings: {DeviceId}", deviceId);
            await ChannelService.SendWebhookMessageAsync(webhookQueueableMessage, Protocol.bt, cancellationToken).ConfigureAwait(false);
            Logger.Information("WebhookQueuebleMessage sent for changing settings: {DeviceId}", deviceId);
        }
        catch (Exception ex)
        {
            Logger.Error(ex, "ChangeSettingsAsync exception");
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

            WebhookQueuebleMessage webhookQueueableMessage;
            if (devices.TryGetValue(deviceId, out var device))
            {
                // Certificate download is left to FileService in p12 format; its boolean result
                // decides between Complete and Error.
                if (await FileService.DownloadCertificatesAsync((UpdateCertificatesBody)body, Protocol.bt, deviceId, device.Model, Common.CertificateFormat.p12))
                {
                    webhookQueueableMessage = new WebhookQueuebleMessage("Complete", operation, device, "");
                }
                else
                {
                    webhookQueueableMessage = new WebhookQueuebleMessage("Error", operation, device, "", "Error during reboot");
                }
            }
            else
            {
                Logger.Error("Device not found for deviceId: {DeviceId}", deviceId);
                webhookQueueableMessage = new WebhookQueuebleMessage("Error", operation, null, "", "Device not found");
            }
            Logger.Information("Sending WebhookQueuebleMessage for updating certificates: {DeviceId}", deviceId);
            await ChannelService.SendWebhookMessageAsync(webhookQueueableMessage, Protocol.bt, cancellationToken).ConfigureAwait(false);
            Logger.Information("WebhookQueuebleMessage sent for updating certificates: {DeviceId}", deviceId);
        }
        catch (Exception ex)
        {
            Logger.Error(ex, "UpdateCertificatesAsync exception");
        }
    }

    /// <summary>
    /// When install is false, true is returned without calling FileService; otherwise the result of
    /// UpdateWebhookCertificate is returned. The method contains no await.
    /// </summary>
    public async Task<bool> UpdateRootCertificateAsync(UpdateWebhookCertificateBody body, bool install, CancellationToken cancellationToken = default)
    {
        return !install || FileService.UpdateWebhookCertificate(body);
    }

    /// <summary>
    /// Reports that an operation timed out as an Error message carrying the device. An unknown id
    /// is logged, and nothing is sent.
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

            // The payload is null here, not the empty string the other handlers pass.
            var webhookQueueableMessage = new WebhookQueuebleMessage("Error", operation, device, null, "Transaction expired");

            Logger.Information("Sending WebhookQueuebleMessage for transaction expiration: {DeviceId}", deviceId);
            await ChannelService.SendWebhookMessageAsync(webhookQueueableMessage, Protocol.bt, cancellationToken).ConfigureAwait(false);
            Logger.Information("WebhookQueuebleMessage sent for transaction expiration: {DeviceId}", deviceId);
        }
        catch (Exception ex)
        {
            Logger.Error(ex, "ShutdownDeviceAsync exception");
        }
    }

    #region private functions

    /// <summary>
    /// Runs only in multiprotocol mode. The work is queued on the thread pool and not awaited, so
    /// the event raiser returns at once and any exception in the task is not seen here.
    /// </summary>
    private void OnSatoDeviceUpdated(object sender, SatoDeviceUpdatedEventArgs e)
    {
        Task.Run(() =>
        {
            BluetoothDevice? bluetoothDevice = GetDevice(e.DeviceId);
            // A Sato update for an id that has no Bluetooth twin is ignored.
            if (bluetoothDevice is not null)
            {
                // The Sato device is mapped to Bluetooth property values, which are then copied
                // onto the existing object instead of replacing it.
                var bluetoothProps = SimulatorMappingHelper.MapSatoToBluetooth(e.UpdatedSatoDevice);
                SimulatorMappingHelper.UpdateProperties(bluetoothDevice, bluetoothProps);
                Logger.Information("Bluetooth device {EDeviceId} updated from Sato changes.", e.DeviceId);
            }
        });
        return;
    }

    private async Task  SendConnectionStatusAlerts(object sender, System.Timers.ElapsedEventArgs e)
    {
        var rng = new Random();
        // Integer math rounds down: 25 devices at 10 percent gives 250 / 100 = 2 alerts, and 5
        // devices at 10 percent gives 0.
        var bucketSize = devices.Count() * ConnectionStatusBucketSizeInPercent / 100;
        // Ordering by random keys shuffles the devices, so a different subset may be picked on
        // each tick; ToList takes a snapshot before any sends start.
        foreach (var deviceToSendAlertsFor in devices.Values.OrderBy(x => rng.Next()).Take(bucketSize).ToList())
        {
            // The update is sent with a default cancellation token, so nothing here can cancel it.
            ChannelService.SendConnectionStatusUpdate(deviceToSendAlertsFor, Protocol.bt, default);
        }
    }

    /// <summary>
    /// Used for devices loaded from disk. Returns null, without counting, when the device is null,
    /// reports not initialized, or its GuidId is already registered.
    /// </summary>
    private BluetoothDevice? AddDevice(BluetoothDevice device)
    {
        if (device is null || !device.Initialized())
            return null;

        if (!devices.TryAdd(device.GuidId, device))
            return null;

        // The count rises only after a successful insert.
        Interlocked.Increment(ref deviceTypeCount);
        return device;
    }

    /// <summary>
    /// Creates and initializes a new device with the given type, address and FQDN. Any exception is
    /// logged and turned into a null result, which InitDeviceStateType4 treats as a skipped device.
    /// </summary>
    private BluetoothDevice? AddDevice(int wifiDeviceNumber, string serverAddress, string deviceType, string? ip, string? fqdn)
    {
        try
        {
            var device = BluetoothDevice.CreateDevice();
            device.InitDevice(deviceType, ip, true, fqdn);  // claim ip here
            devices.TryAdd(device.GuidId, device);
            Interlocked.Increment(ref deviceTypeCount);
            return device;
        }
        catch (Exception Ex)
        {
            Logger.Error(Ex, "Failed to add device");
        }

        return null;
    }

    private string FindLargestIpAddressInDeviceDictionary()
    {
        // First throws on an empty dictionary; InitializeDevices calls this only when Count is
        // above 0.
        string largestIp = devices.First().Key;
        foreach (var device in devices)
        {
            // compare largestIp with the current ip in the dictionary
            if (IPAddress.Parse(device.Value.Interface.Network.Wifi.Lan4IpAddress).Compare(IPAddress.Parse(devices[largestIp].Interface.Network.Wifi.Lan4IpAddress)) == 1)
            {
                largestIp = device.Key;
            }
        }
        // Returns the dictionary key (GuidId) of the chosen device, not the address itself.
        return largestIp;
    }

    #endregion
}
