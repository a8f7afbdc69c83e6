using System.Collections.Immutable;
using Dratavo.ExpressionFilters.Filter.Operators;
using Dratavo.ExpressionFilters.Filter.Symbols.Symbol;

namespace Dratavo.ExpressionFilters.Filter.Symbols;

/// <summary>
/// Symbol tables manage a collection of symbols that are used throughout a filter.
/// They support several main operations:
///
/// Hierarchical structure:
/// - Symbol tables may contain other symbol tables (inner tables).
///
/// Symbol access control:
/// - One or more symbols can be assigned to the symbol table and consumed by the filter logic.
/// </summary>
public interface ISymbolTable
{
    /// <summary>
    /// Gets the name of the symbol table.
    /// </summary>
    string Name { get; }

    /// <summary>
    /// Return an array of all the symbols within the table
    /// </summary>
    ImmutableArray<Symbol.Symbol> Symbols();

    /// <summary>
    /// Return an array of all inner symbol tables within the table
    /// </summary>
    ImmutableArray<ISymbolTable> Inner();

    /// <summary>
    /// Adds a symbol at the table level (not to be confused with symbols within a component stack)
    /// </summary>
    bool TryAddSymbol(Symbol.Symbol symbol);

    /// <summary>
    /// Remove a symbol at the table level (not to be confused with symbols within a component stack)
    /// </summary>
    bool TryRemoveSymbol(string name, out Symbol.Symbol symbol);

    /// <summary>
    /// Gets and removes a symbol at the table level (not to be confused with symbols within a component stack)
    /// </summary>
    bool TryTakeSymbol(string name, out Symbol.Symbol symbol);

    /// <summary>
    /// Adds a table of symbols to the end of the array
    /// </summary>
    bool TryAddTable(ISymbolTable inner);

    /// <summary>
    /// Remove a table of symbols from the table
    /// </summary>
    bool TryRemoveTable(string name, out ISymbolTable inner);

    /// <summary>
    /// Gets and removes a table of symbols from the table
    /// </summary>
    bool TryTakeTable(string name, out ISymbolTable inner);

    /// <summary>
    /// Returns true if the symbol type has valid operators.
    /// </summary>
    bool IsOperatorSupported(SymbolTypes type, ComparisonOperators comparisonOperator);
}
