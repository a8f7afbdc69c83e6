/*
 * Declares the contract for building a filter expression from lexed tokens, with an ISymbolTable
 * supplied alongside them on each call.
 */
using Dratavo.ExpressionFilters.Filter.Expression;
using Dratavo.ExpressionFilters.Filter.Symbols;
using Dratavo.ExpressionFilters.Implementation.Filter.Core.Tokens;

namespace Dratavo.ExpressionFilters.Implementation.Filter.Parser
{
    internal interface IFilterParser
    {
        IFilterExpression Parse(FilterToken[] tokens, ISymbolTable symbols);
    }
}
