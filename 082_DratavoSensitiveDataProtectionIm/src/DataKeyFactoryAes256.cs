/*
 * Generates a fresh random 256-bit AES key and returns it as an Aes256 DataKey.
 */
namespace Dratavo.SensitiveDataProtection.Implementation;

using System;
using System.Security.Cryptography;
using global::Dratavo.SensitiveDataProtection.Model;

internal sealed class DataKeyFactoryAes256 : IDataKeyFactory
{
    public DataKey Create()
    {
        using var aes = Aes.Create();

        if (aes is null)
        {
            throw new InvalidOperationException($"Failed to create {nameof(Aes)} algorithm");
        }

        // KeySize is in bits, so 32 bytes * 8 = 256.
        aes.KeySize = SensitiveDataProtectionConstants.KeySizeAes256 * 8;
        aes.GenerateKey();
        return new DataKey
        {
            DataKeyAlgorithm = DataKeyAlgorithm.Aes256,
            KeyData = aes.Key
        };
    }
}
