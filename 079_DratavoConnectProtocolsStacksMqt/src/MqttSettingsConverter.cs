/*
 * Reads a JSON object into MqttRpcSettings for Newtonsoft.Json and supports reading only. ReadJson
 * loads the whole object at once. It sends the two certificate properties through TryGetCert to
 * build FileType values, and passes every other non-blank property to TrySetValue as a string.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Dratavo.Connect.Common.Definitions.DataTypes;
using Dratavo.Connect.Protocols.Stacks.Base;
using System;

namespace Dratavo.Connect.Protocols.Stacks.MqttRpc
{
    internal class MqttSettingsConverter :JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(MqttRpcSettings);
        }

        public override object? ReadJson(JsonReader reader, Type? objectType, object? existingValue, JsonSerializer serializer)
        {
            // A JSON null yields null. Any other token that is not a start object also returns
            // null, because settings is never created.
            if (reader.TokenType == JsonToken.Null)
            {
                return null;
            }
            MqttRpcSettings? settings = null;
            if (reader.TokenType == JsonToken.StartObject)
            {
                // JObject.Load reads the entire object, so the reader is left after its closing
                // brace.
                var jsonObj = JObject.Load(reader);
                settings = new MqttRpcSettings();
                foreach (var prop in jsonObj.Properties()!)
                {
                    if (prop.Name == "CaCertificate")
                    {
                        settings.CaCertificate = TryGetCert("CaCertificate", jsonObj);
                    }
                    else if (prop.Name == "Certificate")
                    {
                        settings.Certificate = TryGetCert("Certificate", jsonObj);
                    }
                    else
                    {
                        // For a nested object, ToString gives its JSON text. Blank or whitespace
                        // values are skipped and keep their default.
                        var stValue = prop.Value.ToString();
                        if (!string.IsNullOrWhiteSpace(stValue))
                        {
                            settings.TrySetValue(prop.Name, stValue, true);
                        }
                    }

                }
            }
            return settings;
        }

        private static FileType? TryGetCert(string filePropertyName, JObject jsonObj)
        {
            // A certificate given as a plain value or as an empty object has no child values, so
            // it yields null.
            if (!jsonObj[filePropertyName]!.HasValues)
                return null;

            // The size must parse as an int above zero. For example, a size of "0" or "abc"
            // returns null.
            if (int.TryParse(jsonObj[filePropertyName]!["size"]!.ToString(), out var size) && size > 0)
            {
                return new FileType(
                        jsonObj[filePropertyName]!["name"]?.ToString(),
                        jsonObj[filePropertyName]!["type"]?.ToString(),
                        jsonObj[filePropertyName]!["content"]?.ToString(),
                        size,
                        jsonObj[filePropertyName]!["hash"]?.ToString());
            }
            return null;
        }

        /// <summary>
        /// With CanWrite false, the serializer writes this type without the converter, so WriteJson
        /// is not reached through it.
        /// </summary>
        public override bool CanWrite => false;
        public override bool CanRead => true;

        public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }
}
