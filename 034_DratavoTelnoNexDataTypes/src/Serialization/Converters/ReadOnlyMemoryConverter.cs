/*
 * Serializes ReadOnlyMemory<T> in the same layout as Memory<T>. Byte data is written as one blob
 * of the span. Other types are written as an Int32 count followed by each element through
 * DratavoBinarySerializer. Deserialize takes the same branch by T.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Dratavo.Comm.Protocol;

namespace Dratavo.TelnoNex.DataTypes.Serialization.Converters
{
#pragma warning disable S3886 // "Comparer" parameters should be used
    internal sealed class ReadOnlyMemoryConverter<T> : IDratavoCustomSerializer<ReadOnlyMemory<T>>
#pragma warning restore S3886 // "Comparer" parameters should be used
    {
        public void Serialize(DratavoStreamWriter writer, ReadOnlyMemory<T> value)
        {
            if (typeof(T) == typeof(byte))
            {
                // Casting through object turns the generic value into ReadOnlyMemory<byte> once
                // the typeof check has proved T is byte.
                var byteSegment = (ReadOnlyMemory<byte>)(object)value;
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

        public ReadOnlyMemory<T> Deserialize(DratavoStreamReader reader)
        {
            if (typeof(T) == typeof(byte))
            {
                var byteData = reader.ReadBlob();
                // The array returned by ReadBlob backs the returned read-only memory through the
                // array conversion.
                return (ReadOnlyMemory<T>)(T[])(object)byteData;
            }
            else
            {
                var length = reader.ReadInt32();
                if (length < 0)
                {
                    // A negative count is rejected before the read loop starts.
                    throw new InvalidDataException("Invalid collection length.");
                }

                var deserializedCollection = new List<T>();
                for (var i = 0; i < length; i++)
                {
                    deserializedCollection.Add(DratavoBinarySerializer.ReadObject<T>(reader));
                }
                return (ReadOnlyMemory<T>)deserializedCollection.ToArray();
            }
        }
    }
}
