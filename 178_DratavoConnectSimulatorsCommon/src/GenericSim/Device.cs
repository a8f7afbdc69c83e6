using System.Reflection;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.Simulators.Common.GenericSim
{
    /// <summary>
    /// Full simulated printer state, serialised as one JSON document with a capitalised key per
    /// section.
    /// </summary>
    public class Device : Simulator
    {
        public const string NAME = "GenericThermalSimulator";

        [JsonPropertyName("GeneralInfo")]
        public GeneralInfo? generalInfo { get; set; }

        [JsonPropertyName("Status")]
        public Status? status { get; set; }

        [JsonPropertyName("Networking")]
        public Networking? networking { get; set; }

        [JsonPropertyName("Settings")]
        public Settings? settings { get; set; }

        [JsonPropertyName("Battery")]
        public Battery? battery { get; set; }

        [JsonPropertyName("Warning")]
        public Warning? warning { get; set; }

        [JsonPropertyName("Folder")]
        public Folder? folder { get; set; }

        [JsonPropertyName("Locations")]
        public List<Location>? locations { get; set; }

        [JsonPropertyName("PrintModule")]
        public PrintModule? printModule { get; set; }

        [JsonPropertyName("PrintSettings")]
        public PrintSettings? printSettings { get; set; }

        [JsonPropertyName("SystemSettings")]
        public SystemSettings? systemSettings { get; set; }

        [JsonPropertyName("WifiSecurity")]
        public WifiSecurity? wifiSecurity { get; set; }

        [JsonPropertyName("ConnectionSettings")]
        public ConnectionSettings? connectionSettings { get; set; }

        private static readonly Serilog.ILogger Logger = Serilog.Log.ForContext(System.Reflection.MethodBase.GetCurrentMethod()!.DeclaringType!);

        /// <summary>
        /// Parameterless constructor for the JSON serializer; it leaves every section null.
        /// </summary>
        [JsonConstructor]
        public Device() : base() { }

        /// <summary>
        /// With nullState set, only the base identity is filled in; the Clone methods use this to
        /// build a partial copy.
        /// </summary>
        private Device(string deviceId, bool nullState, string? deviceType = null) : base(deviceId, NAME)
        {
            if (nullState)
            {
                return;
            }

            generalInfo = new GeneralInfo();
            status = new Status();
            networking = new Networking { lan = new Network(), wlan = new WifiConfiguration() };
            warning = new Warning();
            settings = new Settings();
            battery = new Battery();
            // New folders start empty and accept only jpeg and bin files.
            folder = new Folder { files = new List<File>(), allowedTypes = new List<string> { "jpeg", "bin" } };
            locations = new List<Location>();

            generalInfo.deviceId = deviceId;
            generalInfo.firmware = firmwareVersion;
            // Each created device gets a new random serial.
            generalInfo.serial = Guid.NewGuid().ToString();

            // This device type skips the print, Wi-Fi security and connection sections;
            // Initialized checks the same type string.
            if (deviceType != "DRATAVO@@RESTPrinterSimulator@@2")
            {
                printModule = new PrintModule();
                printSettings = new PrintSettings();
                wifiSecurity = new WifiSecurity();
                connectionSettings = new ConnectionSettings();
            }

            systemSettings = new SystemSettings();
        }

        /// <summary>
        /// Copies only references, so the clone shares its sections with this device and leaves
        /// folder null.
        /// </summary>
        public Device CloneSettings()
        {
            return new Device(deviceId, true)
            {
                generalInfo = generalInfo,
                status = status,
                networking = networking,
                warning = warning,
                settings = settings,
                battery = battery,
                locations = locations,
                printModule = printModule,
                printSettings = printSettings,
                systemSettings = systemSettings,
                wifiSecurity = wifiSecurity,
                connectionSettings = connectionSettings
            };
        }

        /// <summary>
        /// Shares the folder object and leaves every other section null.
        /// </summary>
        public Device CloneFolder()
        {
            return new Device(deviceId, true)
            {
                folder = folder
            };
        }

        /// <summary>
        /// Even indexes produce writable bin files and odd indexes read-only jpeg files, each 400
        /// bytes; 3 gives File0.bin, File1.jpeg, File2.bin. Nothing is added when folder or its
        /// list is null.
        /// </summary>
        public void InitFolder(int fileCount)
        {
            for (int i = 0; i < fileCount; i++)
            {
                string type = i % 2 == 0 ? "bin" : "jpeg";
                folder?.files?.Add(new File { name = $"File{i}.{type}", path = $"/home/DRATAVO/files/file{i}.{type}", type = type, size = 400, readOnly = i % 2 != 0 });
            }
        }

        /// <summary>
        /// One Random is shared by every new location in the loop.
        /// </summary>
        public void InitLocations(int locationCount)
        {
            Random random = new();
            for (int i = 0; i < locationCount; i++)
            {
                locations?.Add(new Location(random));
            }
        }

        public static Device CreateDevice(string? deviceType = null)
        {
            return new Device(Guid.NewGuid().ToString(), false, deviceType);
        }

        /// <summary>
        /// Reports whether every section that the given device type needs is present; the REST type
        /// needs fewer sections.
        /// </summary>
        public bool Initialized(string deviceType)
        {
            if (deviceType == "DRATAVO@@RESTPrinterSimulator@@2")
            {
                return generalInfo != null
                   && status != null
                   && networking != null
                   && networking.lan != null
                   && networking.wlan != null
                   && warning != null
                   && settings != null
                   && battery != null
                   && locations != null
                   && systemSettings != null;
            }

            return generalInfo != null
                   && status != null
                   && networking != null
                   && networking.lan != null
                   && networking.wlan != null
                   && warning != null
                   && settings != null
                   && battery != null
                   && printModule != null
                   && locations != null
                   && systemSettings != null
                   && printSettings != null
                   && wifiSecurity != null
                   && connectionSettings != null;
        }

        /// <summary>
        /// Sets the type, FQDN, IP address and Wi-Fi flag only when the device is fully
        /// initialised; otherwise it logs an error and changes nothing.
        /// </summary>
        public void InitDevice(string deviceType, string ipAddress, bool wifi, string fqdn)
        {
            if (Initialized(deviceType))
            {
                generalInfo!.deviceType = deviceType;
                generalInfo!.fqdn = fqdn;
                networking!.lan!.ipAddress = ipAddress;
                // LAN and WLAN get the same IP address.
                networking.wlan!.ipAddress = ipAddress;
                networking.wifiEnabled = wifi;
            }
            else
            {
                Logger.Error("Unable to add device of type \"{DeviceType}\". Basic information missing ({B}).", deviceType, generalInfo == null);
            }
        }

        /// <summary>
        /// Copies each non-null request property onto the settings property with the same name;
        /// failures are logged at debug and skipped, so one bad field does not stop the rest.
        /// </summary>
        public Settings? UpdateSettings(SettingsRequestBody newSettings)
        {
            PropertyInfo[] properties = typeof(SettingsRequestBody).GetProperties();
            foreach (PropertyInfo property in properties)
            {
                try
                {
                    object? value = property.GetValue(newSettings);
                    if (value != null)
                    {
                        // Throws into the catch when settings is null or has no property of that
                        // name.
                        settings!.GetType().GetProperty(property.Name)!.SetValue(settings, value);
                    }
                }
                catch (Exception e)
                {
                    Logger.Debug(e, "Exception while updating settings");
                }
            }
            return settings;
        }

        public static Device? FromJson(string data)
        {
            return System.Text.Json.JsonSerializer.Deserialize<Device>(data, SerializerSettings.Settings);
        }

        public string ToJson()
        {
            return System.Text.Json.JsonSerializer.Serialize(this, SerializerSettings.Settings);
        }

        /// <summary>
        /// Increments a numeric firmware version by one, for example "2.5" to "3.5", using the
        /// current culture for parsing and formatting.
        /// </summary>
        public void UpdateFirmwareVersion()
        {
            if (!float.TryParse(firmwareVersion, out float numericFw))
            {
                Logger.Error("Could not parse firmware version");
                return;
            }

            // The base version is changed even when generalInfo is null, so the two can differ.
            firmwareVersion = (numericFw + 1d).ToString();

            if (generalInfo == null)
            {
                Logger.Warning("Device state general info is null for device {DeviceId}", deviceId);
                return;
            }

            generalInfo.firmware = firmwareVersion;
        }

        /// <summary>
        /// Each call toggles the battery: an empty battery is filled again (the low battery
        /// condition clears), any other level becomes empty (the condition is raised).
        /// </summary>
        public override void SendDeviceErrorConditionAlert()
        {
            if (battery == null)
            {
                return;
            }

            var clearError = battery.chargeLevel == BatteryLevel.EMPTY;
            battery.chargeLevel = clearError ? BatteryLevel.FULL : BatteryLevel.EMPTY;
            Logger.Information("Sending Battery Low Error {ClearStatus} alerts on device : {DeviceId}", clearError ? "Clear" : "", deviceId);
        }
    }
}
