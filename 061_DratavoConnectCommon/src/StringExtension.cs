/*
 * Provides independent extension helpers for trimming, validating, splitting, filtering, parsing
 * and escaping strings; they share no state and none calls another. Several return their input
 * unchanged on null or empty input instead of throwing, and the character-scanning ones build
 * their output with a StringBuilder in a single pass.
 */
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Dratavo.Connect.Common.RegularExpressions;

namespace Dratavo.Connect.Common
{
    public static class StringExtension
    {
        public static string Truncate(this string value, int maxLength)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            // A string at or under maxLength is returned as the same instance; "abcdef" with 4
            // gives "abcd".
            return value.Length > maxLength ? value.Substring(0, maxLength) : value;
        }

        public static bool IsBase64(this string base64String)
        {
            // Whitespace is rejected up front because Convert.FromBase64String skips whitespace
            // and would otherwise accept it; the length test rejects anything not made of whole
            // 4-character groups, so length 8 passes it and length 6 does not.
            if (string.IsNullOrEmpty(base64String)
                || (base64String.Length % 4) != 0
                || base64String.Contains(" ")
                || base64String.Contains("\t")
                || base64String.Contains("\r")
                || base64String.Contains("\n"))
            {
                return false;
            }

            try
            {
                // Any decode failure, such as a character outside the base64 alphabet or misplaced
                // padding, is swallowed and reported as false.
                Convert.FromBase64String(base64String);
                return true;
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Remove the numerical characters (0-9) that are between square brackets, for example: "[0123456789]bcd[0123456789]"
        /// yields "bcd"; Also, non-numerical characters are kept as is, for example: "[012]a1b2c3[4]d[5]efghijklmnopqrstuvwxyz" yields
        /// "a1b2c3defghijklmnopqrstuvwxyz"
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static string RemoveNumericalCharactersBetweenSquareBrackets(this string input)
        {
            var result = new StringBuilder();
            // The flag tracks no nesting depth: in "[[1]2]" the first ']' clears it, so the result
            // is "[[]2]"; an unclosed '[' drops digits to the end of the string.
            var isSquareBrackets = false;

            foreach (var item in input)
            {
                switch (item)
                {
                    case '[':
                        isSquareBrackets = true;
                        result.Append(item);
                        break;
                    case ']':
                        isSquareBrackets = false;
                        result.Append(item);
                        break;
                    default:
                        // Brackets themselves are always kept; only digits seen while the flag is
                        // set are dropped.
                        if (!char.IsDigit(item) || !isSquareBrackets)
                        {
                            result.Append(item);
                        }

                        break;
                }
            }

            return result.ToString();
        }

        public static string SplitCamelCase(string source)
        {
            // The lookahead splits before an uppercase letter only when the next character is
            // neither uppercase nor the end, and never at position 0, so "ParseHTTPResponse" gives
            // "ParseHTTP Response" and "MyValue" gives "My Value".
            return string.Join(" ", Regex.Split(source, "(?<!^)(?=[A-Z](?![A-Z]|$))", RegexOptions.None, RegexMatchTimeout.Default));
        }

        public static string KeepOnlyEnglishLetters(this string source)
        {
            // Only ASCII letters survive, so digits, spaces and accented letters are removed:
            // "Café 1" becomes "Caf".
            return new string(source.Where(c => char.IsLetter(c) && (c is >= 'a' and <= 'z' or >= 'A' and <= 'Z')).ToArray());
        }

        public static string SplitPascalOrCamelCase(this string input, string separator = " ")
        {
            if (string.IsNullOrEmpty(input))
            {
                return input;
            }

            var builder = new StringBuilder();

            foreach (var c in input)
            {
                // Unlike SplitCamelCase, every uppercase letter gets a separator unless nothing
                // precedes it: "HTTPServer" becomes "H T T P Server" and "myValue" becomes "my
                // Value".
                if (char.IsUpper(c))
                {
                    if (builder.Length > 0)
                    {
                        builder.Append(separator);
                    }

                    builder.Append(c);
                }
                else
                {
                    builder.Append(c);
                }
            }

            return builder.ToString();
        }

        /// <summary>
        /// Returns null for null, empty or non-integer text, so "42" gives 42 but "4.2" gives null;
        /// the number is returned as parsed, with no unit conversion.
        /// </summary>
        public static int? ConvertSecondsToInt(this string timeInMs)
        {
            int? timeoutValue = null;

            if (!string.IsNullOrEmpty(timeInMs))
            {
                if (int.TryParse(timeInMs, out var parsedTimeoutValue))
                {
                    timeoutValue = parsedTimeoutValue;
                }
            }

            return timeoutValue;
        }

        public static string Escape(this string str, char[] toBeEscaped, string escapeSequence = "\\")
        {
            if (string.IsNullOrEmpty(str))
            {
                return str;
            }

            // The builder is created only on the first match, so input with nothing to escape is
            // returned as the same instance.
            StringBuilder strEscaped = null;
            var unprocessed = (ReadOnlySpan<char>)str;
            int got;

            // Each pass copies the text before the match, the escape sequence and the matched
            // character, then continues after it: "a.b" with '.' becomes "a\.b".
            while ((got = unprocessed.IndexOfAny(toBeEscaped)) >= 0)
            {
                (strEscaped ??= new StringBuilder()).Append(unprocessed[..got]).Append(escapeSequence).Append(unprocessed[got]);
                unprocessed = unprocessed[(got + 1)..];
            }

            return strEscaped?.Append(unprocessed).ToString() ?? str;
        }

        public static string TrimPrefix(this string original, string prefix)
        {
            if (original == null)
            {
                return null;
            }

            // Only one leading occurrence is removed: "abab" with prefix "ab" gives "ab".
            if (original.StartsWith(prefix) == false)
            {
                return original;
            }

            var len = prefix.Length;

            return original[len..];
        }
    }
}
