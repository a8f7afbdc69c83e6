/*
 * Declares a symbol whose type is always SymbolTypes.Byte, named by the caller.
 */
namespace Dratavo.ExpressionFilters.Filter.Symbols.Symbol
{
    /// <summary>
    /// Byte symbol.
    /// </summary>
    public sealed class ByteSymbol : Symbol
    {
        public ByteSymbol(string name) : base(name, SymbolTypes.Byte)
        {
        }
    }
}
