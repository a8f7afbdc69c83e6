/*
 * Base for all lexer tokens, holding a token kind that is fixed at construction.
 */
using System;

namespace Dratavo.ExpressionFilters.Implementation.Filter.Core.Tokens
{
    internal abstract class FilterToken
    {
        protected FilterToken(FilterTokenType tokenType)
        {
            // Rejects values outside the enum, such as a cast integer, and the Unknown kind.
            if (!Enum.IsDefined(typeof(FilterTokenType), tokenType) || tokenType == FilterTokenType.Unknown)
            {
                throw new ArgumentException($"Invalid filter token type specified '{tokenType}'.", nameof(tokenType));
            }

            TokenType = tokenType;
        }

        public FilterTokenType TokenType { get; }
    }
}
