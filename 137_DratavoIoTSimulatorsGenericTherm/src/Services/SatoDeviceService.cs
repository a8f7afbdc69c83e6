/*
 * Keeps an in-memory set of simulated SATO devices and answers the REST calls that read or change
 * them. InitializeDevices must run first. It builds the shared NetworkManager, then either mirrors
 * the Bluetooth simulator's devices (multiprotocol mode) or loads saved devices and creates new
 * ones, and may then save them. The dictionary is keyed by each device's serial, so every deviceId
 * given to the API methods must be that serial. Settings changes go out through
 * DeviceUpdateNotifier, and in multiprotocol mode Bluetooth updates are copied back into the
 * matching device.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Net;
using System.Reflection;
using Serilog;
using Dratavo.IoT.Simulators.Common;
using Dratavo.IoT.Simulators.Common.BluetoothDevice;
using Dratavo.IoT.Simulators.Common.Telrivia;
using Dratavo.IoT.Simulators.Common.Telrivia.DTO;
using Dratavo.IoT.Simulators.GenericThermal.Config;
using Dratavo.IoT.Simulators.GenericThermal.Helpers;
using Dratavo.IoT.Simulators.GenericThermal.Models.Bodies;

namespace Dratavo.IoT.Simulators.GenericThermal.Services
{
  public class SatoDeviceService : ISatoDeviceService
  {
      private static readonly ILogger Logger = Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);
      /// <summary>
      /// Static and created in InitializeDevices; InitDeviceState draws addresses from it, so it is
      /// null until initialization has run.
      /// </summary>
      private static NetworkManager networkManager;
      /// <summary>
      /// Static, so devices added by any instance count; it is raised with Interlocked and
      /// subtracted from the configured total to size new creation.
      /// </summary>
      public static int deviceCount = 0;
      private readonly IFileService FileService;
      private readonly IBluetoothDeviceService BluetoothDeviceService;
      private static DownloadFileOptions downloadFileOptions;
      /// <summary>
      /// Keyed by GeneralInfo.Serial and read both by API calls and by the Bluetooth update handler
      /// running on pool threads.
      /// </summary>
      private ConcurrentDictionary<string, SatoDevice> devices = new();
      private AppSettings Settings;

      public SatoDeviceService(IChannelService channelService, IBluetoothDeviceService bluetoothDeviceService, IConfiguration configuration, IFileService fileService)
      {
          BluetoothDeviceService = bluetoothDeviceService;
          FileService = fileService;
          Settings = configuration.GetSection("AppSettings")
                                  .Get<AppSettings>();

          // Only multiprotocol mode subscribes, since only then do SATO devices mirror Bluetooth
          // devices; the null check covers a missing AppSettings section.
          if (Settings != null && Settings.MultiprotocolMode)
          {
              DeviceUpdateNotifier.BluetoothDeviceUpdated += OnBluetoothDeviceUpdated;
          }
      }

      //Api calls
      public async Task<IEnumerable<GeneralInfo>> DiscoverDevicesAsync(CancellationToken cancellationToken = default)
      {
          if (devices.IsEmpty)
          {
              Logger.Warning("No devices found");
          }

          // An empty set is only logged; the caller still gets an empty list, never null.
          return devices.Values.Select(x => x.SatoInfo.GeneralInfo).ToList();
      }

      /// <summary>
      /// Returns the device's SatoInfo, or null for an empty or unknown id; errors are logged, not
      /// thrown.
      /// </summary>
      public async Task<SatoInfo> GetDeviceStateAsync(string deviceId, CancellationToken cancellationToken = default)
      {
          if (string.IsNullOrEmpty(deviceId))
          {
              Logger.Error("Device id is null or empty");
              return null;
          }

          var device = GetDevice(deviceId);
          if (device is null)
          {
              Logger.Error("Could not find device {DeviceId}", deviceId);
              return null;
          }

          return device.SatoInfo;
      }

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

              if (devices.TryGetValue(deviceId, out var device))
              {
                  var newBody = new DownloadFileBody() { url = body.File };
                  // Fire-and-forget: the install runs on the thread pool, and true only means it
                  // was started. Exceptions inside that task do not reach the catch below.
                  _ = Task.Run(async () => await FileService.InstallFirmwareAsync(newBody, Protocol.sato, deviceId, device.SatoInfo.GeneralInfo.Model));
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
      /// Returns what UpdateSettings returned, or null for an empty or unknown id.
      /// </summary>
      public async Task<SatoSettings> ChangeSettingsAsync(SatoSettingsDTO body, string deviceId, CancellationToken cancellationToken = default)
      {
          if (string.IsNullOrEmpty(deviceId))
          {
              Logger.Error("Device id is null or empty");
              return null;
          }

          var device = GetDevice(deviceId);
          if (device is null)
          {
              Logger.Error("Could not find device {DeviceId}", deviceId);
              return null;
          }

          var settings = device.UpdateSettings(body);
          // The notification comes after the update so listeners see the new settings.
          DeviceUpdateNotifier.NotifySatoDeviceUpdated(deviceId, device);

          return settings;
      }

      /// <summary>
      /// GetSettingsAsync and GetSatoDirectory share GetDeviceStateAsync's lookup and null rules.
      /// </summary>
      public async Task<SatoSettings> GetSettingsAsync(string deviceId, CancellationToken cancellationToken = default)
      {
          if (string.IsNullOrEmpty(deviceId))
          {
              Logger.Error("Device id is null or empty");
              return null;
          }

          var device = GetDevice(deviceId);
          if (device is null)
          {
              Logger.Error("Could not find device {DeviceId}", deviceId);
              return null;
          }

          return device.SatoSetting;
      }

      public async Task<SatoDirectory> GetSatoDirectory(string deviceId, CancellationToken cancellationToken = default)
      {
          if (string.IsNullOrEmpty(deviceId))
          {
              Logger.Error("Device id is null or empty");
              return null;
          }

          var device = GetDevice(deviceId);
          if (device is null)
          {
              Logger.Error("Could not find device {DeviceId}", deviceId);
              return null;
          }

          return device.SatoDirectory;
      }

      /*
       * Initialization
       */
      public void InitializeDevices(AppSettings settingsConfig)
      {
          if (settingsConfig == null)
          {
              Logger.Warning("Failed to initialize devices; settings config is null");
              return;
          }

          this.FileService.InitDownloadFileOptions(settingsConfig);

          Stopwatch w = new Stopwatch();
          // A new manager replaces any earlier one, so allocation restarts from the configured
          // range on each call.
          networkManager = new NetworkManager(settingsConfig.IpAddressRangeStart, settingsConfig.FqdnPrefix, settingsConfig.FqdnSuffix, settingsConfig.FqdnRangeMin, settingsConfig.FqdnRangeMax);

          // Initialize
          w.Start();

          int deviceStateLoadingCount = 0;
          if (settingsConfig.MultiprotocolMode)
          {
              Logger.Information("Multiprotocol mode is enabled. Loading device states from bluetooth devices");
              // This sum is only logged; the number actually created equals the number of
              // Bluetooth devices returned.
              deviceStateLoadingCount = (settingsConfig.BluetoothSimulatorConfig.AvailabilityImmediateCount
                                        + settingsConfig.BluetoothSimulatorConfig.AvailabilityMiddleCount
                                        + settingsConfig.BluetoothSimulatorConfig.AvailabilityNeverCount);
              InitMultiprotocolDevice(deviceStateLoadingCount);
          }
          else
          {
              //1(a) - try to obtain from file
              if (settingsConfig.UsePersistentDeviceInfoOnStart)
              {
                  Logger.Information("Loading Devices From File");
                  LoadDevicesFromFile();
                  //make sure new devices will not conflict with the existing
                  if (devices.Count > 0)
                  {
                      string ipOfLargestDevice = FindLargestIpAddressInDeviceDictionary();
                      // Moves the start of address allocation to the highest loaded IP, so new
                      // devices do not reuse addresses of saved ones.
                      networkManager.ChangeStartingIpAddress(devices[ipOfLargestDevice].SatoInfo.Network.Ipaddress);
                  }
              }

              //2 - add new devices
              deviceStateLoadingCount = settingsConfig.RESTSimulatorType6Count - deviceCount;
              if (deviceStateLoadingCount > 0)
              {
                  InitDeviceState(deviceStateLoadingCount);
              }
          }

          //3 - save all new device instances in a new file
          if (!settingsConfig.MultiprotocolMode && settingsConfig.PersistDeviceInfo && deviceStateLoadingCount > 0)
          {
              Logger.Information("saving new devices to disk");
              Simulator.SaveSimulatorsToFile(devices.Values);
          }

          w.Stop();
          Logger.Information("Finished Initialize in {WatchElapsedMilliseconds} Milliseconds", w.ElapsedMilliseconds);
      }

      public void LoadDevicesFromFile()
      {
          // AddDevice drops null entries and duplicate serials, so only accepted devices raise
          // deviceCount.
          var simulators = Simulator.LoadSimulatorsFromDir<SatoDevice>("GenericSatoSimulator");
          foreach (var simulator in simulators)
          {
              AddDevice(simulator);
          }
      }

      /// <summary>
      /// Returns null for unknown ids. Callers reject empty ids first, because a null key makes
      /// TryGetValue throw ArgumentNullException.
      /// </summary>
      public SatoDevice GetDevice(string deviceId)
      {
          if (devices.TryGetValue(deviceId, out var device))
          {
              return device;
          }
          return null;
      }

      private void OnBluetoothDeviceUpdated(object sender, BluetoothDeviceUpdatedEventArgs e)
      {
          // The work goes to the thread pool so the code raising the event is not held up; ids
          // without a SATO device are ignored.
          _ = Task.Run(() =>
          {
              var satoDevice = GetDevice(e.DeviceId);
              if (satoDevice is not null)
              {
                  var updatedSatoDevice = SimulatorMappingHelper.MapBluetoothToSato(e.UpdatedBluetoothDevice);
                  // Copies the mapped values into the existing instance, so anything already
                  // holding that device sees the change.
                  SimulatorMappingHelper.UpdateProperties(satoDevice, updatedSatoDevice);
                  Logger.Information("Sato device {EDeviceId} updated from Bluetooth changes.", e.DeviceId);
              }
          });
      }
      /*
       *Private perform methods
       */
      private SatoDevice AddDevice(SatoDevice device)
      {
          // Returns null for a null device or an already-present serial; deviceCount rises only
          // when the device is stored.
          if (device == null)
          {
              return null;
          }

          var success = devices.TryAdd(device.SatoInfo.GeneralInfo.Serial, device);
          if (!success)
          {
              return null;
          }

          Interlocked.Increment(ref deviceCount);

          return device;
      }

      /// <summary>
      /// Any exception during creation or initialization is logged, and null is returned.
      /// </summary>
      private SatoDevice AddDevice(string deviceType, string ip, string fqdn)
      {
          try
          {
              var temp = SatoDevice.AddDevice();
              temp.InitDevice(deviceType, ip, true, fqdn);
              devices.TryAdd(temp.SatoInfo.GeneralInfo.Serial, temp);
              Interlocked.Increment(ref deviceCount);

              return temp;
          }
          catch (Exception e)
          {
              Logger.Error(e, "Failed to add device");
          }
          return null;
      }

      /// <summary>
      /// Linear scan for the key whose device compares highest by IP. devices must be non-empty
      /// because First throws, and an unparsable address makes IPAddress.Parse throw.
      /// </summary>
      private string FindLargestIpAddressInDeviceDictionary()
      {
          var key = devices.First().Key;

          foreach (KeyValuePair<string, SatoDevice> device in devices)
          {
              // Only a result of 1 replaces the current best key; other results keep it.
              if (IPExtensions.Compare(IPAddress.Parse(device.Value.SatoInfo.Network.Ipaddress), IPAddress.Parse(devices[key].SatoInfo.Network.Ipaddress)) == 1)
              {
                  key = device.Key;
              }
          }

          return key;
      }
      /// <summary>
      /// totalDeviceCount only feeds the log; one device is added per Bluetooth device, and none
      /// when the list is empty.
      /// </summary>
      private void InitMultiprotocolDevice(int totalDeviceCount)
      {
          Logger.Information("Loading {TotalDeviceCount} devices of type SATO REST from BT devices", totalDeviceCount);

          var bluetoothDevices = BluetoothDeviceService.GetAllDevices();

          if (bluetoothDevices.Any() == false)
          {
              Logger.Error("No Bluetooth devices found");
              return;
          }
          foreach (var bluetoothDevice in bluetoothDevices)
          {
              var sato = SimulatorMappingHelper.MapBluetoothToSato(bluetoothDevice);
              // Every mirrored device gets this fixed model string, whatever the mapping produced.
              sato.SatoInfo.GeneralInfo.Model = "SATO@@PW208NX@@8";
              AddDevice(sato);
          }
      }

      /// <summary>
      /// Each iteration draws the next IP and FQDN even if creation then fails. Failures are logged
      /// and the loop continues, so fewer devices than requested can result.
      /// </summary>
      private void InitDeviceState(int totalDeviceCount)
      {
          Logger.Information("Adding {TotalDeviceCount} devices of type SATO@@PW208NX@@8 (SATO REST)", totalDeviceCount);

          for (int i = 0; i < totalDeviceCount; i++)
          {
              var ip = networkManager.GetIpAddress();
              var fqdn = networkManager.GetFQDN();

              var device = AddDevice("SATO@@PW208NX@@8", ip, fqdn);

              if (device == null)
              {
                  Logger.Error("Failed to create a device (returned null). IP: {Ip}", ip);
              }
          }
      }
  }
}
