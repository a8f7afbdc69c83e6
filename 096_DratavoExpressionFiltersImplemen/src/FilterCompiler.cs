/*
 * Turns filter text into a compiled filter in two stages: the lexer splits the text into tokens,
 * and the parser builds a root node from them against a symbol table. The string overload of
 * CompileFilter first builds that table from an optional name mapping plus any custom symbols,
 * then wraps the result and the mapping in a FilterModule.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dratavo.ExpressionFilters.Exception;
using Dratavo.ExpressionFilters.Filter;
using Dratavo.ExpressionFilters.Filter.Symbols;
using Dratavo.ExpressionFilters.Filter.Symbols.Symbol;
using Dratavo.ExpressionFilters.Implementation.Filter.Lexer;
using Dratavo.ExpressionFilters.Implementation.Filter.Parser;

namespace Dratavo.ExpressionFilters.Implementation.Filter;

internal class FilterCompiler : IFilterCompiler
{
    private readonly IFilterLexer _lexer;
    private readonly IFilterParser _parser;

    public FilterCompiler(IFilterLexer lexer, IFilterParser parser)
    {
        _lexer = lexer ?? throw new ArgumentNullException(nameof(lexer));
        _parser = parser ?? throw new ArgumentNullException(nameof(parser));
    }

    public ExpressionFilters.Filter.Filter CreateFilter(string filter, ISymbolTable symbols)
    {
        if (symbols == null)
        {
            throw new ArgumentNullException(nameof(symbols));
        }
        // Null or empty text fails here before lexing, while an empty token array or a null parse
        // root is reported as a FilterException naming the text.
        if (string.IsNullOrEmpty(filter))
        {
            throw new ArgumentException("Filter can not be null or empty.", nameof(filter));
        }

        var tokens = _lexer.Lex(filter);
        if (tokens == null || tokens.Length == 0)
        {
            throw new FilterException($"Filter '{filter}' could not be lexed.");
        }

        var root = _parser.Parse(tokens, symbols);
        if (root == null)
        {
            throw new FilterException($"Filter '{filter}' could not be parsed.");
        }

        return new ExpressionFilters.Filter.Filter(filter, root);
    }

    public ICompiledFilter<T> CompileFilter<T>(ExpressionFilters.Filter.Filter filter) where T : class
    {
        // A prebuilt filter is wrapped with a null symbol mapping.
        return new FilterModule<T>(filter, null);
    }

    public ICompiledFilter<T> CompileFilter<T>(string filter, IReadOnlyDictionary<string, string>? symbolMapping = null, IEnumerable<Symbol>? customSymbols = null) where T : class
    {
        // Without a mapping the set starts empty, so only custom symbols reach the table; with
        // both arguments null, the table is empty.
        IEnumerable<Symbol> symbols = symbolMapping == null ? Array.Empty<Symbol>() : FilterGenerator<T>.GetSymbolsFromMapping(symbolMapping);
        if (customSymbols != null)
        {
            symbols = symbols.Concat(customSymbols);
        }

        return new FilterModule<T>(CreateFilter(filter, FilterGenerator<T>.CreateSymbolTable(symbols)), symbolMapping);
    }
}
