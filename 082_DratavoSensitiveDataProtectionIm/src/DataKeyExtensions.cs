/*
 * Checks a DataKey before Encrypt or Decrypt uses it. The key must exist, name an algorithm other
 * than Unknown and carry non-empty key bytes. For Aes256 the key must be exactly 32 bytes, and for
 * TripleDes192 exactly 24.
 */
namespace Dratavo.SensitiveDataProtection.Implementation;

using System;
using global::Dratavo.SensitiveDataProtection.Model;

internal static class DataKeyExtensions
{
    public static void Validate(this DataKey dataKey)
    {
        if (dataKey is null)
        {
            throw new ArgumentNullException(nameof(dataKey));
        }

        if (dataKey.DataKeyAlgorithm is DataKeyAlgorithm.Unknown)
        {
            throw new ArgumentException($"The mandatory parameter {nameof(DataKey.DataKeyAlgorithm)} is undefined");
        }

        // Null or empty key data is rejected here, before the length checks below read
        // KeyData.Length.
        if (dataKey.KeyData is null or { Length: 0 })
        {
            throw new ArgumentException($"The mandatory parameter {nameof(DataKey.KeyData)} is undefined");
        }

        // Example: an Aes256 key holding 24 bytes fails here with "Expected: 32, actual: 24".
        if (dataKey.DataKeyAlgorithm is DataKeyAlgorithm.Aes256 && dataKey.KeyData.Length != SensitiveDataProtectionConstants.KeySizeAes256)
        {
            throw new ArgumentException($"Invalid key data length for the algorithm: {dataKey.DataKeyAlgorithm}. Expected: {SensitiveDataProtectionConstants.KeySizeAes256}, actual: {dataKey.KeyData.Length}");
        }

        if (dataKey.DataKeyAlgorithm is DataKeyAlgorithm.TripleDes192 && dataKey.KeyData.Length != SensitiveDataProtectionConstants.KeySizeTripleDes192)
        {
            throw new ArgumentException($"Invalid key data length for the algorithm: {dataKey.DataKeyAlgorithm}. Expected: {SensitiveDataProtectionConstants.KeySizeTripleDes192}, actual: {dataKey.KeyData.Length}");
        }
    }
}
