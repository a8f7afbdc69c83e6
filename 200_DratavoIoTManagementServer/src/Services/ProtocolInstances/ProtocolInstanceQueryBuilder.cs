/*
 * Resolves sort keys for protocol instances on behalf of the base entity query builder.
 * IsSortPropertyValid accepts the same nine lowercase keys that PropertySelector maps to values.
 * PropertySelector reads most values from the instance's protocol-to-adapter link and its adapter
 * or protocol. It derives "pastatus" from the adapter's connection and cluster state.
 */
using System;
using Dratavo.IoT.Common;
using Dratavo.IoT.Common.Clusterization;
using Dratavo.IoT.Common.Protocols;
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.IoT.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.IoT.ManagementServer.Extensions;
using Dratavo.IoT.ManagementServer.Services.SearchQuery;
using Dratavo.IoT.ManagementServer.WebEntities;

namespace Dratavo.IoT.ManagementServer.Services.ProtocolInstances
{
    /// <inheritdoc />
    public class ProtocolInstanceQueryBuilder : BaseEntityQueryBuilder<ProtocolInstance>
    {
        /// <inheritdoc />
        protected override object PropertySelector(ProtocolInstance p, string propertyName)
        {
            // Trimming and lowercasing lets " Name" and "NAME" both match "name", so callers need
            // not normalise the key first.
            switch (propertyName.Trim().ToLowerInvariant())
            {
                case "name":
                    return p.Name;

                case "address":
                    return p.Address;

                case "isconnected":
                    return p.IsConnected;

                case "paname":
                    // The null-conditional chain yields null when the instance has no adapter link
                    // or the link has no adapter, so the value sorts as null instead of throwing.
                    return p.ProtocolToProtocolAdapter?.ProtocolAdapter?.Name;

                case "paaddress":
                    return p.ProtocolToProtocolAdapter?.ProtocolAdapter?.Address;

                case "pastatus":
                {
                    // Status rules: with no link, or an adapter that is not connected, the result
                    // is DISCONNECTED. A cluster-role adapter is CONNECTED only when its cluster
                    // state is Active and STARTING otherwise. Any other role uses the link's
                    // IsInitialized flag. Example: a connected Cluster adapter that is not Active
                    // gives STARTING.
                    if (p.ProtocolToProtocolAdapter == null)
                    {
                        return ProtocolStatus.DISCONNECTED;
                    }

                    var protocolAdapter = p.ProtocolToProtocolAdapter.ProtocolAdapter;
                    if (!protocolAdapter.IsConnected)
                    {
                        return ProtocolStatus.DISCONNECTED;
                    }
                    if (protocolAdapter.ClusterRole == ProtocolAdapterClusterRole.Cluster)
                    {
                        return protocolAdapter.ClusterState == ProtocolAdapterClusterState.Active
                            ? ProtocolStatus.CONNECTED
                            : ProtocolStatus.STARTING;
                    }
                    return p.ProtocolToProtocolAdapter.IsInitialized
                        ? ProtocolStatus.CONNECTED
                        : ProtocolStatus.STARTING;
                }

                case "patype":
                    // Yields the adapter's cluster role enum, or null when there is no link or
                    // adapter.
                    return p.ProtocolToProtocolAdapter?.ProtocolAdapter?.ClusterRole;

                case "protocolname":
                    return p.ProtocolToProtocolAdapter?.Protocol?.Name;

                case "protocolid":
                    return p.ProtocolToProtocolAdapter?.ProtocolId;

                default:
                    // Any key outside the nine handled above fails here with the
                    // InvalidInstanceProperty error code, not with a null value.
                    throw new InvalidArgumentException(ErrorCode.InvalidInstanceProperty, nameof(propertyName));
            }
        }

        /// <inheritdoc />
        protected override bool IsSortPropertyValid(string propertyLowercased)
        {
            // The key must already be lowercased and is not trimmed, so " name" returns false here
            // even though PropertySelector would accept it.
            switch (propertyLowercased)
            {
                case "name":
                case "address":
                case "isconnected":
                case "paname":
                case "patype":
                case "paaddress":
                case "pastatus":
                case "protocolname":
                case "protocolid":
                    return true;

                default:
                    return false;
            }
        }
    }
}
