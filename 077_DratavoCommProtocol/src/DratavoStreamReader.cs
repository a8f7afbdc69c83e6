using System;
using System.Buffers;
using System.Collections.Generic;
using System.Net;
using System.Runtime.Serialization;

namespace Dratavo.Comm.Protocol
{
   /// <summary>
   /// Helper reading primitive types from <see cref="System.IO.Stream"/> serialized by DRATAVO COMM protocol.
   /// Main tasks is to provide all read operations follow the COMM protocol version.
   /// </summary>
   public class DratavoStreamReader : System.IO.BinaryReader
   {
      /// <summary>
      /// Default constructor. Sets memory stream and DRATAVO encoding.
      /// </summary>
      [Obsolete]
      public DratavoStreamReader() : base(new System.IO.MemoryStream(), DratavoStreamWriter.DratavoStreamEncoding) { }

      /// <summary>
      /// Constructor. Sets input stream and DRATAVO encoding.
      /// </summary>
      /// <param name="stream">Input stream.</param>
      public DratavoStreamReader(System.IO.Stream stream) : base(stream, DratavoStreamWriter.DratavoStreamEncoding, true) { }

      /// <summary>
      /// Returns COMM protocol version of this reader.
      /// </summary>
      public virtual CommVersion CommVersion => CommVersion.Comm1;

      /// <summary>
      /// Creates stream reader for given COMM version.
      /// </summary>
      /// <returns><see cref="DratavoStreamReader"/> for Comm1 version and <see cref="DratavoStreamReader2"/> for Comm2.</returns>
      [Obsolete]
      public static DratavoStreamReader GetReader(CommVersion commVersion)
      {
         switch (commVersion)
         {
            case CommVersion.Comm1:
               return new DratavoStreamReader();

            case CommVersion.Comm2:
               return new DratavoStreamReader2();

            default:
               throw new NotImplementedException($"Unknown COMM version {commVersion}");
         }
      }

      /// <summary>
      /// Creates stream reader for given stream and COMM version.
      /// </summary>
      /// <returns><see cref="DratavoStreamReader"/> for Comm1 version and <see cref="DratavoStreamReader2"/> for Comm2.</returns>
      public static DratavoStreamReader GetReader(System.IO.Stream stream, CommVersion commVersion)
      {
         switch (commVersion)
         {
            case CommVersion.Comm1:
               return new DratavoStreamReader(stream);

            case CommVersion.Comm2:
               return new DratavoStreamReader2(stream);

            default:
               throw new NotImplementedException($"Unknown COMM version {commVersion}");
         }
      }

      /// <summary>
      /// Reads string value.
      /// </summary>
      /// <returns>Read string.</returns>
      public virtual string ReadDratavoString()
      {
         var length = this.ReadInt32();

         // Protect against forged messages
         if (length < 2 || length % 2 != 0 || length > this.BaseStream.Length - this.BaseStream.Position)
            throw new SerializationException($"Invalid string length {length}");

         // Get the number of Unicode characters, and read them
         length /= 2;
         // The length counts UTF-16 bytes including a terminating zero. Example: 8 bytes gives 4
         // characters, of which 3 are read.
         length--; // Last character is always a zero (assumed C#-interop)
         var chars = this.ReadChars(length);
         // Moving the base stream past the terminator requires a seekable stream.
         this.BaseStream.Position += 2; // Skip terminating zero

         return new string(chars);
      }

      /// <summary>
      /// Reads byte array (byte[] object).
      /// </summary>
      /// <returns>Read byte array.</returns>
      public byte[] ReadBlob()
      {
         var length = this.ReadInt32();

         // Protect against forged messages (passing too long length)
         if (length < 0 || length > (int)(this.BaseStream.Length - this.BaseStream.Position))
         {
            throw new SerializationException($"Invalid blob length {length} out of stream range {this.BaseStream.Position} of {this.BaseStream.Length}");
         }

         return this.ReadBytes(length);
      }

      /// <summary>
      /// Reads date/time (DateTime object).
      /// </summary>
      /// <returns>Read DateTime object.</returns>
      public DateTime ReadDateTime()
      {
         // The wire value is a big-endian Int64, turned into a date by the ToDateTime extension.
         return this.ReadInt64().ToDateTime();
      }

      /// <summary>
      /// Reads Guid object.
      /// </summary>
      /// <returns>Read Guid object.</returns>
      public Guid ReadGuid()
      {
         return new Guid(this.ReadBytes(16));
      }

      /// <summary>
      /// Reads key-value collection (<see cref="DratavoKeyString"/> object).
      /// </summary>
      /// <returns>Read <see cref="DratavoKeyString"/>> object.</returns>
      public DratavoKeyString ReadKeyString()
      {
         var val = new DratavoKeyString();
         val.Deserialize(ReadDratavoString());
         return val;
      }

      /// <summary>
      /// Reads DateTimeOffset object.
      /// </summary>
      /// <returns>Read DateTimeOffset object.</returns>
      public DateTimeOffset ReadDateTimeOffset()
      {
         // The wire value is a Windows file time, given in 100 ns ticks since 1601 and changed to
         // local time.
         return DateTimeOffset.FromFileTime(ReadInt64());
      }

      /// <summary>
      /// Reads TimeSpan object.
      /// </summary>
      /// <returns>Read TimeSpan object.</returns>
      public TimeSpan ReadTimeSpan()
      {
         // Time spans travel as a double holding milliseconds.
         return TimeSpan.FromMilliseconds(ReadDouble());
      }

      /// <summary>
      /// Reads sequence.
      /// </summary>
      /// <typeparam name="T">Type of items stored in the sequence.</typeparam>
      /// <param name="deserializer"><see cref="Func"/> to read items.</param>
      /// <returns>List of read items.</returns>
      public List<T> ReadList<T>(Func<DratavoStreamReader, T> deserializer)
      {
         var count = this.ReadInt32();

         // Protect against forged messages (passing too long count)
         if (count < 0 || count > (int)(this.BaseStream.Length - this.BaseStream.Position))
         {
            throw new SerializationException($"Invalid collection count {count} out of stream range {this.BaseStream.Position} of {this.BaseStream.Length}");
         }

         var list = new List<T>(count);
         while (count-- > 0)
            list.Add(deserializer(this));
         return list;
      }

      /// <summary>
      /// Reads integer value using compressed format.
      /// </summary>
      /// <returns>Integer value.</returns>
      public virtual uint ReadCompressedInt()
      {
         // A little-endian base-128 integer: each byte gives 7 bits, and its high bit means
         // another byte follows. Example: bytes 0xAC 0x02 give 300.
         uint i = 0;
         int sft = 0;
         byte val;

         do
         {
            // This stops a stream of continuation bytes from going on forever. Bits above 32 are
            // dropped by the shift.
            if (sft > 35)
               throw new FormatException();
            val = this.ReadByte();
            i |= ((uint)(val & 0x7F)) << sft;
            sft += 7;
         }
         while ((val & 0x80) != 0);

         return i;
      }

      #region Overriden just to provide legacy primitives reading

      /// <summary>
      /// Reads <see cref="Int16"/> variable.
      /// </summary>
      /// <returns>Read variable.</returns>
      public override short ReadInt16()
      {
         // DRATAVO messages always send big-endian numbers normally use in networking
         return IPAddress.NetworkToHostOrder(base.ReadInt16());
      }

      /// <summary>
      /// Reads <see cref="UInt16"/> variable.
      /// </summary>
      /// <returns>Read variable.</returns>
      public override ushort ReadUInt16()
      {
         // DRATAVO messages always send big-endian numbers normally use in networking
         return unchecked((ushort)ReadInt16());
      }

      /// <summary>
      /// Reads <see cref="Int32"/> variable.
      /// </summary>
      /// <returns>Read variable.</returns>
      public override int ReadInt32()
      {
         // DRATAVO messages always send big-endian numbers normally use in networking
         return IPAddress.NetworkToHostOrder(base.ReadInt32());
      }

      /// <summary>
      /// Reads <see cref="UInt32"/> variable.
      /// </summary>
      public override uint ReadUInt32()
      {
         // DRATAVO messages always send big-endian numbers normally use in networking
         return unchecked((uint)ReadInt32());
      }

      /// <summary>
      /// Reads <see cref="Int64"/> variable.
      /// </summary>
      /// <returns>Read variable.</returns>
      public override long ReadInt64()
      {
         // DRATAVO messages always send big-endian numbers normally use in networking
         return IPAddress.NetworkToHostOrder(base.ReadInt64());
      }

      /// <summary>
      /// Reads <see cref="UInt64"/> variable.
      /// </summary>
      /// <returns>Read variable.</returns>
      public override ulong ReadUInt64()
      {
         // DRATAVO messages always send big-endian numbers normally use in networking
         return unchecked((ulong)IPAddress.NetworkToHostOrder(base.ReadInt64()));
      }
      /// <summary>
      /// Reads <see cref="Int64"/> variable in legacy format.
      /// </summary>
      /// <returns>Read variable.</returns>
      public virtual long ReadInt64Legacy()
      {
         // DRATAVO messages always send little-endian numbers from x86/x64 architecture
         return ReadUInt32() + ((long)ReadUInt32() << 32);
      }

      /// <summary>
      /// Reads <see cref="UInt64"/> variable in legacy format.
      /// </summary>
      /// <returns>Read variable.</returns>
      public virtual ulong ReadUInt64Legacy()
      {
         // DRATAVO messages always send little-endian numbers from x86/x64 architecture
         return ReadUInt32() + ((ulong)ReadUInt32() << 32);
      }

      /// <summary>
      /// Reads <see cref="Single"/> variable.
      /// </summary>
      /// <returns>Read variable.</returns>
      public override float ReadSingle()
      {
         // The float's bits travel as a big-endian Int32 and are reinterpreted here without any
         // numeric conversion.
         return BitConverter.ToSingle(BitConverter.GetBytes(ReadFixedInt32()), 0);
      }

      /// <summary>
      /// Reads <see cref="Double"/> variable.
      /// </summary>
      /// <returns>Read variable.</returns>
      public override double ReadDouble()
      {
         return BitConverter.ToDouble(BitConverter.GetBytes(ReadInt64()), 0);
      }

      /// <summary>
      /// Reads <see cref="Double"/> variable in legacy format.
      /// </summary>
      /// <returns>Read variable.</returns>
      public virtual double ReadDoubleLegacy()
      {
         return BitConverter.ToDouble(BitConverter.GetBytes(ReadInt64Legacy()), 0);
      }

      /// <summary>
      /// Read fixed <see cref="Int16"/> variable.
      /// </summary>
      /// <returns>Read variable.</returns>
      public Int16 ReadFixedInt16()
      {
         // DRATAVO messages always send big-endian numbers normally use in networking
         return IPAddress.NetworkToHostOrder(base.ReadInt16());
      }

      /// <summary>
      /// Read fixed <see cref="Int32"/> variable.
      /// </summary>
      /// <returns>Read variable.</returns>
      public Int32 ReadFixedInt32()
      {
         // DRATAVO messages always send big-endian numbers normally use in networking
         return IPAddress.NetworkToHostOrder(base.ReadInt32());
      }

      #endregion
   }
}
