/*
 * Extends the base state with Wi-Fi profiles keyed by access-point ESSID. The constructor marks
 * the default access point as preferred, gives it a test ESSID and registers it straight away.
 */
using System.Collections.Generic;
using Dratavo.Connect.Simulators.Zebra.RFID.Model;

namespace Dratavo.Connect.Simulators.Mqtt.RFID.Model
{
    public class StateRFIDV2 : State
    {
        private readonly object _wifiProfilesLock = new();

        public StateRFIDV2()
        {
            wifiProfiles = new Dictionary<string, WifiConfig>();
            WifiConfig.WifiInterfacedetails.AccessPoint.IsPreferred = true;
            WifiConfig.WifiInterfacedetails.AccessPoint.Essid = "TestSSID";
            // Without this call the dictionary would start empty even though WifiConfig already
            // holds the seeded network.
            UpdateWifiProfiles();
        }

        public void UpdateWifiProfiles()
        {
            if (WifiConfig is not null && WifiConfig.WifiInterfacedetails is not null)
            {
                // Serializes updates to the dictionary made through this method.
                lock (_wifiProfilesLock)
                {
                    // An empty ESSID adds nothing, and a repeated ESSID overwrites its earlier
                    // entry.
                    if (!string.IsNullOrEmpty(WifiConfig.WifiInterfacedetails.AccessPoint.Essid))
                        wifiProfiles[WifiConfig.WifiInterfacedetails.AccessPoint.Essid] = WifiConfig;
                }
            }
        }
    }
}
