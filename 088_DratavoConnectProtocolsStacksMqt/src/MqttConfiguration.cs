/*
 * Holds the MQTT stack settings, each bound from the configuration key named in its
 * ConfigurationKeyName attribute, with the initializers applying when a key is absent; through
 * IMqttMainEngineParameters the engine runner reads these values at startup.
 */
using Dratavo.Connect.Protocols.Stacks.Base;
using System.ComponentModel.DataAnnotations;
using Microsoft.Extensions.Configuration;

namespace Dratavo.Connect.Protocols.Stacks.Mqtt;

public class MqttConfiguration : BaseConfiguration, IMqttMainEngineParameters
{
    public const int DefaultNumIncomingMsgProcessingTasks = 20;
    public const int DefaultNumRetainedMsgProcessingTasks = 1;
        
    /// <summary>
    /// Public constant so the key string can be referenced outside the attribute.
    /// </summary>
    public const string UseTenantIdLegacyConfigKey = "useConnectTenantId";

    /// <summary>
    /// Nullable, so an absent key stays null and is distinguishable from an explicit false.
    /// </summary>
    [ConfigurationKeyName(UseTenantIdLegacyConfigKey)] 
    public bool? UseTenantIdLegacy { get; set; }

    [ConfigurationKeyName("fallbackTenantId")]
    public string FallbackTenantId { get; set; }

    [ConfigurationKeyName("useGCMonitor")]
    public bool UseGcMonitor { get; set; } = false;

    [ConfigurationKeyName("newDeviceSettings")] 
    public NewDeviceSettings NewDeviceSettings { get; set; }

    [ConfigurationKeyName("bufferedStatusMessageConfig")]
    public BufferedStatusMessageConfig BufferedStatusMessageConfig { get; set; }

    /// <summary>
    /// Defaults to 20; the runner passes it to MqttMessageHandler as the incoming-message task
    /// count.
    /// </summary>
    [Required]
    [ConfigurationKeyName("numIncomingMsgProcessingTasks")]
    public int NumIncomingMsgProcessingTasks { get; set; } = DefaultNumIncomingMsgProcessingTasks;

    [Required]
    [ConfigurationKeyName("numRetainedMsgProcessingTasks")]
    public int NumRetainedMsgProcessingTasks { get; set; } = DefaultNumRetainedMsgProcessingTasks;

    /// <summary>
    /// Bound from "strict_validation" rather than a name matching the property; true unless
    /// configured otherwise.
    /// </summary>
    [ConfigurationKeyName("strict_validation")]
    public bool UseStrictMqttClientRemoteCertValidation { get; set; } = true;


    /// <summary>
    /// Defaults to 1; copied into MqttStateObject when the engine runs.
    /// </summary>
    [ConfigurationKeyName("clusterPaWeight")]
    public double ClusterPaWeight { get; set; } = 1;
}
