/*
 * Decodes D-Bus message bodies into .NET values: every message reader here opens the body reader
 * of a Message and pulls fields off in wire order, returning a scalar, an array or a value tuple.
 * The struct and array readers are extensions on a Reader passed by ref, so each call moves the
 * caller's cursor and the next read starts where the last one stopped. That is what lets them
 * nest: an array reader calls a struct reader once per element, and a struct reader may call an
 * array reader for one of its fields. Readers that call ReadSignature first consume a variant's
 * signature and then read the value it describes.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32.SafeHandles;
using Tmds.DBus.Protocol;

#pragma warning disable CS1591, CS0169

namespace Tmds.DBus.SourceGenerator
{
    internal static class ReaderExtensions
    {
        /// <summary>
        /// Reads only the first body field as a string; anything after it in the body is left
        /// unread.
        /// </summary>
        public static string ReadMessage_s(Message message, object? _)
        {
            return message.GetBodyReader().ReadString();
        }

        /// <summary>
        /// ReadVariantValue decodes both the variant's signature and its value into one
        /// VariantValue, unlike the readers further down that read a fixed type after the
        /// signature.
        /// </summary>
        public static VariantValue ReadMessage_v(Message message, object? _)
        {
            return message.GetBodyReader().ReadVariantValue();
        }

        /// <summary>
        /// Builds a string-keyed dictionary from an array of dict entries. The array is opened with
        /// DBusType.Struct because dict entries are padded like structs, so the first entry is
        /// found the same way. HasNext compares the cursor with the end position that
        /// ReadArrayStart recorded, so an empty array yields an empty dictionary rather than null.
        /// </summary>
        public static Dictionary<string, VariantValue> ReadDictionary_aesv(this ref Reader reader)
        {
            Dictionary<string, VariantValue> dict = new Dictionary<string, VariantValue>();
            ArrayEnd headersEnd = reader.ReadArrayStart(DBusType.Struct);
            while (reader.HasNext(headersEnd))
            {
                // Arguments are evaluated left to right, so the key is read before its value,
                // matching the entry layout. Dictionary.Add throws ArgumentException on a repeated
                // key: entries ("a", v1), ("a", v2) fail on the second instead of overwriting.
                dict.Add(reader.ReadString(), reader.ReadVariantValue());
            }
            return dict;
        }
        public static Dictionary<string, VariantValue> ReadMessage_aesv(Message message, object? _)
        {
            // The reader is kept in a local because an extension taking this ref needs a variable;
            // it cannot be called on the value returned by GetBodyReader directly.
            Reader reader = message.GetBodyReader();
            return reader.ReadDictionary_aesv();
        }
        /// <summary>
        /// Collects strings into a growing list and copies them to an array at the end, since the
        /// element count is not known up front. Two elements "x", "y" give a length-2 array; an
        /// empty array gives a zero-length array.
        /// </summary>
        public static string[] ReadArray_as(this ref Reader reader)
        {
            List<string> a = new List<string>();
            // The element type passed here tells the reader how the first element is aligned after
            // the length prefix.
            ArrayEnd headersEnd = reader.ReadArrayStart(DBusType.String);
            while (reader.HasNext(headersEnd))
            {
                a.Add(reader.ReadString());
            }
            return a.ToArray();
        }
        /// <summary>
        /// Reads three body fields in sequence: a string, then a string-to-variant dictionary, then
        /// a string array. Because both helpers take the reader by ref, each starts where the
        /// previous read stopped.
        /// </summary>
        public static (string, Dictionary<string, VariantValue>, string[]) ReadMessage_saesvas(Message message, object? _)
        {
            Reader reader = message.GetBodyReader();
            string @do = reader.ReadString();
            Dictionary<string, VariantValue> @as = reader.ReadDictionary_aesv();
            string[] by = reader.ReadArray_as();
            // The tuple keeps the order the fields were read in, so ("x", {k: 1}, ["a"]) on the
            // wire comes back in that same order.
            return (@do, @as, @by);
        }
        /// <summary>
        /// The first body field is a variant, which is marshalled as its signature followed by the
        /// value; ReadSignature consumes that signature, given the expected one, before the string
        /// is read.
        /// </summary>
        public static string ReadMessage_v_s(Message message, object? _)
        {
            Reader reader = message.GetBodyReader();
            reader.ReadSignature("s"u8);
            return reader.ReadString();
        }
        /// <summary>
        /// Same pattern as the string variant reader: consume the variant's signature, then read
        /// the single unsigned 64-bit value.
        /// </summary>
        public static ulong ReadMessage_v_t(Message message, object? _)
        {
            Reader reader = message.GetBodyReader();
            reader.ReadSignature("t"u8);
            return reader.ReadUInt64();
        }
        /// <summary>
        /// Consumes the variant's signature, then reads one unsigned 32-bit value.
        /// </summary>
        public static uint ReadMessage_v_u(Message message, object? _)
        {
            Reader reader = message.GetBodyReader();
            reader.ReadSignature("u"u8);
            return reader.ReadUInt32();
        }
        /// <summary>
        /// Consumes the variant's signature, then reads one double.
        /// </summary>
        public static double ReadMessage_v_d(Message message, object? _)
        {
            Reader reader = message.GetBodyReader();
            reader.ReadSignature("d"u8);
            return reader.ReadDouble();
        }
        /// <summary>
        /// Consumes the variant's signature, then reuses the plain string-array reader on the same
        /// cursor.
        /// </summary>
        public static string[] ReadMessage_v_as(Message message, object? _)
        {
            Reader reader = message.GetBodyReader();
            reader.ReadSignature("as"u8);
            return reader.ReadArray_as();
        }
        /// <summary>
        /// Consumes the variant's signature, then reads one boolean.
        /// </summary>
        public static bool ReadMessage_v_b(Message message, object? _)
        {
            Reader reader = message.GetBodyReader();
            reader.ReadSignature("b"u8);
            return reader.ReadBool();
        }
        /// <summary>
        /// Consumes the variant's signature, then reads a single byte.
        /// </summary>
        public static byte ReadMessage_v_y(Message message, object? _)
        {
            Reader reader = message.GetBodyReader();
            reader.ReadSignature("y"u8);
            return reader.ReadByte();
        }
        /// <summary>
        /// Reads only the first body field, as an object path.
        /// </summary>
        public static ObjectPath ReadMessage_o(Message message, object? _)
        {
            return message.GetBodyReader().ReadObjectPath();
        }
        /// <summary>
        /// AlignStruct moves the cursor to the boundary every struct starts on; without it, a
        /// struct that follows a shorter field would have its first uint read from padding bytes.
        /// The five fields are then read left to right in tuple order.
        /// </summary>
        public static (uint, ObjectPath, string, ObjectPath, string) ReadStruct_ruososz(this ref Reader reader)
        {
            reader.AlignStruct();
            return (reader.ReadUInt32(), reader.ReadObjectPath(), reader.ReadString(), reader.ReadObjectPath(), reader.ReadString());
        }
        public static (uint, ObjectPath, string, ObjectPath, string)[] ReadArray_aruososz(this ref Reader reader)
        {
            List<(uint, ObjectPath, string, ObjectPath, string)> a = new List<(uint, ObjectPath, string, ObjectPath, string)>();
            // Elements are structs, so the array is opened with DBusType.Struct to match their
            // alignment.
            ArrayEnd headersEnd = reader.ReadArrayStart(DBusType.Struct);
            while (reader.HasNext(headersEnd))
            {
                // Each iteration reads one whole struct, leaving the cursor at the next element or
                // at the recorded end.
                a.Add(reader.ReadStruct_ruososz());
            }
            return a.ToArray();
        }
        /// <summary>
        /// Reads five leading fields (uint, path, string, path, string) and then an array of
        /// five-field structs of the same shapes. The order is fixed: reading the array before the
        /// scalars would misread every value.
        /// </summary>
        public static (uint, ObjectPath, string, ObjectPath, string, (uint, ObjectPath, string, ObjectPath, string)[]) ReadMessage_uososaruososz(Message message, object? _)
        {
            Reader reader = message.GetBodyReader();
            uint @in = reader.ReadUInt32();
            ObjectPath @as = reader.ReadObjectPath();
            string by = reader.ReadString();
            ObjectPath @do = reader.ReadObjectPath();
            string id = reader.ReadString();
            (uint, ObjectPath, string, ObjectPath, string)[] @if = reader.ReadArray_aruososz();
            return (@in, @as, @by, @do, id, @if);
        }
        /// <summary>
        /// Aligns to the struct boundary, then reads string, uint, string in that order.
        /// </summary>
        public static (string, uint, string) ReadStruct_rsusz(this ref Reader reader)
        {
            reader.AlignStruct();
            return (reader.ReadString(), reader.ReadUInt32(), reader.ReadString());
        }
        /// <summary>
        /// Reads struct elements until the recorded array end; an empty array yields a zero-length
        /// result.
        /// </summary>
        public static (string, uint, string)[] ReadArray_arsusz(this ref Reader reader)
        {
            List<(string, uint, string)> a = new List<(string, uint, string)>();
            ArrayEnd headersEnd = reader.ReadArrayStart(DBusType.Struct);
            while (reader.HasNext(headersEnd))
            {
                a.Add(reader.ReadStruct_rsusz());
            }
            return a.ToArray();
        }
        /// <summary>
        /// The body holds only this struct array, so it is read directly from the start of the
        /// body.
        /// </summary>
        public static (string, uint, string)[] ReadMessage_arsusz(Message message, object? _)
        {
            Reader reader = message.GetBodyReader();
            return reader.ReadArray_arsusz();
        }
        /// <summary>
        /// Aligns, then reads a uint, three strings and two object paths, in wire order.
        /// </summary>
        public static (uint, string, string, string, ObjectPath, ObjectPath) ReadStruct_russsooz(this ref Reader reader)
        {
            reader.AlignStruct();
            return (reader.ReadUInt32(), reader.ReadString(), reader.ReadString(), reader.ReadString(), reader.ReadObjectPath(), reader.ReadObjectPath());
        }
        /// <summary>
        /// Same loop as the other struct arrays, calling the six-field struct reader for each
        /// element.
        /// </summary>
        public static (uint, string, string, string, ObjectPath, ObjectPath)[] ReadArray_arusssooz(this ref Reader reader)
        {
            List<(uint, string, string, string, ObjectPath, ObjectPath)> a = new List<(uint, string, string, string, ObjectPath, ObjectPath)>();
            ArrayEnd headersEnd = reader.ReadArrayStart(DBusType.Struct);
            while (reader.HasNext(headersEnd))
            {
                a.Add(reader.ReadStruct_russsooz());
            }
            return a.ToArray();
        }
        public static (uint, string, string, string, ObjectPath, ObjectPath)[] ReadMessage_arusssooz(Message message, object? _)
        {
            Reader reader = message.GetBodyReader();
            return reader.ReadArray_arusssooz();
        }
        /// <summary>
        /// Six strings and a path are read first; the last three values (uint, string, path) are
        /// read straight after them and grouped into a nested tuple, still in left-to-right order.
        /// </summary>
        public static (string, string, string, string, string, string, ObjectPath, (uint, string, ObjectPath)) ReadStruct_rssssssousoz(this ref Reader reader)
        {
            reader.AlignStruct();
            return (reader.ReadString(), reader.ReadString(), reader.ReadString(), reader.ReadString(), reader.ReadString(), reader.ReadString(), reader.ReadObjectPath(), (reader.ReadUInt32(), reader.ReadString(), reader.ReadObjectPath()));
        }
        /// <summary>
        /// Each element comes back as an eight-item tuple whose last item is itself a tuple.
        /// </summary>
        public static (string, string, string, string, string, string, ObjectPath, (uint, string, ObjectPath))[] ReadArray_arssssssousoz(this ref Reader reader)
        {
            List<(string, string, string, string, string, string, ObjectPath, (uint, string, ObjectPath))> a = new List<(string, string, string, string, string, string, ObjectPath, (uint, string, ObjectPath))>();
            ArrayEnd headersEnd = reader.ReadArrayStart(DBusType.Struct);
            while (reader.HasNext(headersEnd))
            {
                a.Add(reader.ReadStruct_rssssssousoz());
            }
            return a.ToArray();
        }
        public static (string, string, string, string, string, string, ObjectPath, (uint, string, ObjectPath))[] ReadMessage_arssssssousoz(Message message, object? _)
        {
            Reader reader = message.GetBodyReader();
            return reader.ReadArray_arssssssousoz();
        }
        /// <summary>
        /// Reads a file-descriptor handle from the body and hands it to the caller as a
        /// SafeFileHandle.
        /// </summary>
        public static SafeFileHandle ReadMessage_h(Message message, object? _)
        {
            return message.GetBodyReader().ReadHandle<SafeFileHandle>();
        }
        /// <summary>
        /// Opened with DBusType.ObjectPath, the element type used for alignment, then filled one
        /// path per iteration.
        /// </summary>
        public static ObjectPath[] ReadArray_ao(this ref Reader reader)
        {
            List<ObjectPath> a = new List<ObjectPath>();
            ArrayEnd headersEnd = reader.ReadArrayStart(DBusType.ObjectPath);
            while (reader.HasNext(headersEnd))
            {
                a.Add(reader.ReadObjectPath());
            }
            return a.ToArray();
        }
        public static ObjectPath[] ReadMessage_ao(Message message, object? _)
        {
            Reader reader = message.GetBodyReader();
            return reader.ReadArray_ao();
        }
        /// <summary>
        /// Aligns, then reads two strings.
        /// </summary>
        public static (string, string) ReadStruct_rssz(this ref Reader reader)
        {
            reader.AlignStruct();
            return (reader.ReadString(), reader.ReadString());
        }
        /// <summary>
        /// Reads pairs of strings until the array end; this is reused by the variant reader and by
        /// the struct readers that hold a list of pairs.
        /// </summary>
        public static (string, string)[] ReadArray_arssz(this ref Reader reader)
        {
            List<(string, string)> a = new List<(string, string)>();
            ArrayEnd headersEnd = reader.ReadArrayStart(DBusType.Struct);
            while (reader.HasNext(headersEnd))
            {
                a.Add(reader.ReadStruct_rssz());
            }
            return a.ToArray();
        }
        public static (string, string)[] ReadMessage_arssz(Message message, object? _)
        {
            Reader reader = message.GetBodyReader();
            return reader.ReadArray_arssz();
        }
        /// <summary>
        /// Aligns, then reads three strings.
        /// </summary>
        public static (string, string, string) ReadStruct_rsssz(this ref Reader reader)
        {
            reader.AlignStruct();
            return (reader.ReadString(), reader.ReadString(), reader.ReadString());
        }
        public static (string, string, string)[] ReadArray_arsssz(this ref Reader reader)
        {
            List<(string, string, string)> a = new List<(string, string, string)>();
            ArrayEnd headersEnd = reader.ReadArrayStart(DBusType.Struct);
            while (reader.HasNext(headersEnd))
            {
                a.Add(reader.ReadStruct_rsssz());
            }
            return a.ToArray();
        }
        /// <summary>
        /// Reads a boolean first, then an array of three-string structs; the array reader picks up
        /// right after the boolean because the cursor is shared.
        /// </summary>
        public static (bool, (string, string, string)[]) ReadMessage_barsssz(Message message, object? _)
        {
            Reader reader = message.GetBodyReader();
            bool by = reader.ReadBool();
            (string, string, string)[] @as = reader.ReadArray_arsssz();
            return (by, @as);
        }
        public static (string, string, string)[] ReadMessage_arsssz(Message message, object? _)
        {
            Reader reader = message.GetBodyReader();
            return reader.ReadArray_arsssz();
        }
        /// <summary>
        /// The body holds only a string array, read from the start of the body.
        /// </summary>
        public static string[] ReadMessage_as(Message message, object? _)
        {
            Reader reader = message.GetBodyReader();
            return reader.ReadArray_as();
        }
        /// <summary>
        /// Reads only the first body field, as an unsigned 32-bit value.
        /// </summary>
        public static uint ReadMessage_u(Message message, object? _)
        {
            return message.GetBodyReader().ReadUInt32();
        }
        /// <summary>
        /// Aligns, then reads a uint followed by a string.
        /// </summary>
        public static (uint, string) ReadStruct_rusz(this ref Reader reader)
        {
            reader.AlignStruct();
            return (reader.ReadUInt32(), reader.ReadString());
        }
        public static (uint, string)[] ReadArray_arusz(this ref Reader reader)
        {
            List<(uint, string)> a = new List<(uint, string)>();
            ArrayEnd headersEnd = reader.ReadArrayStart(DBusType.Struct);
            while (reader.HasNext(headersEnd))
            {
                a.Add(reader.ReadStruct_rusz());
            }
            return a.ToArray();
        }
        public static (uint, string)[] ReadMessage_arusz(Message message, object? _)
        {
            Reader reader = message.GetBodyReader();
            return reader.ReadArray_arusz();
        }
        /// <summary>
        /// Reads a string and then an object path, in that order.
        /// </summary>
        public static (string, ObjectPath) ReadMessage_so(Message message, object? _)
        {
            Reader reader = message.GetBodyReader();
            string by = reader.ReadString();
            ObjectPath @as = reader.ReadObjectPath();
            return (by, @as);
        }
        /// <summary>
        /// Reads a uint, an object path and a string, in that order.
        /// </summary>
        public static (uint, ObjectPath, string) ReadMessage_uos(Message message, object? _)
        {
            Reader reader = message.GetBodyReader();
            uint @do = reader.ReadUInt32();
            ObjectPath @as = reader.ReadObjectPath();
            string by = reader.ReadString();
            return (@do, @as, @by);
        }
        /// <summary>
        /// Reads a uint, an object path and two strings, in that order.
        /// </summary>
        public static (uint, ObjectPath, string, string) ReadMessage_uoss(Message message, object? _)
        {
            Reader reader = message.GetBodyReader();
            uint id = reader.ReadUInt32();
            ObjectPath @as = reader.ReadObjectPath();
            string by = reader.ReadString();
            string @do = reader.ReadString();
            return (id, @as, @by, @do);
        }
        /// <summary>
        /// Reads six unsigned 64-bit values one after another; the tuple keeps them in the order
        /// they appear on the wire.
        /// </summary>
        public static (ulong, ulong, ulong, ulong, ulong, ulong) ReadMessage_tttttt(Message message, object? _)
        {
            Reader reader = message.GetBodyReader();
            ulong @in = reader.ReadUInt64();
            ulong @as = reader.ReadUInt64();
            ulong by = reader.ReadUInt64();
            ulong @do = reader.ReadUInt64();
            ulong id = reader.ReadUInt64();
            ulong @if = reader.ReadUInt64();
            return (@in, @as, by, @do, id, @if);
        }
        /// <summary>
        /// Reads only the first body field, as a boolean.
        /// </summary>
        public static bool ReadMessage_b(Message message, object? _)
        {
            return message.GetBodyReader().ReadBool();
        }
        /// <summary>
        /// Opened with DBusType.Int32, then filled one signed 32-bit value per iteration.
        /// </summary>
        public static int[] ReadArray_ai(this ref Reader reader)
        {
            List<int> a = new List<int>();
            ArrayEnd headersEnd = reader.ReadArrayStart(DBusType.Int32);
            while (reader.HasNext(headersEnd))
            {
                a.Add(reader.ReadInt32());
            }
            return a.ToArray();
        }
        /// <summary>
        /// Aligns once, then reads two int arrays back to back; the second array's length prefix is
        /// read only after the first array is finished.
        /// </summary>
        public static (int[], int[]) ReadStruct_raiaiz(this ref Reader reader)
        {
            reader.AlignStruct();
            return (reader.ReadArray_ai(), reader.ReadArray_ai());
        }
        public static (int[], int[]) ReadMessage_v_raiaiz(Message message, object? _)
        {
            Reader reader = message.GetBodyReader();
            // The variant's signature is consumed before the struct is read.
            reader.ReadSignature("(aiai)"u8);
            return reader.ReadStruct_raiaiz();
        }
        /// <summary>
        /// Consumes the variant's signature, then reads one signed 32-bit value.
        /// </summary>
        public static int ReadMessage_v_i(Message message, object? _)
        {
            Reader reader = message.GetBodyReader();
            reader.ReadSignature("i"u8);
            return reader.ReadInt32();
        }
        /// <summary>
        /// Aligns, reads a string, a string array, a boolean and four unsigned 64-bit values, then
        /// groups a uint and two ints into a nested tuple. The nested string array is read in
        /// place, so it advances the same cursor as the scalar fields around it.
        /// </summary>
        public static (string, string[], bool, ulong, ulong, ulong, ulong, (uint, int, int)) ReadStruct_rsasbttttuiiz(this ref Reader reader)
        {
            reader.AlignStruct();
            return (reader.ReadString(), reader.ReadArray_as(), reader.ReadBool(), reader.ReadUInt64(), reader.ReadUInt64(), reader.ReadUInt64(), reader.ReadUInt64(), (reader.ReadUInt32(), reader.ReadInt32(), reader.ReadInt32()));
        }
        /// <summary>
        /// Loops over struct elements until the recorded end, producing one eight-item tuple per
        /// element.
        /// </summary>
        public static (string, string[], bool, ulong, ulong, ulong, ulong, (uint, int, int))[] ReadArray_arsasbttttuiiz(this ref Reader reader)
        {
            List<(string, string[], bool, ulong, ulong, ulong, ulong, (uint, int, int))> a = new List<(string, string[], bool, ulong, ulong, ulong, ulong, (uint, int, int))>();
            ArrayEnd headersEnd = reader.ReadArrayStart(DBusType.Struct);
            while (reader.HasNext(headersEnd))
            {
                a.Add(reader.ReadStruct_rsasbttttuiiz());
            }
            return a.ToArray();
        }
        public static (string, string[], bool, ulong, ulong, ulong, ulong, (uint, int, int))[] ReadMessage_v_arsasbttttuiiz(Message message, object? _)
        {
            Reader reader = message.GetBodyReader();
            // Consumes the variant's signature for an array of these structs, then reads the array
            // itself.
            reader.ReadSignature("a(sasbttttuii)"u8);
            return reader.ReadArray_arsasbttttuiiz();
        }
        /// <summary>
        /// Same layout as the previous eight-field struct except that the third field is a second
        /// string array instead of a boolean.
        /// </summary>
        public static (string, string[], string[], ulong, ulong, ulong, ulong, (uint, int, int)) ReadStruct_rsasasttttuiiz(this ref Reader reader)
        {
            reader.AlignStruct();
            return (reader.ReadString(), reader.ReadArray_as(), reader.ReadArray_as(), reader.ReadUInt64(), reader.ReadUInt64(), reader.ReadUInt64(), reader.ReadUInt64(), (reader.ReadUInt32(), reader.ReadInt32(), reader.ReadInt32()));
        }
        public static (string, string[], string[], ulong, ulong, ulong, ulong, (uint, int, int))[] ReadArray_arsasasttttuiiz(this ref Reader reader)
        {
            List<(string, string[], string[], ulong, ulong, ulong, ulong, (uint, int, int))> a = new List<(string, string[], string[], ulong, ulong, ulong, ulong, (uint, int, int))>();
            ArrayEnd headersEnd = reader.ReadArrayStart(DBusType.Struct);
            while (reader.HasNext(headersEnd))
            {
                a.Add(reader.ReadStruct_rsasasttttuiiz());
            }
            return a.ToArray();
        }
        public static (string, string[], string[], ulong, ulong, ulong, ulong, (uint, int, int))[] ReadMessage_v_arsasasttttuiiz(Message message, object? _)
        {
            Reader reader = message.GetBodyReader();
            // Consumes the variant's signature, then reads the struct array.
            reader.ReadSignature("a(sasasttttuii)"u8);
            return reader.ReadArray_arsasasttttuiiz();
        }
        /// <summary>
        /// Reads bytes one at a time into a list and copies them to an array at the end; an empty
        /// byte array yields a zero-length array.
        /// </summary>
        public static byte[] ReadArray_ay(this ref Reader reader)
        {
            List<byte> a = new List<byte>();
            ArrayEnd headersEnd = reader.ReadArrayStart(DBusType.Byte);
            while (reader.HasNext(headersEnd))
            {
                a.Add(reader.ReadByte());
            }
            return a.ToArray();
        }
        public static byte[] ReadMessage_v_ay(Message message, object? _)
        {
            Reader reader = message.GetBodyReader();
            reader.ReadSignature("ay"u8);
            return reader.ReadArray_ay();
        }
        /// <summary>
        /// Aligns, then reads a string and an unsigned 64-bit value.
        /// </summary>
        public static (string, ulong) ReadStruct_rstz(this ref Reader reader)
        {
            reader.AlignStruct();
            return (reader.ReadString(), reader.ReadUInt64());
        }
        public static (string, ulong)[] ReadArray_arstz(this ref Reader reader)
        {
            List<(string, ulong)> a = new List<(string, ulong)>();
            ArrayEnd headersEnd = reader.ReadArrayStart(DBusType.Struct);
            while (reader.HasNext(headersEnd))
            {
                a.Add(reader.ReadStruct_rstz());
            }
            return a.ToArray();
        }
        public static (string, ulong)[] ReadMessage_v_arstz(Message message, object? _)
        {
            Reader reader = message.GetBodyReader();
            reader.ReadSignature("a(st)"u8);
            return reader.ReadArray_arstz();
        }
        /// <summary>
        /// Consumes the variant's signature, then reuses the string-pair array reader.
        /// </summary>
        public static (string, string)[] ReadMessage_v_arssz(Message message, object? _)
        {
            Reader reader = message.GetBodyReader();
            reader.ReadSignature("a(ss)"u8);
            return reader.ReadArray_arssz();
        }
        /// <summary>
        /// Aligns, then reads an int, a byte array and a uint; the byte array's length prefix
        /// decides where the trailing uint starts.
        /// </summary>
        public static (int, byte[], uint) ReadStruct_riayuz(this ref Reader reader)
        {
            reader.AlignStruct();
            return (reader.ReadInt32(), reader.ReadArray_ay(), reader.ReadUInt32());
        }
        public static (int, byte[], uint)[] ReadArray_ariayuz(this ref Reader reader)
        {
            List<(int, byte[], uint)> a = new List<(int, byte[], uint)>();
            ArrayEnd headersEnd = reader.ReadArrayStart(DBusType.Struct);
            while (reader.HasNext(headersEnd))
            {
                a.Add(reader.ReadStruct_riayuz());
            }
            return a.ToArray();
        }
        public static (int, byte[], uint)[] ReadMessage_v_ariayuz(Message message, object? _)
        {
            Reader reader = message.GetBodyReader();
            reader.ReadSignature("a(iayu)"u8);
            return reader.ReadArray_ariayuz();
        }
        /// <summary>
        /// Aligns, reads two signed 32-bit values, then two unsigned 16-bit values.
        /// </summary>
        public static (int, int, ushort, ushort) ReadStruct_riiqqz(this ref Reader reader)
        {
            reader.AlignStruct();
            return (reader.ReadInt32(), reader.ReadInt32(), reader.ReadUInt16(), reader.ReadUInt16());
        }
        public static (int, int, ushort, ushort)[] ReadArray_ariiqqz(this ref Reader reader)
        {
            List<(int, int, ushort, ushort)> a = new List<(int, int, ushort, ushort)>();
            ArrayEnd headersEnd = reader.ReadArrayStart(DBusType.Struct);
            while (reader.HasNext(headersEnd))
            {
                a.Add(reader.ReadStruct_riiqqz());
            }
            return a.ToArray();
        }
        public static (int, int, ushort, ushort)[] ReadMessage_v_ariiqqz(Message message, object? _)
        {
            Reader reader = message.GetBodyReader();
            reader.ReadSignature("a(iiqq)"u8);
            return reader.ReadArray_ariiqqz();
        }
        /// <summary>
        /// Aligns, then reads a string and a boolean.
        /// </summary>
        public static (string, bool) ReadStruct_rsbz(this ref Reader reader)
        {
            reader.AlignStruct();
            return (reader.ReadString(), reader.ReadBool());
        }
        public static (string, bool)[] ReadArray_arsbz(this ref Reader reader)
        {
            List<(string, bool)> a = new List<(string, bool)>();
            ArrayEnd headersEnd = reader.ReadArrayStart(DBusType.Struct);
            while (reader.HasNext(headersEnd))
            {
                a.Add(reader.ReadStruct_rsbz());
            }
            return a.ToArray();
        }
        public static (string, bool)[] ReadMessage_v_arsbz(Message message, object? _)
        {
            Reader reader = message.GetBodyReader();
            reader.ReadSignature("a(sb)"u8);
            return reader.ReadArray_arsbz();
        }
        /// <summary>
        /// Aligns, reads a string and a boolean, then a nested array of string pairs that ends
        /// where the recorded end of that inner array says.
        /// </summary>
        public static (string, bool, (string, string)[]) ReadStruct_rsbarsszz(this ref Reader reader)
        {
            reader.AlignStruct();
            return (reader.ReadString(), reader.ReadBool(), reader.ReadArray_arssz());
        }
        /// <summary>
        /// Each outer element carries its own inner array, so the inner reader runs to its own end
        /// before the outer HasNext check runs again.
        /// </summary>
        public static (string, bool, (string, string)[])[] ReadArray_arsbarsszz(this ref Reader reader)
        {
            List<(string, bool, (string, string)[])> a = new List<(string, bool, (string, string)[])>();
            ArrayEnd headersEnd = reader.ReadArrayStart(DBusType.Struct);
            while (reader.HasNext(headersEnd))
            {
                a.Add(reader.ReadStruct_rsbarsszz());
            }
            return a.ToArray();
        }
        public static (string, bool, (string, string)[])[] ReadMessage_v_arsbarsszz(Message message, object? _)
        {
            Reader reader = message.GetBodyReader();
            reader.ReadSignature("a(sba(ss))"u8);
            return reader.ReadArray_arsbarsszz();
        }
        /// <summary>
        /// Like the previous struct but with two leading strings before the boolean and the nested
        /// array of pairs.
        /// </summary>
        public static (string, string, bool, (string, string)[]) ReadStruct_rssbarsszz(this ref Reader reader)
        {
            reader.AlignStruct();
            return (reader.ReadString(), reader.ReadString(), reader.ReadBool(), reader.ReadArray_arssz());
        }
        public static (string, string, bool, (string, string)[])[] ReadArray_arssbarsszz(this ref Reader reader)
        {
            List<(string, string, bool, (string, string)[])> a = new List<(string, string, bool, (string, string)[])>();
            ArrayEnd headersEnd = reader.ReadArrayStart(DBusType.Struct);
            while (reader.HasNext(headersEnd))
            {
                a.Add(reader.ReadStruct_rssbarsszz());
            }
            return a.ToArray();
        }
        public static (string, string, bool, (string, string)[])[] ReadMessage_v_arssbarsszz(Message message, object? _)
        {
            Reader reader = message.GetBodyReader();
            reader.ReadSignature("a(ssba(ss))"u8);
            return reader.ReadArray_arssbarsszz();
        }
        /// <summary>
        /// Opened with DBusType.Array because each element is itself a byte array with its own
        /// length prefix. Elements ["ab", ""] on the wire give a length-2 result whose second entry
        /// is a zero-length byte array.
        /// </summary>
        public static byte[][] ReadArray_aay(this ref Reader reader)
        {
            List<byte[]> a = new List<byte[]>();
            ArrayEnd headersEnd = reader.ReadArrayStart(DBusType.Array);
            while (reader.HasNext(headersEnd))
            {
                a.Add(reader.ReadArray_ay());
            }
            return a.ToArray();
        }
        public static byte[][] ReadMessage_v_aay(Message message, object? _)
        {
            Reader reader = message.GetBodyReader();
            reader.ReadSignature("aay"u8);
            return reader.ReadArray_aay();
        }
        /// <summary>
        /// Aligns, then reads a string followed by a byte array.
        /// </summary>
        public static (string, byte[]) ReadStruct_rsayz(this ref Reader reader)
        {
            reader.AlignStruct();
            return (reader.ReadString(), reader.ReadArray_ay());
        }
        public static (string, byte[])[] ReadArray_arsayz(this ref Reader reader)
        {
            List<(string, byte[])> a = new List<(string, byte[])>();
            ArrayEnd headersEnd = reader.ReadArrayStart(DBusType.Struct);
            while (reader.HasNext(headersEnd))
            {
                a.Add(reader.ReadStruct_rsayz());
            }
            return a.ToArray();
        }
        public static (string, byte[])[] ReadMessage_v_arsayz(Message message, object? _)
        {
            Reader reader = message.GetBodyReader();
            reader.ReadSignature("a(say)"u8);
            return reader.ReadArray_arsayz();
        }
        /// <summary>
        /// Aligns, then reads a boolean followed by a string.
        /// </summary>
        public static (bool, string) ReadStruct_rbsz(this ref Reader reader)
        {
            reader.AlignStruct();
            return (reader.ReadBool(), reader.ReadString());
        }
        public static (bool, string) ReadMessage_v_rbsz(Message message, object? _)
        {
            Reader reader = message.GetBodyReader();
            reader.ReadSignature("(bs)"u8);
            return reader.ReadStruct_rbsz();
        }
        /// <summary>
        /// Aligns, then reads a boolean followed by a string array.
        /// </summary>
        public static (bool, string[]) ReadStruct_rbasz(this ref Reader reader)
        {
            reader.AlignStruct();
            return (reader.ReadBool(), reader.ReadArray_as());
        }
        public static (bool, string[]) ReadMessage_v_rbasz(Message message, object? _)
        {
            Reader reader = message.GetBodyReader();
            reader.ReadSignature("(bas)"u8);
            return reader.ReadStruct_rbasz();
        }
        /// <summary>
        /// Aligns, then reads two strings, a boolean and an unsigned 64-bit value.
        /// </summary>
        public static (string, string, bool, ulong) ReadStruct_rssbtz(this ref Reader reader)
        {
            reader.AlignStruct();
            return (reader.ReadString(), reader.ReadString(), reader.ReadBool(), reader.ReadUInt64());
        }
        public static (string, string, bool, ulong)[] ReadArray_arssbtz(this ref Reader reader)
        {
            List<(string, string, bool, ulong)> a = new List<(string, string, bool, ulong)>();
            ArrayEnd headersEnd = reader.ReadArrayStart(DBusType.Struct);
            while (reader.HasNext(headersEnd))
            {
                a.Add(reader.ReadStruct_rssbtz());
            }
            return a.ToArray();
        }
        public static (string, string, bool, ulong)[] ReadMessage_v_arssbtz(Message message, object? _)
        {
            Reader reader = message.GetBodyReader();
            reader.ReadSignature("a(ssbt)"u8);
            return reader.ReadArray_arssbtz();
        }
        /// <summary>
        /// Aligns, then reads a uint followed by an object path.
        /// </summary>
        public static (uint, ObjectPath) ReadStruct_ruoz(this ref Reader reader)
        {
            reader.AlignStruct();
            return (reader.ReadUInt32(), reader.ReadObjectPath());
        }
        public static (uint, ObjectPath) ReadMessage_v_ruoz(Message message, object? _)
        {
            Reader reader = message.GetBodyReader();
            reader.ReadSignature("(uo)"u8);
            return reader.ReadStruct_ruoz();
        }
        /// <summary>
        /// Aligns, then reads a string, two booleans, a string and a signed 32-bit value, in that
        /// order.
        /// </summary>
        public static (string, bool, bool, string, int) ReadStruct_rsbbsiz(this ref Reader reader)
        {
            reader.AlignStruct();
            return (reader.ReadString(), reader.ReadBool(), reader.ReadBool(), reader.ReadString(), reader.ReadInt32());
        }
        public static (string, bool, bool, string, int)[] ReadArray_arsbbsiz(this ref Reader reader)
        {
            List<(string, bool, bool, string, int)> a = new List<(string, bool, bool, string, int)>();
            ArrayEnd headersEnd = reader.ReadArrayStart(DBusType.Struct);
            while (reader.HasNext(headersEnd))
            {
                a.Add(reader.ReadStruct_rsbbsiz());
            }
            return a.ToArray();
        }
        public static (string, bool, bool, string, int)[] ReadMessage_v_arsbbsiz(Message message, object? _)
        {
            Reader reader = message.GetBodyReader();
            reader.ReadSignature("a(sbbsi)"u8);
            return reader.ReadArray_arsbbsiz();
        }
        /// <summary>
        /// Consumes the variant's signature, then reuses the two-string struct reader that the
        /// string-pair array reader also calls for each element.
        /// </summary>
        public static (string, string) ReadMessage_v_rssz(Message message, object? _)
        {
            Reader reader = message.GetBodyReader();
            reader.ReadSignature("(ss)"u8);
            return reader.ReadStruct_rssz();
        }
    }
}
