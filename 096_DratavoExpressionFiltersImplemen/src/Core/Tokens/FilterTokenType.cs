/*
 * Enumerates the kinds of token a filter can hold, from identifiers and literals through
 * operators, keywords, brackets and time and size units, with explicit values from 0 to 37.
 */
namespace Dratavo.ExpressionFilters.Implementation.Filter.Core.Tokens
{
    internal enum FilterTokenType
    {
        /// <summary>
        /// Zero is the default for an unset value. IsComparisonOperator rejects it with
        /// ArgumentException.
        /// </summary>
        Unknown = 0,

        Identifier = 1,
        Literal = 2,

        Equality = 3,
        NotEquality = 4,
        GreaterOrEquals = 5,
        Greater = 6,
        LessOrEquals = 7,
        Less = 8,

        Not = 9,
        Contains = 10,
        Starts = 11,
        With = 12,
        In = 13,
        Within = 14,
        Ends = 15,
        Between = 16,
        Has = 17,
        And = 18,
        Or = 19,

        BracketOpen = 20,
        BracketClose = 21,

        True = 22,
        False = 23,

        Hours = 24,
        Days = 25,
        Weeks = 26,
        Months = 27,
        Years = 28,

        Bytes = 29,
        KiloBytes = 30,
        MegaBytes = 31,
        GigaBytes = 32,
        TeraBytes = 33,

        Tilde = 34,
        Delimiter = 35,
        Is = 36,
        Null = 37
    }
}
