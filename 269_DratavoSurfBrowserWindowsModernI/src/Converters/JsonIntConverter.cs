/*
 * Reads a nullable int from JSON integers or numeric strings and writes it as a JSON number or
 * null. Input it cannot read keeps the existing value.
 */
using Newtonsoft.Json;
using System;

namespace Dratavo.SurfBrowser.WindowsModern.Implementation.Converters
{
    using System;
    using Newtonsoft.Json;

    // Converter for Nullable<int>
    public class JsonIntConverter : JsonConverter<int?>
    {
        public override int? ReadJson(JsonReader reader, Type objectType, int? existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            if (reader.Value == null)
                return existingValue;

            // Json.NET usually reports integer tokens as long, so both the int and the long cases
            // are checked. A number too big for long arrives as a BigInteger, matches neither case
            // and keeps the existing value.
            if (reader.TokenType == JsonToken.Integer)
            {
                if (reader.Value is int intVal)
                    return intVal;

                if (reader.Value is long longVal)
                    return (int)longVal;
            }

            if (reader.TokenType == JsonToken.String)
            {
                var str = reader.Value.ToString();
                // int.TryParse rejects text such as "12.5" or "abc", which then keeps the existing
                // value.
                if (!string.IsNullOrWhiteSpace(str) && int.TryParse(str, out var val))
                    return val;
            }

            return existingValue;
        }

        public override void WriteJson(JsonWriter writer, int? value, JsonSerializer serializer)
        {
            if (value.HasValue)
                writer.WriteValue(value.Value);
            else
                writer.WriteNull(); // safer than WriteValue(null)
        }
    }

}
