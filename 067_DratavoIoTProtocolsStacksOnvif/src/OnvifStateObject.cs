/*
 * Shared ONVIF adapter state: a single process-wide instance holds the API settings dictionary,
 * the firmware update timings and the alert interval. It also resolves a device's settings, first
 * by MAC address and then by API id and IP address.
 */
namespace Dratavo.IoT.Protocols.Stacks.Onvif
{
    using System.Linq;

    using Dratavo.IoT.Common;
    using Dratavo.IoT.Common.Logging;
    using Dratavo.IoT.Protocols.Stacks.Base;
    using Dratavo.IoT.Protocols.Stacks.Base.ParserObjects;
    using Dratavo.IoT.Protocols.Stacks.Onvif.Utilities;
    using Dratavo.IoT.Protocols.Utilities.Messages;

    public class OnvifStateObject : BaseStateObject<OnvifApi, OnvifSettings, BaseClusterSettingsNG>
    {
        public const string OnvifHttpClientName = "OnvifHttpClient";

        /// <summary>
        /// The private constructor and this static instance make the class a singleton.
        /// </summary>
        public static OnvifStateObject Instance { get; } = new OnvifStateObject();

        /// <summary>
        /// 300000 ms is five minutes.
        /// </summary>
        public int AlertIntervalInMs { get; set; } = 300000;

        private OnvifStateObject()
        {
        }

        public override ComponentType PaComponentType => ComponentType.ONVIFDeviceAdapter;

        public int FirmwareUpdateVersionCheckIntervalInSeconds { get; set; }
        public int FirmwareUpdateVersionCheckTimeoutInSeconds { get; set; }
        public int FirmwareUpdateTimeWaitBeforeCheckMs { get; set; }
        public int FirmwareUploadTransportTimeoutSec { get; set; }

        public OnvifSettings FindSettingsByMacAddrOrIp(string apiId, string macAddr, string ipAddr)
        {
            // The MAC search covers every stored settings entry regardless of apiId, ignores
            // letter case, and returns the first match.
            if (!string.IsNullOrEmpty(macAddr))
            {
                var tmp = ApiSettingsDictionary.Values.OfType<OnvifSettings>().FirstOrDefault(x => string.Equals(macAddr, x.MacAddr, System.StringComparison.OrdinalIgnoreCase));

                if (tmp != null)
                {
                    return tmp;
                }
            }

            // The fallback looks up the (apiId, ipAddr) key; a miss leaves matchedSettings null,
            // so the method returns null.
            ApiSettingsDictionary.TryGetValue((apiId, ipAddr), out var matchedSettings);
            return (OnvifSettings)matchedSettings;
        }
    }
}
