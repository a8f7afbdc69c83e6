/*
 * Declares a symbol whose type is always SymbolTypes.String, with the name the caller gives.
 */
using System;

namespace Dratavo.ExpressionFilters.Filter.Symbols.Symbol
{
    /// <summary>
    /// String symbol.
    /// </summary>
    public sealed class StringSymbol : Symbol
    {
        public StringSymbol(String name) : base(name, SymbolTypes.String)
        {
        }
    }
}
