/*
 * Turns a loose version string into bytes that Version compares byte by byte. NormalizeVersion
 * rejects blank input and first cuts trailing runs made only of zeros and separators. The Append
 * helpers then encode one run of a single character type each: every written run starts with a
 * zero byte, digit runs add a length byte, letter runs are upper-cased, and separator runs write
 * nothing.
 */
using System.Buffers;
using System.Runtime.CompilerServices;
using System.Text;

namespace Dratavo.ExpressionFilters.Core.Utilities;

public static partial class NonStrictVersionNormalizer
{
    private enum CharacterType
    {
        Digit = 0,
        Letter = 1,
        NonAlphanumeric = 2,
    }

    public static ReadOnlySpan<byte> NormalizeVersion(string version)
    {
        if (string.IsNullOrWhiteSpace(version))
        {
            // Blank but non-null input also throws ArgumentNullException.
            throw new ArgumentNullException(nameof(version));
        }

        return InternalNormalizeVersion(TrimTrailingZeroSegments(version.AsSpan()));
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static ReadOnlySpan<char> TrimTrailingZeroSegments(ReadOnlySpan<char> version)
    {
        var endIndex = version.Length - 1;
        var segmentEndIndex = version.Length;

        var lastCharType = GetCharacterType(version[endIndex]);

        for (; endIndex >= 0; endIndex--)
        {
            var currentCharType = GetCharacterType(version[endIndex]);
            if (currentCharType != lastCharType)
            {
                var segment = version.Slice(endIndex + 1, segmentEndIndex - (endIndex + 1));
                if (!IsSegmentOnlyZerosOrNonAlphanumerics(segment))
                {
                    return version.Slice(0, segmentEndIndex);
                }
                segmentEndIndex = endIndex + 1;
            }

            lastCharType = currentCharType;
        }

        // The loop checks a run only when the type changes, so the leading run is checked here.
        if (IsSegmentOnlyZerosOrNonAlphanumerics(version.Slice(0, segmentEndIndex)))
        {
            return "0";
        }

        return version.Slice(0, segmentEndIndex);
    }

    /// <summary>
    /// Returns the next write position; non-alphanumeric runs leave it unchanged.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static int AppendSegment(
        ReadOnlySpan<char> versionSpan,
        CharacterType currentSegmentType,
        int resultIndex,
        int segmentStartIndex, int index,
        Span<char> currentSegmentBytes,
        Span<byte> normalizedBytes) =>
    currentSegmentType switch
    {
        CharacterType.Letter => AppendLetterSegment(versionSpan, segmentStartIndex, index, resultIndex, normalizedBytes, currentSegmentBytes),
        CharacterType.Digit => AppendDigitSegment(versionSpan, segmentStartIndex, index, resultIndex, normalizedBytes),
        _ => resultIndex,
    };

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static int AppendLetterSegment(
        ReadOnlySpan<char> versionSpan,
        int segmentStartIndex,
        int index,
        int resultIndex,
        Span<byte> normalizedBytes,
        Span<char> currentSegmentBuffer)
    {
        normalizedBytes[resultIndex++] = 0;

        var length = versionSpan[segmentStartIndex..index].ToUpperInvariant(currentSegmentBuffer);

        // Letters are ASCII, so each upper-cased char becomes one UTF-8 byte.
        resultIndex += Encoding.UTF8.GetBytes(
            currentSegmentBuffer.Slice(0, length),
            normalizedBytes[resultIndex..]);

        return resultIndex;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static int AppendDigitSegment(ReadOnlySpan<char> versionSpan, int segmentStartIndex, int index, int resultIndex, Span<byte> normalizedBytes)
    {
        // Leading zeros are skipped; an all-zero run keeps one '0', so "000" and "0" both encode
        // as 0, 1, '0'.
        while (segmentStartIndex < index && versionSpan[segmentStartIndex] == '0')
        {
            segmentStartIndex++;
        }

        if (segmentStartIndex == index)
        {
            segmentStartIndex--;
        }

        normalizedBytes[resultIndex++] = 0;

        var digits = index - segmentStartIndex;
        // The digit count comes before the digits so that a longer number sorts higher: "10" gives
        // 0,2,'1','0' and "9" gives 0,1,'9'. Counts over 255 are clamped while all digits are
        // still written.
        var normalizedLength = (byte)Math.Min(byte.MaxValue, digits);
        normalizedBytes[resultIndex++] = normalizedLength;

        var versionBytesWritten = Encoding.UTF8.GetBytes(versionSpan.Slice(segmentStartIndex, digits), normalizedBytes[resultIndex..]);

        resultIndex += versionBytesWritten;

        return resultIndex;
    }

    /// <summary>
    /// Only ASCII letters and digits count; every other character is a separator.
    /// </summary>
    private static CharacterType GetCharacterType(char c) =>
        char.IsAsciiLetter(c) ? CharacterType.Letter :
        char.IsAsciiDigit(c) ? CharacterType.Digit : CharacterType.NonAlphanumeric;

    /// <summary>
    /// True for an empty span; any nonzero digit or ASCII letter makes it false.
    /// </summary>
    private static bool IsSegmentOnlyZerosOrNonAlphanumerics(ReadOnlySpan<char> segment)
    {
        foreach (var c in segment)
        {
            if (char.IsAsciiDigit(c) && c != '0' || char.IsAsciiLetter(c))
            {
                return false;
            }
        }
        return true;
    }
}
