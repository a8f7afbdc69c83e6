using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Dratavo.IoT.Simulators.HomeComfort.LocationConfig;
using Dratavo.IoT.Simulators.HomeComfort.Models;
using log4net;

namespace Dratavo.IoT.Simulators.HomeComfort.Services
{
    /// <summary>
    /// The simulated homes and their devices. The controller makes a service per request, so the
    /// locations live in one process-wide store, filled once at start from the LocationConfig
    /// section. Each Get returns false when the location or device it names is not there.
    /// </summary>
    public class LocationService
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private static readonly Dictionary<int, Location> Locations = new Dictionary<int, Location>();

        /// <summary>
        /// Builds one location per configured element, with ids 1, 2, ... in file order, and the
        /// configured number of devices of each supported type. Other types are logged and skipped.
        /// </summary>
        public static void InitializeLocations(LocationConfigSection section)
        {
            var random = new Random();
            Locations.Clear();
            for (int i = 0; i < section.Locations.Count; i++)
            {
                LocationElement element = section.Locations[i];
                var location = new Location(random, i + 1, element.LocationName);
                for (int j = 0; j < element.Devices.Count; j++)
                {
                    DeviceElement device = element.Devices[j];
                    for (int n = 0; n < device.Number; n++)
                    {
                        if (device.DeviceType == HomeComfortSimulatorInfo.SupportThermostatType)
                        {
                            var thermostat = new Thermostat(random);
                            location.ThermostatsDict.Add(thermostat.DeviceID, thermostat);
                        }
                        else if (device.DeviceType == HomeComfortSimulatorInfo.SupportLeakDetectorType)
                        {
                            var detector = new WaterLeakDetector(random);
                            location.WaterLeakDetectorDict.Add(detector.DeviceID, detector);
                        }
                        else
                        {
                            Log.Error("Device Type " + device.DeviceType + " is not supported by the HomeComfort simulator!");
                            break;
                        }
                    }
                }

                Locations.Add(location.LocationID, location);
                Log.Info(string.Format("Location {0} '{1}': {2} thermostats, {3} water leak detectors", location.LocationID, location.Name, location.ThermostatsDict.Count, location.WaterLeakDetectorDict.Count));
            }
        }

        public bool HasLocation(int locationId)
        {
            return Locations.ContainsKey(locationId);
        }

        public bool IsValidDeviceType(string deviceType)
        {
            return deviceType == HomeComfortSimulatorInfo.SupportThermostatType || deviceType == HomeComfortSimulatorInfo.SupportLeakDetectorType;
        }

        /// <summary>
        /// True when the location holds the id among devices of any type.
        /// </summary>
        public bool HasDevice(string deviceId, int locationId)
        {
            return Locations.TryGetValue(locationId, out var location)
                && (location.ThermostatsDict.ContainsKey(deviceId) || location.WaterLeakDetectorDict.ContainsKey(deviceId));
        }

        public bool GetAllLocations(out List<Location> locations)
        {
            locations = Locations.Values.ToList();
            foreach (var location in locations)
            {
                location.PrepareForSend();
            }

            return true;
        }

        public bool GetAllDevicesInALocation(int locationId, out List<HomeComfortDevice> devices)
        {
            devices = null;
            if (!Locations.TryGetValue(locationId, out var location))
                return false;

            location.PrepareForSend();
            devices = location.Devices;
            return true;
        }

        public bool GetAllDevicesByType(string deviceType, int locationId, out List<HomeComfortDevice> devices)
        {
            devices = null;
            if (!GetAllDevicesInALocation(locationId, out var all))
                return false;

            devices = all.Where(d => d.DeviceType == deviceType).ToList();
            return true;
        }

        /// <summary>
        /// False when the id is not a device of the given type in the location.
        /// </summary>
        public bool GetDeviceFromLocation(int locationId, string deviceType, string deviceId, out HomeComfortDevice device)
        {
            device = null;
            if (!Locations.TryGetValue(locationId, out var location))
                return false;

            if (deviceType == HomeComfortSimulatorInfo.SupportThermostatType && location.ThermostatsDict.TryGetValue(deviceId, out var thermostat))
                device = thermostat;
            else if (deviceType == HomeComfortSimulatorInfo.SupportLeakDetectorType && location.WaterLeakDetectorDict.TryGetValue(deviceId, out var detector))
                device = detector;
            else
                return false;

            device.CheckIn();
            return true;
        }

        public bool GetThermostat(int locationId, string deviceId, out HomeComfortDevice device)
        {
            return GetDeviceFromLocation(locationId, HomeComfortSimulatorInfo.SupportThermostatType, deviceId, out device);
        }

        public bool GetFan(string deviceId, int locationId, out Fan fan)
        {
            fan = FindThermostat(deviceId, locationId)?.Settings.Fan;
            return fan != null;
        }

        /// <summary>
        /// Takes the new mode and set points (see ChangeableValues.SetThermostatMode); false when the
        /// thermostat is not in the location or no body was sent.
        /// </summary>
        public bool SetThermostatMode(string deviceId, int locationId, ChangeableValues newSetting)
        {
            var thermostat = FindThermostat(deviceId, locationId);
            if (thermostat == null || newSetting == null)
                return false;

            thermostat.ChangeableValues.SetThermostatMode(newSetting);
            return true;
        }

        /// <summary>
        /// Replaces the fan's changeable values with the posted ones; false when the thermostat is
        /// not in the location or no body was sent.
        /// </summary>
        public bool SetThermostatFanMode(string deviceId, int locationId, FanSettings fanSetting)
        {
            var thermostat = FindThermostat(deviceId, locationId);
            if (thermostat == null || fanSetting == null)
                return false;

            thermostat.Settings.Fan.ChangeableValues = fanSetting;
            return true;
        }

        private static Thermostat FindThermostat(string deviceId, int locationId)
        {
            if (!Locations.TryGetValue(locationId, out var location) || !location.ThermostatsDict.TryGetValue(deviceId, out var thermostat))
                return null;

            return thermostat;
        }
    }
}
