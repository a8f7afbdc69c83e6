using System.ComponentModel.DataAnnotations.Schema;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Clusterization;

namespace Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;

/// <summary>
/// Represents the protocol adapter (PA) entity.
/// </summary>
public class ProtocolAdapter : IDatabaseEntity
{
    /// <inheritdoc />
    public int Id { get; set; }

    /// <summary>
    /// Protocol Adapter unique identification.
    /// This property can be used to obtain the PA version.
    /// </summary>
    public string InternalId { get; set; }

    /// <summary>
    /// Protocol Adapter name.
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// Connection state of PA.
    /// </summary>
    public bool IsConnected { get; set; }

    /// <summary>
    /// IP address of the machine hosting the PA.
    /// </summary>
    public string Address { get; set; }

    /// <summary>
    /// Version of the PA.
    /// </summary>
    public string Version { get; set; }

    /// <summary>
    /// Type of component.
    /// </summary>
    public ComponentType ComponentType { get; set; }

    /// <summary>
    /// Address of the webhook receiver.
    /// </summary>
    [NotMapped]
    public string WebhookReceiverAddress { get; set; }

    /// <summary>
    /// Cluster state - 'this pa is in a cluster'.
    /// </summary>
    public ProtocolAdapterClusterState ClusterState { get; set; }

    /// <summary>
    /// Cluster role of this pa.
    /// </summary>
    public ProtocolAdapterClusterRole ClusterRole { get; set; }

    /// <summary>
    /// This defines how the PA should be trusted and more importantly configured.
    /// </summary>
    public ProtocolAdapterPurpose Purpose { get; set; }

    /// <summary>
    /// The id of ProtocolAdapter in cluster this ProtocolAdapter member belongs to.
    /// </summary>
    public int? ClusterProtocolAdapterId { get; set; }

    /// <summary>
    /// Navigation property: representing of ProtocolAdapter in cluster this ProtocolAdapter member belongs to.
    /// </summary>
    public virtual ProtocolAdapter ClusterProtocolAdapter { get; set; }

    /// <summary>
    /// If this pa clusterized add its Weight.
    /// </summary>
    [NotMapped]
    public double ClusterPaWeight { get; set; } = 1.0;

    /// <summary>
    /// Runtime-only value that is not mapped to a database column, so it is never persisted with
    /// the entity.
    /// </summary>
    [NotMapped]
    public RuntimeIdentifier RuntimeIdentifier { get; set; }

    /// <summary>
    /// Check if the pa is clusterized.
    /// No matter if it is a cluster or a cluster member.
    /// </summary>
    /// <returns>True if the pa is clusterized.</returns>
    public bool IsInCluster()
    {
        // Any role other than Standalone counts, so this is true both for the cluster entry itself
        // and for its members.
        return ClusterRole != ProtocolAdapterClusterRole.NotClustered;
    }

    /// <summary>
    /// Check if the pa is a cluster.
    /// </summary>
    /// <returns>True if <see cref="ClusterRole"/> is PaCluster, otherwise false.</returns>
    public bool IsCluster()
    {
        return ClusterRole == ProtocolAdapterClusterRole.Cluster;
    }

    /// <summary>
    /// Check if the pa is a cluster member.
    /// </summary>
    /// <returns>True if <see cref="ClusterRole"/> is PaClusterMember and <see cref="ClusterProtocolAdapterId"/> not null, otherwise false</returns>
    public bool IsClusterMember()
    {
        // A member role alone is not enough; the member must also point at its cluster entry,
        // otherwise it is treated as not being a member.
        return ClusterRole == ProtocolAdapterClusterRole.ClusterMember && ClusterProtocolAdapterId is not null;
    }

    /// <summary>
    /// True only for clusterized adapters of the AgentConnectionPoints, PushNotifications or
    /// WebHook component types; every other type returns false even when it is in a cluster.
    /// </summary>
    public bool UsesAssignedDevices()
    {
        // IsInCluster is checked first, so a standalone adapter of one of these types still
        // returns false.
        return IsInCluster()
               && ComponentType is ComponentType.AgentConnectionPoints or ComponentType.PushNotifications or ComponentType.WebHook;
    }
}
