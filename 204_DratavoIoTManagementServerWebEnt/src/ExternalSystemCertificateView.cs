/*
 * Describes a certificate by owner component, certificate type, trust-store origin and thumbprint,
 * with no JSON name attributes.
 */
using Dratavo.IoT.Common;
using Dratavo.IoT.Common.Certificate;

namespace Dratavo.IoT.ManagementServer.WebEntities;

public class ExternalSystemCertificateView
{
    public ComponentType Owner { get; set; }

    public CertificateType CertificateType { get; set; }

    public bool IsFromTrustStore { get; set; }

    public string Thumbprint { get; set; }
}
