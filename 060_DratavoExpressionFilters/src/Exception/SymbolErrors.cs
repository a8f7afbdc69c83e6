/*
 * Error categories for symbols, with Unknown as the zero default.
 */
namespace Dratavo.ExpressionFilters.Exception;

public enum SymbolErrors
{
    Unknown = 0,
    Table = 1,
    Ordinal = 2,
    Type = 3
}
