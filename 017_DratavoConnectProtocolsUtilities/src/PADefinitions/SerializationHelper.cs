/*
 * Converts objects to and from XML with DataContractSerializer, and to indented JSON with
 * System.Text.Json. String input is encoded as UTF-8 and passed to the byte overload, which copies
 * it into a memory stream and rewinds it for reading. Serialize writes tab-indented XML into a
 * memory stream, then rewinds it and reads it back as text.
 */
namespace Dratavo.Connect.Protocols.Utilities.PADefinitions
{
    using System;
    using System.IO;
    using System.Runtime.Serialization;
    using System.Runtime.Serialization.Json;
    using System.Text;
    using System.Text.Json;
    using System.Text.Json.Serialization;
    using System.Xml;

    public static class SerializationHelper
    {
        /// <summary>
        /// toType must be a type DataContractSerializer can read; malformed XML throws.
        /// </summary>
        public static object Deserialize(string xml, Type toType)
        {
            var bytes = Encoding.UTF8.GetBytes(xml);
            return Deserialize(bytes, toType);
        }

        public static object Deserialize(byte[] data, Type toType)
        {
            using (Stream stream = new MemoryStream())
            {
                stream.Write(data, 0, data.Length);
                // Writing leaves the position at the end, so without rewinding ReadObject would
                // find no data.
                stream.Position = 0;

                // The result is typed as object, so callers must cast it to toType themselves.
                var deserializer = new DataContractSerializer(toType);
                return deserializer.ReadObject(stream);
            }
        }

        public static string Serialize(object obj)
        {
            using (var memoryStream = new MemoryStream())
            using (var reader = new StreamReader(memoryStream))
            {
                // Uses the runtime type of obj, so a derived instance is written as itself; a null
                // obj throws here.
                var serializer = new DataContractSerializer(obj.GetType());
                var settings = new XmlWriterSettings
                {
                    Indent = true,
                    IndentChars = "\t",
                };
                // The writer must be disposed before reading, which flushes its buffered output
                // into the stream.
                using (var writer = XmlWriter.Create(memoryStream, settings))
                {
                    serializer.WriteObject(writer, obj);
                }

                // Without rewinding, ReadToEnd would start at the end and return an empty string.
                memoryStream.Position = 0;
                return reader.ReadToEnd();
            }
        }

        public static string SerializeToJson(object obj)
        {
            // Enums are written as names, not numbers.
            JsonSerializerOptions options = new JsonSerializerOptions { WriteIndented = true };
            options.Converters.Add(new JsonStringEnumConverter());

            return System.Text.Json.JsonSerializer.Serialize(obj, options);
        }
    }
}
