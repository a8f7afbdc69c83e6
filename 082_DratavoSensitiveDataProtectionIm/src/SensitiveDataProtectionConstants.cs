/*
 * Fixed format values. Bit counts are divided by 8 to give bytes: AES-256 uses 32-byte keys with
 * 16-byte IVs and blocks, and TripleDES-192 uses 24-byte keys with 8-byte IVs and blocks.
 */
namespace Dratavo.SensitiveDataProtection.Implementation;

using System.Security.Cryptography;

internal static class SensitiveDataProtectionConstants
{
    // Encrypted data header

    public const EncryptedDataHeaderVersion CurrentEncryptedDataHeaderVersion = EncryptedDataHeaderVersion.Version1;

    public const int IvLengthAes256 = 128 / 8;

    public const int IvLengthTripleDes192 = 64 / 8;

    public const int KeySizeAes256 = 256 / 8;

    public const int KeySizeTripleDes192 = 192 / 8;

    public const int BlockSizeAes256 = 128 / 8;

    public const int BlockSizeTripleDes192 = 64 / 8;

    /// <summary>
    /// One byte each for version, IV length, cipher mode and padding mode.
    /// </summary>
    public const int EncryptedDataHeaderLengthV1 = 4;

    public const CipherMode CipherModeV1 = CipherMode.CBC;

    public const PaddingMode PaddingModeV1 = PaddingMode.PKCS7;
}
