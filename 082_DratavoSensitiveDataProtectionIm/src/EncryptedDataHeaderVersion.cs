/*
 * Header format versions; the serializer stores the value as the leading byte.
 */
namespace Dratavo.SensitiveDataProtection.Implementation;

internal enum EncryptedDataHeaderVersion
{
    Unknown = 0x00,
    Version1 = 0x01,
    MaxVersion = 0x100,
}
