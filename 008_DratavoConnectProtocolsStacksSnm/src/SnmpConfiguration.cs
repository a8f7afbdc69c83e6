using System.ComponentModel.DataAnnotations;
using Microsoft.Extensions.Configuration;
using Dratavo.Connect.Protocols.Stacks.Base;

namespace Dratavo.Connect.Protocols.Stacks.Snmp
{
    /// <summary>
    /// Properties bind from configuration by their camelCase key names. A key that is missing keeps
    /// the initializer default shown here.
    /// </summary>
    public class SnmpConfiguration : BaseConfiguration, ISnmpMainEngineParameters
    {
        /// <summary>
        /// Gets a value indicating whether to use the Multicast discovery.
        /// </summary>
        [ConfigurationKeyName("useMulticastDiscovery")]
        [Required]
        public bool UseMulticastDiscovery { get; set; } = true;

        /// <summary>
        /// Gets the max # of addresses allowed for performing the Multicast discovery.
        /// </summary>
        [ConfigurationKeyName("maxAddressesForMulticastDiscovery")]
        [Required]
        public int MaxAddressesForMulticastDiscovery { get; set; } = 254;

        /// <inheritdoc />
        [ConfigurationKeyName("firmwareUpdateVersionCheckIntervalInSeconds")]
        [Required]
        public int FirmwareUpdateVersionCheckIntervalInSeconds { get; set; } = 60;

        /// <inheritdoc />
        [ConfigurationKeyName("firmwareUpdateVersionCheckTimeoutInSeconds")]
        [Required]
        public int FirmwareUpdateVersionCheckTimeoutInSeconds { get; set; } = 3600;

        /// <inheritdoc />
        [ConfigurationKeyName("firmwareUpdateTimeWaitBeforeCheckMs")]
        [Required]
        public int FirmwareUpdateTimeWaitBeforeCheckMs { get; set; } = 60000;
    }
}
