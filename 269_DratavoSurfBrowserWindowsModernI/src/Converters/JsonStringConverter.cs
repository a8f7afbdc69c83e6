/*
 * Reads any JSON scalar as invariant-culture text, so 1.5 reads as "1.5" in every locale, and
 * writes strings unchanged.
 */
using System;

using Newtonsoft.Json;

namespace Dratavo.SurfBrowser.WindowsModern.Implementation.Converters
{
    using System;
    using Newtonsoft.Json;

    public class JsonStringConverter : JsonConverter<string>
    {
        public override string ReadJson(JsonReader reader, Type objectType, string existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            // A JSON null keeps an existing non-null string. With no existing string, the result
            // is null.
            if (reader.Value == null && existingValue != null)
                return existingValue;

            return reader.Value == null ? null : Convert.ToString(reader.Value, System.Globalization.CultureInfo.InvariantCulture);
        }

        public override void WriteJson(JsonWriter writer, string value, JsonSerializer serializer)
        {
            writer.WriteValue(value);
        }
    }


}
