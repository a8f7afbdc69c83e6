/*
 * Settings cast from PkiConfiguration for one authority type; the password is marked with the
 * Secure attribute.
 */
using System;
using Dratavo.Utilities;

namespace Dratavo.CertificateManagement.Model;

public class EntrustConfiguration : CertificationAuthorityConfiguration
{
    public Uri ServiceUrl { get; set; }
    public string UserName { get; set; }

    [Secure]
    public Password Password { get; set; }
}
