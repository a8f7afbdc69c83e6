using System.Diagnostics.CodeAnalysis;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Clusterization;

namespace Dratavo.Connect.ManagementServer.Services.ClusterOrchestration;

/// <summary>
/// Component info in cluster orchestration.
/// </summary>
[ExcludeFromCodeCoverage]
public class ClusterComponentInfo
{
    /// <summary>
    /// Component id.
    /// </summary>
    public string ComponentId { get; set; }

    /// <summary>
    /// Type of component.
    /// </summary>
    public ComponentType ComponentType { get; set; }

    /// <summary>
    /// Cluster mode.
    /// </summary>
    public ComponentClusterMode ComponentMode { get; set; }

    /// <summary>
    /// Component host.
    /// </summary>
    public string Host { get; set; }

    /// <summary>
    /// Component port.
    /// </summary>
    public int Port { get; set; }

    /// <summary>
    /// Weight for prioritized boss selection.
    /// </summary>
    public int Weight { get; set; }

    /// <summary>
    /// Disabled or not.
    /// </summary>
    public bool Disabled { get; set; }

    /// <summary>
    /// Cluster mode disabled reason.
    /// </summary>
    public ComponentClustersDisabledReason ClustersDisabledReasons { get; set; }

    /// <summary>
    /// Version.
    /// </summary>
    public string Version { get; set; }

    /// <summary>
    /// Maintenance finish time.
    /// </summary>
    public DateTimeOffset? MaintenanceFinishTime { get; set; }

    /// <summary>
    /// Last activity time.
    /// </summary>
    public DateTimeOffset LastActivityTime { get; set; }

    /// <summary>
    /// Is component info valid.
    /// </summary>
    public bool IsValid => !(string.IsNullOrWhiteSpace(this.Host) || string.IsNullOrWhiteSpace(this.Version));

    /// <inheritdoc />
    public override string ToString()
    {
        // Used in log lines, and includes every field for diagnostics.
        return $"[Id={this.ComponentId} Type={this.ComponentType} ClusterMode={this.ComponentMode} Host={this.Host} Port={this.Port} Weight={this.Weight} Disabled={this.Disabled} DisabledReasons={this.ClustersDisabledReasons} Version={this.Version} MaintenanceFinishTime={this.MaintenanceFinishTime} LastActivityTime={this.LastActivityTime}]";
    }
}
