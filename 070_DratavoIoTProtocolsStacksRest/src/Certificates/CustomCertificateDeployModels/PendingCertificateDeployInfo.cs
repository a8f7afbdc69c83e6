/*
 * Per-device record of one pending certificate deployment, kept as the cache value by
 * CustomCertificateDeployOrchestrator. Identity fields are fixed at creation. The state machine,
 * certificate type and purpose, current operation id and error message are filled in as the
 * deployment advances, while the original operation id keeps the first one.
 */
using System.Text.Json.Nodes;

using Dratavo.IoT.Common;
using Dratavo.IoT.Protocols.Stacks.Base;
using Dratavo.IoT.Protocols.Stacks.Base.ParserObjects;
using Dratavo.IoT.Protocols.Stacks.Base.RestCustomStateMachines;

namespace Dratavo.IoT.Protocols.Stacks.Rest.Certificates.CustomCertificateDeployModels
{
    public class PendingCertificateDeployInfo
    {
        public string? ApiId { get; init; }
        public string? CurrentOperationId { get; set; }
        public string? OriginalTransactionOperationId { get; init; }
        public string? DeviceId { get; init; }
        public string? DeviceType { get; init; }
        public SettingsNG? Settings { get; init; }
        public StateMachine<EpsonCertificateState, EpsonCertificateCommand, JsonNode>? StateMachine { get; set; }

        public CertificateType CertificateType { get; set; }
        public CertificatePurpose CertificatePurpose { get; set; }
        public string? CertificateSerial { get; set; }
        public string? CertificateIssuerCN { get; set; }
        public string? ErrorMessage { get; set; }

        /// <summary>
        /// The orchestrator checks and sets this toggle when finalizing a deployment, so completion
        /// is reported once.
        /// </summary>
        internal InterlockedToggle _completedFlag = new InterlockedToggle();
    }
}
