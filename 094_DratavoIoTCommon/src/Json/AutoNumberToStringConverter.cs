using System;
using System.Globalization;
using System.Text.Json.Serialization;
using System.Text.Json;

namespace Dratavo.IoT.Common.Json
{
    /// <summary>
    /// Reads JSON numbers into string properties, for example 42 → "42" and 1.5 → "1.5". Only
    /// string-typed targets use this converter.
    /// </summary>
    public class AutoNumberToStringConverter : JsonConverter<object>
    {
        public override bool CanConvert(Type typeToConvert) => typeof(string) == typeToConvert;

        public override object Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            if (reader.TokenType == JsonTokenType.Number)
            {
                // Integers that fit in a long keep their exact digits. Anything else goes through
                // round-trip double formatting in the invariant culture.
                return reader.TryGetInt64(out var l)
                                ? l.ToString(CultureInfo.InvariantCulture)
                                : reader.GetDouble().ToString("R", CultureInfo.InvariantCulture);
            }

            if (reader.TokenType == JsonTokenType.String)
            {
                return reader.GetString();
            }

            // For objects, arrays, booleans and null, the whole value is consumed and its raw JSON
            // text is returned. This keeps the reader positioned past the value.
            using (JsonDocument document = JsonDocument.ParseValue(ref reader))
            {
                var element = document.RootElement;
                return element.Clone().ToString();
            }
        }

        public override void Write(Utf8JsonWriter writer, object value, JsonSerializerOptions options)
        {
            writer.WriteStringValue(value.ToString()); // This should only be called when converting from string to number type, not the reverse
        }
    }
}
