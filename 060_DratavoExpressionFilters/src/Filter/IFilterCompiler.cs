/*
 * Turns filter text into a Filter resolved against a symbol table, or compiles text or an existing
 * Filter into a predicate.
 */
using System.Collections.Generic;
using Dratavo.ExpressionFilters.Filter.Symbols;
using Dratavo.ExpressionFilters.Filter.Symbols.Symbol;

namespace Dratavo.ExpressionFilters.Filter;

public interface IFilterCompiler
{
    Filter CreateFilter(string filter, ISymbolTable symbols);
    ICompiledFilter<T> CompileFilter<T>(Filter filter) where T : class;
    /// <summary>
    /// Both extra arguments default to null, so callers may pass only the filter text.
    /// </summary>
    ICompiledFilter<T> CompileFilter<T>(string filter, IReadOnlyDictionary<string, string> symbolMapping = null, IEnumerable<Symbol> customSymbols = null) where T : class;
}
