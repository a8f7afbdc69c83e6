/*
 * Converts objects to and from XML with DataContractSerializer and to indented JSON with Json.NET.
 * The string overload of Deserialize encodes the text as UTF-8 and passes it to the byte overload,
 * which copies the bytes into a memory stream before reading.
 */
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Dratavo.IoT.Protocols.Utilities.PACommon
{
    public static class SerializationHelper
    {
        public static object Deserialize(string xml, System.Type toType)
        {
            return Deserialize(Encoding.UTF8.GetBytes(xml), toType);
        }

        public static object Deserialize(byte[] data, System.Type toType)
        {
            using (Stream strm = new MemoryStream())
            {
                strm.Write(data, 0, data.Length);
                // Rewinding is needed because writing left the position at the end, where reading
                // would find no data.
                strm.Position = 0;

                var serializer = new DataContractSerializer(toType);
                return serializer.ReadObject(strm);
            }
        }

        public static string Serialize(object obj)
        {
            using (var stream = new MemoryStream())
            using (var reader = new StreamReader(stream))
            {
                // The serializer is built from the runtime type, so a derived object is written as
                // itself rather than as a declared base type.
                var serializer = new DataContractSerializer(obj.GetType());
                var settings = new XmlWriterSettings
                {
                    Indent = true,
                    IndentChars = "\t"
                };
                // Disposing the writer flushes it before the stream is rewound; without that the
                // reader could see partial or empty XML.
                using (var writer = XmlWriter.Create(stream, settings))
                {
                    serializer.WriteObject(writer, obj);
                }
                stream.Position = 0;
                return reader.ReadToEnd();
            }
        }

        public static string SerializeToJson(object obj)
        {
            var settings = new JsonSerializerSettings {Formatting = Newtonsoft.Json.Formatting.Indented };
            // Enums are written by name instead of by number.
            settings.Converters.Add(new StringEnumConverter());
            var serializedObject = JsonConvert.SerializeObject(obj, settings);
            return serializedObject;
        }
    }
}
