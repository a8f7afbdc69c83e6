using Dratavo.Connect.SemanticEngine.Parser;

namespace Dratavo.Connect.ManagementServer.Services;

/// <summary>
/// Questions about semantic types of action arguments.
/// </summary>
public static class SemanticEngineHelper
{
    /// <summary>The argument semantic flags that mark certificate (or key store) content.</summary>
    private const ArgSemanticType CertificateTypes =
        ArgSemanticType.Certificate_key | ArgSemanticType.Certificate | ArgSemanticType.Wifi_Client_PKCS12 |
        ArgSemanticType.Ethernet_Client_PKCS12 | ArgSemanticType.AdcsLinuxCertificate | ArgSemanticType.AdcsWindowsCertificate |
        ArgSemanticType.CertificateAuthority | ArgSemanticType.CertificateDratavoConnectRootPlainText |
        ArgSemanticType.CertificateFile | ArgSemanticType.IntermediateCaCertificate | ArgSemanticType.LeafCertificate |
        ArgSemanticType.OtherCertificate | ArgSemanticType.Pkcs12 | ArgSemanticType.Pkcs7;

    /// <summary>True when the argument carries any certificate semantic flag.</summary>
    public static bool IsCertificate(ArgSemanticType? argSemanticType) =>
        argSemanticType.HasValue && (argSemanticType.Value & CertificateTypes) != 0;
}
