using System;
using System.Collections.Concurrent;
using Newtonsoft.Json;
using Dratavo.IoT.Protocols.Utilities.PACommon;

namespace Dratavo.IoT.Protocols.Stacks.Rest
{
    /// <summary>
    /// Reads a JSON object whose property names are tuple keys such as "(a, b)" into a
    /// ConcurrentDictionary keyed by (string, string). If a key appears twice, the later value
    /// wins.
    /// </summary>
    public class PersistentDataTupleKeyConverter : JsonConverter
    {
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            ConcurrentDictionary<(string, string), Settings> dictObj = new ConcurrentDictionary<(string, string), Settings>();

            while (reader.Read())
            {
                if (reader.TokenType == JsonToken.EndObject)
                {
                    break;
                }

                if (reader.TokenType == JsonToken.PropertyName && reader.Value != null)
                {
                    string keyValue = reader.Value.ToString();
                    if (reader.Read())
                    {
                        if (keyValue.Contains("(") && keyValue.Contains(")"))
                        {
                            // Example: "(abc, def)" splits into "abc" and " def", which trim to
                            // ("abc", "def").
                            string[] keys = keyValue.Split(new[] { '(', ',', ')' }, StringSplitOptions.RemoveEmptyEntries);
                            dictObj[(keys[0].Trim(), keys[1].Trim())] = serializer.Deserialize<Settings>(reader);
                        }
                        else
                        {
                            // A property without both parentheses has its value read and
                            // discarded, so the reader moves on to the next property name.
                            serializer.Deserialize(reader);
                        }
                    }
                }
            }

            return dictObj;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            serializer.Serialize(writer, value);
        }

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(PersistentData);
        }
    }
}
