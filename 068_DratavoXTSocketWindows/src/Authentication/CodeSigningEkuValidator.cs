using Dratavo.XTSocket.Windows.Authentication.Interfaces;
using System.Linq;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;

namespace Dratavo.XTSocket.Windows.Authentication;

/// <summary>
/// The signer certificate must be issued for code signing (EKU 1.3.6.1.5.5.7.3.3).
/// </summary>
internal class CodeSigningEkuValidator : IValidator
{
    private const string CodeSigningOid = "1.3.6.1.5.5.7.3.3";

    public bool Validate(SignedCms signedCms)
    {
        // Only the first signer is checked.
        var certificate = signedCms.SignerInfos[0].Certificate;

        // A certificate that has no EKU extension fails the check.
        return certificate != null && certificate.Extensions
            .OfType<X509EnhancedKeyUsageExtension>()
            .Any(eku => eku.EnhancedKeyUsages.Cast<System.Security.Cryptography.Oid>()
                .Any(oid => oid.Value == CodeSigningOid));
    }
}
