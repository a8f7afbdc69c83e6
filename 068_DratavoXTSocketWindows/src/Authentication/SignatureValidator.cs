using Dratavo.XTSocket.Windows.Authentication.Interfaces;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;

namespace Dratavo.XTSocket.Windows.Authentication;

/// <summary>
/// The signer's signature must verify and its certificate must chain to a trusted root; an expired
/// signing certificate is accepted, as Authenticode does for signed releases.
/// </summary>
internal class SignatureValidator : IValidator
{
    public bool Validate(SignedCms signedCms)
    {
        try
        {
            signedCms.CheckSignature(verifySignatureOnly: true);
        }
        catch (CryptographicException)
        {
            return false;
        }

        var certificate = signedCms.SignerInfos[0].Certificate;
        if (certificate == null)
        {
            return false;
        }

        using var chain = new X509Chain();
        chain.ChainPolicy.VerificationFlags = X509VerificationFlags.IgnoreNotTimeValid;
        chain.ChainPolicy.ExtraStore.AddRange(signedCms.Certificates);
        return chain.Build(certificate);
    }
}
