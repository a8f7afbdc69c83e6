/*
 * Builds the header for new data under the current format: version 1, CBC with PKCS7 padding, and
 * an IV length matching the key's algorithm. Decrypt also calls it to get the header it expects
 * for a key.
 */
namespace Dratavo.SensitiveDataProtection.Implementation;

using System;
using System.Security.Cryptography;
using global::Dratavo.SensitiveDataProtection.Model;

internal static class EncryptedDataHeaderFactory
{
    public static EncryptedDataHeader Create(DataKeyAlgorithm keyAlgorithm)
    {
        return new EncryptedDataHeader
        {
            Version = SensitiveDataProtectionConstants.CurrentEncryptedDataHeaderVersion,
            PaddingMode = SensitiveDataProtectionConstants.PaddingModeV1,
            CipherMode = SensitiveDataProtectionConstants.CipherModeV1,
            IvLength = FindIvLength(keyAlgorithm)
        };
    }

    private static int FindIvLength(DataKeyAlgorithm keyAlgorithm)
    {
        // AES gets 16 bytes and TripleDES 8. Unknown or any other algorithm throws.
        return keyAlgorithm switch
        {
            DataKeyAlgorithm.Aes256 => SensitiveDataProtectionConstants.IvLengthAes256,
            DataKeyAlgorithm.TripleDes192 => SensitiveDataProtectionConstants.IvLengthTripleDes192,
            _ => throw new InvalidOperationException($"Unsupported key algorithm: {keyAlgorithm}"),
        };
    }
}
