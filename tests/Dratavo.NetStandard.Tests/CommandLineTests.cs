using System;
using System.Linq;
using Dratavo.Application;
using Dratavo.NetStandard.Utils;
using Xunit;

namespace Dratavo.NetStandard.Tests
{
    public class CommandLineTests
    {
        [Fact]
        public void GetSplitArguments_SplitsOwnCommandLineAtSeparatorWord()
        {
            // This uses the test process's own command line and picks its second token as the
            // separator. It needs at least two tokens.
            var tokens = CommandLineArguments.GetTokens(Environment.CommandLine);
            var separator = tokens[1];

            var split = CommandLineArguments.GetSplitArguments(separator);

            Assert.Equal(tokens.Take(1), split.Item1);
            Assert.Equal(tokens.Skip(2), split.Item2);
            // A separator that is absent gives null.
            Assert.Null(CommandLineArguments.GetSplitArguments("--no-such-separator-" + Guid.NewGuid()));
        }

        [Fact]
        public void GetTokens_KeepsQuotedRunsWhole()
        {
            // Quote characters stay in the tokens, a backslash-escaped quote stays inside its
            // quoted run, and a double space yields no empty token.
            var tokens = CommandLineArguments.GetTokens(@"run  -x ""a b"" 'c \'d' e");
            Assert.Equal(new[] { "run", "-x", @"""a b""", @"'c \'d'", "e" }, tokens);
        }

        [Fact]
        public void Separate_SplitsOnlyAtStandaloneSeparator()
        {
            // "--b" does not match "--". A separator at the very end gives a null second part, and
            // no standalone separator gives null overall.
            Assert.Equal(Tuple.Create("a --b", "c d"), TextUtils.Separate("a --b -- c d", "--"));
            Assert.Equal(Tuple.Create("a", (string)null), TextUtils.Separate("a --", "--"));
            Assert.Null(TextUtils.Separate("a --b", "--"));
        }
    }
}
