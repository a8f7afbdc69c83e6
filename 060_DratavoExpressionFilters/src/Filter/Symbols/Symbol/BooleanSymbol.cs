/*
 * Declares a symbol whose type is always SymbolTypes.Boolean, named by the caller.
 */
namespace Dratavo.ExpressionFilters.Filter.Symbols.Symbol
{
    /// <summary>
    /// Boolean symbol.
    /// </summary>
    public sealed class BooleanSymbol : Symbol
    {
        public BooleanSymbol (string name) : base(name, SymbolTypes.Boolean)
        {
        }
    }
}
