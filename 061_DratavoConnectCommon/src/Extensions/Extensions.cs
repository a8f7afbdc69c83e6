/*
 * Stateless extension helpers for rounding, stopwatch milliseconds, timestamp formatting,
 * day-boundary DateTimeOffsets, string truncation and first-character casing, path comparison and
 * page counting. No method holds state or needs a call order; the nullable ToStringISO overloads
 * and the day-boundary helpers delegate to their sibling overloads.
 */
namespace Dratavo.Connect.Common.Extensions
{
    public static class Extensions
    {
        #region Rounding

        /// <summary>
        /// Math.Round with only a digit count rounds midpoints to even, so 2.5 gives 2 and 3.5
        /// gives 4.
        /// </summary>
        public static double Round(this double num, int digits = 0)
        {
            return Math.Round(num, digits);
        }

        public static float Round(this float num, int digits = 0)
        {
            return MathF.Round(num, digits);
        }

        public static decimal Round(this decimal num, int digits = 0)
        {
            return Math.Round(num, digits);
        }

        #endregion Rounding

        #region Stopwatch
        public static double TotalMilliseconds(this System.Diagnostics.Stopwatch sw) => sw.Elapsed.TotalMilliseconds;

        #endregion Stopwatch

        #region DateTime

        /// <summary>
        /// Converts to UTC first so the literal Z suffix holds; 10:00 at +02:00 becomes
        /// 08:00:00.000Z.
        /// </summary>
        public static string ToStringISO(this DateTimeOffset dto)
            => dto.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss.fffZ");

        public static string ToStringISO(this DateTimeOffset? dto)
            => dto.HasValue
                ? dto.Value.ToStringISO()
                : "";

        /// <summary>
        /// No conversion and no Z here: the value is written as stored, whatever its Kind.
        /// </summary>
        public static string ToStringISO(this DateTime dto)
            => dto.ToString("yyyy-MM-ddTHH:mm:ss.fff");

        public static string ToStringISO(this DateTime? dto)
            => dto.HasValue
                ? dto.Value.ToStringISO()
                : "";

        public static bool IsNullOrWhiteSpace(this string value) => string.IsNullOrWhiteSpace(value);

        public static bool IsNotNull<T>(this T value) where T : class => value != null;

        /// <summary>
        /// The result can be three characters longer than length because of the ellipsis; "abcdef"
        /// with 3 gives "abc...".
        /// </summary>
        public static string TruncateTo(this string input, int length)
        {
            if (input.Length <= length)
            {
                return input;
            }
            return input[..length] + "...";
        }

        public static DateTimeOffset? ToFinalMomentOfDayLocal(this DateTimeOffset input)
            => input.ToMomentOfDayLocal(23, 59, 59);

        /// <summary>
        /// Starts at 00:00:01, so this and ToFinalMomentOfDayLocal bound 00:00:01 to 23:59:59 of
        /// the same calendar day.
        /// </summary>
        public static DateTimeOffset? ToStartingMomentOfDayLocal(this DateTimeOffset input)
             => input.ToMomentOfDayLocal(00, 00, 01);

        /// <summary>
        /// Keeps the input's own date and offset rather than the machine's zone, and the result is
        /// never null despite the nullable type.
        /// </summary>
        public static DateTimeOffset? ToMomentOfDayLocal(this DateTimeOffset original, int hour,
            int minute,
            int second)
            => new DateTimeOffset(original.Year, original.Month, original.Day, hour, minute, second, original.Offset);

        /// <summary>
        /// Null means no expiry date, so false; a value equal to now is not expired because Compare
        /// must be strictly positive.
        /// </summary>
        public static bool IsExpired(this DateTimeOffset? expiryDate)
        {
            if (expiryDate == null)
            {
                return false;
            }
            return DateTimeOffset.Compare(DateTimeOffset.UtcNow, expiryDate.Value) > 0;
        }
        #endregion DateTime
        #region String

        public static string FirstCharToUpper(this string input)
            => input.TransformFirstChar(x => x.ToUpper());

        public static string FirstCharToLower(this string input)
            => input.TransformFirstChar(x => x.ToLower());

        /// <summary>
        /// Only the first UTF-16 char is transformed and the rest kept as is: "hello" with ToUpper
        /// gives "H" + "ello".
        /// </summary>
        public static string TransformFirstChar(this string input, Func<string, string> transformation)
        {
            switch (input)
            {
                case null:
                    throw new ArgumentNullException(nameof(input));

                case "":
                    throw new ArgumentException($"{nameof(input)} cannot be empty", nameof(input));

                default:
                    return transformation(input[0].ToString()) + input[1..];
            }
        }

        #endregion String

        /// <summary>
        /// GetFullPath resolves relative paths against the current directory, and trailing
        /// backslashes are trimmed, so "C:\Temp\" and "c:\temp" compare equal.
        /// </summary>
        public static bool IsPathEqual(this string path1, string path2) =>
            string.Equals(
                Path.GetFullPath(path1).TrimEnd('\\'),
                Path.GetFullPath(path2).TrimEnd('\\'),
                StringComparison.InvariantCultureIgnoreCase);

        public static int DivideRoundUp(int totalItems, int itemsPerPage)
        {
            if (itemsPerPage <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(itemsPerPage));
            }

            // Ceiling division in integers: 10 items at 3 per page gives (10 + 2) / 3 = 4 pages.
            return (totalItems + itemsPerPage - 1) / itemsPerPage;
        }

        /// <summary>
        /// Convert a single array string containing array integers, separated by commas and surrounded by []
        /// and convert it to IEnumerable<int>
        /// </summary>
        public static IEnumerable<int> ConvertCsvToEnumerable(this string values) =>
            string.IsNullOrWhiteSpace(values)
                ? Enumerable.Empty<int>()
                : values.Trim('[', ']')
                    .Split(new[] { ","}, StringSplitOptions.RemoveEmptyEntries)
                    .Select(int.Parse);
    }
}
