/*
 * Turns operator tokens into the library's comparison operators. IsComparisonOperator answers for
 * one token type with a lookup in a fixed set, after rejecting Unknown and values outside the
 * enum. ToOperator takes the whole run of token types that forms one operator, such as NOT,
 * STARTS, WITH. It scans a table of known sequences for one of the same length whose types are
 * equal position by position, returning that entry's operator or throwing FilterException. Both
 * are extension methods, and both tables are built once by static initialisers and never change
 * afterwards.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using Dratavo.ExpressionFilters.Exception;
using Dratavo.ExpressionFilters.Filter.Operators;
using Dratavo.ExpressionFilters.Implementation.Filter.Core.Tokens;

namespace Dratavo.ExpressionFilters.Implementation.Filter.Core.Operators
{
    internal static class OperatorMapper
    {
        /// <summary>
        /// Lists the token types that may appear inside an operator. Not is absent, so
        /// IsComparisonOperator returns false for NOT even though NOT begins many sequences in
        /// OperatorMap; Null, Tilde and the time units are absent too. A true result does not prove
        /// that ToOperator will accept that token on its own.
        /// </summary>
        private static readonly ImmutableHashSet<FilterTokenType> ComparisonOperatorTokens =
            new[]
            {
                FilterTokenType.Equality,
                FilterTokenType.NotEquality,
                FilterTokenType.GreaterOrEquals,
                FilterTokenType.Greater,
                FilterTokenType.LessOrEquals,
                FilterTokenType.Less,
                FilterTokenType.Contains,
                FilterTokenType.Starts,
                FilterTokenType.With,
                FilterTokenType.In,
                FilterTokenType.Between,
                FilterTokenType.Has,
                FilterTokenType.Ends,
                FilterTokenType.Within,
                FilterTokenType.Is
            }.ToImmutableHashSet();

        /// <summary>
        /// Holds every known operator spelling as a token sequence. No two entries hold the same
        /// sequence, so the first-match scan in ToOperator gives the same result whatever the
        /// order; a duplicate added later would never be reached. Several sequences share one
        /// operator; for example, WITHIN, WITHIN DAYS and WITHIN DAYS ~ all give Within.
        /// </summary>
        private static readonly ImmutableArray<TokenSequence> OperatorMap = new[]
        {
            new TokenSequence {
                Tokens = new[] { FilterTokenType.Equality },
                ComparisonOperator = ComparisonOperators.Equal
            },
            new TokenSequence {
                Tokens = new[] { FilterTokenType.NotEquality },
                ComparisonOperator = ComparisonOperators.NotEqual
            },
            new TokenSequence {
                Tokens = new[] { FilterTokenType.GreaterOrEquals },
                ComparisonOperator = ComparisonOperators.GreaterThanOrEqual
            },
            new TokenSequence {
                Tokens = new[] { FilterTokenType.Greater },
                ComparisonOperator = ComparisonOperators.GreaterThan
            },
            new TokenSequence {
                Tokens = new[] { FilterTokenType.LessOrEquals },
                ComparisonOperator = ComparisonOperators.LessThanOrEqual
            },
            new TokenSequence {
                Tokens = new[] { FilterTokenType.Less },
                ComparisonOperator = ComparisonOperators.LessThan
            },
            new TokenSequence {
                Tokens = new[] { FilterTokenType.Contains },
                ComparisonOperator = ComparisonOperators.Contains
            },
            new TokenSequence {
                Tokens = new[] { FilterTokenType.Starts, FilterTokenType.With },
                ComparisonOperator = ComparisonOperators.StartsWith
            },
            new TokenSequence {
                Tokens = new[] { FilterTokenType.Not, FilterTokenType.Starts, FilterTokenType.With },
                ComparisonOperator = ComparisonOperators.NotStartsWith
            },
            new TokenSequence {
                Tokens = new[] { FilterTokenType.Between },
                ComparisonOperator = ComparisonOperators.Between
            },
            new TokenSequence {
                Tokens = new[] { FilterTokenType.Not, FilterTokenType.Between },
                ComparisonOperator = ComparisonOperators.NotBetween
            },
            new TokenSequence {
                Tokens = new[] { FilterTokenType.Is, FilterTokenType.Null },
                ComparisonOperator = ComparisonOperators.IsNull
            },
            new TokenSequence {
                Tokens = new[] { FilterTokenType.Is, FilterTokenType.Not, FilterTokenType.Null },
                ComparisonOperator = ComparisonOperators.IsNotNull
            },
            new TokenSequence {
                Tokens = new[] { FilterTokenType.In },
                ComparisonOperator = ComparisonOperators.In
            },
            new TokenSequence {
                Tokens = new[] { FilterTokenType.Not, FilterTokenType.In },
                ComparisonOperator = ComparisonOperators.NotIn
            },
            // HAS (a join) and a lone WITH name no comparison operator, so they are left unmapped
            // and rejected below. The parser reads the WITHIN amount and unit itself, so WITHIN
            // maps on its own; the unit sequences that follow are never gathered by the parser.
            new TokenSequence {
                Tokens = new[] { FilterTokenType.Within },
                ComparisonOperator = ComparisonOperators.Within
            },
            new TokenSequence {
                Tokens = new[] { FilterTokenType.Not, FilterTokenType.Within },
                ComparisonOperator = ComparisonOperators.NotWithin
            },
            new TokenSequence {
                Tokens = new[] { FilterTokenType.Ends, FilterTokenType.With },
                ComparisonOperator = ComparisonOperators.EndsWith
            },
            new TokenSequence {
                Tokens = new[] { FilterTokenType.Not, FilterTokenType.Ends, FilterTokenType.With },
                ComparisonOperator = ComparisonOperators.NotEndsWith
            },
            new TokenSequence {
                Tokens = new[] { FilterTokenType.Within, FilterTokenType.Hours },
                ComparisonOperator = ComparisonOperators.Within
            },
            new TokenSequence {
                Tokens = new[] { FilterTokenType.Within, FilterTokenType.Days },
                ComparisonOperator = ComparisonOperators.Within
            },
            new TokenSequence {
                Tokens = new[] { FilterTokenType.Within, FilterTokenType.Weeks },
                ComparisonOperator = ComparisonOperators.Within
            },
            new TokenSequence {
                Tokens = new[] { FilterTokenType.Within, FilterTokenType.Months },
                ComparisonOperator = ComparisonOperators.Within
            },
            new TokenSequence {
                Tokens = new[] { FilterTokenType.Within, FilterTokenType.Years },
                ComparisonOperator = ComparisonOperators.Within
            },
            new TokenSequence {
                Tokens = new[] { FilterTokenType.Within, FilterTokenType.Hours, FilterTokenType.Tilde },
                ComparisonOperator = ComparisonOperators.Within
            },
            new TokenSequence {
                Tokens = new[] { FilterTokenType.Within, FilterTokenType.Days, FilterTokenType.Tilde },
                ComparisonOperator = ComparisonOperators.Within
            },
            new TokenSequence {
                Tokens = new[] { FilterTokenType.Within, FilterTokenType.Weeks, FilterTokenType.Tilde },
                ComparisonOperator = ComparisonOperators.Within
            },
            new TokenSequence {
                Tokens = new[] { FilterTokenType.Within, FilterTokenType.Months, FilterTokenType.Tilde },
                ComparisonOperator = ComparisonOperators.Within
            },
            new TokenSequence {
                Tokens = new[] { FilterTokenType.Within, FilterTokenType.Years, FilterTokenType.Tilde },
                ComparisonOperator = ComparisonOperators.Within
            },
            new TokenSequence {
                Tokens = new[] { FilterTokenType.Not, FilterTokenType.Within, FilterTokenType.Hours },
                ComparisonOperator = ComparisonOperators.NotWithin
            },
            new TokenSequence {
                Tokens = new[] { FilterTokenType.Not, FilterTokenType.Within, FilterTokenType.Days },
                ComparisonOperator = ComparisonOperators.NotWithin
            },
            new TokenSequence {
                Tokens = new[] { FilterTokenType.Not, FilterTokenType.Within, FilterTokenType.Weeks },
                ComparisonOperator = ComparisonOperators.NotWithin
            },
            new TokenSequence {
                Tokens = new[] { FilterTokenType.Not, FilterTokenType.Within, FilterTokenType.Months },
                ComparisonOperator = ComparisonOperators.NotWithin
            },
            new TokenSequence {
                Tokens = new[] { FilterTokenType.Not, FilterTokenType.Within, FilterTokenType.Years },
                ComparisonOperator = ComparisonOperators.NotWithin
            },
            new TokenSequence {
                Tokens = new[] { FilterTokenType.Not, FilterTokenType.Within, FilterTokenType.Hours,
                    FilterTokenType.Tilde },
                ComparisonOperator = ComparisonOperators.NotWithin
            },
            new TokenSequence {
                Tokens = new[] { FilterTokenType.Not, FilterTokenType.Within, FilterTokenType.Days,
                    FilterTokenType.Tilde },
                ComparisonOperator = ComparisonOperators.NotWithin
            },
            new TokenSequence {
                Tokens = new[] { FilterTokenType.Not, FilterTokenType.Within, FilterTokenType.Weeks,
                    FilterTokenType.Tilde },
                ComparisonOperator = ComparisonOperators.NotWithin
            },
            new TokenSequence {
                Tokens = new[] { FilterTokenType.Not, FilterTokenType.Within, FilterTokenType.Months,
                    FilterTokenType.Tilde },
                ComparisonOperator = ComparisonOperators.NotWithin
            },
            new TokenSequence {
                Tokens = new[] { FilterTokenType.Not, FilterTokenType.Within, FilterTokenType.Years,
                    FilterTokenType.Tilde },
                ComparisonOperator = ComparisonOperators.NotWithin
            }
        }.ToImmutableArray();

        /// <summary>
        /// Answers whether a single token type belongs in an operator. Unknown (0), or any cast
        /// value that names no member such as (FilterTokenType)99, throws ArgumentException instead
        /// of returning false, so callers must pass only types taken from real tokens.
        /// </summary>
        public static bool IsComparisonOperator(this FilterTokenType tokenType)
        {
            // Enum.IsDefined checks the value against the declared members. The explicit Unknown
            // test is still needed because 0 is declared and would pass that check.
            if (tokenType == FilterTokenType.Unknown || !Enum.IsDefined(typeof(FilterTokenType), tokenType))
            {
                throw new ArgumentException("Invalid token type specified.", nameof(tokenType));
            }

            // This is a hash set lookup; for example, Greater gives true and Identifier gives
            // false.
            return ComparisonOperatorTokens.Contains(tokenType);
        }

        /// <summary>
        /// Maps the complete token run of one operator to its ComparisonOperators value. The array
        /// must hold exactly the operator's tokens in source order, with no operands: [Not,
        /// Between] gives NotBetween, but [Between, Not] or [Not] throw FilterException. An empty
        /// array also throws, because no table entry has length zero.
        /// </summary>
        public static ComparisonOperators ToOperator(
            this FilterTokenType[] operatorTokenTypes)
        {
            // A null array is an argument error, whereas a sequence that is merely unknown is
            // reported as FilterException below.
            if (operatorTokenTypes == null)
            {
                throw new ArgumentNullException(nameof(operatorTokenTypes));
            }

            foreach (var tokenSequence in OperatorMap)
            {
                // Skipping entries of a different length keeps operatorTokenTypes[i] in the lambda
                // within bounds. It also stops a short input from matching the front of a longer
                // entry, such as [Within] against [Within, Days].
                if (tokenSequence.Tokens.Length != operatorTokenTypes.Length)
                {
                    continue;
                }

                // Where collects the positions whose types differ, and Any stops at the first one;
                // negating the result gives true only when all positions agree. Example: input
                // [Ends, With] against entry [Starts, With] differs at index 0, so matches is
                // false and the scan moves on until it reaches the EndsWith entry.
                var matches = !tokenSequence.Tokens
                    .Where( (t, i) => t != operatorTokenTypes[i])
                    .Any();

                if (matches)
                {
                    return tokenSequence.ComparisonOperator;
                }
            }

            // Reached only when no entry matched. The message joins the enum names with commas, so
            // [Is, Not] yields 'Is,Not', because it differs from [Is, Null] at index 1.
            throw new FilterException
                ($"Token Sequence '{string.Join(",", operatorTokenTypes.Select(o => o.ToString()))}' does not map to an operator.");
        }

        /// <summary>
        /// Pairs one token sequence with its operator. It is private and is filled in only by the
        /// OperatorMap initialiser.
        /// </summary>
        private sealed class TokenSequence
        {
            public ComparisonOperators ComparisonOperator { get; set; }

            public FilterTokenType[] Tokens { get; set; }
        }
    }
}
