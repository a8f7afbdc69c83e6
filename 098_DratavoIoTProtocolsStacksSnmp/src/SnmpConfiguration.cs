using System.ComponentModel.DataAnnotations;

using Microsoft.Extensions.Configuration;

using Dratavo.IoT.Protocols.Stacks.Base;
using Dratavo.IoT.Protocols.Utilities.PACommon.Configuration;

#nullable enable

namespace Dratavo.IoT.Protocols.Stacks.Snmp
{
    /// <summary>
    /// Main config for the SNMP stack.
    /// </summary>
    public class SnmpConfiguration : BaseConfiguration, ISnmpMainEngineParameters
    {
        /// <summary>
        /// Flag which indicates if the multi-cast discovery method needs to be used (if false - unicast discovery is being used).
        /// </summary>
        [ConfigurationKeyName("useMulticastDiscovery")]
        [Required]
        public bool UseMulticastDiscovery { get; set; } = true;

        /// <summary>
        /// Gets or sets the maximum number of addresses the multi-cast discovery method should process at once.
        /// </summary>
        [ConfigurationKeyName("maxAddressesForMulticastDiscovery")]
        [Required]
        public int MaxAddressesForMulticastDiscovery { get; set; } = 254;

        /// <summary>
        /// Gets or sets the interval in seconds for how often to check if the device got restarted after firmware update.
        /// </summary>
        [ConfigurationKeyName("firmwareUpdateVersionCheckIntervalInSeconds")]
        [Required]
        public int FirmwareUpdateVersionCheckIntervalInSeconds { get; set; } = 60;

        /// <summary>
        /// Gets or sets the timeout in seconds to check if the device got restarted after firmware update.
        /// </summary>
        [ConfigurationKeyName("firmwareUpdateVersionCheckTimeoutInSeconds")]
        [Required]
        public int FirmwareUpdateVersionCheckTimeoutInSeconds { get; set; } = 3600;

        /// <summary>
        /// Gets or sets the time to wait before initiate firmware update version check.
        /// </summary>
        [ConfigurationKeyName("firmwareUpdateTimeWaitBeforeCheckMs")]
        [Required]
        public int FirmwareUpdateTimeWaitBeforeCheckMs { get; set; } = 60000;
    }
}
