/*
 * Declares a symbol whose type is always SymbolTypes.Integer, with the name the caller gives.
 */
using System;

namespace Dratavo.ExpressionFilters.Filter.Symbols.Symbol
{
    /// <summary>
    /// Integer symbol.
    /// </summary>
    public sealed class IntegerSymbol : Symbol
    {
        public IntegerSymbol(String name) : base(name, SymbolTypes.Integer)
        {
        }
    }
}
