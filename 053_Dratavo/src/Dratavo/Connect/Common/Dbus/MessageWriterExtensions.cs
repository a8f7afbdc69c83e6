/*
 * Serialises tuple arrays into a Tmds.DBus.Protocol MessageWriter as D-Bus arrays of structs:
 * a(sv), a(ss), and a(sa(sv)), where the last reuses the a(sv) writer inside each struct.
 */
using Tmds.DBus.Protocol;

namespace Dratavo.Connect.Common.Dbus
{
	internal static class MessageWriterExtensions
	{
		/// <summary>
		/// Taken by ref so each write advances the caller's writer rather than a copy; a null array
		/// throws in the foreach, while an empty one writes a zero-length array.
		/// </summary>
		public static void Write_arsvz(this ref MessageWriter writer, (string, VariantValue)[] value)
		{
			var __arrayStart = writer.WriteArrayStart(DBusType.Struct);
			foreach (var item in value)
			{
				Write_rsvz(ref writer, item);
			}
			// Gets the value WriteArrayStart returned, after every element is written, so the
			// array's byte length can be filled in.
			writer.WriteArrayEnd(__arrayStart);
		}
		public static void Write_rsvz(this ref MessageWriter writer, (string, VariantValue) value)
		{
			// D-Bus structs are only aligned and have no end marker, which is why no matching end
			// call follows the fields.
			writer.WriteStructureStart();
			writer.WriteString(value.Item1);
			writer.WriteVariant(value.Item2);
		}
		public static void Write_arssz(this ref MessageWriter writer, (string, string)[] value)
		{
			var __arrayStart = writer.WriteArrayStart(DBusType.Struct);
			foreach (var item in value)
			{
				Write_rssz(ref writer, item);
			}
			writer.WriteArrayEnd(__arrayStart);
		}
		public static void Write_rssz(this ref MessageWriter writer, (string, string) value)
		{
			writer.WriteStructureStart();
			writer.WriteString(value.Item1);
			writer.WriteString(value.Item2);
		}
		public static void Write_arsarsvzz(this ref MessageWriter writer, (string, (string, VariantValue)[])[] value)
		{
			var __arrayStart = writer.WriteArrayStart(DBusType.Struct);
			foreach (var item in value)
			{
				Write_rsarsvzz(ref writer, item);
			}
			writer.WriteArrayEnd(__arrayStart);
		}
		public static void Write_rsarsvzz(this ref MessageWriter writer, (string, (string, VariantValue)[]) value)
		{
			writer.WriteStructureStart();
			writer.WriteString(value.Item1);
			Write_arsvz(ref writer, value.Item2);
		}
	}
}
