/*
 * Serializes ArraySegment<T>. Byte segments go out as one blob that covers only the segment's
 * range. Other element types are written as an Int32 count followed by each element through
 * DratavoBinarySerializer. Deserialize makes the same choice by T and returns a segment spanning a
 * whole new array, so the original offset is not kept.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Dratavo.Comm.Protocol;

namespace Dratavo.TelnoNex.DataTypes.Serialization.Converters
{
    internal class ArraySegmentConverter<T> : IDratavoCustomSerializer<ArraySegment<T>>
    {
        public void Serialize(DratavoStreamWriter writer, ArraySegment<T> value)
        {
            if (typeof(T) == typeof(byte))
            {
                // Boxing through object lets the generic value be cast to the byte form once the
                // typeof check has shown that T is byte.
                var byteSegment = (ArraySegment<byte>)(object)value;
                writer.WriteBlob(byteSegment.Array, byteSegment.Offset, byteSegment.Count);
                return;
            }

            writer.Write(value.Count);
            for (var i = 0; i < value.Count; i++)
            {
                // Elements are indexed from Offset, so index 0 of a segment with Offset 3 is
                // Array[3].
                DratavoBinarySerializer.WriteObject(writer, value.Array[value.Offset + i]);
            }
        }

        public ArraySegment<T> Deserialize(DratavoStreamReader reader)
        {
            if (typeof(T) == typeof(byte))
            {
                var byteData = reader.ReadBlob();
                var result = new ArraySegment<T>((T[])(object)byteData);
                return result;
            }
            else
            {
                var length = reader.ReadInt32();
                // A negative count is rejected before the read loop starts.
                if (length < 0)
                {
                    throw new InvalidDataException("Invalid collection length.");
                }

                var deserializedCollection = new List<T>();
                for (var i = 0; i < length; i++)
                {
                    deserializedCollection.Add(DratavoBinarySerializer.ReadObject<T>(reader));
                }

                return new ArraySegment<T>(deserializedCollection.ToArray());
            }
        }
    }
}
