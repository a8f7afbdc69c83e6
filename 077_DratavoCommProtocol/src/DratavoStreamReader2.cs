using System;
using System.Buffers;
using System.IO;
using System.Runtime.Serialization;
using System.Text;

namespace Dratavo.Comm.Protocol
{
   /// <summary>
   /// A reader for the COMM2 wire format, which uses 7-bit encoded integers and compact strings.
   /// </summary>
   public class DratavoStreamReader2 : DratavoStreamReader
   {
      /// <summary>
      /// Default constructor. Sets memory stream.
      /// </summary>
      [Obsolete]
      public DratavoStreamReader2() { }

      /// <summary>
      /// Constructor. Sets reader to given input stream.
      /// </summary>
      /// <param name="stream">Input stream.</param>
      public DratavoStreamReader2(Stream stream) : base(stream) { }

      /// <inheritdoc/>
      public override CommVersion CommVersion => CommVersion.Comm2;

      /// <inheritdoc/>
      public override string ReadDratavoString()
      {
         // COMM2 string is !optimized binary layout!
         //  [length 7bit encoded, shifted left by one bit]
         //  [lowest bit: set for UNICODE, clear for UTF-8]
         //  [UTF8 or UNICODE string]

         var lengthWithStringFormatBit = Read7BitEncodedInt();
         // Example: a prefix of 11 means Unicode text that is 5 bytes long.
         var encoding = (lengthWithStringFormatBit & 0x1) != 0 ? Encoding.Unicode : Encoding.UTF8;
         var length = lengthWithStringFormatBit >> 1;

         // Protect against forged messages
         if (length < 0 || length > (int)(this.BaseStream.Length - this.BaseStream.Position))
            throw new SerializationException($"Invalid string length {length} out of stream range {this.BaseStream.Position} of {this.BaseStream.Length}");

         // Avoid intermediate memory allocations when UTF8 string is read from in-memory
         if (StreamExtension.TryGetBuffer(this.BaseStream, length, out var segment))
            return encoding.GetString(segment.Array, segment.Offset, segment.Count);

         byte[] poolBytes = null;
         try
         {
            // Lengths up to 32 KB go on the stack, and larger ones use a pooled array so that a
            // long string cannot overflow the stack.
            Span<byte> bytes = length <= 1024 * 32 ? stackalloc byte[length] : (poolBytes = ArrayPool<byte>.Shared.Rent(length)).AsSpan(0, length);

            // Reads repeat until all the bytes asked for have come back or the stream ends, and
            // only the bytes read are decoded.
            var readBytesCount = 0;
            while (readBytesCount < length)
            {
               var chunk = this.BaseStream.Read(bytes.Slice(readBytesCount));
               if (chunk <= 0)
                  break;
               readBytesCount += chunk;
            }
            return encoding.GetString(bytes.Slice(0, readBytesCount));
         }
         finally
         {
            if (poolBytes != null)
            {
               ArrayPool<byte>.Shared.Return(poolBytes);
            }
         }
      }

      /// <summary>
      /// Reads integer value using optimized format.
      /// </summary>
      /// <returns>Integer value.</returns>
      public override uint ReadCompressedInt()
      {
         return (uint)Read7BitEncodedInt();
      }

      #region Overriden  to use COMM2 format

      /// <inheritdoc/>
      public override short ReadInt16()
      {
         // Values wider than 16 bits are silently cut to 16 bits.
         return unchecked((short)Read7BitEncodedInt());
      }

      /// <inheritdoc/>
      public override int ReadInt32()
      {
         return Read7BitEncodedInt();
      }

      /// <inheritdoc/>
      public override long ReadInt64Legacy()
      {
         // In COMM2 the legacy 64-bit forms are the same as the normal ones.
         return ReadInt64();
      }

      /// <inheritdoc/>
      public override ulong ReadUInt64Legacy()
      {
         return (ulong)ReadInt64();
      }

      /// <inheritdoc/>
      /// <returns>Read variable.</returns>
      public override double ReadDoubleLegacy()
      {
         return BitConverter.ToDouble(BitConverter.GetBytes(ReadInt64()), 0);
      }

      #endregion
   }
}
