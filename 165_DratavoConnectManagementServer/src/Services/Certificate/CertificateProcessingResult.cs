/*
 * Carries a certificate processing outcome as one value: optional error details, deployment
 * status, certificate ids and two template ids.
 */
using System.Collections.Generic;

using Dratavo.Connect.ManagementServer.DataStructures.CertificateEntities;  // For DeploymentStatus
using Dratavo.Connect.ManagementServer.WebEntities; // For ErrorCode

#nullable enable

namespace Dratavo.Connect.ManagementServer.Services.Certificate
{
    /// <summary>
    /// Every member may be null, so readers must check each one before use.
    /// </summary>
    public record struct CertificateProcessingResult(
        ErrorCode? ErrorCode,
        DeploymentStatus? DeploymentStatus,
        string? ErrorMessage,
        IEnumerable<int>? CertificateIds,
        int? CertTemplateId,
        int? CaTemplateId
    );
}
