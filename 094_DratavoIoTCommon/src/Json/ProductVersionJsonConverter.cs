/*
 * Stores ProductVersion as a JSON string. Write emits its ToString text, and Read passes the
 * token's string to the ProductVersion constructor.
 */
using Dratavo.IoT.Common.Logging;
using Dratavo.IoT.Common.LocalSettings;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Nodes;

namespace Dratavo.IoT.Common.Json
{
    public class ProductVersionJsonConverter : JsonConverter<ProductVersion>
    {
        public override ProductVersion? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            // GetString returns null for a JSON null token and throws for non-string tokens.
            var v = reader.GetString();
            return new ProductVersion(v);
        }

        public override void Write(Utf8JsonWriter writer, ProductVersion? value, JsonSerializerOptions options)
        {
            writer.WriteStringValue(value?.ToString());
        }
    }
}
