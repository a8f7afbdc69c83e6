/*
 * Declares the settings the MQTT engine reads on top of the base engine parameters: tenant
 * handling, processing task counts, certificate validation strictness, new-device and
 * buffered-status configuration, and a cluster weight.
 */
using Dratavo.Connect.Protocols.Stacks.Base;

namespace Dratavo.Connect.Protocols.Stacks.Mqtt
{
    public interface IMqttMainEngineParameters : IMainEngineParameters
    {
        bool   UseGcMonitor                          { get; }
        string FallbackTenantId                      { get; }
        int    NumIncomingMsgProcessingTasks         { get; }
        int    NumRetainedMsgProcessingTasks         { get; }
        /// <summary>
        /// Nullable, so an unset value stays distinct from an explicit false.
        /// </summary>
        bool?  UseTenantIdLegacy                     { get; }
        bool   UseStrictMqttClientRemoteCertValidation { get; }
        NewDeviceSettings NewDeviceSettings { get; }
        BufferedStatusMessageConfig BufferedStatusMessageConfig { get; }
        double ClusterPaWeight                       { get; }
    }
}
