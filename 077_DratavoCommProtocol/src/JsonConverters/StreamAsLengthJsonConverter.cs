/*
 * Serializes any Stream, including derived stream types, as an object holding only its Length;
 * CanConvert accepts every Stream subclass.
 */
using System;
using System.IO;

namespace Dratavo.Comm.Protocol.JsonConverters
{
    internal sealed class StreamAsLengthJsonConverter : ValueAsLengthJsonConverter<Stream>
    {
        public override bool CanConvert(Type typeToConvert) => typeof(Stream).IsAssignableFrom(typeToConvert);

        protected override long GetValueLength(Stream value) => value.Length;
    }
}
