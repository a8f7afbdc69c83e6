using System.Diagnostics.CodeAnalysis;
using Dratavo.Connect.ManagementServer.DataStructures;
using Dratavo.Connect.ManagementServer.WebEntities;

namespace Dratavo.Connect.ManagementServer.Services.ClusterOrchestration;

/// <summary>
/// Cluster MS instance health info.
/// </summary>
[ExcludeFromCodeCoverage]
public class ClusterMsHealthInfo
{
    /// <summary>
    /// Cluster component info.
    /// </summary>
    public ClusterComponentInfo Info { get; }

    /// <summary>
    /// Component health.
    /// </summary>
    public HealthStatusInternalView HealthStatus { get; }

    /// <summary>
    /// Connected PAs.
    /// </summary>
    public List<ClusterManagementServerConnectedPa> ConnectedPas { get; }

    /// <summary>
    /// Combines stored cluster info with live health status and the list of connected PAs for a
    /// single instance.
    /// </summary>
    public ClusterMsHealthInfo(ClusterComponentInfo info, HealthStatusInternalView healthStatus, List<ClusterManagementServerConnectedPa> connectedPas)
    {
        this.Info = info;
        this.HealthStatus = healthStatus;
        this.ConnectedPas = connectedPas;
    }
}
