/*
 * Token carrying the text of a name read from the filter.
 */
using System;

namespace Dratavo.ExpressionFilters.Implementation.Filter.Core.Tokens
{
    internal sealed class Identifier : FilterToken
    {
        public Identifier(string id) : base(FilterTokenType.Identifier)
        {
            // Empty or whitespace-only names are refused, so Id always holds visible text.
            if (string.IsNullOrWhiteSpace(id))
            {
                throw new ArgumentException("Identifier can not be NULL or whitespace.");
            }

            Id = id;
        }

        public string Id { get; }
    }
}
