/*
 * Declares a symbol whose type is always SymbolTypes.Short, with the name the caller gives.
 */
using System;

namespace Dratavo.ExpressionFilters.Filter.Symbols.Symbol
{
    /// <summary>
    /// Short symbol.
    /// </summary>
    public sealed class ShortSymbol : Symbol
    {
        public ShortSymbol(String name) : base(name, SymbolTypes.Short)
        {
        }
    }
}
