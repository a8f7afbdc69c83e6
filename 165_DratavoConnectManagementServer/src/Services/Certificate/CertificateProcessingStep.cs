/*
 * Names the two stages of certificate handling: generation and deployment.
 */
namespace Dratavo.Connect.ManagementServer.Services.Certificate
{
    public enum CertificateProcessingStep
    {
        Generation,
        Deployment
    }
}
