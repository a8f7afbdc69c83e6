/*
 * Operator or reserved-word token whose kind is its whole meaning.
 */
namespace Dratavo.ExpressionFilters.Implementation.Filter.Core.Tokens
{
    internal sealed class Keyword : FilterToken
    {
        public Keyword(FilterTokenType type) : base(type)
        {
        }
    }
}
