/*
 * Splits the process command line at a separator and tokenises each half, keeping quoted spans as
 * single tokens.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Dratavo.NetStandard.Utils;

namespace Dratavo.Application
{
    public sealed class CommandLineArguments
    {
        /// <summary>
        /// Matches a single- or double-quoted span, where a backslash escapes the next character,
        /// or else a run of characters that are neither whitespace nor double quotes; quotes stay
        /// inside the token.
        /// </summary>
        private const string SplitRegex = @"([""'])(?:(?=(\\?))\2.)*?\1|[^\""\s]+";

        public static Tuple<string[], string[]> GetSplitArguments(string separator)
        {
            var arguments = TextUtils.Separate(Environment.CommandLine, separator);
            // A null result from Separate gives null; otherwise each half is tokenised on its own.
            return arguments == null
                ? null
                : Tuple.Create(GetTokens(arguments.Item1), GetTokens(arguments.Item2));
        }

        public static string[] GetTokens(string text)
        {
            return text == null
                ? null
                : new Regex(SplitRegex).Matches(text).Select(m => m.Value).ToArray();
        }
    }
}
