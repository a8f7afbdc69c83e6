/*
 * Recursive-descent parser that turns a flat array of filter tokens into an expression tree,
 * checking every identifier against a symbol table as it goes. Parse walks one ParserReader
 * through LogicalOrExpression, LogicalAndExpression and PrimaryExpression, so AND binds tighter
 * than OR, and groups and "has" joins re-enter the top rule for nesting. A comparison reads its
 * identifier and operator keywords, checks the operator against the symbol's type, then hands off
 * to a per-type builder that reads one literal, a bracketed list or two range bounds. The reader
 * is the only state shared between the steps, and tokens are consumed strictly left to right.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

using Dratavo.ExpressionFilters.Exception;
using Dratavo.ExpressionFilters.Filter.Expression;
using Dratavo.ExpressionFilters.Filter.Expression.Array;
using Dratavo.ExpressionFilters.Filter.Expression.Comparison;
using Dratavo.ExpressionFilters.Filter.Expression.Range;
using Dratavo.ExpressionFilters.Filter.Operators;
using Dratavo.ExpressionFilters.Filter.Symbols;
using Dratavo.ExpressionFilters.Filter.Symbols.Symbol;
using Dratavo.ExpressionFilters.Implementation.Filter.Core.Operators;
using Dratavo.ExpressionFilters.Implementation.Filter.Core.Tokens;
using Dratavo.ExpressionFilters.Implementation.Filter.Parser.Reader;
using Dratavo.ExpressionFilters.Implementation.Filter.Parser.Type;

namespace Dratavo.ExpressionFilters.Implementation.Filter.Parser
{
    /// <summary>
    /// Holds no per-parse state beyond the injected converter, because each Parse call creates its
    /// own reader.
    /// </summary>
    internal sealed class FilterParser : IFilterParser
    {
        /// <summary>
        /// Turns literal tokens into typed values for the numeric, string, binary, date, version
        /// and memory builders; boolean and enum operands do not go through it.
        /// </summary>
        private readonly ITypeConverter _typeConverter;

        public FilterParser(ITypeConverter typeConverter)
        {
            _typeConverter = typeConverter ?? throw new ArgumentNullException(nameof(typeConverter));
        }

        /// <summary>
        /// Empty input yields null rather than an error. Input with leftover tokens is rejected:
        /// for "a = 1 )" the top rule stops at the stray closing bracket, and the end check throws
        /// "Unterminated expression".
        /// </summary>
        public IFilterExpression? Parse(FilterToken[] tokens, ISymbolTable symbols)
        {
            if (tokens == null)
            {
                throw new ArgumentNullException(nameof(tokens));
            }

            if (symbols == null)
            {
                throw new ArgumentNullException(nameof(symbols));
            }

            if (tokens.Length == 0)
            {
                return null;
            }

            // A fresh reader per call means the position always starts at the first token,
            // whatever earlier calls did.
            var reader = new ParserReader(tokens);
            var expression = Expression(reader, symbols);
            if (!reader.IsAtEnd())
            {
                throw new FilterException("Unterminated expression");
            }

            return expression;
        }

        /// <summary>
        /// Reads an opening bracket, then one or more elements separated by delimiters, then a
        /// closing bracket. At least one element is required, since the converter runs before any
        /// check for the closing bracket. Duplicates collapse in the HashSet and the result is
        /// sorted by T's default comparer, so a list of 3, 1, 3 becomes {1, 3}.
        /// </summary>
        private static ImmutableSortedSet<T> ReadArrayElements<T>(ParserReader reader, Func<ParserReader, T> valueConverter)
        {
            reader.ConsumeKeyword(FilterTokenType.BracketOpen);
            var set = new HashSet<T>();
            while (true)
            {
                set.Add(valueConverter(reader));
                // The loop ends at end of input or at any token that is not a delimiter; the
                // closing-bracket check below then reports anything unexpected.
                if (reader.IsAtEnd() || reader.Peek()!.TokenType != FilterTokenType.Delimiter)
                {
                    break;
                }

                reader.ConsumeKeyword(FilterTokenType.Delimiter);
            }

            reader.ConsumeKeyword(FilterTokenType.BracketClose);
            return set.ToImmutableSortedSet();
        }

        /// <summary>
        /// Boolean operands are keyword tokens rather than literals, and only the True and False
        /// token types are accepted.
        /// </summary>
        private static BooleanComparisonExpression CreateBooleanComparisonExpression(string name, ComparisonOperators comparisonOperator, ParserReader reader)
        {
            var boolean = reader.Read<Keyword>();
            return boolean.TokenType switch
            {
                FilterTokenType.True => new BooleanComparisonExpression(name, comparisonOperator, true),
                FilterTokenType.False => new BooleanComparisonExpression(name, comparisonOperator, false),
                _ => throw new FilterException($"Expected boolean token instead of '{boolean.TokenType}'.")
            };
        }

        /// <summary>
        /// Enum names are mapped to values through the symbol itself. In and NotIn read a bracketed
        /// list; every other operator reads one literal, so there is no range form for enums.
        /// </summary>
        private static IFilterExpression CreateEnumerationComparisonExpression(string name, ComparisonOperators comparisonOperator, ParserReader reader, EnumSymbol symbol) =>
            comparisonOperator switch
            {
                ComparisonOperators.In or ComparisonOperators.NotIn => new EnumArrayComparisonExpression(
                    name,
                    comparisonOperator,
                    ReadArrayElements(reader, tokenReader => symbol.ToValue(tokenReader.Read<Literal>().Value))),
                _ => new EnumComparisonExpression(name, comparisonOperator, symbol.ToValue(reader.Read<Literal>().Value))
            };

        /// <summary>
        /// Single entry point for a full expression, reused by GroupingExpression so bracketed
        /// sub-expressions get the same precedence rules.
        /// </summary>
        private IFilterExpression Expression(ParserReader reader, ISymbolTable symbols) =>
            LogicalOrExpression(reader, symbols);

        /// <summary>
        /// Builds a left-leaning tree: "a or b or c" becomes ((a or b) or c). Operands come from
        /// the AND rule, which is what makes AND bind tighter.
        /// </summary>
        private IFilterExpression LogicalOrExpression(ParserReader reader, ISymbolTable symbols)
        {
            var expression = LogicalAndExpression(reader, symbols);
            while (!reader.IsAtEnd() && reader.Peek()!.TokenType == FilterTokenType.Or)
            {
                reader.ConsumeKeyword(FilterTokenType.Or);
                var right = LogicalAndExpression(reader, symbols);
                expression = new LogicalExpression(expression, LogicalOperators.Or, right);
            }

            return expression;
        }

        /// <summary>
        /// Because operands here are primaries, "a or b and c" parses as a or (b and c).
        /// </summary>
        private IFilterExpression LogicalAndExpression(ParserReader reader, ISymbolTable symbols)
        {
            var expression = PrimaryExpression(reader, symbols);
            while (!reader.IsAtEnd() && reader.Peek()!.TokenType == FilterTokenType.And)
            {
                reader.ConsumeKeyword(FilterTokenType.And);
                var right = PrimaryExpression(reader, symbols);
                expression = new LogicalExpression(expression, LogicalOperators.And, right);
            }

            return expression;
        }

        /// <summary>
        /// Peeks rather than reads so that the chosen sub-rule can consume the token itself.
        /// </summary>
        private IFilterExpression PrimaryExpression(ParserReader reader, ISymbolTable symbols)
        {
            var token = reader.Peek() ?? throw new FilterException("No token when expected a primary expression.");

            // NOT is accepted only before a "has" join or a bracketed group, so "not x = 1" is
            // rejected here; negating a plain comparison needs brackets or a negated operator such
            // as NotIn.
            if (token.TokenType == FilterTokenType.Not)
            {
                reader.ConsumeKeyword(FilterTokenType.Not);
                token = reader.Peek() ?? throw new FilterException("Unterminated negated expression.");
                return token.TokenType switch
                {
                    FilterTokenType.Has => new NegatedExpression(JoinExpression(reader, symbols)),
                    FilterTokenType.BracketOpen => new NegatedExpression(GroupingExpression(reader, symbols)),
                    _ => throw new FilterException($"Token type '{reader.Peek()!.TokenType}' is not a a valid negated expression type.")
                };
            }

            // An identifier starts a comparison, an opening bracket starts a group and "has"
            // starts a join; any other token type cannot begin an expression.
            return token.TokenType switch
            {
                FilterTokenType.Identifier => ComparisonExpression(reader, symbols),
                FilterTokenType.BracketOpen => GroupingExpression(reader, symbols),
                FilterTokenType.Has => JoinExpression(reader, symbols),
                _ => throw new FilterException($"Token type '{reader.Peek()!.TokenType}' is not a primary expression type.")
            };
        }

        /// <summary>
        /// The inner expression is parsed with the same symbol table, and the closing bracket must
        /// come right after it.
        /// </summary>
        private IFilterExpression GroupingExpression(ParserReader reader, ISymbolTable symbols)
        {
            reader.ConsumeKeyword(FilterTokenType.BracketOpen);
            var expression = Expression(reader, symbols);
            reader.ConsumeKeyword(FilterTokenType.BracketClose);
            return expression;
        }

        /// <summary>
        /// The identifier after "has" must name a nested table in the current symbol table. An
        /// optional "with" clause is parsed against that nested table, so identifiers inside it
        /// resolve to the joined table's symbols, not the outer ones. Without "with", the join's
        /// condition is null.
        /// </summary>
        private JoinExpression JoinExpression(ParserReader reader, ISymbolTable symbols)
        {
            reader.ConsumeKeyword(FilterTokenType.Has);
            var identifier = reader.Read<Identifier>();

            if (!symbols.TryTakeTable(identifier.Id, out var joinTableSymbols))
            {
                throw new SymbolException(SymbolErrors.Table, $"Identifier '{identifier.Id}' is not found join table.");
            }

            // "with" must be followed by a bracketed group; "has t with a = 1" fails at the
            // opening-bracket check in GroupingExpression.
            if (!reader.IsAtEnd() && reader.Peek()!.TokenType == FilterTokenType.With)
            {
                reader.ConsumeKeyword(FilterTokenType.With);
                return new JoinExpression(identifier.Id, GroupingExpression(reader, joinTableSymbols));
            }

            return new JoinExpression(identifier.Id, null);
        }

        /// <summary>
        /// The identifier must be a known symbol. All following tokens that are comparison
        /// operators, Not or Null are then collected greedily, and OperatorMapper.ToOperator turns
        /// the whole sequence into a single operator, so which keyword combinations are valid is
        /// decided there.
        /// </summary>
        private IFilterExpression ComparisonExpression(ParserReader reader, ISymbolTable symbols)
        {
            var identifier = reader.Read<Identifier>();
            if (!symbols.TryTakeSymbol(identifier.Id, out var symbol))
            {
                throw new SymbolException(SymbolErrors.Ordinal, $"Identifier '{identifier.Id}' is not found in the symbol table.");
            }

            var tokens = new List<FilterTokenType>();
            // Checks Peek for null instead of IsAtEnd, so an identifier at the very end collects
            // an empty sequence and leaves the mapper to handle it.
            while (reader.Peek() != null && (OperatorMapper.IsComparisonOperator(reader.Peek()!.TokenType) ||
                                             reader.Peek()!.TokenType is FilterTokenType.Not or FilterTokenType.Null))
            {
                tokens.Add(reader.Read<Keyword>().TokenType);
            }

            var comparisonOperator = OperatorMapper.ToOperator(tokens.ToArray());
            // The support check runs before any operand is read, so an unsupported operator fails
            // before its operand is parsed.
            if (!symbols.IsOperatorSupported(symbol.Type, comparisonOperator))
            {
                throw new FilterException($"Symbol '{symbol.Name}' of type '{symbol.Type}' does not support operator '{comparisonOperator}'.");
            }

            // Null checks take no operand, so they return before the type dispatch that would try
            // to read one.
            if (comparisonOperator is ComparisonOperators.IsNull or ComparisonOperators.IsNotNull)
            {
                return new NullComparisonExpression(identifier.Id, comparisonOperator);
            }

            // Each symbol type has its own builder. The Enum and Version branches rely on symbols
            // of those types being EnumSymbol and VersionSymbol instances, because the builders
            // need their value mapping and version settings.
            return symbol.Type switch
            {
                SymbolTypes.Boolean => CreateBooleanComparisonExpression(identifier.Id, comparisonOperator, reader),
                SymbolTypes.Enum => CreateEnumerationComparisonExpression(identifier.Id, comparisonOperator, reader, (symbol as EnumSymbol)!),
                SymbolTypes.Byte => CreateByteComparisonExpression(identifier.Id, comparisonOperator, reader),
                SymbolTypes.Short => CreateShortComparisonExpression(identifier.Id, comparisonOperator, reader),
                SymbolTypes.Integer => CreateIntegerComparisonExpression(identifier.Id, comparisonOperator, reader),
                SymbolTypes.Long => CreateLongComparisonExpression(identifier.Id, comparisonOperator, reader),
                SymbolTypes.String => CreateStringComparisonExpression(identifier.Id, comparisonOperator, reader),
                SymbolTypes.Date => CreateDateComparisonExpression(identifier.Id, comparisonOperator, reader),
                SymbolTypes.Version => CreateVersionComparisonExpression(identifier.Id, comparisonOperator, reader, (symbol as VersionSymbol)!),
                SymbolTypes.Memory => CreateMemoryComparisonExpression(identifier.Id, comparisonOperator, reader),
                SymbolTypes.Float => CreateFloatComparisonExpression(identifier.Id, comparisonOperator, reader),
                SymbolTypes.Binary => CreateBinaryComparisonExpression(identifier.Id, comparisonOperator, reader),
                _ => throw new SymbolException(SymbolErrors.Type, $"Symbol type '{symbol.Type}' is not supported.")
            };
        }

        /// <summary>
        /// Strings support the list form or a single literal; there is no range branch.
        /// </summary>
        private IFilterExpression CreateStringComparisonExpression(string name, ComparisonOperators comparisonOperator, ParserReader reader) =>
            comparisonOperator switch
            {
                ComparisonOperators.In or ComparisonOperators.NotIn => new StringArrayComparisonExpression(
                    name,
                    comparisonOperator,
                    ReadArrayElements(reader, _ =>  _typeConverter.ConvertStringLiteral(reader.Read<Literal>()))),
                _ => new StringComparisonExpression(name, comparisonOperator, _typeConverter.ConvertStringLiteral(reader.Read<Literal>()))
            };

        /// <summary>
        /// Binary values follow the same two shapes as strings, with the converter decoding each
        /// literal into the blob type the expressions expect.
        /// </summary>
        private IFilterExpression CreateBinaryComparisonExpression(string name, ComparisonOperators comparisonOperator, ParserReader reader) =>
            comparisonOperator switch
            {
                ComparisonOperators.In or ComparisonOperators.NotIn => new BinaryBlobArrayComparisonExpression(
                    name,
                    comparisonOperator,
                    ReadArrayElements(reader, _ => _typeConverter.ConvertBinaryLiteral(reader.Read<Literal>()))),
                _ => new BinaryBlobComparisonExpression(name, comparisonOperator, _typeConverter.ConvertBinaryLiteral(reader.Read<Literal>()))
            };

        /// <summary>
        /// The same three shapes recur for the other numeric types: a list for In/NotIn, one
        /// literal for plain operators, or two literals joined by an And keyword for
        /// Between/NotBetween. That And is consumed here, so in "x between 1 and 5 and y = 2" only
        /// the second "and" reaches LogicalAndExpression.
        /// </summary>
        private IFilterExpression CreateByteComparisonExpression(string name, ComparisonOperators comparisonOperator, ParserReader reader)
        {
            if (comparisonOperator is ComparisonOperators.In or ComparisonOperators.NotIn)
            {
                return new ByteArrayComparisonExpression(name, comparisonOperator, ReadArrayElements(reader, _ => _typeConverter.ConvertByteLiteral(reader.Read<Literal>())));
            }

            var b1 = _typeConverter.ConvertByteLiteral(reader.Read<Literal>());
            if (comparisonOperator is not (ComparisonOperators.Between or ComparisonOperators.NotBetween))
            {
                return new ByteComparisonExpression(name, comparisonOperator, b1);
            }

            reader.ConsumeKeyword(FilterTokenType.And);
            var b2 = _typeConverter.ConvertByteLiteral(reader.Read<Literal>());
            // Bounds are normalised, so "between 10 and 2" produces the range 2 to 10.
            return new ByteRangeComparisonExpression(name, comparisonOperator, Math.Min(b1, b2), Math.Max(b1, b2));
        }

        /// <summary>
        /// Same three shapes as the byte builder, with values converted as shorts and range bounds
        /// reordered by Min and Max.
        /// </summary>
        private IFilterExpression CreateShortComparisonExpression(string name, ComparisonOperators comparisonOperator, ParserReader reader)
        {
            if (comparisonOperator is ComparisonOperators.In or ComparisonOperators.NotIn)
            {
                return new ShortArrayComparisonExpression(name, comparisonOperator, ReadArrayElements(reader, _ => _typeConverter.ConvertShortLiteral(reader.Read<Literal>())));
            }

            var s1 = _typeConverter.ConvertShortLiteral(reader.Read<Literal>());
            if (comparisonOperator is not (ComparisonOperators.Between or ComparisonOperators.NotBetween))
            {
                return new ShortComparisonExpression(name, comparisonOperator, s1);
            }

            reader.ConsumeKeyword(FilterTokenType.And);
            var s2 = _typeConverter.ConvertShortLiteral(reader.Read<Literal>());
            return new ShortRangeComparisonExpression(name, comparisonOperator, Math.Min(s1, s2), Math.Max(s1, s2));
        }

        /// <summary>
        /// Floats have no list branch, so In and NotIn fall through to the single-literal case and
        /// produce a plain FloatComparisonExpression.
        /// </summary>
        private IFilterExpression CreateFloatComparisonExpression(string name, ComparisonOperators comparisonOperator, ParserReader reader)
        {
            var f1 = _typeConverter.ConvertFloatLiteral(reader.Read<Literal>());
            if (comparisonOperator is not (ComparisonOperators.Between or ComparisonOperators.NotBetween))
            {
                return new FloatComparisonExpression(name, comparisonOperator, f1);
            }

            reader.ConsumeKeyword(FilterTokenType.And);
            var f2 = _typeConverter.ConvertFloatLiteral(reader.Read<Literal>());
            // Range bounds are reordered here as well, so the lower value always comes first.
            return new FloatRangeComparisonExpression(name, comparisonOperator, Math.Min(f1, f2), Math.Max(f1, f2));
        }

        /// <summary>
        /// Same shapes as the byte builder, for int values.
        /// </summary>
        private IFilterExpression CreateIntegerComparisonExpression(string name, ComparisonOperators comparisonOperator, ParserReader reader)
        {
            if (comparisonOperator is ComparisonOperators.In or ComparisonOperators.NotIn)
            {
                return new IntegerArrayComparisonExpression(name, comparisonOperator, ReadArrayElements(reader, _ => _typeConverter.ConvertIntegerLiteral(reader.Read<Literal>())));
            }

            var i1 = _typeConverter.ConvertIntegerLiteral(reader.Read<Literal>());
            if (comparisonOperator is not (ComparisonOperators.Between or ComparisonOperators.NotBetween))
            {
                return new IntegerComparisonExpression(name, comparisonOperator, i1);
            }

            reader.ConsumeKeyword(FilterTokenType.And);
            var i2 = _typeConverter.ConvertIntegerLiteral(reader.Read<Literal>());
            return new IntegerRangeComparisonExpression(name, comparisonOperator, Math.Min(i1, i2), Math.Max(i1, i2));
        }

        /// <summary>
        /// Same shapes as the byte builder, for long values.
        /// </summary>
        private IFilterExpression CreateLongComparisonExpression(string name, ComparisonOperators comparisonOperator, ParserReader reader)
        {
            if (comparisonOperator is ComparisonOperators.In or ComparisonOperators.NotIn)
            {
                return new LongArrayComparisonExpression(name, comparisonOperator, ReadArrayElements(reader, _ => _typeConverter.ConvertLongLiteral(reader.Read<Literal>())));
            }

            var l1 = _typeConverter.ConvertLongLiteral(reader.Read<Literal>());
            if (comparisonOperator is not (ComparisonOperators.Between or ComparisonOperators.NotBetween))
            {
                return new LongComparisonExpression(name, comparisonOperator, l1);
            }

            reader.ConsumeKeyword(FilterTokenType.And);
            var l2 = _typeConverter.ConvertLongLiteral(reader.Read<Literal>());
            return new LongRangeComparisonExpression(name, comparisonOperator, Math.Min(l1, l2), Math.Max(l1, l2));
        }

        /// <summary>
        /// Dates support ranges, relative "within" checks and single timestamps, but have no list
        /// form.
        /// </summary>
        private IFilterExpression CreateDateComparisonExpression(string name, ComparisonOperators comparisonOperator, ParserReader reader)
        {
            if (comparisonOperator is ComparisonOperators.Between or ComparisonOperators.NotBetween)
            {
                var dt1 = _typeConverter.ConvertDateTimeLiteral(reader.Read<Literal>());
                reader.ConsumeKeyword(FilterTokenType.And);
                var dt2 = _typeConverter.ConvertDateTimeLiteral(reader.Read<Literal>());
                // Unlike the numeric builders, the two dates are passed in the order written, with
                // no reordering.
                return new DateRangeComparisonExpression(name, comparisonOperator, dt1, dt2);
            }

            // Within and NotWithin read an integer amount followed by a unit keyword, which
            // DateRangeConverter maps to a range type.
            if (comparisonOperator is ComparisonOperators.Within or ComparisonOperators.NotWithin)
            {
                var amount = _typeConverter.ConvertIntegerLiteral(reader.Read<Literal>());
                var unit = reader.Read<Keyword>();
                return new DateWithinComparisonExpression(name, comparisonOperator, amount, DateRangeConverter.ToRangeType(unit.TokenType));
            }

            var timestamp = _typeConverter.ConvertDateTimeLiteral(reader.Read<Literal>());
            return new DateComparisonExpression(name, comparisonOperator, timestamp);
        }

        /// <summary>
        /// Each version literal is converted using the symbol's VersionTypes, so the same text can
        /// parse differently for different version symbols.
        /// </summary>
        private IFilterExpression CreateVersionComparisonExpression(string name, ComparisonOperators comparisonOperator, ParserReader reader, VersionSymbol symbol)
        {
            if (comparisonOperator is ComparisonOperators.In or ComparisonOperators.NotIn)
            {
                return new VersionArrayComparisonExpression(name, comparisonOperator, ReadArrayElements(reader, _ => _typeConverter.ConvertVersionLiteral(reader.Read<Literal>(), symbol.VersionTypes)));
            }

            var version1 = _typeConverter.ConvertVersionLiteral(reader.Read<Literal>(), symbol.VersionTypes);
            if (comparisonOperator is not (ComparisonOperators.Between or ComparisonOperators.NotBetween))
            {
                return new VersionComparisonExpression(name, comparisonOperator, version1);
            }

            reader.ConsumeKeyword(FilterTokenType.And);
            var version2 = _typeConverter.ConvertVersionLiteral(reader.Read<Literal>(), symbol.VersionTypes);
            // The range bounds are kept in the order written, not sorted.
            return new VersionRangeComparisonExpression(name, comparisonOperator, version1, version2);
        }

        /// <summary>
        /// Memory literals are converted to long values and reuse the Long expression types, so
        /// later stages see a memory filter as a plain long comparison.
        /// </summary>
        private IFilterExpression CreateMemoryComparisonExpression(string name, ComparisonOperators comparisonOperator, ParserReader reader)
        {
            if (comparisonOperator is ComparisonOperators.In or ComparisonOperators.NotIn)
            {
                return new LongArrayComparisonExpression(name, comparisonOperator, ReadArrayElements(reader, _ => _typeConverter.ConvertMemoryLiteral(reader.Read<Literal>())));
            }

            var m1 = _typeConverter.ConvertMemoryLiteral(reader.Read<Literal>());
            if (comparisonOperator is not (ComparisonOperators.Between or ComparisonOperators.NotBetween))
            {
                return new LongComparisonExpression(name, comparisonOperator, m1);
            }

            reader.ConsumeKeyword(FilterTokenType.And);
            var m2 = _typeConverter.ConvertMemoryLiteral(reader.Read<Literal>());
            // As with the integer types, the bounds are reordered with Min and Max before the
            // range is built.
            return new LongRangeComparisonExpression(name, comparisonOperator, Math.Min(m1, m2), Math.Max(m1, m2));
        }
    }
}
