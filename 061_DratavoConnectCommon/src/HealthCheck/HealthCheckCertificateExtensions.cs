using System.Security.Cryptography.X509Certificates;
using Dratavo.Connect.Common.Certificate;
using Dratavo.Connect.Common.Certificate.Validation;

namespace Dratavo.Connect.Common.HealthCheck
{
    /// <summary>
    /// These helpers map runtime certificates into the data sent in health check reports.
    /// </summary>
    public static class HealthCheckCertificateExtensions
    {
        /// <summary>
        /// Converts an X509Certificate2 object into a CertificateData object for health check reporting.
        /// </summary>
        /// <param name="certificateObject">The certificate object to convert.</param>
        /// <param name="component">The component this certificate belongs to.</param>
        /// <param name="certificateType">The type of the certificate (root, server, client).</param>
        /// <param name="protocol">The protocol used by the certificate.</param>
        /// <param name="port">The port associated with the certificate if applicable.</param>
        /// <param name="isFromTrustStore">Indicates whether the certificate appears in .NET Trust store.</param>
        /// <returns>A <see cref="CertificateData"/> instance representing the certificate, or null if <paramref name="certificateObject"/> is null.</returns>
        public static CertificateData? MapToCertificateData(this X509Certificate2? certificateObject, ComponentType component,
            CertificateType certificateType, Protocol protocol, int port, bool isFromTrustStore = false)
        {
            if (certificateObject == null)
            {
                return null;
            }

            var isRoot = certificateType == CertificateType.root;
            // Root certificates are reported with ComponentType.Unknown as their owner, regardless
            // of the component that was passed in.
            var cloudComponent = isRoot ? ComponentType.Unknown : component;
            var validationResult = BuildValidationResult(certificateObject, isRoot);

            // The connected-to component is always Unknown here, so client names from this mapper
            // end in "connection for Unknown". NotAfter is converted to UTC.
            return new CertificateData(
                certificateObject.Thumbprint,
                ComponentType.Unknown,
                certificateObject.NotAfter.ToUniversalTime(),
                certificateType,
                protocol,
                cloudComponent,
                isRoot ? -1 : port,
                isFromTrustStore: isFromTrustStore,
                validationResult: validationResult);
        }
        
        /// <summary>
        /// This returns a result only for the key-strength warning. Other warnings and no warning
        /// both give null.
        /// </summary>
        public static CertificateItemValidationResult? BuildValidationResult(X509Certificate2 certificateObject, bool isRoot)
        {
            // A root certificate without a private key has no key strength to check.
            if (isRoot && !certificateObject.HasPrivateKey)
            {
                // no validation needed for Root certs without Private Key
                return null;
            }
            
            var warning = CertificateValidator.CheckForWarnings(certificateObject, out var actualPrivateKeyLength, out var expectedPrivateKeyLength);

            if (warning == CertificateValidationWarning.KeyStrengthInsufficient)
            {
                return new CertificateItemValidationResult
                {
                    Warning = CertificateValidationWarning.KeyStrengthInsufficient,
                    ActualPrivateKeyLength = actualPrivateKeyLength!.Value,
                    ExpectedPrivateKeyLength = expectedPrivateKeyLength,
                };
            }

            return null;
        }
    }
}
