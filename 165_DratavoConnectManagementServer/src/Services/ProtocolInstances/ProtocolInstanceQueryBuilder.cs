/*
 * Maps a property name to the matching value of a protocol instance, reading the instance's own
 * fields or those of its linked protocol adapter and protocol, and checks names against a fixed
 * list. Both members accept the same nine names. Any other name makes PropertySelector throw, and
 * makes IsSortPropertyValid return false.
 */
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Clusterization;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.Connect.ManagementServer.Services.SearchQuery;
using Dratavo.Connect.ManagementServer.WebEntities;

namespace Dratavo.Connect.ManagementServer.Services.ProtocolInstances;

public class ProtocolInstanceQueryBuilder : BaseEntityQueryBuilder<ProtocolInstance>
{
    protected override object PropertySelector(ProtocolInstance p, string propertyName)
    {
        // Trimming and lowercasing here means " Name " and "NAME" both select the "name" case.
        var prop = propertyName.Trim().ToLowerInvariant();
        
        return prop switch
        {
            "name" => p.Name,
            "address" => p.Address,
            "isconnected" => p.IsConnected,
            "paname" => p.ProtocolToProtocolAdapter?.ProtocolAdapter?.Name,
            "paaddress" => p.ProtocolToProtocolAdapter?.ProtocolAdapter?.Address,
            "pastatus" => p.ProtocolToProtocolAdapter == null || !p.ProtocolToProtocolAdapter.ProtocolAdapter.IsConnected
                ? ProtocolStatus.Disconnected
                : p.ProtocolToProtocolAdapter.ProtocolAdapter.ClusterRole == ProtocolAdapterClusterRole.ClusterMember
                    ? (p.ProtocolToProtocolAdapter.ProtocolAdapter.ClusterState == ProtocolAdapterClusterState.Available ? ProtocolStatus.Initialized : ProtocolStatus.Connected)
                    : (p.ProtocolToProtocolAdapter.IsInitialized ? ProtocolStatus.Initialized : ProtocolStatus.Connected),
            "patype" => p.ProtocolToProtocolAdapter?.ProtocolAdapter?.ClusterRole,
            "protocolname" => p.ProtocolToProtocolAdapter?.Protocol?.Name,
            "protocolid" => p.ProtocolToProtocolAdapter?.ProtocolId,
            _ => throw new InvalidArgumentException(ErrorCode.InvalidSortProperty, nameof(propertyName))
        };
    }
    
    /// <summary>
    /// The caller must pass the name already lowercased, because Contains compares exactly and does
    /// no trimming.
    /// </summary>
    protected override bool IsSortPropertyValid(string propertyLowercased)
    {
        string[] validProperties =
        [
            "name", "address", "isconnected", "paname", "patype", "paaddress", "pastatus", "protocolname", "protocolid"
        ];

        return validProperties.Contains(propertyLowercased);
    }
}
