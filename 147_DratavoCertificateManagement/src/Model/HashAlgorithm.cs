/*
 * Hash families as bit flags that can be combined, e.g. Sha1 | Sha3 gives 5; no member is zero.
 */
namespace Dratavo.CertificateManagement.Model
{
    using System;

    [Flags]
    public enum HashAlgorithm
    {
        Sha1 = 1,
        Sha2 = 1 << 1,
        Sha3 = 1 << 2
    }
}
