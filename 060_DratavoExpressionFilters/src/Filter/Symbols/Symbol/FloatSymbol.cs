/*
 * Declares a symbol whose type is always SymbolTypes.Float, with the name the caller gives.
 */
using System;

namespace Dratavo.ExpressionFilters.Filter.Symbols.Symbol
{
    /// <summary>
    /// Float symbol.
    /// </summary>
    public sealed class FloatSymbol : Symbol
    {
        public FloatSymbol(String name) : base(name, SymbolTypes.Float)
        {
        }
    }
}
