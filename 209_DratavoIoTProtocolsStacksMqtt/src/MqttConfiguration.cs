using Microsoft.Extensions.Configuration;
using Dratavo.IoT.Protocols.Stacks.Base;
using System.ComponentModel.DataAnnotations;

namespace Dratavo.IoT.Protocols.Stacks.Mqtt
{
    /// <summary>
    /// Bound from configuration; each property's key name comes from its ConfigurationKeyName
    /// attribute rather than the property name.
    /// </summary>
    public class MqttConfiguration : BaseConfiguration, IMqttMainEngineParameters
    {
        /// <summary>
        /// Used as the property default, so a missing key yields 20 incoming workers rather than
        /// zero.
        /// </summary>
        public const int DefaultNumIncomingMsgProcessingTasks = 20;
        /// <summary>
        /// Retained messages get a single worker unless configured otherwise.
        /// </summary>
        public const int DefaultNumRetainedMsgProcessingTasks = 1;

        #region Configuration Keys

        /// <summary>
        /// Public so other code can refer to the same key string the attribute binds.
        /// </summary>
        public const string UseTenantIdLegacyConfigKey = "useConnectTenantId";

        /// <summary>
        /// LEGACY - determines if the client certificate tenant id needs to be used
        /// as the 'connect tenant id'.
        /// </summary>
        [ConfigurationKeyName(UseTenantIdLegacyConfigKey)]
        public bool? UseTenantIdLegacy { get; set; }

        /// <summary>
        /// Fallback tenant id if the client certificate tenant id is undefined
        /// and the legacy tenant id is used as the 'connect tenant id'.
        /// </summary>
        [ConfigurationKeyName("fallbackTenantId")]
        public string FallbackTenantId { get; set; }

        /// <summary>
        /// Determines if the gc monitor functionality will be used.
        /// </summary>
        [ConfigurationKeyName("useGCMonitor")]
        public bool UseGcMonitor { get; set; }

        /// <summary>
        /// Settings for connecting to new devices
        /// </summary>
        [ConfigurationKeyName("newDeviceSettings")]
        public NewDeviceSettings NewDeviceSettings { get; set; }

        /// <summary>
        /// Settings for buffered status message delivery
        /// </summary>
        [ConfigurationKeyName("bufferedStatusMessageConfig")]
        public BufferedStatusMessageConfig BufferedStatusMessageConfig { get; set; }

        /// <summary>
        /// Number of threads allocated for processing messages received from devices
        /// </summary>
        [ConfigurationKeyName("numIncomingMsgProcessingTasks")]
        [Required]
        public int NumIncomingMsgProcessingTasks { get; set; } = DefaultNumIncomingMsgProcessingTasks;

        /// <summary>
        /// Number of threads allocated for processing retained messages received
        /// from devices
        /// </summary>
        [ConfigurationKeyName("numRetainedMsgProcessingTasks")]
        [Required]
        public int NumRetainedMsgProcessingTasks { get; set; } = DefaultNumRetainedMsgProcessingTasks;

        /// <summary>
        /// Enables strict validation of remote certificates.
        /// </summary>
        [ConfigurationKeyName("strict_validation")]
        public bool UseStrictMqttClientRemoteCertValidation { get; set; } = true;

        /// <summary>
        /// Relative priority of the cluster pending actions.
        /// Higher values result in more priority being assigned to the
        /// cluster actions.
        /// </summary>
        [ConfigurationKeyName("clusterPaWeight")]
        public double ClusterPaWeight { get; set; } = 1;

        #endregion Configuration Keys
    }
}
