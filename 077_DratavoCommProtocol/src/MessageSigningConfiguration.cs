/*
 * Holds the RSA key, hash algorithm and padding for message signatures, with separate switches
 * deciding whether the key is offered for signing and for verifying.
 */
using System.Diagnostics.CodeAnalysis;
using System.Security.Cryptography;

namespace Dratavo.Comm.Protocol
{
    public sealed class MessageSigningConfiguration
    {
        public bool VerifyMessage { get; set; } = false;

        public bool SignMessage { get; set; } = true;

        public RSA? Key { get;set; }

        /// <summary>
        /// Null whenever signing is off, even with Key set; VerifyKey follows the same rule.
        /// </summary>
        public RSA? SignKey => SignMessage ? Key : null;

        public RSA? VerifyKey => VerifyMessage ? Key : null;

        public HashAlgorithmName HashAlgorithm { get; set; } = HashAlgorithmName.SHA256;

        public RSASignaturePadding SignaturePadding { get; set; } = RSASignaturePadding.Pkcs1;
    }
}
