/*
 * Forwards device reads and updates from the web layer to the DeviceInfo instance and to
 * HueLightService. Reads go straight to DeviceInfo, while updates pick the HueLightService method
 * from the runtime type name of the stored device.
 */
using System.Collections.Generic;
using Dratavo.IoT.Simulators.Hue.Models;
using Dratavo.IoT.Simulators.Hue.Models.Huelight;

using Dratavo.IoT.Simulators.Hue.Services.HueLightService;

namespace Dratavo.IoT.Simulators.Hue.Services
{
    public class DeviceService
    {
        private UserService UserService { get; set; }

        private DeviceInfo DeviceInfo { get; set;}
        private HueLightService.HueLightService HueLightService { get; set; }

        public DeviceService()
        {
            UserService = new();
            DeviceInfo = DeviceInfo.GetInstance();
            HueLightService = new();
        }

        public Dictionary<string, DimmableLight> GetAllDevices()
        {
            return DeviceInfo.GetDevices();
        }

        public DimmableLight GetDeviceById(string id)
        {
            return DeviceInfo.GetDeviceById(id);
        }

        public void UpdateDeviceAttributes(string id, Dictionary<string, string> updateDictionary)
        {
            var type = DeviceInfo.GetDeviceById(id).GetType();

            // Matching on type.Name means a device whose class has any other name is not updated.
            // DimmableLight and ExtendedColorLight share one attribute update method.
            if (type.Name == "DimmableLight" || type.Name == "ExtendedColorLight")
            {
                HueLightService.UpdateLightAttributes(id, updateDictionary);
            }
        }

        public void UpdateDeviceState(string id, Dictionary<string, string> updateDictionary)
        {
            var type = DeviceInfo.GetDeviceById(id).GetType();

            // State updates differ by light kind, so each type name has its own method, and any
            // other type leaves the state unchanged.
            if (type.Name == "DimmableLight")
            {
                HueLightService.UpdateDimmableLightState(id, updateDictionary);
            }
            if (type.Name == "ExtendedColorLight")
            {
                HueLightService.UpdateExtendedColorLightState(id, updateDictionary);
            }
        }
    }
}
