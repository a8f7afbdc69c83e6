/*
 * Answers yes-or-no questions about a nullable ArgSemanticType flags value, such as the one Arg
 * sets during Initialize. Each check returns false for null; otherwise it is true when at least
 * one listed flag is fully set, tested with HasFlag.
 */
namespace Dratavo.Connect.SemanticEngine.Parser;

public class ArgSemanticTypeHelper
{
    public static bool IsForCertificates(ArgSemanticType? argSemanticType)
    {
        if (!argSemanticType.HasValue) return false;

        // Five client flags count here, including Registry_Client and both PKCS12 variants.
        return argSemanticType.Value.HasFlag(ArgSemanticType.Wifi_Client) ||
               argSemanticType.Value.HasFlag(ArgSemanticType.Wifi_Client_PKCS12) ||
               argSemanticType.Value.HasFlag(ArgSemanticType.Ethernet_Client) ||
               argSemanticType.Value.HasFlag(ArgSemanticType.Registry_Client) ||
               argSemanticType.Value.HasFlag(ArgSemanticType.Ethernet_Client_PKCS12);
    }

    public static bool IncludesCertificateKeyOrPkcs12(ArgSemanticType? argSemanticType)
    {
        if (!argSemanticType.HasValue) return false;

        // A value that is only Wifi_Client_PKCS12 passes this check and the PKCS12 check below,
        // but fails the PEM check.
        return argSemanticType.Value.HasFlag(ArgSemanticType.Certificate_key) ||
               argSemanticType.Value.HasFlag(ArgSemanticType.Wifi_Client_PKCS12) ||
               argSemanticType.Value.HasFlag(ArgSemanticType.Ethernet_Client_PKCS12);
    }

    public static bool IsForPemCertificate(ArgSemanticType? argSemanticType)
    {
        if (!argSemanticType.HasValue) return false;

        // Only the two non-PKCS12 client flags count here, so Registry_Client alone returns false.
        return argSemanticType.Value.HasFlag(ArgSemanticType.Wifi_Client) ||
               argSemanticType.Value.HasFlag(ArgSemanticType.Ethernet_Client);
    }

    public static bool IsForPKCS12Certificate(ArgSemanticType? argSemanticType)
    {
        if (!argSemanticType.HasValue) return false;

        return argSemanticType.Value.HasFlag(ArgSemanticType.Wifi_Client_PKCS12) ||
               argSemanticType.Value.HasFlag(ArgSemanticType.Ethernet_Client_PKCS12);
    }
}
