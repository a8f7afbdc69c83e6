/*
 * Immutable record of one certificate's renewal outcome, with a failure flag and error
 * description.
 */
namespace Dratavo.Connect.ManagementServer.Services.Certificate
{
    public record CertificateRenewedInfo(int CertificateId, bool Failed, string ErrorDescription);
}
