/*
 * Holds an ADCS request message together with its private key; both may be null.
 */
using System.Security.Cryptography;

namespace Dratavo.CertificateManagement.Implementation.AdcsRequestBuilders
{
    internal class KeyRequestData
    {
        public string? RequestMessage { get; set; }
        public AsymmetricAlgorithm? PrivateKey { get; set; }
    }
}
