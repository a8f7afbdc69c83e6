/*
 * Serializes values into D-Bus message bodies through MessageWriter extension methods, one per
 * wire signature. Variant helpers write a type signature before the value. Array helpers keep the
 * position returned by WriteArrayStart, write each element, then pass that position to
 * WriteArrayEnd; a null array still produces an empty array. Struct helpers nest, so the rsarsvzz
 * writer calls the arsvz array writer, which calls the rsvz struct writer for each element. Every
 * string goes through WriteNullableString, which turns null into an empty string.
 */
using System;
using Tmds.DBus.Protocol;

namespace Tmds.DBus.SourceGenerator;

internal static class WriterExtensions
{
    /// <summary>
    /// The "s" signature goes first so that a reader can decode the variant without knowing its
    /// type in advance.
    /// </summary>
    public static void WriteVariant_s(this ref MessageWriter writer, string value)
    {
        writer.WriteSignature("s");
        writer.WriteNullableString(value);
    }

    public static void WriteVariant_t(this ref MessageWriter writer, ulong value)
    {
        writer.WriteSignature("t");
        writer.WriteUInt64(value);
    }

    public static void WriteVariant_b(this ref MessageWriter writer, bool value)
    {
        writer.WriteSignature("b");
        writer.WriteBool(value);
    }

    /// <summary>
    /// D-Bus arrays carry a byte-length prefix, and WriteArrayEnd needs startPos to fill it in once
    /// the elements are written.
    /// </summary>
    public static void WriteArray_ay(this ref MessageWriter writer, byte[] values)
    {
        var startPos = writer.WriteArrayStart(DBusType.Byte);
        if (values != null) foreach (var value in values) writer.WriteByte(value);
        writer.WriteArrayEnd(startPos);
    }

    public static void WriteArray_as(this ref MessageWriter writer, string[] values)
    {
        var startPos = writer.WriteArrayStart(DBusType.String);
        if (values != null) foreach (var value in values) writer.WriteNullableString(value);
        writer.WriteArrayEnd(startPos);
    }

    /// <summary>
    /// D-Bus structs have no length prefix, so after the start call the fields follow in order and
    /// no closing call is made. Item2 is written as a variant, with its own signature.
    /// </summary>
    public static void WriteStruct_rsvz(this ref MessageWriter writer, ValueTuple<string, VariantValue> value)
    {
        writer.WriteStructureStart();
        writer.WriteNullableString(value.Item1);
        writer.WriteVariant(value.Item2);
    }

    public static void WriteArray_arsvz(this ref MessageWriter writer, ValueTuple<string, VariantValue>[] values)
    {
        var startPos = writer.WriteArrayStart(DBusType.Struct);
        if (values != null) foreach (var value in values) writer.WriteStruct_rsvz(value);
        writer.WriteArrayEnd(startPos);
    }

    public static void WriteStruct_rssz(this ref MessageWriter writer, ValueTuple<string, string> value)
    {
        writer.WriteStructureStart();
        writer.WriteNullableString(value.Item1);
        writer.WriteNullableString(value.Item2);
    }

    public static void WriteArray_arssz(this ref MessageWriter writer, ValueTuple<string, string>[] values)
    {
        var startPos = writer.WriteArrayStart(DBusType.Struct);
        if (values != null) foreach (var value in values) writer.WriteStruct_rssz(value);
        writer.WriteArrayEnd(startPos);
    }

    /// <summary>
    /// Example: ("a", [("k", v)]) writes the string "a", then an array holding one struct made of
    /// the string "k" and the variant v.
    /// </summary>
    public static void WriteStruct_rsarsvzz(this ref MessageWriter writer, ValueTuple<string, ValueTuple<string, VariantValue>[]> value)
    {
        writer.WriteStructureStart();
        writer.WriteNullableString(value.Item1);
        writer.WriteArray_arsvz(value.Item2);
    }

    public static void WriteArray_arsarsvzz(this ref MessageWriter writer, ValueTuple<string, ValueTuple<string, VariantValue>[]>[] values)
    {
        var startPos = writer.WriteArrayStart(DBusType.Struct);
        if (values != null) foreach (var value in values) writer.WriteStruct_rsarsvzz(value);
        writer.WriteArrayEnd(startPos);
    }

    public static void WriteArray_au(this ref MessageWriter writer, uint[] values)
    {
        var startPos = writer.WriteArrayStart(DBusType.UInt32);
        if (values != null) foreach (var value in values) writer.WriteUInt32(value);
        writer.WriteArrayEnd(startPos);
    }

    /// <summary>
    /// Because null is replaced, null and "" look the same on the wire.
    /// </summary>
    public static void WriteNullableString(this ref MessageWriter writer, string? value)
        => writer.WriteString(value ?? string.Empty);

    /// <summary>
    /// The path is converted to its string form before it is written.
    /// </summary>
    public static void WriteObjectPathSafe(this ref MessageWriter writer, ObjectPath value)
        => writer.WriteObjectPath(value.ToString());
}
