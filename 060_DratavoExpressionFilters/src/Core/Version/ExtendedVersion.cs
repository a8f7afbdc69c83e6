using System;
using System.Text;

namespace Dratavo.ExpressionFilters.Core.Version
{
    /// <summary>
    /// Ensures comparability for <see cref="Version"/> type is used to enforece the correct order for filters.
    /// </summary>
    public class ExtendedVersion : IComparable<ExtendedVersion>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ExtendedVersion"/> type.
        /// </summary>
        /// <param name="versionString"> The extracted version string from the resource. </param>
        /// <param name="semanticVersion"> The normalized version string. <see cref="SemanticVersion"/>. </param>
        public ExtendedVersion(string versionString, SemanticVersion semanticVersion)
        {
            // The raw text is kept apart from the parsed value. It breaks ties in CompareTo and
            // feeds GetHashCode.
            VersionString = versionString ?? throw new ArgumentNullException(nameof(versionString));
            Version = semanticVersion ?? throw new ArgumentNullException(nameof(semanticVersion));
        }

        /// <summary>
        /// The extracted version string from the resource. <see cref="VersionString"/>.
        /// </summary>
        public string VersionString { get; }

        /// <summary>
        /// The semantic Version structure of the extended version. <see cref="Version"/>.
        /// </summary>
        public SemanticVersion Version { get; }

        /// <summary>
        /// Less than condition.
        /// </summary>
        public static bool operator <(ExtendedVersion left, ExtendedVersion right)
        {
            // Null sorts below every instance: null < x is true for any non-null x, and null <
            // null is false.
            return left is null ? right is not null : left.CompareTo(right) < 0;
        }

        /// <summary>
        /// Less than or equal condition.
        /// </summary>
        public static bool operator <=(ExtendedVersion left, ExtendedVersion right)
        {
            // Null is less than or equal to everything, including null.
            return left is null || left.CompareTo(right) <= 0;
        }

        /// <summary>
        /// Greater than condition.
        /// </summary>
        public static bool operator >(ExtendedVersion left, ExtendedVersion right)
        {
            // Null is never greater than anything.
            return left is not null && left.CompareTo(right) > 0;
        }

        /// <summary>
        /// Greater than or equal condition.
        /// </summary>
        public static bool operator >=(ExtendedVersion left, ExtendedVersion right)
        {
            // Null is greater than or equal only to null.
            return left is null ? right is null : left.CompareTo(right) >= 0;
        }

        /// <summary>
        /// Equals comparison condition.
        /// </summary>
        public static bool operator ==(ExtendedVersion left, ExtendedVersion right)
        {
            // Null equals only null. Otherwise equality means CompareTo returns 0, so both the
            // numeric version and the display text must match.
            return left is null ? right is null : left.Equals(right);
        }

        /// <summary>
        /// Not equals comparison condition.
        /// </summary>
        public static bool operator !=(ExtendedVersion left, ExtendedVersion right)
        {
            return !(left == right);
        }

        /// <summary>
        /// Tries to parse the given input string into an <see cref="ExtendedVersion"/> structure.
        /// </summary>
        /// <param name="input">The version string. It can be extended with additional letters or signs.</param>
        /// <param name="result">
        /// The result parameter contains the <see cref="ExtendedVersion"/> instance.
        /// If the inputis <see langword="null"/> or not valid version, then it will contain <see langword="null"/>.
        /// </param>
        /// <returns>
        /// Returns <see langword="true"/> if the input val successful.
        /// <see langword="false"/> if the parsing wasn't successful.
        /// </returns>
        public static bool TryParse(string input, out ExtendedVersion result)
        {
            // Input with no ASCII digits becomes an empty string. Splitting "" gives one empty
            // segment, which fails the numeric parse, so TryParse returns false.
            var version = NormalizeVersion(input);

            // The parsed value comes from the digit-only form, while the stored text comes from
            // the raw input. "2019.1p2 [4.0.030319]" is parsed as "2019.1.2.4" but keeps the text
            // "2019.1P2 [4.0.030319]".
            if (SemanticVersion.TryParse(version, out var semVer))
            {
                // The version normalized to a common, logically comparable format.
                result = new ExtendedVersion(NormalizeVersionString(input), semVer);
                return true;
            }

            // On failure the out value is null, unlike SemanticVersion.TryParse, which hands back
            // its default instance.
            result = null;
            return false;
        }

        /// <summary>
        /// Normalizes the verion. The resulting normalized version string is a valid semantic version string format.
        /// 
        /// The original version extended information is removed.
        /// e.g. "2019.1p2 [4.0.030319]" would return "2019.1.2.4" as a result.
        /// </summary>
        /// <param name="s">The version string.</param>
        /// <returns>The normalized version string</returns>
        public static string NormalizeVersion(string s)
        {
            // NOTE: The version string (e.g. 9.0.2.23 preview4 (9.2.5.2938)) needs to be converted to semantic version
            // standards.
            // Scan all versions and versions with 5 digits is a rare occasion, therefore we keep it simple
            // for the comparison. Maximum 4 digits and separating them with dots.

            if (s == null)
            {
                // Null maps to "", which SemanticVersion.TryParse rejects.
                return string.Empty;
            }

            // Each run of ASCII digits becomes one segment and any other characters act as
            // separators. Trace for "2019.1p2 [4.0.030319]": the runs 2019, 1, 2 and 4 give
            // "2019.1.2.4". The dot after the 4 then stops the scan.
            var s1 = new StringBuilder(s.Length);
            var digit = false;
            // Counts the digit runs seen so far, i.e. the number of segments started.
            var separator = 0;

            foreach (var c in s)
            {
                // This is a plus symbol or beginning of the build number, which is irrelevant
                // for the comparison.
                if (c == '+')
                {
                    // Everything after the first '+' is ignored, even digits. "1.2+345" becomes
                    // "1.2".
                    break;
                }

                // Only ASCII 0-9 count. Other Unicode digits are treated as separators.
                if (!char.IsAsciiDigit(c))
                {
                    digit = false;

                    // We found a letter that is irrelevant now. We keep all digits, dots and separators.
                    // Max 4 max segments = 3 dots
                    if (separator == 4)
                    {
                        break;
                    }

                    continue;
                }

                // The first digit of a new run adds a dot before it, except for the first run.
                // This prevents a leading dot.
                if (!digit)
                {
                    // Exclude first extra dots.
                    if (separator > 0)
                    {
                        s1.Append('.');
                    }
                    separator++;
                }

                digit = true;
                // Leading zeros are kept. SemanticVersion parses "030319" as 30319.
                s1.Append(c);
            }
            return s1.ToString();
        }

        /// <summary>
        /// To normalize version string (for display purposes).
        /// </summary>
        /// <param name="s">The input string.</param>
        /// <returns>The normalized string.</returns>
        public static string NormalizeVersionString(string s)
        {
            if (s == null)
            {
                return string.Empty;
            }

            var s1 = new StringBuilder(s.Length);
            // Only the space character is collapsed. Tabs and other whitespace pass through
            // unchanged.
            var previousSpace = false;

            foreach (var c in s)
            {
                if (c == ' ')
                {
                    // Exclude extra space characters from the input string.
                    if (previousSpace)
                    {
                        // Runs of spaces shrink to one: "1.0   beta" becomes "1.0 beta".
                        continue;
                    }

                    previousSpace = true;
                }
                else
                {
                    previousSpace = false;
                }

                s1.Append(c);
            }

            // Upper-casing makes display texts that differ only in letter case compare equal. Trim
            // then drops the single space that may remain at either end.
            var v = s1.ToString().ToUpperInvariant();
            return v.Trim();
        }

        /// <inheritdoc/> 
        public int CompareTo(ExtendedVersion other)
        {
            // Any instance sorts above null, matching the static operators.
            if (other is null)
            {
                return 1;
            }

            var result = Version.CompareTo(other.Version);

            return result == 0 ? string.Compare(VersionString, other.VersionString, StringComparison.Ordinal) : result;
        }

        /// <inheritdoc/> 
        public bool Equals(ExtendedVersion other)
        {
            return CompareTo(other) == 0;
        }

        /// <inheritdoc/> 
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            if (obj is null)
            {
                return false;
            }

            // A non-ExtendedVersion becomes null, and CompareTo(null) is 1, so the result is
            // false.
            return Equals(obj as ExtendedVersion);
        }

        /// <inheritdoc/> 
        public override int GetHashCode()
        {
            // The hash covers both parts compared by Equals, so objects that are equal hash
            // equally.
            return HashCode.Combine(Version, VersionString);
        }

        /// <inheritdoc/> 
        public override string ToString()
        {
            // Prints all four segments, then the display text, e.g. "2019.1.2.4 [2019.1P2
            // [4.0.030319]]".
            return $"{Version} [{VersionString}]";
        }
    }
}
