/*
 * Compiles a filter string into a typed compiled filter in one call, for callers without a
 * dependency container, by wiring a lexer and a parser with a type converter by hand.
 */
using System.Collections.Generic;

using Dratavo.ExpressionFilters.Filter;
using Dratavo.ExpressionFilters.Filter.Symbols.Symbol;
using Dratavo.ExpressionFilters.Implementation.Filter;
using Dratavo.ExpressionFilters.Implementation.Filter.Lexer;
using Dratavo.ExpressionFilters.Implementation.Filter.Parser;
using Dratavo.ExpressionFilters.Implementation.Filter.Parser.Type;

namespace Dratavo.ExpressionFilters.Implementation;

public static class FilterGeneratorHelper
{
    public static ICompiledFilter<T> CompileFilter<T>(string filter, IReadOnlyDictionary<string, string>? symbolMapping = null, IEnumerable<Symbol>? customSymbols = null) where T : class
    {
        // A new compiler and pipeline are built on each call; nothing is cached between calls.
        var filterGenerator = new FilterCompiler(new FilterLexer(), new FilterParser(new TypeConverter()));

        return filterGenerator.CompileFilter<T>(filter, symbolMapping, customSymbols);
    }
}
