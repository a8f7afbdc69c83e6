/*
 * Writes a DratavoKeyString to JSON as an object with a single DratavoKeyString property, whose
 * value comes from ToDebugLogJsonString; reading is not supported and throws.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Dratavo.Comm.Protocol.JsonConverters
{
    internal sealed class DratavoKeyStringJsonConverter : JsonConverter<DratavoKeyString>
    {
        public override DratavoKeyString Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options) => throw new NotSupportedException();

        public override void Write(Utf8JsonWriter writer, DratavoKeyString value, JsonSerializerOptions options)
        {
            writer.WriteStartObject();
            writer.WritePropertyName("DratavoKeyString");
            // The string is inserted as raw JSON text, not as a quoted string value.
            writer.WriteRawValue(value?.ToDebugLogJsonString());
            writer.WriteEndObject();
        }
    }
}
