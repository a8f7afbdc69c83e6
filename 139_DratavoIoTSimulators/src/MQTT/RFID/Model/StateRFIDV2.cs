/*
 * Extends the base reader state with Wi-Fi profiles keyed by access point ESSID. The constructor
 * marks the current WifiConfig as preferred, gives it an ESSID and registers it.
 * UpdateWifiProfiles can be called again after WifiConfig changes.
 */
using Dratavo.IoT.Simulators.Zebra.RFID.Model;
using System.Collections.Generic;

namespace Dratavo.IoT.Simulators.MQTT.RFID.Model
{
    public class StateRFIDV2 : State
    {
        private readonly object _wifiProfilesLock = new();

        public StateRFIDV2()
        {
            wifiProfiles = new Dictionary<string, WifiConfig>();
            WifiConfig.WifiInterfacedetails.AccessPoint.IsPreferred = true;
            WifiConfig.WifiInterfacedetails.AccessPoint.Essid = "TestSSID";
            UpdateWifiProfiles();
        }

        public void UpdateWifiProfiles()
        {
            if (WifiConfig != null && WifiConfig.WifiInterfacedetails != null)
            {
                lock (_wifiProfilesLock)
                {
                    if (!string.IsNullOrEmpty(WifiConfig.WifiInterfacedetails.AccessPoint.Essid))
                    {
                        // An existing profile with the same ESSID is overwritten, and an empty
                        // ESSID is never added.
                        wifiProfiles[WifiConfig.WifiInterfacedetails.AccessPoint.Essid] = WifiConfig;
                    }
                }
            }
        }
    }
}
