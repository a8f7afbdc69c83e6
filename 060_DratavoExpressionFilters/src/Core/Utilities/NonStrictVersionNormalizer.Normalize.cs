namespace Dratavo.ExpressionFilters.Core.Utilities;

public static partial class NonStrictVersionNormalizer
{
    /// <summary>
    /// Splits the trimmed text into runs of one character type and appends each run. A run takes
    /// at most two bytes more than its characters, so three bytes per character always suffice.
    /// </summary>
    private static ReadOnlySpan<byte> InternalNormalizeVersion(ReadOnlySpan<char> versionSpan)
    {
        var normalizedBytes = new byte[versionSpan.Length * 3];
        Span<char> currentSegmentBytes = versionSpan.Length < 256 ? stackalloc char[versionSpan.Length] : new char[versionSpan.Length];
        var resultIndex = 0;
        var segmentStartIndex = 0;
        var currentSegmentType = GetCharacterType(versionSpan[0]);

        for (var index = 1; index < versionSpan.Length; index++)
        {
            var characterType = GetCharacterType(versionSpan[index]);
            if (characterType != currentSegmentType)
            {
                resultIndex = AppendSegment(versionSpan, currentSegmentType, resultIndex, segmentStartIndex, index, currentSegmentBytes, normalizedBytes);
                segmentStartIndex = index;
                currentSegmentType = characterType;
            }
        }

        resultIndex = AppendSegment(versionSpan, currentSegmentType, resultIndex, segmentStartIndex, versionSpan.Length, currentSegmentBytes, normalizedBytes);
        return normalizedBytes.AsSpan(0, resultIndex);
    }
}
