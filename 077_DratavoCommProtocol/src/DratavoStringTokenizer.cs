using System.Collections.Generic;

namespace Dratavo.Comm.Protocol
{
    /// <summary>
    /// Splits key strings ("a=1;b=\"x;y\"") into tokens, as index and length into the source, without
    /// copying.
    /// </summary>
    internal static class DratavoStringTokenizer
    {
        /// <summary>
        /// Tokens between separators; a separator inside a quoted part does not split.
        /// </summary>
        public static IEnumerable<(int index, int length)> ParseTokens(string source, char separator, char quote, bool includeEmpty)
        {
            int start = 0;
            bool quoted = false;
            for (int i = 0; i <= source.Length; i++)
            {
                if (i < source.Length)
                {
                    char c = source[i];
                    if (c == quote)
                    {
                        quoted = !quoted;
                        continue;
                    }
                    if (quoted || c != separator)
                    {
                        continue;
                    }
                }
                if (includeEmpty || i > start)
                {
                    yield return (start, i - start);
                }
                start = i + 1;
            }
        }

        /// <summary>
        /// Narrows the range to exclude leading and trailing white space.
        /// </summary>
        public static void Trim(string source, ref int index, ref int length)
        {
            while (length > 0 && char.IsWhiteSpace(source[index]))
            {
                index++;
                length--;
            }
            while (length > 0 && char.IsWhiteSpace(source[index + length - 1]))
            {
                length--;
            }
        }

        /// <summary>
        /// Narrows a range enclosed in <paramref name="quote"/> to its inside; true when it was
        /// quoted.
        /// </summary>
        public static bool RemoveQuote(string source, ref int index, ref int length, char quote)
        {
            if (length >= 2 && source[index] == quote && source[index + length - 1] == quote)
            {
                index++;
                length -= 2;
                return true;
            }
            return false;
        }
    }
}
