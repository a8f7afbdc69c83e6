using Dratavo.Connect.Common;
using System.Text.Json.Nodes;

namespace Dratavo.Connect.Protocols.Stacks.Rest.Certificates.CustomCertificateDeployModels;

using Base.ParserObjects;
using Base;
using static Base.RestCustomStateMachines;

/// <summary>
/// Model containing information about one set of server certificate deploy
/// </summary>
public class PendingCertificateDeployInfo
{
    /// <summary>
    /// Init-only fields are fixed when the record is created. CurrentOperationId, StateMachine and
    /// the certificate fields stay settable afterwards.
    /// </summary>
    public string ApiId { get; init; }

    public string CurrentOperationId { get; set; }

    /// <summary>
    /// Fixed at creation, while CurrentOperationId can be replaced later.
    /// </summary>
    public string OriginalTransactionOperationId { get; init; }

    public string DeviceId { get; init; }

    public string DeviceType { get; init; }

    public SettingsNG Settings { get; init; }

    public StateMachine<EpsonCertificateState, EpsonCertificateCommand, JsonNode> StateMachine { get; set; }

    public CertificateType CertificateType { get; set; }

    public CertificatePurpose CertificatePurpose { get; set; }

    public string CertificateSerial { get; set; }

    public string CertificateIssuerCN { get; set; }

    /// <summary>
    /// Gets or sets the error message of the operation
    /// </summary>
    public string ErrorMessage { get; set; }

    /// <summary>
    /// Indicates whether operation finished
    /// </summary>
    internal InterlockedToggle _completedFlag = new InterlockedToggle();
}
