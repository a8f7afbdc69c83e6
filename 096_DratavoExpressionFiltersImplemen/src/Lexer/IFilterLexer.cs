/*
 * Declares the contract for splitting a filter string into an array of tokens.
 */
using Dratavo.ExpressionFilters.Implementation.Filter.Core.Tokens;

namespace Dratavo.ExpressionFilters.Implementation.Filter.Lexer
{
    internal interface IFilterLexer
    {
        FilterToken[] Lex(string filter);
    }
}
