using Dratavo.XTSocket.Windows.Authentication.Interfaces;
using System.Security.Cryptography.Pkcs;

namespace Dratavo.XTSocket.Windows.Authentication;

/// <summary>
/// A signature is trusted only when it is valid, made by a Dratavo certificate and meant for code
/// signing.
/// </summary>
internal class CertificateValidator : IValidator
{
    private readonly IValidator[] validators;

    public CertificateValidator(SignatureValidator signatureValidator, OrganisationValidator organisationValidator,
        CodeSigningEkuValidator codeSigningEkuValidator)
    {
        validators = new IValidator[] { signatureValidator, organisationValidator, codeSigningEkuValidator };
    }

    public bool Validate(SignedCms signedCms)
    {
        if (signedCms == null || signedCms.SignerInfos.Count == 0)
        {
            return false;
        }

        foreach (var validator in validators)
        {
            if (!validator.Validate(signedCms))
            {
                return false;
            }
        }

        return true;
    }
}
