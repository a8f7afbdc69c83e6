/*
 * Maps a cluster protocol adapter to the cluster settings object that matches its component type,
 * keyed by the adapter's internal id.
 */
using Serilog;
using Dratavo.IoT.Common;
using Dratavo.IoT.Common.Logging;
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.IoT.Protocols.Stacks.Base.ParserObjects;
using Dratavo.IoT.Protocols.Stacks.Mqtt.Utilities;
using Dratavo.IoT.Protocols.Stacks.Rest.Utilities;
using Dratavo.IoT.Protocols.Utilities.PACommon;

namespace Dratavo.IoT.ManagementServer.Utilities
{
    public static class ProtocolAdapterUtilities
    {
        private static readonly ILogger Log = new LazyLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public static BaseClusterSettingsNG GetClusterInfo(ProtocolAdapter clusterProtocolAdapter, ClusterPaRole? clusterPaRole = default)
        {
            BaseClusterSettingsNG? clusterInfo = null;
            // MQTT and MQTT RPC settings take the role, and a missing role becomes the enum's
            // default value; REST settings ignore the role.
            switch (clusterProtocolAdapter.ComponentType)
            {
                case ComponentType.MqttClusterPa:
                    clusterInfo = new MqttClusterSettings(clusterProtocolAdapter.InternalId, clusterPaRole.GetValueOrDefault());
                    break;
                case ComponentType.MqttRpcClusterPa:
                    clusterInfo = new MqttRpcClusterSettings(clusterProtocolAdapter.InternalId, clusterPaRole.GetValueOrDefault());
                    break;
                case ComponentType.RestClusterPa:
                    clusterInfo = new RestClusterSettings(clusterProtocolAdapter.InternalId);
                    break;
                // Any other component type is logged as an error and the method returns null
                // instead of a settings object.
                default:
                    Log.Error("Unexpected cluster PA component type: {ComponentType}", clusterProtocolAdapter.ComponentType);
                    break;
            }

            return clusterInfo;
        }
    }
}
