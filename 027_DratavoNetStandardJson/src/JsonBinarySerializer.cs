using Newtonsoft.Json;
using Dratavo.NetStandard.Abstractions;
using System;
using System.Text;

namespace Dratavo.NetStandard.Json
{
    /// <summary>
    ///     <see cref="IBinarySerializer"/> implementation based on Newtonsoft JSON serialization.
    /// </summary>
    public sealed class JsonBinarySerializer : IBinarySerializer
    {
        /// <summary>
        /// The two conversions are held as delegates so any text encoding or custom byte format can
        /// sit between JSON text and bytes. Both must be inverses of each other, or a Deserialize
        /// call will not read back what Serialize wrote.
        /// </summary>
        private readonly Func<string, byte[]> _jsonTextToBytes;
        private readonly Func<byte[], string> _bytesToJsonText;


        /// <summary>
        ///     Initialize new instance of <see cref="JsonBinarySerializer"/> serializer with default text encoding (UTF8).
        /// </summary>
        public JsonBinarySerializer() :
            this(Encoding.UTF8)
        {

        }

        /// <summary>
        ///     Initialize new instance of <see cref="JsonBinarySerializer"/> serializer using provided text encoding.
        /// </summary>
        /// <param name="encoding"> Text encoding. </param>
        public JsonBinarySerializer(Encoding encoding)
            : this(encoding.GetBytes, encoding.GetString)
        {
            if (encoding == null)
                throw new ArgumentNullException(nameof(encoding));
        }

        /// <summary>
        ///     Initialize new instance of <see cref="JsonBinarySerializer"/> serializer using provided json text to bytes conversion methods.
        /// </summary>
        /// <param name="textToJsonBytes"> Text to bytes conversion method. </param>
        /// <param name="bytesToJsonText"> Bytes to text conversion method. </param>
        public JsonBinarySerializer(Func<string, byte[]> textToJsonBytes, Func<byte[], string> bytesToJsonText)
        {
            // Both delegates are required. Neither field is ever null after construction, so the
            // Serialize and Deserialize calls need no further checks.
            _jsonTextToBytes = textToJsonBytes ?? throw new ArgumentNullException(nameof(textToJsonBytes));
            _bytesToJsonText = bytesToJsonText ?? throw new ArgumentNullException(nameof(bytesToJsonText));
        }

        /// <summary>
        ///     Serializes the specified <see cref="object"/> to its binary representation.
        /// </summary>
        /// <param name="obj"> The object to serialize. </param>
        /// <returns> Byte array that contains the JSON representation of the object. </returns>
        public byte[] Serialize(object obj) =>
            obj != null
            ? _jsonTextToBytes(JsonConvert.SerializeObject(obj))
            : null;
        

        /// <summary>
        ///     Deserializes the binary representation of a object to an instance of the specified type. 
        /// </summary>
        /// <param name="type"> Type of the object. </param>
        /// <param name="data"> The JSON data to deserialize. </param>
        /// <returns> Object of the specified type or <see langword="null"/> if source input is <see langword="null"/>. </returns>
        public object Deserialize(Type type, byte[] data)
        {
            // The type is checked before the data, so a null type fails even when the data is
            // null.
            if (type == null)
                throw new ArgumentNullException(nameof(type));

            // Null data maps back to null, mirroring Serialize, which returns null for a null
            // object. A round trip of null therefore stays null.
            return data != null
                ? JsonConvert.DeserializeObject(_bytesToJsonText(data), type)
                : null;
        }
    }
}
