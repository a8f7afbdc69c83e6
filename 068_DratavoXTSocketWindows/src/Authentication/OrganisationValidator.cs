using Dratavo.XTSocket.Windows.Authentication.Interfaces;
using System;
using System.Security.Cryptography.Pkcs;

namespace Dratavo.XTSocket.Windows.Authentication;

/// <summary>
/// The signer certificate must name Dratavo as its organisation (O=).
/// </summary>
internal class OrganisationValidator : IValidator
{
    private const string OrganisationOid = "2.5.4.10";
    private const string Organisation = "Dratavo";

    public bool Validate(SignedCms signedCms)
    {
        var certificate = signedCms.SignerInfos[0].Certificate;
        if (certificate == null)
        {
            return false;
        }

        // The first organisation RDN that matches returns true; with no match the result is false.
        foreach (var rdn in certificate.SubjectName.EnumerateRelativeDistinguishedNames())
        {
            // The value is matched by prefix and without case, so any organisation value beginning
            // with Dratavo in any case passes.
            if (rdn.GetSingleElementType().Value == OrganisationOid &&
                (rdn.GetSingleElementValue() ?? "").StartsWith(Organisation, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
        }

        return false;
    }
}
