/*
 * Serializes a byte array as an object holding only its length.
 */
#nullable enable

namespace Dratavo.Comm.Protocol.JsonConverters
{
    internal sealed class ByteArrayAsLengthJsonConverter : ValueAsLengthJsonConverter<byte[]>
    {
        protected override long GetValueLength(byte[] value) => value.Length;
    }
}
