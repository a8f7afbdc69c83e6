using System;

namespace Dratavo.ExpressionFilters.Core.Version
{
    /// <summary>
    /// Defines %System.Version% structure that we need for our system to operate against arbitrary version numbers.
    /// The provided information is based on the semantic version naming scheme.
    /// </summary>
    public sealed class SemanticVersion : IComparable<SemanticVersion>, IEquatable<SemanticVersion>
    {
        /// <summary>
        /// More than four dot-separated parts makes TryParse fail.
        /// </summary>
        private const int MaximumSegments = 4;
        private const char Delimiter = '.';
        /// <summary>
        /// Segment count 0 marks "no parsed value". TryParse returns this on failure, and
        /// MaximumVersion maps it to all long.MaxValue.
        /// </summary>
        private static readonly SemanticVersion Default = new SemanticVersion(0, 0, 0, 0, 0);

        /// <summary>
        /// Initializes a new instance of the <see cref="SemanticVersion"/> type.
        /// </summary>
        /// <param name="major">The major version number.</param>
        /// <exception cref="ArgumentException"> If the given major version number negative </exception>
        public SemanticVersion(long major)
        {
            if (major < 0)
            {
                throw new ArgumentException("Major ordinal can not be negative.", nameof(major));
            }

            Major = major;
            SegmentCount = 1;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SemanticVersion"/> type.
        /// </summary>
        /// <param name="major">The major version number.</param>
        /// <param name="minor">The minor version number.</param>
        /// <exception cref="ArgumentException"> If the given version numbers are negative </exception>
        public SemanticVersion(long major, long minor)
        {
            if (major < 0)
            {
                throw new ArgumentException("Major ordinal can not be negative.", nameof(major));
            }

            if (minor < 0)
            {
                throw new ArgumentException("Minor ordinal can not be negative.", nameof(minor));
            }

            Major = major;
            Minor = minor;
            SegmentCount = 2;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SemanticVersion"/> type.
        /// </summary>
        /// <param name="major">The major version number.</param>
        /// <param name="minor">The minor version number.</param>
        /// <param name="patch">The patch version number.</param>
        /// <exception cref="ArgumentException"> If the given version numbers are negative </exception>
        public SemanticVersion(long major, long minor, long patch)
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

            Major = major;
            Minor = minor;
            Patch = patch;
            SegmentCount = 3;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SemanticVersion"/> type.
        /// </summary>
        /// <param name="major">The major version number.</param>
        /// <param name="minor">The minor version number.</param>
        /// <param name="patch">The patch version number.</param>
        /// <param name="revision">The revision version number.</param>
        /// <exception cref="ArgumentException"> If the given version numbers are negative </exception>
        public SemanticVersion(long major, long minor, long patch, long revision)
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

            Major = major;
            Minor = minor;
            Patch = patch;
            Revision = revision;
            SegmentCount = 4;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SemanticVersion"/> type
        /// from an existing %System.Version%.
        /// </summary>
        /// <exception cref="ArgumentNullException"> If the given parameter <see cref="System.Version"/> equals <c>null</c>.</exception>
        public SemanticVersion(System.Version version)
        {
            if (version == null)
            {
                throw new ArgumentNullException(nameof(version));
            }

            // System.Version components are int. They widen to long and are never negative for
            // major and minor.
            Major = version.Major;
            Minor = version.Minor;

            // A Build of -1 means unspecified, so only two segments are defined and Patch and
            // Revision stay 0.
            if (version.Build < 0)
            {
                SegmentCount = 2;
                return;
            }

            Patch = version.Build;

            // A Revision of -1 likewise means unspecified, so Revision stays 0.
            if (version.Revision < 0)
            {
                SegmentCount = 3;
                return;
            }

            Revision = version.Revision;
            SegmentCount = 4;

        }

        /// <summary>
        /// No validation here. Callers pass values already checked non-negative, or the constant
        /// default.
        /// </summary>
        private SemanticVersion(long major, long minor, long patch, long revision, int segmentCount)
        {
            Major = major;
            Minor = minor;
            Patch = patch;
            Revision = revision;
            SegmentCount = segmentCount;
        }

        /// <summary>
        /// The major version number. <see cref="Major"/>
        /// </summary>
        /// <remarks>
        /// If %SegmentCount == 0%, %Major = 0%.
        /// </remarks>
        public long Major { get; }

        /// <summary>
        /// The minor version number. <see cref="Minor"/>
        /// </summary>
        /// <remarks>
        /// If %SegmentCount &lt;= 1%, %Minor = 0%.
        /// </remarks>
        public long Minor { get; }

        /// <summary>
        /// The patch version number. <see cref="Patch"/>
        /// </summary>
        /// <remarks>
        /// If %SegmentCount &lt;= 2%, %Patch = 0%.
        /// </remarks>
        public long Patch { get; }

        /// <summary>
        /// The revision version number. <see cref="Revision"/>
        /// </summary>
        /// <remarks>
        /// If %SegmentCount == 3 or SegmentCount == 0%, %Revision = 0%.
        ///
        /// </remarks>
        public long Revision { get; }

        /// <summary>
        /// Signals how many of the major, minor, patch and revision fields are defined. Values are 1, 2, 3 and 4.
        /// </summary>
        public int SegmentCount { get; }

        /// <summary>
        /// Compares on equality.
        /// </summary>
        public static bool operator ==(SemanticVersion left, SemanticVersion right)
        {
            // This is true when both sides are the same reference, including both null. Otherwise
            // it calls right.Equals, which is false when right is null.
            return ReferenceEquals(left, right) || right is not null && right.Equals(left);
        }

        /// <summary>
        /// Compares on non-equality.
        /// </summary>
        public static bool operator !=(SemanticVersion left, SemanticVersion right)
        {
            return !(left == right);
        }

        /// <summary>
        /// Less than condition.
        /// </summary>
        public static bool operator <(SemanticVersion left, SemanticVersion right)
        {
            // Null sorts below every instance, the same rule as ExtendedVersion.
            return left is null ? right is not null : left.CompareTo(right) < 0;
        }

        /// <summary>
        /// Less than or equal condition.
        /// </summary>
        public static bool operator <=(SemanticVersion left, SemanticVersion right)
        {
            return left is null || left.CompareTo(right) <= 0;
        }

        /// <summary>
        /// Greater than condition.
        /// </summary>
        public static bool operator >(SemanticVersion left, SemanticVersion right)
        {
            // Built from < with the arguments swapped, so it follows the same null rules.
            return right < left;
        }

        /// <summary>
        /// Greater than or equal condition.
        /// </summary>
        public static bool operator >=(SemanticVersion left, SemanticVersion right)
        {
            // Built from <= with the arguments swapped. A null right is therefore always greater
            // than or equal.
            return right <= left;
        }

        /// <summary>
        /// Converts the version string into corresponding semantic version structure.
        /// </summary>
        /// <param name="version">The version string to convert.</param>
        public static SemanticVersion Parse(string version)
        {
            // Any failure reported by TryParse becomes a FormatException that includes the input.
            if (!TryParse(version, out var result))
            {
                throw new FormatException($"Version string '{version}' is not valid.");
            }

            return result;
        }

        /// <summary>
        /// Tries to parse the given input string into corresponding semantic version structure.
        /// </summary>
        /// <param name="input">The version string</param>
        /// <param name="result">
        /// The result parameter contains the <see cref="SemanticVersion"/> instance.
        /// If the input is <see langword="null"/> or not valid version, then it will contain <see langword="null"/>.
        /// </param>
        /// <returns>
        /// Returns <see langword="true"/> if the parsing was successful.
        /// Returns <see langword="false"/> if the parsing wasn't successful.
        /// </returns>
        /// <remarks>
        /// If the given %input% structure is not valid the %result% structure
        /// contains also a default value with zero count for segments.
        /// </remarks>
        public static bool TryParse(string input, out SemanticVersion result)
        {
            // The out value is set before any exit, so failure paths return Default rather than
            // null.
            result = Default;

            if (input == null)
            {
                return false;
            }

            // Outer whitespace is trimmed first. An empty part between dots, as in "1..2", fails
            // the numeric parse below.
            var versionArray = input.Trim().Split(Delimiter);

            // "1.2.3.4.5" is rejected, not truncated.
            if (versionArray.Length > MaximumSegments)
            {
                return false;
            }

            long major = 0;
            long minor = 0;
            long patch = 0;
            long revision = 0;

            if (versionArray.Length >= 1)
            {
                // long.TryParse uses the current culture and accepts surrounding spaces and a
                // sign. Negative values are rejected explicitly, so "-1" fails.
                if (!long.TryParse(versionArray[0], out major) || major < 0)
                {
                    return false;
                }
            }

            if (versionArray.Length >= 2)
            {
                if (!long.TryParse(versionArray[1], out minor) || minor < 0)
                {
                    return false;
                }
            }

            if (versionArray.Length >= 3)
            {
                if (!long.TryParse(versionArray[2], out patch) || patch < 0)
                {
                    return false;
                }
            }

            if (versionArray.Length >= 4)
            {
                if (!long.TryParse(versionArray[3], out revision) || revision < 0)
                {
                    return false;
                }
            }

            result = new SemanticVersion(major, minor, patch, revision, versionArray.Length);
            return true;
        }

        /// <inheritdoc/> 
        public override bool Equals(object obj)
        {
            return Equals(obj as SemanticVersion);
        }

        /// <inheritdoc/> 
        public bool Equals(SemanticVersion other)
        {
            if (other is null)
            {
                return false;
            }

            // SegmentCount is ignored, so 1.2 equals 1.2.0.0. This keeps equality in line with
            // CompareTo.
            return Major == other.Major
                && Minor == other.Minor
                && Patch == other.Patch
                && Revision == other.Revision;
        }

        /// <inheritdoc/> 
        public override int GetHashCode()
        {
            // Mixes all four parts in long arithmetic and then truncates to int. Versions that
            // compare equal hash equally, since SegmentCount is excluded here too.
            return (int)((((Major * 397) ^ Minor) * 397 ^ Patch) * 397 ^ Revision);
        }

        /// <summary>
        /// Extends the semantic version structure with maximum segments visible.
        /// </summary>
        public SemanticVersion MaximumVersion()
        {
            // Parts that were not given become long.MaxValue, so a short version stands for its
            // highest possible match. "2.1" gives 2.1.MaxValue.MaxValue, which is at least every
            // 2.1.x.y.
            return new SemanticVersion(
                SegmentCount >= 1 ? Major : long.MaxValue,
                SegmentCount >= 2 ? Minor : long.MaxValue,
                SegmentCount >= 3 ? Patch : long.MaxValue,
                SegmentCount == 4 ? Revision : long.MaxValue,
                MaximumSegments);
        }

        /// <inheritdoc/> 
        public int CompareTo(SemanticVersion other)
        {
            // Any instance is greater than null.
            if (other is null)
            {
                return 1;
            }

            // Parts are compared from most to least significant. The first difference decides and
            // unset parts count as 0.
            var result = Major.CompareTo(other.Major);

            if (result != 0)
            {
                return result;
            }

            result = Minor.CompareTo(other.Minor);

            if (result != 0)
            {
                return result;
            }

            result = Patch.CompareTo(other.Patch);
            return result != 0 ? result : Revision.CompareTo(other.Revision);
        }

        /// <inheritdoc/> 
        public override string ToString()
        {
            return ToString(false);
        }

        /// <inheritdoc/> 
        public string ToString(bool minimal)
        {
            // The full form always prints four parts. The minimal form prints SegmentCount parts,
            // and a count of 0 reaches the default branch below.
            return ToString(minimal ? SegmentCount : 4);
        }

        /// <summary>
        /// Converts the semantic version structure into its string representation containing specified count of segments.
        /// </summary>
        /// <param name="segments">How many segments to include in version string.</param>
        /// <returns>The version string.</returns>
        /// <exception cref="ArgumentOutOfRangeException"> If the given segments count are out of range <see cref="SegmentCount"/>.</exception>
        public string ToString(int segments)
        {
            // Only 1 to 4 segments can be formatted. Other values throw, even when the fields hold
            // data.
            switch (segments)
            {
                case 1:
                    return $@"{Major}";
                case 2:
                    return $@"{Major}.{Minor}";
                case 3:
                    return $@"{Major}.{Minor}.{Patch}";
                case 4:
                    return $@"{Major}.{Minor}.{Patch}.{Revision}";
                default:
                    throw new ArgumentOutOfRangeException(nameof(segments), segments, $"Unable to format '{segments}' segments on the version.");
            }
        }
    }
}
