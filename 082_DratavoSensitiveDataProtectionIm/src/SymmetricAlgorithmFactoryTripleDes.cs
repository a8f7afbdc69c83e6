/*
 * Builds a TripleDES instance with the given key, mode and padding. It uses the supplied 8-byte
 * IV, or generates a random IV when none is given.
 */
namespace Dratavo.SensitiveDataProtection.Implementation;

using System;
using System.IO;
using System.Security.Cryptography;

internal class SymmetricAlgorithmFactoryTripleDes : ISymmetricAlgorithmFactory
{
    public SymmetricAlgorithm Create(byte[] keyData, byte[] iv, CipherMode cipherMode, PaddingMode paddingMode)
    {
        // 8 bytes is the TripleDES block size; any other supplied IV length is rejected before the
        // algorithm is created.
        if (iv is not null && iv.Length != 8)
        {
            throw new InvalidDataException($"Invalid IV length: {iv.Length}");
        }

        var alg = TripleDES.Create();
        if (alg is null)
        {
            throw new InvalidOperationException("Failed to create algorithm");
        }

        alg.Key = keyData;
        alg.Mode = cipherMode;
        alg.Padding = paddingMode;
        if (iv is not null)
        {
            alg.IV = iv;
        }
        else
        {
            alg.GenerateIV();
        }

        // The caller owns the returned instance and must dispose it; Encrypt and Decrypt do so
        // with using.
        return alg;
    }
}
