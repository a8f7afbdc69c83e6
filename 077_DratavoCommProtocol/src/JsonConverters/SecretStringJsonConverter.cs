/*
 * Masks string values in JSON output: any non-null string is written as a fixed row of asterisks
 * and null stays null, so the real text never reaches the output; reading always throws.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Dratavo.Comm.Protocol.JsonConverters
{
    internal sealed class SecretStringJsonConverter : JsonConverter<string>
    {
        private const string SecretValue = "********";

        public override string Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            throw new NotSupportedException();
        }

        public override void Write(Utf8JsonWriter writer, string value, JsonSerializerOptions options)
        {
            writer.WriteStringValue(value == null ? null : SecretValue);
        }
    }
}
