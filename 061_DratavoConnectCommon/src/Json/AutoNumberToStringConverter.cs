/*
 * Lets a string property accept a JSON number, string or other value, always producing text, and
 * writes values back out as JSON strings.
 */
using System;
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.Common.Json;

public class AutoNumberToStringConverter : JsonConverter<object>
{
    public override bool CanConvert(Type typeToConvert) => typeof(string) == typeToConvert;

    public override object Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        if (reader.TokenType == JsonTokenType.Number)
        {
            // Integers within long range keep their exact digits, e.g. 42 gives "42"; anything
            // else, such as 1.5 or a value too large for long, goes through double, and the
            // invariant culture keeps the decimal point as ".".
            if (reader.TryGetInt64(out long l))
            {
                return l.ToString(CultureInfo.InvariantCulture);
            }

            return reader.GetDouble().ToString(CultureInfo.InvariantCulture);
        }
        if (reader.TokenType == JsonTokenType.String)
        {
            return reader.GetString();
        }

        using var document = JsonDocument.ParseValue(ref reader);
        var element = document.RootElement;

        // To avoid a use-after-dispose issue, we must make a copy.
        element = element.Clone();
        return element.ToString();
    }

    public override void Write(Utf8JsonWriter writer, object value, JsonSerializerOptions options)
    {
        writer.WriteStringValue(value.ToString());
    }
}
