using Dratavo.Connect.Common;
using Dratavo.Connect.Protocols.Stacks.Base;
using Dratavo.Connect.Protocols.Stacks.Base.ParserObjects;
using Dratavo.Connect.Protocols.Stacks.Snmp.Utilities;

namespace Dratavo.Connect.Protocols.Stacks.Snmp
{
    /// <summary>
    /// Single shared state for the adapter; the private constructor leaves Instance as the only object.
    /// </summary>
    public class SnmpStateObject : BaseStateObject<SnmpApi, SnmpSettings, BaseClusterSettingsNG>
    {
        private SnmpStateObject()
        {
        }

        public static SnmpStateObject Instance { get; } = new SnmpStateObject();

        public override ComponentType PaComponentType => ComponentType.SnmpPA;

        public bool UseMulticastDiscovery { get; set; } = true;

        public int MaxAddressesForMulticastDiscovery { get; set; } = 254;

        public int FirmwareUpdateVersionCheckIntervalInSeconds { get; set; } = 60;

        public int FirmwareUpdateVersionCheckTimeoutInSeconds { get; set; } = 3600;

        public int FirmwareUpdateTimeWaitBeforeCheckMs { get; set; } = 60000;

        /// <summary>
        /// Finds the settings registered for the API under the host name or, failing that, the IP address (both
        /// compared without case). Returns the instance id with the settings, or (null, null).
        /// </summary>
        public (string apiInstanceId, SnmpSettings settings) FindSettingsByHostnameOrIp(string hostname, string ipAddress, string apiId)
        {
            foreach (var address in new[] { hostname, ipAddress })
            {
                if (string.IsNullOrWhiteSpace(address))
                {
                    continue;
                }

                var settings = FindSettingsForApi(apiId, s => string.Equals(s?.ApiIpAddress, address, StringComparison.OrdinalIgnoreCase));
                if (settings != null)
                {
                    return (settings.ApiIpAddress, settings);
                }
            }

            return (null, null);
        }
    }
}
