namespace Dratavo.NetStandard.Utils
{
    using System;
    using System.Text.RegularExpressions;

    /// <summary>
    /// Text helpers.
    /// </summary>
    public static class TextUtils
    {
        /// <summary>
        /// Splits the text at the first separator that stands as a word of its own (whitespace or
        /// the text's ends on both sides), e.g. "a -- b" with "--" gives ("a", "b"), while
        /// "a --b" is not split. Returns null when the text is null or holds no such separator;
        /// a blank half is returned as null.
        /// </summary>
        public static Tuple<string, string> Separate(string text, string separator)
        {
            if (string.IsNullOrWhiteSpace(separator)) throw new ArgumentException(nameof(separator));
            if (text == null) return null;

            var match = Regex.Match(text, @"(?<!\S)" + Regex.Escape(separator) + @"(?!\S)");
            return match.Success
                ? Tuple.Create(NullIfBlank(text.Substring(0, match.Index)), NullIfBlank(text.Substring(match.Index + match.Length)))
                : null;
        }

        /// <summary>
        /// Base64 of <paramref name="bits"/> random bits from the system CSPRNG (128 gives a 16-byte AES key).
        /// </summary>
        public static string GetRandomBase64Text(int bits)
        {
            if (bits <= 0 || bits % 8 != 0) throw new ArgumentOutOfRangeException(nameof(bits));
            var bytes = new byte[bits / 8];
            using (var random = System.Security.Cryptography.RandomNumberGenerator.Create()) random.GetBytes(bytes);
            return Convert.ToBase64String(bytes);
        }

        private static string NullIfBlank(string text) => string.IsNullOrWhiteSpace(text) ? null : text.Trim();
    }
}
