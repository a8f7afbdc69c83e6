/*
 * Declares a symbol whose type is always SymbolTypes.Long, with the name the caller gives.
 */
using System;

namespace Dratavo.ExpressionFilters.Filter.Symbols.Symbol
{
    /// <summary>
    /// Long symbol.
    /// </summary>
    public sealed class LongSymbol : Symbol
    {
        public LongSymbol(String name) : base(name, SymbolTypes.Long)
        {
        }
    }
}
