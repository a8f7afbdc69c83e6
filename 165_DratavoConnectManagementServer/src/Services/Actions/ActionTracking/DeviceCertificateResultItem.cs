/*
 * Immutable bag item recording a certificate processing step, the final generation and deployment
 * outcomes, and the result.
 */
namespace Dratavo.Connect.ManagementServer.Services.Actions.ActionTracking;

using Dratavo.Connect.ManagementServer.Services.Certificate;

public record DeviceCertificateResultItem(CertificateProcessingStep Step, bool GenerationFinalResult, bool DeploymentFinalResult, CertificateProcessingResult Result) : IActionContextBagItem;
