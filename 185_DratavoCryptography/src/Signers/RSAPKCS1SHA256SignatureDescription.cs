using System.Security.Cryptography;

namespace Dratavo.Cryptography.Signers
{
    /// <summary>
    /// Describes RSA PKCS#1 v1.5 signatures over SHA-256 ("http://www.w3.org/2001/04/xmldsig-more#rsa-sha256") for
    /// CryptoConfig and SignedXml.
    /// </summary>
    public class RSAPKCS1SHA256SignatureDescription : SignatureDescription
    {
        public RSAPKCS1SHA256SignatureDescription()
        {
            // CryptoConfig and SignedXml create the key, digest, formatter and deformatter from
            // these type names.
            KeyAlgorithm = typeof(RSA).AssemblyQualifiedName;
            DigestAlgorithm = typeof(SHA256).AssemblyQualifiedName;
            FormatterAlgorithm = typeof(RSAPKCS1SignatureFormatter).AssemblyQualifiedName;
            DeformatterAlgorithm = typeof(RSAPKCS1SignatureDeformatter).AssemblyQualifiedName;
        }

        public override HashAlgorithm CreateDigest()
        {
            return SHA256.Create();
        }

        public override AsymmetricSignatureFormatter CreateFormatter(AsymmetricAlgorithm key)
        {
            var formatter = new RSAPKCS1SignatureFormatter(key);
            // Must name the same hash as CreateDigest, because PKCS#1 v1.5 embeds the digest
            // identifier in the signature. A mismatch fails verification.
            formatter.SetHashAlgorithm("SHA256");
            return formatter;
        }

        public override AsymmetricSignatureDeformatter CreateDeformatter(AsymmetricAlgorithm key)
        {
            var deformatter = new RSAPKCS1SignatureDeformatter(key);
            deformatter.SetHashAlgorithm("SHA256");
            return deformatter;
        }
    }
}
