namespace Dratavo.Connect.ProtocolDefinitions.Models.Runtime;

/// <summary>
/// Status change payload. Package, deployment and message are required by the constructor. The
/// correlation id defaults to null, and every property stays settable.
/// </summary>
public class StatusChangeContent(
    string  packageId,
    string  deploymentId,
    string  message,
    string? correlationId = null)
{
    /// <summary>
    /// Package Identifier
    /// </summary>
    public string PackageId { get; set; } = packageId;

    /// <summary>
    /// Deployment Identifier
    /// </summary>
    public string DeploymentId { get; set; } = deploymentId;

    /// <summary>
    /// Message to be sent from runtime to server
    /// </summary>
    public string Message { get; set; } = message;

    /// <summary>
    /// Optional correlation identifier for correlating with other components
    /// </summary>
    public string? CorrelationId { get; set; } = correlationId;
}
