/*
 * Groups the inputs and outcome of one certificate generation: the device, the certificate and CA
 * templates, a certificate being renewed, the generated result and any caught Exception.
 */
using Dratavo.Connect.ManagementServer.DataStructures.CertificateEntities;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;

namespace Dratavo.Connect.ManagementServer.DataStructures.CertificateEntities
{
    public class CertificateGenerationData
    {
        public IDevice Device;

        public CertificateTemplate CertTemplate;

        public CertificateAuthorityTemplate CaTemplate;

        public Certificate RenewOfCert;

        public GeneratedCertificate GeneratedCertificate;

        public Exception Exception;
    }
}
