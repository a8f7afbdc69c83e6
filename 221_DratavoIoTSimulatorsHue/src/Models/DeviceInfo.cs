using System;
using System.Collections.Generic;
using Dratavo.IoT.Simulators.Hue.Models.Huelight;

namespace Dratavo.IoT.Simulators.Hue.Models
{
    /// <summary>
    /// The simulator's lights by light id, one store shared by the program and every request.
    /// </summary>
    public class DeviceInfo
    {
        private static readonly DeviceInfo Instance = new DeviceInfo();

        private Dictionary<string, DimmableLight> devices = new Dictionary<string, DimmableLight>();

        public static DeviceInfo GetInstance()
        {
            return Instance;
        }

        public Dictionary<string, DimmableLight> GetDevices()
        {
            return devices;
        }

        /// <summary>
        /// Null when no light has the id.
        /// </summary>
        public DimmableLight GetDeviceById(string id)
        {
            return devices.TryGetValue(id, out var device) ? device : null;
        }

        /// <summary>
        /// Replaces the lights with those read from a saved file.
        /// </summary>
        public void LoadDevices(Dictionary<string, DimmableLight> deviceDic)
        {
            devices = deviceDic;
        }

        /// <summary>
        /// Adds number lights of the type. Ids count on from startIndex over all lights made so far.
        /// False, and no light, for a type the simulator does not have.
        /// </summary>
        public bool InitializeDeviceType(string typeName, int number, Random random, int startIndex)
        {
            Func<int, DimmableLight> newLight;
            switch (typeName)
            {
                case "Dimmable light":
                    newLight = lightIndex => new DimmableLight(lightIndex, typeName, random);
                    break;
                case "Extended color light":
                    newLight = lightIndex => new ExtendedColorLight(lightIndex, typeName, random);
                    break;
                default:
                    return false;
            }

            for (int i = 0; i < number; i++)
            {
                int lightIndex = startIndex + devices.Count;
                devices[lightIndex.ToString()] = newLight(lightIndex);
            }
            return true;
        }
    }
}
