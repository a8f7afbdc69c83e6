/*
 * Classifies a literal as numeric or string, with Unknown as the zero default.
 */
namespace Dratavo.ExpressionFilters.Implementation.Filter.Core.Tokens
{
    internal enum LiteralType
    {
        Unknown = 0,

        Numeric,
        String
    }
}
