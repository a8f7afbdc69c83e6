/*
 * Declares a symbol whose type is always SymbolTypes.Date, named by the caller.
 */
namespace Dratavo.ExpressionFilters.Filter.Symbols.Symbol
{
    /// <summary>
    /// Date symbol.
    /// </summary>
    public sealed class DateSymbol : Symbol
    {
        public DateSymbol (string name) : base(name, SymbolTypes.Date)
        {
        }
    }
}
