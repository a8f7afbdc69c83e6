/*
 * Serializes Memory<T>. Byte memory is written as one blob of its span. Other element types are
 * written as an Int32 count followed by each element through DratavoBinarySerializer. Deserialize
 * takes the same branch by T, rejects a negative count, and returns memory over a newly built
 * array.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Dratavo.Comm.Protocol;

namespace Dratavo.TelnoNex.DataTypes.Serialization.Converters
{
#pragma warning disable S3886 // "Comparer" parameters should be used
    internal sealed class MemoryConverter<T> : IDratavoCustomSerializer<Memory<T>>
#pragma warning restore S3886 // "Comparer" parameters should be used
    {
        public void Serialize(DratavoStreamWriter writer, Memory<T> value)
        {
            if (typeof(T) == typeof(byte))
            {
                // Casting through object is needed to turn the generic value into Memory<byte>
                // once T is known to be byte.
                var byteSegment = (Memory<byte>)(object)value;
                writer.WriteBlob(byteSegment.Span);
            }
            else
            {
                writer.Write(value.Length);
                for (var i = 0; i < value.Length; i++)
                {
                    DratavoBinarySerializer.WriteObject(writer, value.Span[i]);
                }
            }
        }

        public Memory<T> Deserialize(DratavoStreamReader reader)
        {
            if (typeof(T) == typeof(byte))
            {
                var byteData = reader.ReadBlob();
                // The array returned by ReadBlob becomes the memory's backing store through the
                // array conversion.
                return (Memory<T>)(T[])(object)byteData;
            }
            else
            {
                var length = reader.ReadInt32();
                if (length < 0)
                {
                    throw new InvalidDataException("Invalid collection length.");
                }

                var deserializedCollection = new List<T>();
                for (var i = 0; i < length; i++)
                {
                    deserializedCollection.Add(DratavoBinarySerializer.ReadObject<T>(reader));
                }
                // The list is copied into an array of exact length, which backs the returned
                // memory.
                return (Memory<T>)deserializedCollection.ToArray();
            }
        }
    }
}
