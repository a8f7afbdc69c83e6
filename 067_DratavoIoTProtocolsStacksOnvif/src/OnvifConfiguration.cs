using System.ComponentModel.DataAnnotations;

using Microsoft.Extensions.Configuration;

using Dratavo.IoT.Protocols.Stacks.Base;

namespace Dratavo.IoT.Protocols.Stacks.Onvif
{
    /// <summary>
    /// Defaults apply when a key is absent: keep-alive every 300000 ms (5 minutes), firmware
    /// version check every 60 s, giving up after 3600 s (1 hour).
    /// </summary>
    public class OnvifConfiguration : BaseConfiguration, IOnvifMainEngineParameters
    {
        /// <summary>
        /// Gets or sets the interval in milliseconds at which the keep-alive alert is sent.
        /// </summary>
        [ConfigurationKeyName("alertIntervalInMs")]
        [Required]
        public int AlertIntervalInMs { get; set; } = 300000;

        /// <summary>
        /// Gets or sets the interval in seconds at which the update firmware is checked.
        /// </summary>
        [ConfigurationKeyName("firmwareUpdateVersionCheckIntervalInSeconds")]
        [Required]
        public int FirmwareUpdateVersionCheckIntervalInSeconds { get; set; } = 60;

        /// <summary>
        /// Gets or sets the interval in seconds at which the update firmware check times out.
        /// </summary>
        [ConfigurationKeyName("firmwareUpdateVersionCheckTimeoutInSeconds")]
        [Required]
        public int FirmwareUpdateVersionCheckTimeoutInSeconds { get; set; } = 3600;

        /// <summary>
        /// Gets or sets the duration in milliseconds to wait before checking the firmware update.
        /// </summary>
        [ConfigurationKeyName("firmwareUpdateTimeWaitBeforeCheckMs")]
        [Required]
        public int FirmwareUpdateTimeWaitBeforeCheckMs { get; set; } = 60000;

        /// <summary>
        /// Gets or sets the transport timeout in seconds for uploading the firmware.
        /// </summary>
        [ConfigurationKeyName("firmwareUploadTransportTimeoutSec")]
        [Required]
        public int FirmwareUploadTransportTimeoutSec { get; set; } = 300;
    }
}
