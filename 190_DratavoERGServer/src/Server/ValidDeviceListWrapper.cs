using Dratavo.ERG.Entities;
using Dratavo.ERG.Server.MemorySync;
using Dratavo.ERG.Server.Utils;
using System;
using System.Collections.Concurrent;
using System.Configuration;
using System.Collections.Generic;

namespace Dratavo.ERG.Server.Server
{
    /// <summary>
    /// Static, process-wide list of registered devices, with optional broadcast of changes to other
    /// servers.
    /// </summary>
    public class ValidDeviceListWrapper
    {
        public static volatile ConcurrentDictionary<string, DeviceInfo> ValidDeviceIDList = new ConcurrentDictionary<string, DeviceInfo>();

        /// <summary>
        /// Leaves deviceInfo null when the key is absent.
        /// </summary>
        public static void TryGetValue(string ip, out DeviceInfo deviceInfo)
        {
            ValidDeviceIDList.TryGetValue(ip, out deviceInfo);
        }

        public static void AddOrUpdate(string guid, DeviceInfo obj, bool updateAllServers)
        {
            // The last write wins for an existing key.
            ValidDeviceIDList.AddOrUpdate(guid, obj, (key, oldValue) => obj);
            //If Key is not present it will add the entry to the list else replace with new value.

            //Broadcasting to other Servers
            if (updateAllServers && Convert.ToBoolean(ConfigurationManager.AppSettings["IsDeviceSyncFeatureOn"]))
            {
                // Runs only when updateAllServers is set and the "IsDeviceSyncFeatureOn" app setting parses as true. A missing
                // setting converts to false, and text that is not a boolean throws.
                DeviceServerProcessor deviceServerProcessor = new DeviceServerProcessor();
                deviceServerProcessor.UpdateAllServersAfterAdd(guid, obj, null);
            }
        }

        public static void TryRemove(string deviceId, out DeviceInfo deviceInfo, bool updateAllServers)
        {
            // The broadcast below is sent whether or not the key was present.
            ValidDeviceIDList.TryRemove(deviceId, out deviceInfo);
            //Broadcasting to other Servers
            if (updateAllServers && Convert.ToBoolean(ConfigurationManager.AppSettings["IsDeviceSyncFeatureOn"]))
            {
                DeviceServerProcessor deviceServerProcessor = new DeviceServerProcessor();
                deviceServerProcessor.UpdateAllServersAfterRemove(deviceId, null);
            }
        }

        /// <summary>
        /// Used for Piggybacking device list for Device Syncing feature
        /// </summary>
        /// <param name="list"></param>
        public static void AddRange(ConcurrentDictionary<string, DeviceData> list)
        {
            // A null list is ignored.
            if (list != null)
            {
                foreach (KeyValuePair<string, DeviceData> rcvDevice in list)
                {
                    DeviceInfo deviceInfo = new DeviceInfo()
                    {
                        DeviceID = rcvDevice.Value.DeviceID,
                        DeviceRegisterTime = rcvDevice.Value.DeviceRegisterTime,
                        IPRijndaelObj = ERGCryptography.GenerateRijndael(rcvDevice.Value.key)
                    };
                    // Only the local list is updated here and nothing is broadcast. Each entry
                    // gets a Rijndael object built from its received key.
                    ValidDeviceIDList.AddOrUpdate(rcvDevice.Key, deviceInfo, (key, oldValue) => deviceInfo);
                }
            }
        }
    }
}
