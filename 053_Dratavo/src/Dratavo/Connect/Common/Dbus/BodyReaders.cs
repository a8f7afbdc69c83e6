/*
 * Decodes D-Bus message bodies into .NET values and tuples through the Tmds.DBus.Protocol reader.
 * The methods that take a Message each open a body reader at the start of the body and read its
 * arguments in order. Some of them first consume a variant signature, then hand off to the
 * extension methods. The extension methods take the Reader by reference and read one array or one
 * struct at the reader's current position. Every read advances that one shared position, so the
 * order of reads in each method must match the wire order exactly.
 */
namespace Dratavo.Connect.Common.Dbus;

/// <summary>
/// Holds no fields. The only state in any call is the position of the reader it creates or is
/// handed.
/// </summary>
internal static class BodyReaders
{
    /// <summary>
    /// Reads only the first body argument; anything that follows the object path is left unread.
    /// </summary>
    public static Tmds.DBus.Protocol.ObjectPath Read_o(Tmds.DBus.Protocol.Message message)
    {
        // Each message-level method gets its own reader from the body's start, so earlier calls on
        // the same message do not shift where this one begins.
        var reader = message.GetBodyReader();
        return reader.ReadObjectPath();
    }

    /// <summary>
    /// The first five values are separate top-level body arguments, not a struct, so no struct
    /// alignment precedes them. The array that follows holds structs of those same five field
    /// types.
    /// </summary>
    public static (uint, Tmds.DBus.Protocol.ObjectPath, string, Tmds.DBus.Protocol.ObjectPath, string, (uint, Tmds.DBus.Protocol.ObjectPath, string, Tmds.DBus.Protocol.ObjectPath, string)[]) Read_uososaruososz(Tmds.DBus.Protocol.Message message)
    {
        var reader = message.GetBodyReader();
        var value_0 = reader.ReadUInt32();
        var value_1 = reader.ReadObjectPath();
        var value_2 = reader.ReadString();
        var value_3 = reader.ReadObjectPath();
        var value_4 = reader.ReadString();
        // Because Read_aruososz takes the reader by ref, this call advances the local reader past
        // the whole array. Without ref it would advance a copy and leave this one behind.
        var value_5 = reader.Read_aruososz();
        return (value_0, value_1, value_2, value_3, value_4, value_5);
    }

    /// <summary>
    /// An empty array in the body yields an empty C# array, never null, because the element reader
    /// always creates its list before looping.
    /// </summary>
    public static (string, uint, string)[] Read_arsusz(Tmds.DBus.Protocol.Message message)
    {
        var reader = message.GetBodyReader();
        return reader.Read_arsusz();
    }

    public static (uint, string, string, string, Tmds.DBus.Protocol.ObjectPath, Tmds.DBus.Protocol.ObjectPath)[] Read_arusssooz(Tmds.DBus.Protocol.Message message)
    {
        var reader = message.GetBodyReader();
        return reader.Read_arusssooz();
    }

    /// <summary>
    /// Each element's last three values come back grouped as an inner tuple; Read_rssssssousoz
    /// shows how they are read off the wire.
    /// </summary>
    public static (string, string, string, string, string, string, Tmds.DBus.Protocol.ObjectPath, (uint, string, Tmds.DBus.Protocol.ObjectPath))[] Read_arssssssousoz(Tmds.DBus.Protocol.Message message)
    {
        var reader = message.GetBodyReader();
        return reader.Read_arssssssousoz();
    }

    public static string Read_s(Tmds.DBus.Protocol.Message message)
    {
        var reader = message.GetBodyReader();
        return reader.ReadString();
    }

    /// <summary>
    /// Reads a handle argument, creating it as a SafeFileHandle and returning it typed as its
    /// SafeHandle base class.
    /// </summary>
    public static System.Runtime.InteropServices.SafeHandle Read_h(Tmds.DBus.Protocol.Message message)
    {
        var reader = message.GetBodyReader();
        return reader.ReadHandle<Microsoft.Win32.SafeHandles.SafeFileHandle>();
    }

    public static Tmds.DBus.Protocol.ObjectPath[] Read_ao(Tmds.DBus.Protocol.Message message)
    {
        var reader = message.GetBodyReader();
        return reader.ReadArrayOfObjectPath();
    }

    public static (string, string)[] Read_arssz(Tmds.DBus.Protocol.Message message)
    {
        var reader = message.GetBodyReader();
        return reader.Read_arssz();
    }

    /// <summary>
    /// The bool is read before the array because that is the body's argument order. D-Bus encodes a
    /// bool in four bytes, so the array length that follows needs no extra padding.
    /// </summary>
    public static (bool, (string, string, string)[]) Read_barsssz(Tmds.DBus.Protocol.Message message)
    {
        var reader = message.GetBodyReader();
        var value_0 = reader.ReadBool();
        var value_1 = reader.Read_arsssz();
        return (value_0, value_1);
    }

    public static (string, string, string)[] Read_arsssz(Tmds.DBus.Protocol.Message message)
    {
        var reader = message.GetBodyReader();
        return reader.Read_arsssz();
    }

    public static string[] Read_as(Tmds.DBus.Protocol.Message message)
    {
        var reader = message.GetBodyReader();
        return reader.ReadArrayOfString();
    }

    public static uint Read_u(Tmds.DBus.Protocol.Message message)
    {
        var reader = message.GetBodyReader();
        return reader.ReadUInt32();
    }

    public static (uint, string)[] Read_arusz(Tmds.DBus.Protocol.Message message)
    {
        var reader = message.GetBodyReader();
        return reader.Read_arusz();
    }

    /// <summary>
    /// Two top-level arguments, read in body order and returned as a pair; they are not a struct,
    /// so no struct alignment is done.
    /// </summary>
    public static (string, Tmds.DBus.Protocol.ObjectPath) Read_so(Tmds.DBus.Protocol.Message message)
    {
        var reader = message.GetBodyReader();
        var value_0 = reader.ReadString();
        var value_1 = reader.ReadObjectPath();
        return (value_0, value_1);
    }

    public static (uint, Tmds.DBus.Protocol.ObjectPath, string) Read_uos(Tmds.DBus.Protocol.Message message)
    {
        var reader = message.GetBodyReader();
        var value_0 = reader.ReadUInt32();
        var value_1 = reader.ReadObjectPath();
        var value_2 = reader.ReadString();
        return (value_0, value_1, value_2);
    }

    /// <summary>
    /// Same leading three arguments as Read_uos plus one more string, all read as separate
    /// top-level arguments.
    /// </summary>
    public static (uint, Tmds.DBus.Protocol.ObjectPath, string, string) Read_uoss(Tmds.DBus.Protocol.Message message)
    {
        var reader = message.GetBodyReader();
        var value_0 = reader.ReadUInt32();
        var value_1 = reader.ReadObjectPath();
        var value_2 = reader.ReadString();
        var value_3 = reader.ReadString();
        return (value_0, value_1, value_2, value_3);
    }

    /// <summary>
    /// Each ReadUInt64 aligns to an 8-byte boundary before reading. Once the first value is
    /// aligned, the next five follow with no padding between them.
    /// </summary>
    public static (ulong, ulong, ulong, ulong, ulong, ulong) Read_tttttt(Tmds.DBus.Protocol.Message message)
    {
        var reader = message.GetBodyReader();
        var value_0 = reader.ReadUInt64();
        var value_1 = reader.ReadUInt64();
        var value_2 = reader.ReadUInt64();
        var value_3 = reader.ReadUInt64();
        var value_4 = reader.ReadUInt64();
        var value_5 = reader.ReadUInt64();
        return (value_0, value_1, value_2, value_3, value_4, value_5);
    }

    public static bool Read_b(Tmds.DBus.Protocol.Message message)
    {
        var reader = message.GetBodyReader();
        return reader.ReadBool();
    }

    /// <summary>
    /// Reads a body whose first argument is a variant that must hold a string. The variant's
    /// signature is consumed, with "s" passed as the expected one, and only then is the value read.
    /// A variant carrying another type cannot be decoded through this method.
    /// </summary>
    public static string Read_v_s(Tmds.DBus.Protocol.Message message)
    {
        var reader = message.GetBodyReader();
        // The signature must be consumed before the value. Skipping it would make the reader take
        // the signature bytes as the string's length prefix.
        reader.ReadSignature("s"u8);
        return reader.ReadString();
    }

    /// <summary>
    /// Same variant pattern for an unsigned 64-bit value; the reader pads to 8 after the signature
    /// before reading it.
    /// </summary>
    public static ulong Read_v_t(Tmds.DBus.Protocol.Message message)
    {
        var reader = message.GetBodyReader();
        reader.ReadSignature("t"u8);
        return reader.ReadUInt64();
    }

    public static uint Read_v_u(Tmds.DBus.Protocol.Message message)
    {
        var reader = message.GetBodyReader();
        reader.ReadSignature("u"u8);
        return reader.ReadUInt32();
    }

    /// <summary>
    /// A double is also 8-aligned, so padding may follow the signature before the value.
    /// </summary>
    public static double Read_v_d(Tmds.DBus.Protocol.Message message)
    {
        var reader = message.GetBodyReader();
        reader.ReadSignature("d"u8);
        return reader.ReadDouble();
    }

    public static string[] Read_v_as(Tmds.DBus.Protocol.Message message)
    {
        var reader = message.GetBodyReader();
        reader.ReadSignature("as"u8);
        return reader.ReadArrayOfString();
    }

    public static bool Read_v_b(Tmds.DBus.Protocol.Message message)
    {
        var reader = message.GetBodyReader();
        reader.ReadSignature("b"u8);
        return reader.ReadBool();
    }

    /// <summary>
    /// A byte has no alignment requirement, so it is read immediately after the signature.
    /// </summary>
    public static byte Read_v_y(Tmds.DBus.Protocol.Message message)
    {
        var reader = message.GetBodyReader();
        reader.ReadSignature("y"u8);
        return reader.ReadByte();
    }

    /// <summary>
    /// A single struct inside a variant. The expected signature includes the parentheses, and the
    /// struct reader then aligns before reading the two int32 arrays.
    /// </summary>
    public static (int[], int[]) Read_v_raiaiz(Tmds.DBus.Protocol.Message message)
    {
        var reader = message.GetBodyReader();
        reader.ReadSignature("(aiai)"u8);
        return reader.Read_raiaiz();
    }

    public static int Read_v_i(Tmds.DBus.Protocol.Message message)
    {
        var reader = message.GetBodyReader();
        reader.ReadSignature("i"u8);
        return reader.ReadInt32();
    }

    /// <summary>
    /// The element layout here must match Read_rsasbttttuiiz field for field. Changing one without
    /// the other leaves the reader out of step with the data.
    /// </summary>
    public static (string, string[], bool, ulong, ulong, ulong, ulong, (uint, int, int))[] Read_v_arsasbttttuiiz(Tmds.DBus.Protocol.Message message)
    {
        var reader = message.GetBodyReader();
        // The expected signature lists the last three fields as flat members of each struct, with
        // no inner parentheses.
        reader.ReadSignature("a(sasbttttuii)"u8);
        return reader.Read_arsasbttttuiiz();
    }

    public static (string, string[], string[], ulong, ulong, ulong, ulong, (uint, int, int))[] Read_v_arsasasttttuiiz(Tmds.DBus.Protocol.Message message)
    {
        var reader = message.GetBodyReader();
        reader.ReadSignature("a(sasasttttuii)"u8);
        return reader.Read_arsasasttttuiiz();
    }

    /// <summary>
    /// Returns the raw bytes of a byte array carried in a variant.
    /// </summary>
    public static byte[] Read_v_ay(Tmds.DBus.Protocol.Message message)
    {
        var reader = message.GetBodyReader();
        reader.ReadSignature("ay"u8);
        return reader.ReadArrayOfByte();
    }

    public static (string, ulong)[] Read_v_arstz(Tmds.DBus.Protocol.Message message)
    {
        var reader = message.GetBodyReader();
        reader.ReadSignature("a(st)"u8);
        return reader.Read_arstz();
    }

    public static (string, string)[] Read_v_arssz(Tmds.DBus.Protocol.Message message)
    {
        var reader = message.GetBodyReader();
        reader.ReadSignature("a(ss)"u8);
        return reader.Read_arssz();
    }

    public static (int, byte[], uint)[] Read_v_ariayuz(Tmds.DBus.Protocol.Message message)
    {
        var reader = message.GetBodyReader();
        reader.ReadSignature("a(iayu)"u8);
        return reader.Read_ariayuz();
    }

    public static (int, int, ushort, ushort)[] Read_v_ariiqqz(Tmds.DBus.Protocol.Message message)
    {
        var reader = message.GetBodyReader();
        reader.ReadSignature("a(iiqq)"u8);
        return reader.Read_ariiqqz();
    }

    public static (string, bool)[] Read_v_arsbz(Tmds.DBus.Protocol.Message message)
    {
        var reader = message.GetBodyReader();
        reader.ReadSignature("a(sb)"u8);
        return reader.Read_arsbz();
    }

    /// <summary>
    /// Each element carries its own nested array of string pairs, which the element reader decodes
    /// with Read_arssz.
    /// </summary>
    public static (string, bool, (string, string)[])[] Read_v_arsbarsszz(Tmds.DBus.Protocol.Message message)
    {
        var reader = message.GetBodyReader();
        reader.ReadSignature("a(sba(ss))"u8);
        return reader.Read_arsbarsszz();
    }

    public static (string, string, bool, (string, string)[])[] Read_v_arssbarsszz(Tmds.DBus.Protocol.Message message)
    {
        var reader = message.GetBodyReader();
        reader.ReadSignature("a(ssba(ss))"u8);
        return reader.Read_arssbarsszz();
    }

    /// <summary>
    /// A variant holding an array of byte arrays; each inner array keeps its own length.
    /// </summary>
    public static byte[][] Read_v_aay(Tmds.DBus.Protocol.Message message)
    {
        var reader = message.GetBodyReader();
        reader.ReadSignature("aay"u8);
        return reader.Read_aay();
    }

    public static (string, byte[])[] Read_v_arsayz(Tmds.DBus.Protocol.Message message)
    {
        var reader = message.GetBodyReader();
        reader.ReadSignature("a(say)"u8);
        return reader.Read_arsayz();
    }

    /// <summary>
    /// A single struct, not an array, inside the variant; it is decoded by Read_rbsz.
    /// </summary>
    public static (bool, string) Read_v_rbsz(Tmds.DBus.Protocol.Message message)
    {
        var reader = message.GetBodyReader();
        reader.ReadSignature("(bs)"u8);
        return reader.Read_rbsz();
    }

    public static (bool, string[]) Read_v_rbasz(Tmds.DBus.Protocol.Message message)
    {
        var reader = message.GetBodyReader();
        reader.ReadSignature("(bas)"u8);
        return reader.Read_rbasz();
    }

    public static (string, string, bool, ulong)[] Read_v_arssbtz(Tmds.DBus.Protocol.Message message)
    {
        var reader = message.GetBodyReader();
        reader.ReadSignature("a(ssbt)"u8);
        return reader.Read_arssbtz();
    }

    /// <summary>
    /// Another single struct in a variant; the struct reader aligns before reading its two fields.
    /// </summary>
    public static (uint, Tmds.DBus.Protocol.ObjectPath) Read_v_ruoz(Tmds.DBus.Protocol.Message message)
    {
        var reader = message.GetBodyReader();
        reader.ReadSignature("(uo)"u8);
        return reader.Read_ruoz();
    }

    public static (string, bool, bool, string, int)[] Read_v_arsbbsiz(Tmds.DBus.Protocol.Message message)
    {
        var reader = message.GetBodyReader();
        reader.ReadSignature("a(sbbsi)"u8);
        return reader.Read_arsbbsiz();
    }

    public static (string, string) Read_v_rssz(Tmds.DBus.Protocol.Message message)
    {
        var reader = message.GetBodyReader();
        reader.ReadSignature("(ss)"u8);
        return reader.Read_rssz();
    }

    /// <summary>
    /// AlignStruct moves the reader to the next 8-byte boundary. The two int32 arrays are then read
    /// back to back, and each array read handles its own length prefix and padding.
    /// </summary>
    public static (int[], int[]) Read_raiaiz(ref this Tmds.DBus.Protocol.Reader reader)
    {
        reader.AlignStruct();
        var value_0 = reader.ReadArrayOfInt32();
        var value_1 = reader.ReadArrayOfInt32();
        return (value_0, value_1);
    }

    /// <summary>
    /// ReadArrayStart reads the array's byte length and skips padding up to the element alignment,
    /// which is 8 for structs even when the array is empty. It returns the end position, which
    /// HasNext compares against the current position. The element count is not known in advance
    /// because D-Bus stores the length in bytes, hence a growing list followed by ToArray. A
    /// zero-length array ends the loop at once and returns an empty array.
    /// </summary>
    public static (string, string[], bool, ulong, ulong, ulong, ulong, (uint, int, int))[] Read_arsasbttttuiiz(ref this Tmds.DBus.Protocol.Reader reader)
    {
        var value = new System.Collections.Generic.List<(string, string[], bool, ulong, ulong, ulong, ulong, (uint, int, int))>();
        var arrayEnd = reader.ReadArrayStart(Tmds.DBus.Protocol.DBusType.Struct);
        while(reader.HasNext(arrayEnd))
            value.Add(reader.Read_rsasbttttuiiz());
        return value.ToArray();
    }

    /// <summary>
    /// Between array elements, AlignStruct skips the padding left after the previous element ended.
    /// Without it, the next element's first field would be read from padding bytes.
    /// </summary>
    public static (string, string[], bool, ulong, ulong, ulong, ulong, (uint, int, int)) Read_rsasbttttuiiz(ref this Tmds.DBus.Protocol.Reader reader)
    {
        reader.AlignStruct();
        var value_0 = reader.ReadString();
        var value_1 = reader.ReadArrayOfString();
        var value_2 = reader.ReadBool();
        var value_3 = reader.ReadUInt64();
        var value_4 = reader.ReadUInt64();
        var value_5 = reader.ReadUInt64();
        var value_6 = reader.ReadUInt64();
        // The last three fields are flat in the wire struct, so no further AlignStruct is done;
        // they are only grouped into a nested tuple in C#. Tuple elements are evaluated left to
        // right, so the three reads happen in wire order.
        var value_7 = (reader.ReadUInt32(), reader.ReadInt32(), reader.ReadInt32());
        return (value_0, value_1, value_2, value_3, value_4, value_5, value_6, value_7);
    }

    /// <summary>
    /// Same loop as Read_arsasbttttuiiz; only the element layout differs, with a second string
    /// array in place of the bool.
    /// </summary>
    public static (string, string[], string[], ulong, ulong, ulong, ulong, (uint, int, int))[] Read_arsasasttttuiiz(ref this Tmds.DBus.Protocol.Reader reader)
    {
        var value = new System.Collections.Generic.List<(string, string[], string[], ulong, ulong, ulong, ulong, (uint, int, int))>();
        var arrayEnd = reader.ReadArrayStart(Tmds.DBus.Protocol.DBusType.Struct);
        while(reader.HasNext(arrayEnd))
            value.Add(reader.Read_rsasasttttuiiz());
        return value.ToArray();
    }

    public static (string, string[], string[], ulong, ulong, ulong, ulong, (uint, int, int)) Read_rsasasttttuiiz(ref this Tmds.DBus.Protocol.Reader reader)
    {
        reader.AlignStruct();
        var value_0 = reader.ReadString();
        var value_1 = reader.ReadArrayOfString();
        var value_2 = reader.ReadArrayOfString();
        var value_3 = reader.ReadUInt64();
        var value_4 = reader.ReadUInt64();
        var value_5 = reader.ReadUInt64();
        var value_6 = reader.ReadUInt64();
        // Grouped the same way as in Read_rsasbttttuiiz: three flat wire fields read in order,
        // then packed into an inner tuple.
        var value_7 = (reader.ReadUInt32(), reader.ReadInt32(), reader.ReadInt32());
        return (value_0, value_1, value_2, value_3, value_4, value_5, value_6, value_7);
    }

    public static (string, ulong)[] Read_arstz(ref this Tmds.DBus.Protocol.Reader reader)
    {
        var value = new System.Collections.Generic.List<(string, ulong)>();
        var arrayEnd = reader.ReadArrayStart(Tmds.DBus.Protocol.DBusType.Struct);
        while(reader.HasNext(arrayEnd))
            value.Add(reader.Read_rstz());
        return value.ToArray();
    }

    /// <summary>
    /// Worked example for a struct holding the string "ab" and a 64-bit value, starting at offset
    /// 0. The string uses a 4-byte length, two bytes and a trailing NUL, occupying offsets 0 to 6.
    /// The 64-bit read pads one byte and reads offsets 8 to 15, so the element spans 16 bytes.
    /// </summary>
    public static (string, ulong) Read_rstz(ref this Tmds.DBus.Protocol.Reader reader)
    {
        reader.AlignStruct();
        var value_0 = reader.ReadString();
        var value_1 = reader.ReadUInt64();
        return (value_0, value_1);
    }

    /// <summary>
    /// Shared by the plain a(ss) body reader, the variant reader and the nested-array element
    /// readers, so a change here affects all of them.
    /// </summary>
    public static (string, string)[] Read_arssz(ref this Tmds.DBus.Protocol.Reader reader)
    {
        var value = new System.Collections.Generic.List<(string, string)>();
        var arrayEnd = reader.ReadArrayStart(Tmds.DBus.Protocol.DBusType.Struct);
        while(reader.HasNext(arrayEnd))
            value.Add(reader.Read_rssz());
        return value.ToArray();
    }

    /// <summary>
    /// Also used on its own by Read_v_rssz for a single (ss) struct inside a variant, not only as
    /// an array element.
    /// </summary>
    public static (string, string) Read_rssz(ref this Tmds.DBus.Protocol.Reader reader)
    {
        reader.AlignStruct();
        var value_0 = reader.ReadString();
        var value_1 = reader.ReadString();
        return (value_0, value_1);
    }

    public static (int, byte[], uint)[] Read_ariayuz(ref this Tmds.DBus.Protocol.Reader reader)
    {
        var value = new System.Collections.Generic.List<(int, byte[], uint)>();
        var arrayEnd = reader.ReadArrayStart(Tmds.DBus.Protocol.DBusType.Struct);
        while(reader.HasNext(arrayEnd))
            value.Add(reader.Read_riayuz());
        return value.ToArray();
    }

    /// <summary>
    /// Worked example for a 3-byte middle array, starting at offset 0. The int32 takes offsets 0 to
    /// 3, the array length 4 to 7 and its bytes 8 to 10. The uint32 read pads to 12 and takes
    /// offsets 12 to 15.
    /// </summary>
    public static (int, byte[], uint) Read_riayuz(ref this Tmds.DBus.Protocol.Reader reader)
    {
        reader.AlignStruct();
        var value_0 = reader.ReadInt32();
        var value_1 = reader.ReadArrayOfByte();
        var value_2 = reader.ReadUInt32();
        return (value_0, value_1, value_2);
    }

    public static (int, int, ushort, ushort)[] Read_ariiqqz(ref this Tmds.DBus.Protocol.Reader reader)
    {
        var value = new System.Collections.Generic.List<(int, int, ushort, ushort)>();
        var arrayEnd = reader.ReadArrayStart(Tmds.DBus.Protocol.DBusType.Struct);
        while(reader.HasNext(arrayEnd))
            value.Add(reader.Read_riiqqz());
        return value.ToArray();
    }

    /// <summary>
    /// Worked example: two int32 values and two uint16 values take 4+4+2+2 = 12 bytes. The next
    /// element's AlignStruct then skips 4 bytes of padding to reach offset 16.
    /// </summary>
    public static (int, int, ushort, ushort) Read_riiqqz(ref this Tmds.DBus.Protocol.Reader reader)
    {
        reader.AlignStruct();
        var value_0 = reader.ReadInt32();
        var value_1 = reader.ReadInt32();
        var value_2 = reader.ReadUInt16();
        var value_3 = reader.ReadUInt16();
        return (value_0, value_1, value_2, value_3);
    }

    public static (string, bool)[] Read_arsbz(ref this Tmds.DBus.Protocol.Reader reader)
    {
        var value = new System.Collections.Generic.List<(string, bool)>();
        var arrayEnd = reader.ReadArrayStart(Tmds.DBus.Protocol.DBusType.Struct);
        while(reader.HasNext(arrayEnd))
            value.Add(reader.Read_rsbz());
        return value.ToArray();
    }

    public static (string, bool) Read_rsbz(ref this Tmds.DBus.Protocol.Reader reader)
    {
        reader.AlignStruct();
        var value_0 = reader.ReadString();
        var value_1 = reader.ReadBool();
        return (value_0, value_1);
    }

    public static (string, bool, (string, string)[])[] Read_arsbarsszz(ref this Tmds.DBus.Protocol.Reader reader)
    {
        var value = new System.Collections.Generic.List<(string, bool, (string, string)[])>();
        var arrayEnd = reader.ReadArrayStart(Tmds.DBus.Protocol.DBusType.Struct);
        while(reader.HasNext(arrayEnd))
            value.Add(reader.Read_rsbarsszz());
        return value.ToArray();
    }

    /// <summary>
    /// The inner array's ReadArrayStart does its own alignment, so the pair array is found
    /// correctly wherever the bool ends.
    /// </summary>
    public static (string, bool, (string, string)[]) Read_rsbarsszz(ref this Tmds.DBus.Protocol.Reader reader)
    {
        reader.AlignStruct();
        var value_0 = reader.ReadString();
        var value_1 = reader.ReadBool();
        var value_2 = reader.Read_arssz();
        return (value_0, value_1, value_2);
    }

    public static (string, string, bool, (string, string)[])[] Read_arssbarsszz(ref this Tmds.DBus.Protocol.Reader reader)
    {
        var value = new System.Collections.Generic.List<(string, string, bool, (string, string)[])>();
        var arrayEnd = reader.ReadArrayStart(Tmds.DBus.Protocol.DBusType.Struct);
        while(reader.HasNext(arrayEnd))
            value.Add(reader.Read_rssbarsszz());
        return value.ToArray();
    }

    public static (string, string, bool, (string, string)[]) Read_rssbarsszz(ref this Tmds.DBus.Protocol.Reader reader)
    {
        reader.AlignStruct();
        var value_0 = reader.ReadString();
        var value_1 = reader.ReadString();
        var value_2 = reader.ReadBool();
        var value_3 = reader.Read_arssz();
        return (value_0, value_1, value_2, value_3);
    }

    /// <summary>
    /// The elements are themselves arrays, so the start call is given DBusType.Array, whose
    /// alignment is 4 rather than 8. For two elements of 1 and 2 bytes, the first uses offsets 0 to
    /// 4 and padding fills 5 to 7. The second's length then sits at 8 to 11 and its bytes at 12 to
    /// 13.
    /// </summary>
    public static byte[][] Read_aay(ref this Tmds.DBus.Protocol.Reader reader)
    {
        var value = new System.Collections.Generic.List<byte[]>();
        var arrayEnd = reader.ReadArrayStart(Tmds.DBus.Protocol.DBusType.Array);
        while(reader.HasNext(arrayEnd))
            value.Add(reader.ReadArrayOfByte());
        return value.ToArray();
    }

    public static (string, byte[])[] Read_arsayz(ref this Tmds.DBus.Protocol.Reader reader)
    {
        var value = new System.Collections.Generic.List<(string, byte[])>();
        var arrayEnd = reader.ReadArrayStart(Tmds.DBus.Protocol.DBusType.Struct);
        while(reader.HasNext(arrayEnd))
            value.Add(reader.Read_rsayz());
        return value.ToArray();
    }

    /// <summary>
    /// The byte array follows the string directly; its length prefix is aligned to 4 by the array
    /// read itself.
    /// </summary>
    public static (string, byte[]) Read_rsayz(ref this Tmds.DBus.Protocol.Reader reader)
    {
        reader.AlignStruct();
        var value_0 = reader.ReadString();
        var value_1 = reader.ReadArrayOfByte();
        return (value_0, value_1);
    }

    /// <summary>
    /// The bool occupies four bytes, so the string's length prefix that follows is already
    /// 4-aligned.
    /// </summary>
    public static (bool, string) Read_rbsz(ref this Tmds.DBus.Protocol.Reader reader)
    {
        reader.AlignStruct();
        var value_0 = reader.ReadBool();
        var value_1 = reader.ReadString();
        return (value_0, value_1);
    }

    public static (bool, string[]) Read_rbasz(ref this Tmds.DBus.Protocol.Reader reader)
    {
        reader.AlignStruct();
        var value_0 = reader.ReadBool();
        var value_1 = reader.ReadArrayOfString();
        return (value_0, value_1);
    }

    public static (string, string, bool, ulong)[] Read_arssbtz(ref this Tmds.DBus.Protocol.Reader reader)
    {
        var value = new System.Collections.Generic.List<(string, string, bool, ulong)>();
        var arrayEnd = reader.ReadArrayStart(Tmds.DBus.Protocol.DBusType.Struct);
        while(reader.HasNext(arrayEnd))
            value.Add(reader.Read_rssbtz());
        return value.ToArray();
    }

    /// <summary>
    /// The final 64-bit field may need up to 7 bytes of padding after the second string and the
    /// bool, which ReadUInt64 skips.
    /// </summary>
    public static (string, string, bool, ulong) Read_rssbtz(ref this Tmds.DBus.Protocol.Reader reader)
    {
        reader.AlignStruct();
        var value_0 = reader.ReadString();
        var value_1 = reader.ReadString();
        var value_2 = reader.ReadBool();
        var value_3 = reader.ReadUInt64();
        return (value_0, value_1, value_2, value_3);
    }

    public static (uint, Tmds.DBus.Protocol.ObjectPath) Read_ruoz(ref this Tmds.DBus.Protocol.Reader reader)
    {
        reader.AlignStruct();
        var value_0 = reader.ReadUInt32();
        var value_1 = reader.ReadObjectPath();
        return (value_0, value_1);
    }

    public static (string, bool, bool, string, int)[] Read_arsbbsiz(ref this Tmds.DBus.Protocol.Reader reader)
    {
        var value = new System.Collections.Generic.List<(string, bool, bool, string, int)>();
        var arrayEnd = reader.ReadArrayStart(Tmds.DBus.Protocol.DBusType.Struct);
        while(reader.HasNext(arrayEnd))
            value.Add(reader.Read_rsbbsiz());
        return value.ToArray();
    }

    /// <summary>
    /// Two consecutive bools take 4 bytes each; the second string and the int32 then follow in that
    /// order.
    /// </summary>
    public static (string, bool, bool, string, int) Read_rsbbsiz(ref this Tmds.DBus.Protocol.Reader reader)
    {
        reader.AlignStruct();
        var value_0 = reader.ReadString();
        var value_1 = reader.ReadBool();
        var value_2 = reader.ReadBool();
        var value_3 = reader.ReadString();
        var value_4 = reader.ReadInt32();
        return (value_0, value_1, value_2, value_3, value_4);
    }

    public static (uint, Tmds.DBus.Protocol.ObjectPath, string, Tmds.DBus.Protocol.ObjectPath, string)[] Read_aruososz(ref this Tmds.DBus.Protocol.Reader reader)
    {
        var value = new System.Collections.Generic.List<(uint, Tmds.DBus.Protocol.ObjectPath, string, Tmds.DBus.Protocol.ObjectPath, string)>();
        var arrayEnd = reader.ReadArrayStart(Tmds.DBus.Protocol.DBusType.Struct);
        while(reader.HasNext(arrayEnd))
            value.Add(reader.Read_ruososz());
        return value.ToArray();
    }

    /// <summary>
    /// Object paths use the same length-prefixed encoding as strings, so the five fields alternate
    /// between 4-byte values and length-prefixed text.
    /// </summary>
    public static (uint, Tmds.DBus.Protocol.ObjectPath, string, Tmds.DBus.Protocol.ObjectPath, string) Read_ruososz(ref this Tmds.DBus.Protocol.Reader reader)
    {
        reader.AlignStruct();
        var value_0 = reader.ReadUInt32();
        var value_1 = reader.ReadObjectPath();
        var value_2 = reader.ReadString();
        var value_3 = reader.ReadObjectPath();
        var value_4 = reader.ReadString();
        return (value_0, value_1, value_2, value_3, value_4);
    }

    public static (string, uint, string)[] Read_arsusz(ref this Tmds.DBus.Protocol.Reader reader)
    {
        var value = new System.Collections.Generic.List<(string, uint, string)>();
        var arrayEnd = reader.ReadArrayStart(Tmds.DBus.Protocol.DBusType.Struct);
        while(reader.HasNext(arrayEnd))
            value.Add(reader.Read_rsusz());
        return value.ToArray();
    }

    public static (string, uint, string) Read_rsusz(ref this Tmds.DBus.Protocol.Reader reader)
    {
        reader.AlignStruct();
        var value_0 = reader.ReadString();
        var value_1 = reader.ReadUInt32();
        var value_2 = reader.ReadString();
        return (value_0, value_1, value_2);
    }

    public static (uint, string, string, string, Tmds.DBus.Protocol.ObjectPath, Tmds.DBus.Protocol.ObjectPath)[] Read_arusssooz(ref this Tmds.DBus.Protocol.Reader reader)
    {
        var value = new System.Collections.Generic.List<(uint, string, string, string, Tmds.DBus.Protocol.ObjectPath, Tmds.DBus.Protocol.ObjectPath)>();
        var arrayEnd = reader.ReadArrayStart(Tmds.DBus.Protocol.DBusType.Struct);
        while(reader.HasNext(arrayEnd))
            value.Add(reader.Read_russsooz());
        return value.ToArray();
    }

    /// <summary>
    /// The uint32 comes first in these elements, unlike Read_rsusz, where a string leads; field
    /// order must follow the wire exactly.
    /// </summary>
    public static (uint, string, string, string, Tmds.DBus.Protocol.ObjectPath, Tmds.DBus.Protocol.ObjectPath) Read_russsooz(ref this Tmds.DBus.Protocol.Reader reader)
    {
        reader.AlignStruct();
        var value_0 = reader.ReadUInt32();
        var value_1 = reader.ReadString();
        var value_2 = reader.ReadString();
        var value_3 = reader.ReadString();
        var value_4 = reader.ReadObjectPath();
        var value_5 = reader.ReadObjectPath();
        return (value_0, value_1, value_2, value_3, value_4, value_5);
    }

    public static (string, string, string, string, string, string, Tmds.DBus.Protocol.ObjectPath, (uint, string, Tmds.DBus.Protocol.ObjectPath))[] Read_arssssssousoz(ref this Tmds.DBus.Protocol.Reader reader)
    {
        var value = new System.Collections.Generic.List<(string, string, string, string, string, string, Tmds.DBus.Protocol.ObjectPath, (uint, string, Tmds.DBus.Protocol.ObjectPath))>();
        var arrayEnd = reader.ReadArrayStart(Tmds.DBus.Protocol.DBusType.Struct);
        while(reader.HasNext(arrayEnd))
            value.Add(reader.Read_rssssssousoz());
        return value.ToArray();
    }

    /// <summary>
    /// After the six strings and the object path, the uint32, string and object path are read
    /// straight on with no alignment call, as flat fields of this one struct. They are grouped into
    /// a nested tuple only on the C# side, and tuple evaluation keeps them in left-to-right order.
    /// </summary>
    public static (string, string, string, string, string, string, Tmds.DBus.Protocol.ObjectPath, (uint, string, Tmds.DBus.Protocol.ObjectPath)) Read_rssssssousoz(ref this Tmds.DBus.Protocol.Reader reader)
    {
        reader.AlignStruct();
        var value_0 = reader.ReadString();
        var value_1 = reader.ReadString();
        var value_2 = reader.ReadString();
        var value_3 = reader.ReadString();
        var value_4 = reader.ReadString();
        var value_5 = reader.ReadString();
        var value_6 = reader.ReadObjectPath();
        var value_7 = (reader.ReadUInt32(), reader.ReadString(), reader.ReadObjectPath());
        return (value_0, value_1, value_2, value_3, value_4, value_5, value_6, value_7);
    }

    public static (string, string, string)[] Read_arsssz(ref this Tmds.DBus.Protocol.Reader reader)
    {
        var value = new System.Collections.Generic.List<(string, string, string)>();
        var arrayEnd = reader.ReadArrayStart(Tmds.DBus.Protocol.DBusType.Struct);
        while(reader.HasNext(arrayEnd))
            value.Add(reader.Read_rsssz());
        return value.ToArray();
    }

    /// <summary>
    /// Three strings in a row; each one's length prefix is 4-aligned after the previous string's
    /// NUL terminator.
    /// </summary>
    public static (string, string, string) Read_rsssz(ref this Tmds.DBus.Protocol.Reader reader)
    {
        reader.AlignStruct();
        var value_0 = reader.ReadString();
        var value_1 = reader.ReadString();
        var value_2 = reader.ReadString();
        return (value_0, value_1, value_2);
    }

    public static (uint, string)[] Read_arusz(ref this Tmds.DBus.Protocol.Reader reader)
    {
        var value = new System.Collections.Generic.List<(uint, string)>();
        var arrayEnd = reader.ReadArrayStart(Tmds.DBus.Protocol.DBusType.Struct);
        while(reader.HasNext(arrayEnd))
            value.Add(reader.Read_rusz());
        return value.ToArray();
    }

    /// <summary>
    /// Worked example for a struct holding 5 and the string "x", starting at offset 0. The uint32
    /// takes offsets 0 to 3, the string length 4 to 7, 'x' offset 8 and its NUL offset 9. The next
    /// element's AlignStruct then skips to offset 16.
    /// </summary>
    public static (uint, string) Read_rusz(ref this Tmds.DBus.Protocol.Reader reader)
    {
        reader.AlignStruct();
        var value_0 = reader.ReadUInt32();
        var value_1 = reader.ReadString();
        return (value_0, value_1);
    }


}
