/*
 * Maps a cluster protocol adapter's component type to the matching settings object, built from the
 * adapter's internal id and, for the MQTT variants, a cluster role.
 */
using System.Reflection;
using Serilog;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.Protocols.Stacks.Base.ParserObjects;
using Dratavo.Connect.Protocols.Stacks.Mqtt.Utilities;
using Dratavo.Connect.Protocols.Stacks.Rest.Utilities;
using Dratavo.Connect.Protocols.Utilities.PACommon;

namespace Dratavo.Connect.ManagementServer.Utilities
{
    public static class ProtocolAdapterUtilities
    {
        private static readonly ILogger Log = new LazyLogger(MethodBase.GetCurrentMethod()?.DeclaringType);

        public static BaseClusterSettingsNG GetClusterInfo(ProtocolAdapter clusterProtocolAdapter, ClusterPaRole? clusterPaRole = null)
        {
            BaseClusterSettingsNG clusterSettings = null;
            switch (clusterProtocolAdapter.ComponentType)
            {
                case ComponentType.MqttDratavoPaCluster:
                    // With no role given, GetValueOrDefault supplies the enum's default value,
                    // which is the member with value zero.
                    clusterSettings = new MqttClusterSettings(clusterProtocolAdapter.InternalId, clusterPaRole.GetValueOrDefault());
                    break;
                case ComponentType.MqttRpcCluster:
                    clusterSettings = new MqttRpcClusterSettings(clusterProtocolAdapter.InternalId, clusterPaRole.GetValueOrDefault());
                    break;
                case ComponentType.RestDratavoPaCluster:
                    // REST cluster settings take no role, so any role passed in is ignored.
                    clusterSettings = new RestClusterSettings(clusterProtocolAdapter.InternalId);
                    break;
                default:
                    // Unknown component types are only logged, and the method returns null, so
                    // callers must check for it.
                    Log.Error("Unexpected cluster PA component type: {ComponentType}", clusterProtocolAdapter.ComponentType);
                    break;
            }

            return clusterSettings;
        }
    }
}
