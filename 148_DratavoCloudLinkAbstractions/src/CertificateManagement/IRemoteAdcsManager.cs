using Dratavo.CloudLink.Abstractions.Abstractions.LegacyContracts.CertificateManagement.Requests;
using Dratavo.CloudLink.Abstractions.LegacyContracts;
using Dratavo.CloudLink.Abstractions.LegacyContracts.CertificateManagement.Requests;
using Dratavo.CloudLink.Abstractions.LegacyContracts.CertificateManagement.Responses;

namespace Dratavo.CloudLink.Abstractions.CertificateManagement
{
    /// <summary>
    /// Represents a remote service for the certificate manager.
    /// </summary>
    public interface IRemoteAdcsManager
    {
        /// <summary>
        /// Gets a certificate based on a <see cref="CertificateTemplate" />.
        /// </summary>
        /// <returns>The certificate.</returns>
        CertificateResponse GetCertificate(GetCertificateRequest request);

        /// <summary>
        /// Revokes a certificate.
        /// </summary>
        /// <returns>The void response.</returns>
        VoidResponse RevokeCertificate(RevokeCertificateRequest request);

        /// <summary>
        /// Tests the connection.
        /// </summary>
        /// <returns>The result.</returns>
        bool TestConnection(RoutableRequest request);

        /// <summary>
        /// Tests the connection.
        /// </summary>
        /// <param name="request">The request</param>
        /// <returns>The result.</returns>
        bool TestConnection(TestConnectionServiceRequest request);

        /// <summary>
        /// Gets the SCEP password challenge based on the ADCS SCEP private key stored in the certificate store
        /// on the Cloud Link Server.
        /// </summary>
        StringValueResponse GetScepPasswordChallenge(RoutableRequest request);

        /// <summary>
        /// Gets the fingerprint for the SCEP certificate.
        /// </summary>
        /// <param name="request">The request instance.</param>
        /// <returns>The fingerprint for the SCEP certificate.</returns>
        StringValueResponse GetScepFingerprint(RoutableRequest request);

        /// <summary>
        /// Important @SC-1616:
        /// This is now the only flow being used to get certificates with the credential store (certificate credential hash attribute) being an optional parameter in the request.
        /// Previously this flow took a System.String, reflecting the use of the old ADCS API 'ICertificateRequest.Submit'.
        /// With the introduction of the credential store this needed to be marshalled to byte[] in order to support the .NET Core ADCS API call 'ICertificateRequest.Submit'.
        /// This flow is still typically used for the ADCS device enrolment and device certificate renewal flows but with a different version of the CSR parameter type depending on the authentication scheme required.
        /// </summary>
        /// <param name="request">
        /// The request instance.
        /// Requires Csr as a string type.
        /// </param>
        /// <returns>The certificate based on a csr.</returns>
        CertificateResponse GetCertificateChainUsingCsr(CertificateChainUsingCsrRequest request);

        /// <summary>
        /// Important @SC-1616:
        /// This flow is used exclusively by the Ejbca EST flow to get certificates with the auth header (certificate credential hash attribute) being an optional parameter in the request.
        /// Previously this request type overload did not exist as the old certificate credential store did not exist.
        /// This request type was created to marshall the csr inside a byte[] type, when performing cross app domain calls.
        /// </summary>
        /// <param name="request">
        /// The request instance. 
        /// Requires the simple Certificate Signing Request (CSR) data object as a byte array.
        /// </param>
        /// <returns>The certificate chain.</returns>
        CertificateResponse GetCertificateChainUsingBinaryCsr(CertificateChainUsingBinaryCsrRequest request);
    }
}
