/*
 * Turns text into typed .NET values in two steps: TryGetSystemType maps a PropertyType to a
 * System.Type, then TryGetSystemTypedObjectValue parses the string, choosing a parser by TypeCode
 * for primitives and by exact Type match for the rest. Every parse path ends in
 * AssignOutParamIfSuccess or an early null, so a failed conversion returns false with the out
 * value at null or default. The generic overload skips the PropertyType step and starts from
 * typeof(T).
 */
using System;
using System.Globalization;
using System.IO;
using System.Net;

namespace Dratavo.Connect.Common.Definitions.DataTypes
{
  public static partial class TypeConverter
  {
    /// <summary>
    /// TimeSpan custom formats, tried in order; hh is the hour field, so "013005" and "01:30:05"
    /// both give 1 h 30 min 5 s.
    /// </summary>
    private static readonly string[] TimeFormats = new[] { "hhmmss", @"hh\:mm\:ss" };
    /// <summary>
    /// Tried in order with the current culture; a string without an offset gets the local offset,
    /// and hh with tt reads a 12-hour clock with the culture's AM/PM designators.
    /// </summary>
    private static readonly string[] DateTimeFormats = new[]
    {
      "yyyyMMdd",
      "yyyy-MM-dd",
      "yyyyMMddTHHmmss",
      "yyyy-MM-ddTHH:mm:ss",
      "yyyy-MM-ddTHH:mm:ss.fffZ",
      "MM-dd-yyyy",
      "MM/dd/yyyy, hh:mm tt",
      "MM/dd/yyyy hh:mm tt",
      "MM/dd/yyyy",
      "[yyyy-MM-dd HH:mm:ss]"
    };

    /// <summary>
    /// Matches the TryParse signature so method groups like int.TryParse and Guid.TryParse can be
    /// passed to TryGetSystemObjectValue.
    /// </summary>
    private delegate bool TryGetValue<T>(string source, out T value);

    /// <summary>
    /// Several property types share a target: date and datetime give DateTimeOffset, ipv4 and ipv6
    /// give IPAddress, and filestore, geolocation and filestorecontent give string.
    /// </summary>
    public static bool TryGetSystemType(PropertyType type, out Type t)
    {
      switch (type)
      {
        case PropertyType.boolean:
          t = typeof(bool);
          return true;
        case PropertyType.@byte:
          t = typeof(byte);
          return true;
        case PropertyType.bytes:
          t = typeof(Byte[]);
          return true;
        case PropertyType.date:
        case PropertyType.datetime:
          t = typeof(DateTimeOffset);
          return true;
        case PropertyType.time:
          t = typeof(TimeSpan);
          return true;
        case PropertyType.@double:
          t = typeof(double);
          return true;
        case PropertyType.@float:
          t = typeof(float);
          return true;
        case PropertyType.integer:
          t = typeof(int);
          return true;
        case PropertyType.unsignedinteger:
          t = typeof(uint);
          return true;
        case PropertyType.@long:
          t = typeof(long);
          return true;
        case PropertyType.unsignedlong:
          t = typeof(ulong);
          return true;
        case PropertyType.@short:
          t = typeof(short);
          return true;
        case PropertyType.unsignedshort:
          t = typeof(ushort);
          return true;
        case PropertyType.uuid:
          t = typeof(Guid);
          return true;
        case PropertyType.@string:
          t = typeof(string);
          return true;
        case PropertyType.uri:
          t = typeof(Uri);
          return true;
        case PropertyType.@file:
          t = typeof(FileStream);
          return true;
        case PropertyType.filestore:
          t = typeof(string);
          return true;
        case PropertyType.geolocation:
          t = typeof(string);
          return true;
        case PropertyType.ipv4:
        case PropertyType.ipv6:
          t = typeof(IPAddress);
          return true;
        case PropertyType.filestorecontent:
          t = typeof(string);
          return true;
        default:
          t = null;
          return false;
      }
    }

    public static bool TryGetSystemTypedValue(string source, PropertyType type, out object value)
    {
      // Assigned first because && skips the parse when the type lookup fails, and the out
      // parameter must still be set.
      value = null;

      return TryGetSystemType(type, out Type t)
             && TryGetSystemTypedObjectValue(source, t, out value);
    }

    public static bool TryGetSystemTypedValue<T>(string source, out T systemValue)
    {
      // The type comes straight from T, so T must be a handled type exactly; for int?
      // Type.GetTypeCode reports Object, no branch matches, and the result is false.
      var type = typeof(T);
      return AssignOutParamIfSuccess<object, T>(
        TryGetSystemTypedObjectValue(source, type, out object value),
        value,
        out systemValue);
    }

    private static bool TryGetSystemTypedObjectValue(string source, Type type, out object value)
    {
      value = null;

      switch (Type.GetTypeCode(type))
      {
        case TypeCode.String:
          // Strings pass through unchanged and always succeed, including null and empty input.
          return AssignOutParamIfSuccess<string, object>(true, source, out value);
        case TypeCode.Boolean:
          return TryGetSystemObjectValue<bool>(bool.TryParse, source, out value);
        case TypeCode.Int16:
          return TryGetSystemObjectValue<short>(short.TryParse, source, out value);
        case TypeCode.Int32:
          return TryGetSystemObjectValue<int>(int.TryParse, source, out value);
        case TypeCode.Int64:
          return TryGetSystemObjectValue<long>(long.TryParse, source, out value);
        case TypeCode.UInt16:
          return TryGetSystemObjectValue<ushort>(ushort.TryParse, source, out value);
        case TypeCode.UInt32:
          return TryGetSystemObjectValue<uint>(uint.TryParse, source, out value);
        case TypeCode.UInt64:
          return TryGetSystemObjectValue<ulong>(ulong.TryParse, source, out value);
        case TypeCode.Single:
          return TryGetSystemObjectValue<float>(float.TryParse, source, out value);
        case TypeCode.Double:
          return TryGetSystemObjectValue<double>(double.TryParse, source, out value);
        case TypeCode.Byte:
          // Read as hex without a prefix, so "1F" gives 31 and "10" gives 16, while "100" is 256
          // and fails as too large for a byte.
          var b = byte.TryParse(source, NumberStyles.AllowHexSpecifier, null, out var byteValue);
          return AssignOutParamIfSuccess<byte, object>(b, byteValue, out value);
        default:
          // Non-primitive targets are matched by exact Type; DateTime, decimal and char have their
          // own TypeCode values, land here and reach the final false.
          if (type == typeof(Guid))
          {
            return TryGetSystemObjectValue<Guid>(Guid.TryParse, source, out value);
          }
          else if (type == typeof(Uri))
          {
            // Only absolute URIs are accepted, so a relative path like "files/a.bin" fails.
            var uc = Uri.TryCreate(source, UriKind.Absolute, out var uri);
            return AssignOutParamIfSuccess<Uri, object>(uc, uri, out value);
          }
          else if (type == typeof(byte[]))
          {
            return TryGetSystemObjectValue<byte[]>(TryConvertHexStringToByteArray, source, out value);
          }
          else if (type == typeof(DateTimeOffset))
          {
            const DateTimeStyles dateTimeStyles = DateTimeStyles.None;
            var dc = DateTimeOffset.TryParseExact(
              source,
              DateTimeFormats,
              null,
              dateTimeStyles,
              out var dateTimeOffset);

            return AssignOutParamIfSuccess<DateTimeOffset, object>(dc, dateTimeOffset, out value);
          }
          else if (type == typeof(TimeSpan))
          {
            const TimeSpanStyles timeStyles = TimeSpanStyles.None;
            var tc = TimeSpan.TryParseExact(source, TimeFormats, null, timeStyles, out var ts);

            return AssignOutParamIfSuccess<TimeSpan, object>(tc, ts, out value);
          }
          else if (type == typeof(System.Net.IPAddress))
          {
            // IPAddress.TryParse accepts either address family, so text for an ipv4 property
            // converts from an IPv6 string as well.
            var ipc = IPAddress.TryParse(source, out var ia);
            return AssignOutParamIfSuccess<IPAddress, object>(ipc, ia, out value);
          }
          else if (type == typeof(FileStream))
          {
            // Succeeds without reading the source, leaving value null.
            return true;
          }

          return false;
      }
    }

    private static bool TryGetSystemObjectValue<T>(TryGetValue<T> tryGetValue, string source, out object systemValue)
    {
      var c = tryGetValue(source, out var t);
      return AssignOutParamIfSuccess<T, object>(c, t, out systemValue);
    }

    /// <summary>
    /// On failure target gets default, which is null for object; on success the value is boxed and
    /// cast, so TTarget must match its runtime type.
    /// </summary>
    private static bool AssignOutParamIfSuccess<TSource, TTarget>(bool success, TSource source, out TTarget target)
    {
      target = success ? (TTarget)(object)source : default;
      return success;
    }

    /// <summary>
    /// Decodes two hex digits per byte with no prefix or separators: "0aFF" gives {0x0A, 0xFF}, and
    /// an empty string gives an empty array with true.
    /// </summary>
    private static bool TryConvertHexStringToByteArray(string source, out byte[] value)
    {
      var numbytesInString = source.Length;
      value = new byte[numbytesInString / 2];

      // if there are odd number of chars then parsing fails
      if ((numbytesInString & 1) != 0)
      {
        // The array is already allocated at length / 2, one zeroed byte for "abc", but
        // TryGetSystemObjectValue replaces it with null on failure.
        return false;
      }

      for (var i = 0; i < numbytesInString; i += 2)
      {
        if (byte.TryParse(source.Substring(i, 2), NumberStyles.AllowHexSpecifier, null, out var byteValue))
        {
          value[i / 2] = byteValue;
        }
        else
        {
          // Any pair that is not two hex digits, such as "0x", stops the loop and returns false.
          return false;
        }
      }

      return true;
    }
  }
}
