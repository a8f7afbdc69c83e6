/*
 * Converts size text such as "10", "5 MB" or "2kb" into a byte count with 1024-based units, or
 * returns null when the text is blank or does not fit the pattern. A plain integer is tried first;
 * otherwise a generated regex captures the digits and an optional unit.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using Serilog;

namespace Dratavo.Connect.Common.Settings
{
    public partial class FileSizeConverter
    {
        public static long? ParseBytes(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return null;
            }

            value = value.Trim();

            // plain integer
            if (long.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var number))
            {
                return number;
            }

            Match m = StringFileSizeRegex().Match(value);
            if (!m.Success)
            {
                return null;
            }

            long num = long.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture);
            // No unit means bytes, so "512" and "512 b" both give 512.
            string unit = m.Groups[2].Value.Length == 0 ? "B" : m.Groups[2].Value.ToUpperInvariant();

            long mul = unit switch
            {
                "B" => 1L,
                "KB" => 1024L,
                "MB" => 1024L * 1024L,
                "GB" => 1024L * 1024L * 1024L,
                "TB" => 1024L * 1024L * 1024L * 1024L,
                "PB" => 1024L * 1024L * 1024L * 1024L * 1024L,
                _ => 1L
            };

            // For example, "3 GB" gives 3 * 1073741824 = 3221225472.
            return num * mul;
        }

        [GeneratedRegex(@"^\s*(\d+)\s*(B|KB|MB|GB|TB|PB)?\s*$", RegexOptions.IgnoreCase, "en-US")]
        private static partial Regex StringFileSizeRegex();
    }
}
