/*
 * Holds the whole simulated device state as separate section objects and converts it to and from
 * JSON. CreateDevice builds a populated instance, and InitDevice, InitFolder and InitLocations
 * then fill in type, address, files and locations. CloneSettings and CloneFolder build partial
 * devices whose unset sections stay null, so the shared options drop them from ToJson output.
 * UpdateSettings merges incoming values into the current Settings, and UpdateFirmwareVersion keeps
 * generalInfo.firmware in step with the base class.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using log4net;
using Dratavo.IoT.Simulators.Common;
using Dratavo.IoT.Simulators.GenericThermal.Models;
using Dratavo.IoT.Simulators.GenericThermal.Models.Common;

namespace Dratavo.IoT.Simulators.GenericThermal.Models
{

    public class Device : Simulator
    {
        public const string NAME = "GenericThermalSimulator";

        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod()?.DeclaringType);

        /// <summary>
        /// Used by the deserializer; it creates no sections, so any section missing from the JSON
        /// stays null and Initialized returns false.
        /// </summary>
        [JsonConstructor]
        public Device()
        {
        }

        /// <summary>
        /// With nullState true every section stays null, so a clone holds only what its initializer
        /// assigns; otherwise each section gets default objects and generalInfo takes the given id,
        /// the base firmwareVersion and a new random serial.
        /// </summary>
        private Device(string deviceId, bool nullState)
            : base(deviceId, NAME)
        {
            if (nullState)
            {
                return;
            }

            generalInfo = new GeneralInfo { };
            status = new Status { };
            networking = new Networking { lan = new Network(), wlan = new Network() };
            warning = new Warning { };
            settings = new Settings { };
            battery = new Battery { };
            folder = new Folder { files = new List<File>(), allowedTypes = new List<string> { @"jpeg", @"bin" } };
            locations = new List<Location>();

            generalInfo.deviceId = deviceId;
            generalInfo.firmware = firmwareVersion;
            generalInfo.serial = System.Guid.NewGuid().ToString();
        }

        [JsonPropertyName("GeneralInfo")] public GeneralInfo generalInfo { get; set; }

        [JsonPropertyName("Status")] public Status status { get; set; }

        [JsonPropertyName("Networking")] public Networking networking { get; set; }

        [JsonPropertyName("Settings")] public Settings settings { get; set; }

        [JsonPropertyName("Battery")] public Battery battery { get; set; }

        [JsonPropertyName("Warning")] public Warning warning { get; set; }

        [JsonPropertyName("Folder")] public Folder folder { get; set; }

        [JsonPropertyName("Locations")] public List<Location> locations { get; set; }

        /// <summary>
        /// Shallow copy: the clone shares the same section objects, so edits through either device
        /// show in both; folder stays null and is omitted when serialized.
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
                locations = locations
            };
        }

        /// <summary>
        /// Only the same folder object is set; every other section is null and left out of ToJson
        /// output.
        /// </summary>
        public Device CloneFolder()
        {
            return new Device(deviceId, true)
            {
                folder = folder
            };
        }

        /// <summary>
        /// Appends sample files alternating by index: even i gives a writable .bin, odd i a
        /// read-only .jpeg, so 0 and 1 yield File0.bin and File1.jpeg. Calling again appends
        /// duplicates; a null folder or list adds nothing.
        /// </summary>
        public void InitFolder(int fileCount)
        {
            for (int i = 0; i < fileCount; i++)
            {
                var type = i % 2 == 0 ? "bin" : "jpeg";

                folder?.files?.Add(new File()
                {
                    name = $"File{i}.{type}",
                    path = $"/home/DRATAVO/files/file{i}.{type}",
                    type = type,
                    size = 400,
                    readOnly = i % 2 != 0
                });
            }
        }

        public void InitLocations(int locationCount)
        {
            var random = new Random();

            for (int i = 0; i < locationCount; i++)
            {
                locations?.Add(new Location(random));
            }
        }

        public static Device CreateDevice()
        {
            return new Device(Guid.NewGuid().ToString(), false);
        }

        public bool Initialized()
        {
            // folder is not part of this check.
            return generalInfo != null
                   && status != null
                   && networking != null
                   && networking.lan != null
                   && networking.wlan != null
                   && warning != null
                   && settings != null
                   && battery != null
                   && locations != null;
        }

        public void InitDevice(string deviceType, string ipAddress, bool wifi, string fqdn)
        {
            // Both lan and wlan receive the same ipAddress; if a section is missing nothing
            // changes and the logged parenthesis shows only whether generalInfo is null.
            if (Initialized())
            {
                generalInfo.deviceType = deviceType;
                generalInfo.fqdn = fqdn;
                networking.lan.ipAddress = ipAddress;
                networking.wlan.ipAddress = ipAddress;
                networking.wifiEnabled = wifi;
            }
            else
            {
                Logger.Error($"Unable to add device of type \"{deviceType}\". Basic information missing ({generalInfo == null}).");
            }
        }

        /// <summary>
        /// Copies each non-null public property of newSettings onto the current settings object, so
        /// null values leave settings unchanged. Exceptions, such as those from a null newSettings
        /// or settings, are caught per property and logged at debug level. The method returns
        /// newSettings itself, not the merged object.
        /// </summary>
        public Settings UpdateSettings(Settings newSettings)
        {
            // Update settings.
            foreach (PropertyInfo prop in typeof(Settings).GetProperties())
            {
                try
                {
                    var value = prop.GetValue(newSettings);
                    if (value != null)
                    {
                        settings.GetType().GetProperty(prop.Name).SetValue(settings, value, null);
                    }
                }
                catch (Exception e)
                {
                    Logger.Debug(e);
                }
            }

            return newSettings;
        }

        public static Device FromJson(string data) => JsonSerializer.Deserialize<Device>(data, Common.SerializerSettings.Settings);

        public string ToJson() => JsonSerializer.Serialize(this, Common.SerializerSettings.Settings);

        public override void UpdateFirmwareVersion()
        {
            // Runs the base update first so that the value copied into generalInfo is whatever
            // firmwareVersion holds afterwards.
            base.UpdateFirmwareVersion();
            if (generalInfo == null)
            {
                Logger.Warn("Device state general info is null for device " + deviceId);
                return;
            }
            generalInfo.firmware = firmwareVersion;
        }
    }
}
