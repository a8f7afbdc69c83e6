/*
 * Holds the MQTT adapter's process-wide state as one shared instance and adds the tenant-id toggle
 * and cluster weight to the connection info the adapter reports.
 */
using CommCommon;
using Dratavo.IoT.Common;
using Dratavo.IoT.Protocols.Stacks.Base;
using Dratavo.IoT.Protocols.Stacks.Mqtt.Utilities;

namespace Dratavo.IoT.Protocols.Stacks.Mqtt;

public class MqttStateObject : BaseStateObject<MqttApi, MqttSettings, MqttClusterSettings>
{
    public override ComponentType PaComponentType => ComponentType.MQTTPA;

    public NewDeviceSettings NewDeviceSettings { get; set; } = NewDeviceSettings.Default;
    public double ClusterPaWeight { get; set; } = 1.0;
    public bool? UseTenantIdLegacy { get; set; }
    public string? FallbackTenantId { get; set; }

    /// <summary>
    /// Private, so Instance is the only object; the validation runner and handler both use it.
    /// </summary>
    private MqttStateObject()
    {
    }

    public override void GetInitialConnectionParameters(ProtocolAdapterInfoMessage protocolAdapterInfoMessage)
    {
        base.GetInitialConnectionParameters(protocolAdapterInfoMessage);

        // A null toggle counts as false, so the flag is set only when explicitly true; the weight,
        // 1.0 unless changed, is always copied.
        if (UseTenantIdLegacy ?? false)
        {
            protocolAdapterInfoMessage.MqttPa25HasLegacyTenantIdToggle = true;
        }
        protocolAdapterInfoMessage.ClusterPaWeight = ClusterPaWeight;
    }

    public static MqttStateObject Instance { get; } = new();

    public MqttSettings? GetSettings()
    {
        // Yields null when the dictionary is empty or its first value is not MqttSettings.
        return ApiSettingsDictionary.Values.FirstOrDefault() as MqttSettings;
    }
}
