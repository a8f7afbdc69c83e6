/*
 * Declares the three steps of a certificate deployment as separate async actions. Each step takes
 * the pending deployment info and a JSON input and returns the next EpsonCertificateCommand paired
 * with an optional operation id. A caller can therefore choose the next step from the returned
 * command.
 */
using System.Text.Json.Nodes;

using Dratavo.Connect.Protocols.Stacks.Base.Communication;
using static Dratavo.Connect.Protocols.Stacks.Base.RestCustomStateMachines;
using Dratavo.Connect.Protocols.Stacks.Rest.Certificates.CustomCertificateDeployModels;
using Dratavo.Connect.Protocols.Utilities.PACommon.Connections;

namespace Dratavo.Connect.Protocols.Stacks.Rest.StateMachines;

/// <summary>
/// Defines the actions available to the custom certificate deployment state machine.
/// </summary>
public interface ICustomCertificateDeployActions
{
    Task<(EpsonCertificateCommand nextCommand, string? nextOperationId)> FetchCurrentListAsync(PendingCertificateDeployInfo info, JsonNode input);
    Task<(EpsonCertificateCommand nextCommand, string? nextOperationId)> DeleteExistingIfFullAsync(PendingCertificateDeployInfo info, JsonNode input);
    /// <summary>
    /// A null nextOperationId is allowed by the signature.
    /// </summary>
    Task<(EpsonCertificateCommand nextCommand, string? nextOperationId)> UploadNewAsync(PendingCertificateDeployInfo info, JsonNode input);

    /// <summary>
    /// When no type is given, the connection is registered as ConnectionType.None.
    /// </summary>
    void AddConnection(IConnection connection, ConnectionType type = ConnectionType.None);
}
