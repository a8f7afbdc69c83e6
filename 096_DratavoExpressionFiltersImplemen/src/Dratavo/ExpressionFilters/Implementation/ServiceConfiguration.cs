/*
 * Registers the filter pipeline in a dependency container through AddSingleton: the type
 * converter, lexer and parser that it depends on, then the compiler built from the lexer and
 * parser, and a syntax mapper.
 */
using System;

using Dratavo.DependencyInjection.Abstractions;
using Dratavo.ExpressionFilters.Filter;
using Dratavo.ExpressionFilters.Implementation.Filter;
using Dratavo.ExpressionFilters.Implementation.Filter.Lexer;
using Dratavo.ExpressionFilters.Implementation.Filter.Parser;
using Dratavo.ExpressionFilters.Implementation.Filter.Parser.Type;

namespace Dratavo.ExpressionFilters.Implementation;

public static class ServiceConfiguration
{
    public static void ConfigureFilters(this IContainerWrapper serviceCollection)
    {
        // A null container is rejected before any registration, so no service is registered.
        if (serviceCollection == null)
        {
            throw new ArgumentNullException(nameof(serviceCollection));
        }

        serviceCollection.AddSingleton<ITypeConverter, TypeConverter>();
        serviceCollection.AddSingleton<IFilterLexer, FilterLexer>();
        serviceCollection.AddSingleton<IFilterParser, FilterParser>();

        serviceCollection.AddSingleton<IFilterCompiler, FilterCompiler>();
        serviceCollection.AddSingleton<IFilterSyntaxMapper, FilterSyntaxMapper>();
    }
}
