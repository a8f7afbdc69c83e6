/*
 * Writes and reads the header as single bytes in a fixed order: version, IV length, cipher mode,
 * padding mode. That is 4 bytes in total.
 */
namespace Dratavo.SensitiveDataProtection.Implementation;

using System;
using System.IO;

internal class EncryptedDataHeaderSerializer
{
    public static void Serialize(EncryptedDataHeader header, Stream stream)
    {
        ArgumentNullException.ThrowIfNull(header);
        ArgumentNullException.ThrowIfNull(stream);

        // Casting to byte keeps only the low 8 bits, so each value must be below 256 to survive a
        // round trip.
        stream.WriteByte((byte)header.Version);
        stream.WriteByte((byte)header.IvLength);
        stream.WriteByte((byte)header.CipherMode);
        stream.WriteByte((byte)header.PaddingMode);
    }

    public static EncryptedDataHeader Deserialize(Stream stream)
    {
        ArgumentNullException.ThrowIfNull(stream);

        // The version byte decides how the rest is read. ReadByte returns -1 at end of stream,
        // which matches no version and so throws.
        var version = (EncryptedDataHeaderVersion)stream.ReadByte();
        return version switch
        {
            EncryptedDataHeaderVersion.Version1 => DeserializeV1(stream),
            _ => throw new InvalidDataException($"Unsupported format version: {version}")
        };
    }

    private static EncryptedDataHeader DeserializeV1(Stream stream)
    {
        // Fields are read in the same order Serialize wrote them. The values are not checked here;
        // Decrypt compares them with the expected header.
        return new EncryptedDataHeader
        {
            Version = EncryptedDataHeaderVersion.Version1,
            IvLength = stream.ReadByte(),
            CipherMode = (System.Security.Cryptography.CipherMode)stream.ReadByte(),
            PaddingMode = (System.Security.Cryptography.PaddingMode)stream.ReadByte()
        };
    }
}
