using System.Diagnostics.CodeAnalysis;

namespace Dratavo.Connect.ManagementServer.Services.ClusterOrchestration;

/// <summary>
/// A simple cluster client connection info/wrapper.
/// </summary>
[ExcludeFromCodeCoverage]
public class ClientConnectionInfo
{
    /// <summary>
    /// Component Id.
    /// </summary>
    public string ComponentId { get; set; }
}
