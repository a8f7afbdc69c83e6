/*
 * Represents a strict version, digits separated by dots, or a non-strict free-text version, and
 * orders versions by comparing encoded bytes. A strict string is trimmed, validated, stripped of
 * trailing all-zero segments and of leading zeros, then stored as a length byte plus ASCII digits
 * per segment, so "01.2.0" equals "1.2". A non-strict version keeps its trimmed upper-cased text
 * for display and NonStrictVersionNormalizer output for comparing and hashing. CompareTo, Equals,
 * GetHashCode and the operators read whichever encoding this instance's VersionType selects.
 */
using System.Buffers;
using System.Runtime.CompilerServices;
using System.Text;
using Dratavo.ExpressionFilters.Core.Utilities;

using Dratavo.ExpressionFilters.Filter.Symbols.Symbol;

namespace Dratavo.ExpressionFilters.Core.Version;

/// <summary>
/// Offset and length of one kept segment within the trimmed span, after leading zeros are stripped.
/// </summary>
internal readonly struct SegmentDetail(ushort startIndex, ushort length)
{
    public ushort StartIndex { get; } = startIndex;
    public ushort Length { get; } = length;
}

public sealed partial class Version : IComparable<Version>, IEquatable<Version>
{
    /// <summary>
    /// Strict: concatenated length-prefixed segments; non-strict: the trimmed, upper-cased UTF-8
    /// text.
    /// </summary>
    private readonly byte[] _versionBytes;
    /// <summary>
    /// Set only for non-strict versions.
    /// </summary>
    private readonly byte[]? _nonStrictNormalizedBytes;

    public VersionTypes VersionType { get; }

    public ReadOnlySpan<byte> NonStrictNormalizedBytes => _nonStrictNormalizedBytes ?? ReadOnlySpan<byte>.Empty;
    public ReadOnlySpan<byte> VersionByte => _versionBytes;

    /// <summary>
    /// TryParse passes segments it has already validated; trimming the string the same way here
    /// makes those offsets line up with the span.
    /// </summary>
    private Version(SegmentDetail[] segmentDetails, string versionString)
    {
        VersionType = VersionTypes.Strict;
        ReadOnlySpan<char> versionSpan = GetTrimmedBoundsSpan(versionString);
        _versionBytes = GetVersionBytes(segmentDetails, versionSpan);
        _nonStrictNormalizedBytes = null;
    }

    public Version(string versionString)
    {
        if (string.IsNullOrWhiteSpace(versionString))
        {
            throw new ArgumentException("Version string cannot be null or whitespace.", nameof(versionString));
        }
        VersionType = VersionTypes.Strict;
        var versionSpan = GetTrimmedBoundsSpan(versionString);
        var segmentDetails = GetSegmentDetails(versionSpan);

        if (segmentDetails != null)
        {
            _versionBytes = GetVersionBytes(segmentDetails, versionSpan);
        }
        else
        {
            throw new FormatException($"Version string '{versionString}' is not valid.");
        }
        _nonStrictNormalizedBytes = null;
    }

    /// <summary>
    /// Any type other than Strict takes the non-strict path.
    /// </summary>
    public Version(string versionString, VersionTypes versionType)
    {
        if (string.IsNullOrWhiteSpace(versionString))
        {
            throw new ArgumentException("Version string cannot be null or whitespace.", nameof(versionString));
        }
        VersionType = versionType;
        if (versionType == VersionTypes.Strict)
        {
            var versionSpan = GetTrimmedBoundsSpan(versionString);
            var segmentDetails = GetSegmentDetails(versionSpan);
            if (segmentDetails != null)
            {
                _versionBytes = GetVersionBytes(segmentDetails, versionSpan);
            }
            else
            {
                throw new FormatException($"Version string '{versionString}' is not valid.");
            }
        }
        else
        {
            // Upper-cased before trimming; for a non-strict version this text is what ToString
            // returns.
            _versionBytes = EncodeToUtf8(GetTrimmedBoundsSpan(versionString.ToUpperInvariant()));
        }
        // The normalizer receives the original string, not the trimmed upper-cased copy; the
        // returned span is copied into an array.
        _nonStrictNormalizedBytes = versionType == VersionTypes.Strict ? null : [.. NonStrictVersionNormalizer.NormalizeVersion(versionString)];
    }

    public Version(System.Version version)
    {
        if (version == null)
        {
            throw new ArgumentNullException(nameof(version));
        }
        // System.Version prints non-negative components joined by dots, which pass validation,
        // hence the null-forgiving operator below.
        var versionString = version.ToString();
        VersionType = VersionTypes.Strict;
        var versionSpan = GetTrimmedBoundsSpan(versionString);
        _versionBytes = GetVersionBytes(GetSegmentDetails(versionSpan)!, versionSpan);
        _nonStrictNormalizedBytes = null;
    }

    public Version(long major)
    {
        // Checked here because the text built below goes to GetSegmentDetails without a null
        // check, and a '-' sign would fail validation there.
        if (major < 0)
        {
            throw new ArgumentException("Major ordinal can not be negative.", nameof(major));
        }
        var version = $"{major}";
        VersionType = VersionTypes.Strict;
        var versionSpan = GetTrimmedBoundsSpan(version);
        _versionBytes = GetVersionBytes(GetSegmentDetails(versionSpan)!, versionSpan);
        _nonStrictNormalizedBytes = null;
    }

    public Version(long major, long minor)
    {
        if (major < 0)
        {
            throw new ArgumentException("Major ordinal can not be negative.", nameof(major));
        }
        if (minor < 0)
        {
            throw new ArgumentException("Minor ordinal can not be negative.", nameof(minor));
        }
        var version = $"{major}.{minor}";
        VersionType = VersionTypes.Strict;
        var versionSpan = GetTrimmedBoundsSpan(version);
        _versionBytes = GetVersionBytes(GetSegmentDetails(versionSpan)!, versionSpan);
        _nonStrictNormalizedBytes = null;
    }

    public Version(long major, long minor, long patch)
    {
        if (major < 0)
        {
            throw new ArgumentException("Major ordinal can not be negative.", nameof(major));
        }
        if (minor < 0)
        {
            throw new ArgumentException("Minor ordinal can not be negative.", nameof(minor));
        }
        if (patch < 0)
        {
            throw new ArgumentException("Patch ordinal can not be negative.", nameof(patch));
        }
        // For example, new Version(1, 0, 0) formats "1.0.0", keeps one segment and so equals new
        // Version(1).
        var version = $"{major}.{minor}.{patch}";
        VersionType = VersionTypes.Strict;
        var versionSpan = GetTrimmedBoundsSpan(version);
        _versionBytes = GetVersionBytes(GetSegmentDetails(versionSpan)!, versionSpan);
        _nonStrictNormalizedBytes = null;
    }

    public Version(long major, long minor, long patch, long revision)
    {
        if (major < 0)
        {
            throw new ArgumentException("Major ordinal can not be negative.", nameof(major));
        }
        if (minor < 0)
        {
            throw new ArgumentException("Minor ordinal can not be negative.", nameof(minor));
        }
        if (patch < 0)
        {
            throw new ArgumentException("Patch ordinal can not be negative.", nameof(patch));
        }
        if (revision < 0)
        {
            throw new ArgumentException("Revision ordinal can not be negative.", nameof(revision));
        }
        var version = $"{major}.{minor}.{patch}.{revision}";

        VersionType = VersionTypes.Strict;
        var versionSpan = GetTrimmedBoundsSpan(version);
        _versionBytes = GetVersionBytes(GetSegmentDetails(versionSpan)!, versionSpan);
        _nonStrictNormalizedBytes = null;
    }

    /// <summary>
    /// Strict only: returns this version with its last kept segment increased by one, so "1.2.0"
    /// (stored as 1.2) gives "1.3" and "1.9" gives "1.10".
    /// </summary>
    public Version MaximumVersion()
    {
        if (VersionType == VersionTypes.Strict)
        {
            return IncrementLastSegment();
        }
        throw new NotSupportedException();
    }

    public int CompareTo(Version? other)
    {
        // Null sorts below every version.
        if (other == null)
        {
            return 1;
        }
        // Both sides use the encoding chosen by this instance's type.
        var thisSpan = VersionType == Filter.Symbols.Symbol.VersionTypes.Strict ? _versionBytes.AsSpan() : _nonStrictNormalizedBytes.AsSpan();
        var otherSpan = VersionType == Filter.Symbols.Symbol.VersionTypes.Strict ? other._versionBytes.AsSpan() : other._nonStrictNormalizedBytes.AsSpan();

        // The common prefix is compared byte by byte, then the longer array wins. Strict "1.10" is
        // 1,'1',2,'1','0' and "1.9" is 1,'1',1,'9', so the third byte makes 1.10 greater; "1.2"
        // sorts below "1.2.3" by length. Only the sign of the result matters.
        var minLength = Math.Min(thisSpan.Length, otherSpan.Length);
        var comparison = thisSpan[..minLength].SequenceCompareTo(otherSpan[..minLength]);

        if (comparison == 0)
        {
            return thisSpan.Length - otherSpan.Length;
        }
        return comparison;
    }

    public bool Equals(Version? other)
    {
        if (ReferenceEquals(this, other))
        {
            return true;
        }
        if (other == null)
        {
            return false;
        }
        return CompareTo(other) == 0;
    }

    public override bool Equals(object? obj)
    {
        if (ReferenceEquals(this, obj))
        {
            return true;
        }
        if (obj == null)
        {
            return false;
        }
        // A non-Version object becomes null, for which CompareTo returns 1, so the result is
        // false.
        return CompareTo(obj as Version) == 0;
    }

    public override int GetHashCode()
    {
        var hashCode = new HashCode();
        // Hashes the same bytes CompareTo reads, so versions equal under CompareTo hash alike.
        hashCode.AddBytes(VersionType == Filter.Symbols.Symbol.VersionTypes.Strict ? _versionBytes : _nonStrictNormalizedBytes);
        return hashCode.ToHashCode();
    }

    public override string ToString()
    {
        if (VersionType == Filter.Symbols.Symbol.VersionTypes.NonStrict)
        {
            return Encoding.UTF8.GetString(_versionBytes);
        }
        // Strict text is rebuilt from the encoded segments, which no longer hold leading zeros,
        // trailing zero segments or surrounding whitespace.
        return DecodeStrictVersionString(_versionBytes);
    }

    /// <summary>
    /// In every operator, null ranks below any version and equal to null: null &lt; v is true, null
    /// &gt;= v is false.
    /// </summary>
    public static bool operator ==(Version? left, Version? right) => left?.Equals(right) ?? right is null;
    public static bool operator !=(Version? left, Version? right) => !(left == right);
    public static bool operator <(Version? left, Version? right) => left is null ? right is not null : left.CompareTo(right) < 0;
    public static bool operator <=(Version? left, Version? right) => left is null || left.CompareTo(right) <= 0;
    public static bool operator >(Version? left, Version? right) => left is not null && left.CompareTo(right) > 0;
    public static bool operator >=(Version? left, Version? right) => left is null ? right is null || right.CompareTo(left) <= 0 : left.CompareTo(right) >= 0;

    public static Version Parse(string version, Filter.Symbols.Symbol.VersionTypes type)
    {
        if (!TryParse(version, type, out var result))
        {
            throw new FormatException($"Version string '{version}' is not valid.");
        }
        return result!;
    }

    /// <summary>
    /// Blank input, a strict string that fails validation, or a type that is neither value returns
    /// false with a null result; non-strict input is accepted as is.
    /// </summary>
    public static bool TryParse(string input, Filter.Symbols.Symbol.VersionTypes type, out Version? result)
    {
        result = null;
        if (string.IsNullOrWhiteSpace(input))
        {
            return false;
        }
        switch (type)
        {
            case Filter.Symbols.Symbol.VersionTypes.NonStrict:
                result = new Version(input, type);
                return true;

            case Filter.Symbols.Symbol.VersionTypes.Strict:
                var versionSpan = GetTrimmedBoundsSpan(input);
                var segments = GetSegmentDetails(versionSpan);
                if (segments == null)
                {
                    return false;
                }
                result = new Version(segments, input);
                return true;
        }
        return false;
    }

    /// <summary>
    /// Sizes the buffer as the trimmed length plus one length byte per segment, an upper bound
    /// because dots, leading zeros and dropped segments are not copied, then trims it. For
    /// "1.02.0": 8 bytes are allocated, 1,'1',1,'2' are written and a 4-byte copy is returned.
    /// </summary>
    private static byte[] GetVersionBytes(SegmentDetail[] segmentDetails, ReadOnlySpan<char> versionSpan)
    {
        var versionBytes = new byte[versionSpan.Length + segmentDetails.Length];
        var index = 0;

        foreach (var segment in segmentDetails)
        {
            var length = segment.Length;

            // Each segment's length must fit its single length byte.
            if (length > byte.MaxValue)
            {
                throw new InvalidOperationException("Segment length cannot exceed 255 bytes.");
            }

            versionBytes[index++] = (byte)length;

            var chars = versionSpan.Slice(segment.StartIndex, length);
            for (var i = 0; i < chars.Length; i++)
            {
                var c = chars[i];
                versionBytes[index++] = (byte)c;
            }
        }

        return index == versionBytes.Length ? versionBytes : versionBytes[..index];
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static ReadOnlySpan<char> GetTrimmedBoundsSpan(string versionString)
    {
        (var start, var end) = GetTrimmedBounds(versionString);
        return versionString.AsSpan(start, end - start + 1);
    }

    /// <summary>
    /// Null when the span is not a valid strict version.
    /// </summary>
    private static SegmentDetail[]? GetSegmentDetails(ReadOnlySpan<char> versionSpan)
    {
        var segmentCount = CountSegmentsAndValidate(versionSpan);
        if (segmentCount < 0)
        {
            return null;
        }
        return GetSegments(versionSpan, segmentCount);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static (int start, int end) GetTrimmedBounds(string s)
    {
        var start = 0;
        var end = s.Length - 1;
        while (start <= end && char.IsWhiteSpace(s[start]))
        {
            start++;
        }
        while (end >= start && char.IsWhiteSpace(s[end]))
        {
            end--;
        }
        return (start, end);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static int CountSegmentsAndValidate(ReadOnlySpan<char> span)
    {
        var segmentCount = 0;
        var currentSegmentLength = 0;
        var lastNonZeroSegmentIndex = -1;
        var currentSegmentIndex = 0;

        for (var i = 0; i < span.Length; i++)
        {
            var c = span[i];
            if (c == '.')
            {
                if (currentSegmentLength == 0)
                {
                    return -1;
                }
                if (!IsZeroSegment(span.Slice(segmentCount, currentSegmentLength)))
                {
                    lastNonZeroSegmentIndex = currentSegmentIndex;
                }
                currentSegmentLength = 0;
                segmentCount = i + 1;
                currentSegmentIndex++;
            }
            else if (char.IsDigit(c))
            {
                currentSegmentLength++;
            }
            else
            {
                return -1;
            }
        }
        if (currentSegmentLength == 0)
        {
            return -1;
        }
        if (!IsZeroSegment(span.Slice(segmentCount, currentSegmentLength)))
        {
            lastNonZeroSegmentIndex = currentSegmentIndex;
        }
        if (lastNonZeroSegmentIndex != -1)
        {
            return lastNonZeroSegmentIndex + 1;
        }
        return 1;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static bool IsZeroSegment(ReadOnlySpan<char> segment)
    {
        foreach (var c in segment)
        {
            if (c != '0')
            {
                return false;
            }
        }
        return true;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static SegmentDetail[] GetSegments(ReadOnlySpan<char> span, int segmentCount)
    {
        // Stopping after segmentCount segments leaves out the trailing zero segments.
        var segmentDetails = new SegmentDetail[segmentCount];
        var currentSegmentStartIndex = 0;

        for (int i = 0, currentSegment = 0; i <= span.Length && currentSegment < segmentCount; i++)
        {
            var isEndOfSpan = i == span.Length;
            var isDot = !isEndOfSpan && span[i] == '.';

            if (isEndOfSpan || isDot)
            {
                var segmentEndIndex = isEndOfSpan ? span.Length - 1 : i - 1;
                segmentDetails[currentSegment++] = CreateSegmentDetail(span, currentSegmentStartIndex, segmentEndIndex);

                currentSegmentStartIndex = i + 1;
            }
        }
        return segmentDetails;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static SegmentDetail CreateSegmentDetail(ReadOnlySpan<char> span, int segmentStart, int segmentEnd)
    {
        var trimmedStart = segmentStart;
        while (trimmedStart <= segmentEnd && span[trimmedStart] == '0')
        {
            trimmedStart++;
        }

        if (trimmedStart <= segmentEnd)
        {
            return new SegmentDetail((ushort)trimmedStart, (ushort)(segmentEnd - trimmedStart + 1));
        }

        return new SegmentDetail((ushort)segmentEnd, 1);
    }

    private static byte[] EncodeToUtf8(ReadOnlySpan<char> input)
    {
        var buffer = new byte[Encoding.UTF8.GetByteCount(input)];
        Encoding.UTF8.GetBytes(input, buffer);
        return buffer;
    }

    /// <summary>
    /// Walks the length-prefixed segments to the last one, increments its digits into a buffer with
    /// room for a carry, splices the result in with a new length byte, and parses the decoded text
    /// again. "1.99" is stored as 1,'1',2,'9','9'; the last digits start at offset 3 with length 2,
    /// become "100", and give 1,'1',3,'1','0','0', which is "1.100".
    /// </summary>
    private Version IncrementLastSegment()
    {
        var versionSpan = _versionBytes.AsSpan();
        var index = 0;
        var lengthIndex = -1;
        var length = -1;
        while (index < versionSpan.Length)
        {
            lengthIndex = index + 1;
            length = versionSpan[index];
            index = lengthIndex + length;
        }

        var lastSegmentSpan = new ReadOnlySpan<byte>(_versionBytes, lengthIndex, length);
        // Segments under 64 digits use a stack buffer.
        Span<byte> newSegmentBytes = length < 64 ? stackalloc byte[length + 1] : new byte[length + 1];

        IncrementAsciiDigits(lastSegmentSpan, newSegmentBytes, out var resultLength);

        // Offset of the last segment's length byte; all bytes before it are copied unchanged.
        var prefix = lengthIndex - 1;
        var newVersionBytes = new byte[prefix + 1 + resultLength];
        var span = _versionBytes.AsSpan()[..prefix];
        span.CopyTo(newVersionBytes);
        newVersionBytes[prefix] = (byte)resultLength;
        newSegmentBytes[..resultLength].CopyTo(newVersionBytes.AsSpan(prefix + 1));

        return new Version(DecodeStrictVersionString(newVersionBytes)!, VersionType);
    }

    /// <summary>
    /// Adds one with carry from the right: "129" gives "130", and "99" becomes "00" and then "100".
    /// output must be at least one byte longer than input.
    /// </summary>
    private static void IncrementAsciiDigits(ReadOnlySpan<byte> input, Span<byte> output, out int resultLength)
    {
        var length = input.Length;
        resultLength = length;
        input.CopyTo(output);

        for (var i = length - 1; i >= 0; i--)
        {
            if (output[i] < (byte)'9')
            {
                output[i]++;
                return;
            }

            output[i] = (byte)'0';
        }

        // If all digits were '9', we need to shift the entire array and put '1' at the front
        output[..length].CopyTo(output[1..]);
        // CopyTo handles the overlapping one-place shift; the freed first byte then takes the
        // carry.
        output[0] = (byte)'1';
        resultLength = length + 1;
    }
}
