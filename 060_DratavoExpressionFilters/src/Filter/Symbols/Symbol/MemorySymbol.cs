/*
 * Declares a symbol whose type is always SymbolTypes.Memory, with the name the caller gives.
 */
using System;

namespace Dratavo.ExpressionFilters.Filter.Symbols.Symbol
{
    /// <summary>
    /// Memory symbol.
    /// </summary>
    public sealed class MemorySymbol : Symbol
    {
        public MemorySymbol(String name) : base(name, SymbolTypes.Memory)
        {
        }
    }
}
