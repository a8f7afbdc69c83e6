using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

using Dratavo.ExpressionFilters.Filter.Operators;
using Dratavo.ExpressionFilters.Filter.Symbols.Symbol;

namespace Dratavo.ExpressionFilters.Filter.Symbols
{
    /// <summary>
    /// An implementation of the <see cref="ISymbolTable"/> interface.
    /// </summary>
    public sealed class SymbolTable : ISymbolTable
    {
        /// <summary>
        /// Keyed by symbol name with an ordinal case-insensitive comparer, so "Size" and "size"
        /// name the same entry.
        /// </summary>
        private readonly ConcurrentDictionary<String, Symbol.Symbol> _symbols;
        /// <summary>
        /// Inner tables are keyed by table name, case-insensitively like the symbols, and serve as
        /// join targets.
        /// </summary>
        private readonly ConcurrentDictionary<String, ISymbolTable> _innerTables;
        /// <summary>
        /// Maps each symbol type to the operators it allows; a type with no entry allows no
        /// operator at all.
        /// </summary>
        private readonly IImmutableDictionary<SymbolTypes, IImmutableSet<ComparisonOperators>> _typeComparisonOperators;

        /// <summary>
        /// Initiates an instance of a symbol table.
        /// </summary>
        /// <param name="name">Name of the symbol table.</param>
        /// <param name="symbols">Collection of symbols composing the table.</param>
        /// <param name="comparisonOperators">
        /// Dictionary of mapping between a symbol type and the supported comparison operators.
        /// </param>
        /// <param name="innerTables">
        /// Collection of inner symbol tables - can be used for join operations.
        /// </param>
        public SymbolTable(
            String name,
            IEnumerable<Symbol.Symbol> symbols,
            IImmutableDictionary<SymbolTypes, IImmutableSet<ComparisonOperators>> comparisonOperators,
            ISymbolTable[] innerTables = null)
        {
            // A whitespace-only name is rejected as well, since inner tables are looked up by this
            // name.
            if (String.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentException("Unable to create a symbol table without a name.", nameof(name));
            }

            Name = name;

            // Symbol names are looked up case-insensitively.
            _symbols = new ConcurrentDictionary<String, Symbol.Symbol>(
                symbols.Select(s => new KeyValuePair<String, Symbol.Symbol>(s.Name, s)),
                StringComparer.OrdinalIgnoreCase);

            _typeComparisonOperators = comparisonOperators
                ?? throw new ArgumentNullException(nameof(comparisonOperators));

            // A null inner table array yields an empty table set, so lookups simply miss instead
            // of failing.
            _innerTables = innerTables != null
                ? new ConcurrentDictionary<String, ISymbolTable>(
                    innerTables.Select(t => new KeyValuePair<String, ISymbolTable>(t.Name, t)),
                    StringComparer.OrdinalIgnoreCase)
                : new ConcurrentDictionary<String, ISymbolTable>(StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Retrieves the name of the symbol table.
        /// </summary>
        public String Name { get; }

        /// <summary>
        /// Retrieves the symbols composing the symbol table.
        /// </summary>
        public ImmutableArray<Symbol.Symbol> Symbols() =>
            ImmutableArray.ToImmutableArray(_symbols.Values);

        /// <summary>
        /// Retrieves the inner tables of the associated symbol table.
        /// </summary>
        public ImmutableArray<ISymbolTable> Inner() => ImmutableArray.ToImmutableArray(_innerTables.Values);

        /// <summary>
        /// Attempts to add a new symbol to symbol table.
        /// </summary>
        /// <param name="symbol">Symbol to be added.</param>
        /// <returns>
        /// Returns a value indicating whether the symbol was added or not.
        /// </returns>
        public Boolean TryAddSymbol(Symbol.Symbol symbol)
        {
            if (symbol == null)
            {
                throw new ArgumentNullException(nameof(symbol));
            }

            // Returns false when a symbol with the same name, ignoring case, already exists; the
            // existing symbol is kept.
            return _symbols.TryAdd(symbol.Name, symbol);
        }

        /// <summary>
        /// Attempts to remove a symbol from symbol table.
        /// </summary>
        /// <param name="name">Name of the symbol to be removed.</param>
        /// <param name="symbol">Output symbol that has been removed.</param>
        /// <returns>
        /// Returns a value indicating whether the symbol was removed or not.
        /// </returns>
        public Boolean TryRemoveSymbol(String name, out Symbol.Symbol symbol)
        {
            if (String.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentException("Symbol name must be specified.", nameof(name));
            }

            // Returns false with a null symbol when no such name exists; the match ignores case.
            return _symbols.TryRemove(name, out symbol);
        }

        /// <summary>
        /// Attempts to take a symbol from symbol table.
        /// </summary>
        /// <param name="name">Name of the symbol to be taken.</param>
        /// <param name="symbol">Output symbol that has been taken.</param>
        /// <returns>
        /// Returns a value indicating whether the symbol was taken or not.
        /// </returns>
        public Boolean TryTakeSymbol(String name, out Symbol.Symbol symbol)
        {
            if (String.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentException("Symbol name must be specified.");
            }

            // A lookup only; the symbol stays in the table, unlike TryRemoveSymbol.
            if (!_symbols.TryGetValue(name, out var foundSymbol))
            {
                symbol = null;

                return false;
            }

            symbol = foundSymbol;

            return true;
        }

        /// <summary>
        /// Attempts to add a new table to symbol table.
        /// </summary>
        /// <param name="inner">Symbol Table to be added.</param>
        /// <returns>
        /// Returns a value indicating whether the table was added or not.
        /// </returns>
        public Boolean TryAddTable(ISymbolTable inner)
        {
            if (inner == null)
            {
                throw new ArgumentNullException(nameof(inner));
            }

            // Returns false on a case-insensitive name clash; the table already present is kept.
            return _innerTables.TryAdd(inner.Name, inner);
        }

        /// <summary>
        /// Attempts to remove a symbol table from a symbol table.
        /// </summary>
        /// <param name="name">Name of the table.</param>
        /// <param name="inner">The symbol table that has been removed.</param>
        /// <returns>
        /// Returns a value indicating whether the table was removed.
        /// </returns>
        public Boolean TryRemoveTable(String name, out ISymbolTable inner)
        {
            if (String.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentException("Symbol name must be specified.");
            }

            return _innerTables.TryRemove(name, out inner);
        }

        /// <summary>
        /// Attempts to take a symbol table from symbol table.
        /// </summary>
        /// <param name="name">Symbol name.</param>
        /// <param name="inner">Symbol Table to be taken.</param>
        /// <returns>Returns a value indicating whether the symbol table was taken or not.</returns>
        public Boolean TryTakeTable(String name, out ISymbolTable inner)
        {
            if (String.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentException("Table name must be specified.", nameof(name));
            }

            // A lookup only; the inner table stays registered.
            if (!_innerTables.TryGetValue(name, out var foundInner))
            {
                inner = null;

                return false;
            }

            inner = foundInner;

            return true;
        }

        /// <summary>
        /// Determines whether the given symbol type supports the defined comparison operator.
        /// </summary>
        /// <param name="type">Symbol type.</param>
        /// <param name="comparisonOperator">Comparison operator type.</param>
        /// <returns>
        /// Returns a value indicating whether the given symbol type supports the defined comparison operator.
        /// </returns>
        public Boolean IsOperatorSupported(SymbolTypes type, ComparisonOperators comparisonOperator)
        {
            // The "_" member counts as undefined, so it is rejected here along with values outside
            // the enum.
            if (type == SymbolTypes.Unknown || !Enum.IsDefined(typeof(SymbolTypes), type))
            {
                throw new ArgumentException($"Symbol type '{type}' is not defined. ", nameof(type));
            }

            if (comparisonOperator == ComparisonOperators.Unknown || !Enum.IsDefined(typeof(ComparisonOperators), comparisonOperator))
            {
                throw new ArgumentException(
                    $"Comparison operator '{comparisonOperator}' is not defined. ",
                    nameof(comparisonOperator));
            }

            // A type with no entry in the map returns false rather than throwing.
            return _typeComparisonOperators.ContainsKey(type) && _typeComparisonOperators[type].Contains(
                comparisonOperator);
        }
    }
}
