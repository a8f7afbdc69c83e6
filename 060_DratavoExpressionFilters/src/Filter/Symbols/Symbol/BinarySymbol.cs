/*
 * Declares a symbol whose type is always SymbolTypes.Binary, named by the caller.
 */
namespace Dratavo.ExpressionFilters.Filter.Symbols.Symbol
{
    /// <summary>
    /// Binary symbol.
    /// </summary>
    public sealed class BinarySymbol : Symbol
    {
        public BinarySymbol(string name) : base(name, SymbolTypes.Binary)
        {
        }
    }
}
