/*
 * Base for write-only converters that replace a value with its size: Write emits an object with
 * one Length property filled from GetValueLength, and Read always throws NotSupportedException.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Dratavo.Comm.Protocol.JsonConverters
{
    public abstract class ValueAsLengthJsonConverter<T> : JsonConverter<T> where T : class
    {
        public override T Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            throw new NotSupportedException();
        }

        public override void Write(Utf8JsonWriter writer, T value, JsonSerializerOptions options)
        {
            writer.WriteStartObject();
            writer.WritePropertyName("Length");
            writer.WriteNumberValue(GetValueLength(value));
            writer.WriteEndObject();
        }

        /// <summary>
        /// Returns the length to report for a value; a 3-byte array yields {"Length":3}.
        /// </summary>
        protected abstract long GetValueLength(T value);
    }
}
