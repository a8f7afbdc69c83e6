/*
 * Reads a nullable bool from JSON that holds either a real boolean or boolean text, and writes it
 * back as a JSON boolean or null. Input it cannot read keeps the property's existing value.
 */
using System;

using Newtonsoft.Json;

namespace Dratavo.SurfBrowser.WindowsModern.Implementation.Converters
{
    using System;
    using Newtonsoft.Json;

    public class JsonBoolConverter : JsonConverter<bool?>
    {
        public override bool? ReadJson(JsonReader reader, Type objectType, bool? existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            // A JSON null has no Value, so the current value is kept instead of being cleared.
            if (reader.Value == null)
                return existingValue;

            if (reader.TokenType == JsonToken.Boolean)
                return (bool)reader.Value;

            if (reader.TokenType == JsonToken.String)
            {
                var str = reader.Value.ToString();
                // bool.TryParse ignores case, so "TRUE" reads as true, while text such as "yes" or
                // "1" falls through and keeps the existing value.
                if (!string.IsNullOrWhiteSpace(str) && bool.TryParse(str, out var val))
                    return val;
            }

            return existingValue;
        }

        public override void WriteJson(JsonWriter writer, bool? value, JsonSerializer serializer)
        {
            writer.WriteValue(value); // if null, writes null
        }
    }


}
