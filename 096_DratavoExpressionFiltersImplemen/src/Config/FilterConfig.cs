/*
 * Holds the characters and keyword spellings of the filter language as constants in one place.
 * Multi-word keywords are built by joining single keywords with one space. For example,
 * NotStartsWithKeyword evaluates to "NOT STARTS WITH" and NotBetween to "NOT BETWEEN". A change to
 * a single keyword therefore carries into every composed form that references it.
 */
namespace Dratavo.ExpressionFilters.Implementation.Filter.Config
{
    internal static class FilterConfig
    {
        public const char LiteralDelimiter = '.';
        public const char ArrayDelimiter = ',';
        public const char Minus = '-';
        public const char Plus = '+';

        public const string TrueKeyword = "TRUE";
        public const string FalseKeyword = "FALSE";
        public const string NotKeyword = "NOT";
        public const string AndKeyword = "AND";
        public const string OrKeyword = "OR";
        public const string StartsKeyword = "STARTS";
        /// <summary>
        /// WithKeyword is declared two lines below, which is valid because C# evaluates constants
        /// regardless of declaration order; the value is "STARTS WITH".
        /// </summary>
        public const string StartsWithKeyword = StartsKeyword + " " + WithKeyword;
        public const string NotStartsWithKeyword = NotKeyword + " " + StartsKeyword + " " + WithKeyword;
        public const string WithKeyword = "WITH";
        public const string BetweenKeyword = "BETWEEN";
        public const string NotBetween = NotKeyword + " " + BetweenKeyword;
        public const string ContainsKeyword = "CONTAINS";
        public const string NotContainsKeyword = NotKeyword + " " + ContainsKeyword; 
        public const string EndsKeyword = "ENDS";
        public const string EndsWithKeyword = EndsKeyword + " " + WithKeyword;
        public const string NotEndsWithKeyword = NotKeyword + " " + EndsKeyword + " " + WithKeyword;
        public const string WithinKeyword = "WITHIN";
        public const string NotWithinKeyword = NotKeyword + " " + WithinKeyword;
        public const string HoursKeyword = "HOURS";
        public const string DaysKeyword = "DAYS";
        public const string WeeksKeyword = "WEEKS";
        public const string MonthsKeyword = "MONTHS";
        public const string YearsKeyword = "YEARS";
        public const string ByteKeyword = "B";
        public const string KiloByteKeyword = "KB";
        public const string MegaByteKeyword = "MB";
        public const string GigaByteKeyword = "GB";
        public const string TeraByteKeyword = "TB";
        public const string InKeyword = "IN";
        /// <summary>
        /// The "NOT " prefix is written out here rather than taken from NotKeyword. The value is
        /// still "NOT IN", but editing NotKeyword would not change it.
        /// </summary>
        public const string NotInKeyword = "NOT " + InKeyword;
        public const string HasKeyword = "HAS";
        public const string NotEqual = "<>";
        public const char BracketOpen = '(';
        public const char BracketClose = ')';
        public const char Equality = '=';
        public const char Tilde = '~';
        public const char Greater = '>';
        public const string GreaterOrEquals = ">=";
        public const char Less = '<';
        public const string LessOrEquals = "<=";
        public const string Is = "IS";
        public const string Null = "NULL";
        /// <summary>
        /// Both null forms are literal strings and are not built from Is, NotKeyword and Null, so
        /// they must be kept in step by hand.
        /// </summary>
        public const string IsNull = "IS NULL";
        public const string IsNotNull = "IS NOT NULL";

        public static readonly char[] StringTerminators = new[] { '\'', '`' };
        /// <summary>
        /// The '.' here is the same character as LiteralDelimiter.
        /// </summary>
        public static readonly char[] IdentifierExtraTokens = new[] { '.', '_', '-' };
    }
}
