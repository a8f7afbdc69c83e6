using Dratavo.Connect.Common;

namespace Dratavo.Connect.Installer.Common.Services.Clusterization;

/// <summary>
/// Protocol adapter information used to simplify the work with clusterization
/// </summary>
public class ProtocolAdapterInfo
{
    /// <summary>
    /// Protocol adapter id to work with
    /// </summary>
    public int Id { get; set; }

    /// <summary>
    /// Protocol adapter name
    /// </summary>
    public string? Name { get; set; }

    /// <summary>
    /// Whether the current PA is part of cluster or not
    /// </summary>
    public bool IsCluster { get; set; }

    /// <summary>
    /// Protocol adapter's type
    /// </summary>
    public ComponentType Type { get; set; }

    /// <summary>
    /// Webhook receiver address
    /// </summary>
    public string? WebhookReceiverAddress { get; set; }
}
