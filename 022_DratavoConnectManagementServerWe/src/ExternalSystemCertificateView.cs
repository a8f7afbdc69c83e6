/*
 * Describes one certificate by owner component type, certificate type, trust-store origin,
 * thumbprint and validation result. With no name attributes, it serializes under the serializer's
 * default property names.
 */
using System.Text.Json.Serialization;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Certificate;
using Dratavo.Connect.Common.HealthCheck;

namespace Dratavo.Connect.ManagementServer.WebEntities
{
    public class ExternalSystemCertificateView
    {
        public ComponentType Owner { get; set; }
        public CertificateType CertificateType { get; set; }
        public bool IsFromTrustStore { get; set; }
        public string Thumbprint { get; set; }
        public CertificateItemValidationResult ValidationResult { get; set; }
    }
}
