/*
 * Turns a filter string into an array of tokens in one left-to-right pass. Lex marks the start of
 * each token in a LexerReader, then ScanToken reads one character and dispatches to a scanner for
 * comparisons, strings, numbers or words. Each scanner keeps advancing the shared reader and
 * finally slices the text since the mark. Words are looked up in a case-insensitive keyword table
 * before becoming identifiers, and malformed input stops the pass with a FilterException rather
 * than producing partial output.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Dratavo.ExpressionFilters.Exception;
using Dratavo.ExpressionFilters.Implementation.Filter.Config;
using Dratavo.ExpressionFilters.Implementation.Filter.Core.Tokens;
using Dratavo.ExpressionFilters.Implementation.Filter.Lexer.Reader;

namespace Dratavo.ExpressionFilters.Implementation.Filter.Lexer
{
    internal sealed class FilterLexer : IFilterLexer
    {
        public FilterToken[] Lex(string filter)
        {
            if (filter == null)
            {
                throw new ArgumentNullException(nameof(filter));
            }

            // Whitespace-only input yields no tokens rather than an error; only null is rejected.
            if (string.IsNullOrWhiteSpace(filter))
            {
                return Array.Empty<FilterToken>();
            }

            var reader = new LexerReader(filter);
            var tokens = new List<FilterToken>();
            while (!reader.IsAtEnd())
            {
                // Mark must come before each scan so that Literal later covers the first character
                // ScanToken consumes plus whatever the scanner adds.
                reader.Mark();
                var token = ScanToken(reader);
                // Whitespace scans to null and is dropped here.
                if (token != null)
                {
                    tokens.Add(token);
                }
            }

            return tokens.ToArray();
        }

        private const char ScientificNotation = 'E';
        private const string SingleQuotesUnicode = "\\\\u0027";
        /// <summary>
        /// Lookup ignores case, so 'and' and 'AND' both become the And keyword; multi-word
        /// operators such as STARTS WITH arrive as two separate keyword tokens, and a bare word B
        /// becomes the Bytes keyword.
        /// </summary>
        private readonly ImmutableDictionary<string, FilterTokenType> _keywords = new Dictionary<string, FilterTokenType>(StringComparer.OrdinalIgnoreCase)
        {
            { "TRUE", FilterTokenType.True },
            { "FALSE", FilterTokenType.False },
            { "NOT", FilterTokenType.Not },
            { "AND", FilterTokenType.And },
            { "OR", FilterTokenType.Or },
            { "IS", FilterTokenType.Is },
            { "NULL", FilterTokenType.Null },
            { "STARTS", FilterTokenType.Starts },
            { "WITH", FilterTokenType.With },
            { "BETWEEN", FilterTokenType.Between },
            { "CONTAINS", FilterTokenType.Contains },
            { "ENDS", FilterTokenType.Ends },
            { "WITHIN", FilterTokenType.Within },
            { "HOURS", FilterTokenType.Hours },
            { "DAYS", FilterTokenType.Days },
            { "WEEKS", FilterTokenType.Weeks },
            { "MONTHS", FilterTokenType.Months },
            { "YEARS", FilterTokenType.Years },
            { "B", FilterTokenType.Bytes },
            { "KB", FilterTokenType.KiloBytes },
            { "MB", FilterTokenType.MegaBytes },
            { "GB", FilterTokenType.GigaBytes },
            { "TB", FilterTokenType.TeraBytes },
            { "IN", FilterTokenType.In },
            { "HAS", FilterTokenType.Has }
        }.ToImmutableDictionary(StringComparer.OrdinalIgnoreCase);

        private static Literal StringToken(LexerReader reader, char terminator)
        {
            // Scans to the next occurrence of the character that opened the string; reaching the
            // end first means the closing one is missing.
            while (!reader.IsAtEnd() && terminator != reader.Peek())
            {
                reader.Advance();
            }

            if (reader.IsAtEnd())
            {
                throw new FilterException("Unterminated string literal.");
            }

            // Consumes the closing terminator so it lies inside Literal; Trim then strips it and
            // the opener, e.g. 'abc' gives abc, and matches of the escaped-quote pattern become an
            // apostrophe.
            reader.Advance();
            return new Literal(Regex.Replace(reader.Literal().Trim(terminator), SingleQuotesUnicode, "'"), LiteralType.String);
        }

        private static Literal NumberToken(LexerReader reader, char starting)
        {
            // A leading sign may be separated from its digits by whitespace, which is skipped here
            // and removed from the text below, so '- 42' yields -42; a sign with no digit after it
            // is an error.
            if (IsSign(starting))
            {
                while (char.IsWhiteSpace(reader.Peek()))
                {
                    reader.Advance();
                }

                if (!char.IsDigit(reader.Peek()))
                {
                    throw new FilterException("Number token must have digits specified.");
                }
            }

            // Signs and the exponent letter are accepted anywhere in the run, which lets forms
            // like 1.5E-3 through; the decimal parse below then decides whether the run is a valid
            // number.
            while (char.IsDigit(reader.Peek()) ||
                   '.' == reader.Peek() ||
                   char.ToUpperInvariant(reader.Peek()) == ScientificNotation ||
                   IsSign(reader.Peek()))
            {
                reader.Advance();
            }

            var literal = RemoveWhitespace(reader.Literal());
            // The parsed value is discarded; the token keeps the cleaned text, not the number.
            if (!decimal.TryParse(literal, NumberStyles.Float, CultureInfo.InvariantCulture, out var _))
            {
                throw new FilterException($"Literal '{literal}' is not a valid numeric value.");
            }

            return new Literal(literal, LiteralType.Numeric);
        }

        /// <summary>
        /// Called after '&lt;' or '&gt;' has been consumed; peeks one character to form &lt;=,
        /// &lt;&gt; (not equal) or &gt;=, and otherwise returns the single-character form without
        /// advancing.
        /// </summary>
        private static Keyword ComparisonOperator(char character, LexerReader reader)
        {
            switch (character)
            {
                case '<':
                    switch (reader.Peek())
                    {
                        case '=':
                            reader.Advance();
                            return new Keyword(FilterTokenType.LessOrEquals);
                        case '>':
                            reader.Advance();
                            return new Keyword(FilterTokenType.NotEquality);
                    }

                    return new Keyword(FilterTokenType.Less);
                case '>':
                    if (reader.Peek() == '=')
                    {
                        reader.Advance();
                        return new Keyword(FilterTokenType.GreaterOrEquals);
                    }

                    return new Keyword(FilterTokenType.Greater);
                default:
                    throw new FilterException($"Unsupported comparison character: '{character}'.");
            }
        }

        private static bool IsStringTerminator(char character)
        {
            return FilterConfig.StringTerminators.Contains(character);
        }

        private static bool IsNumeric(char character)
        {
            return char.IsDigit(character) || IsSign(character);
        }

        /// <summary>
        /// Letters, digits and the configured extra characters may continue a word, though only a
        /// letter may start one.
        /// </summary>
        private static bool IsIdentifierCharacter(char character)
        {
            return char.IsLetterOrDigit(character) || FilterConfig.IdentifierExtraTokens.Contains(character);
        }

        private static bool IsSign(char value)
        {
            return value == '-' || value == '+';
        }

        private static string RemoveWhitespace(string literal)
        {
            return string.Concat(literal.Where(c => !char.IsWhiteSpace(c)));
        }

        private FilterToken ScanToken(LexerReader reader)
        {
            var character = reader.Advance();
            // In the default branch configured string terminators are tested before whitespace,
            // numbers and letters, so they take precedence over those classes.
            switch (character)
            {
                case '(':
                    return new Keyword(FilterTokenType.BracketOpen);
                case ')':
                    return new Keyword(FilterTokenType.BracketClose);
                case '=':
                    return new Keyword(FilterTokenType.Equality);
                case '~':
                    return new Keyword(FilterTokenType.Tilde);
                case '<':
                case '>':
                    return ComparisonOperator(character, reader);
                case ',':
                    return new Keyword(FilterTokenType.Delimiter);
                default:
                    if (IsStringTerminator(character))
                    {
                        return StringToken(reader, character);
                    }

                    if (char.IsWhiteSpace(character))
                    {
                        return null;
                    }

                    // A digit or a sign starts a number, so a word can never begin with a digit.
                    if (IsNumeric(character))
                    {
                        return NumberToken(reader, character);
                    }

                    if (char.IsLetter(character))
                    {
                        return IdentifierToken(reader);
                    }
                    
                    throw new FilterException($"Unsupported character in the filter: '{character}'.");
            }
        }

        private FilterToken IdentifierToken(LexerReader reader)
        {
            while (!reader.IsAtEnd() && IsIdentifierCharacter(reader.Peek()))
            {
                reader.Advance();
            }

            var identifier = reader.Literal();
            // Checked before the keyword lookup, so a trailing period is an error even on a
            // keyword-like word.
            if(identifier.EndsWith(".", StringComparison.OrdinalIgnoreCase))
            {
                throw new FilterException("Identifier can't end with a segment delimiter.");
            }

            // Keywords win over identifiers, so a field can't be named like a reserved word, e.g.
            // 'contains' becomes the Contains keyword.
            if (_keywords.TryGetValue(identifier, out var type))
            {
                return new Keyword(type);
            }

            return new Identifier(identifier);
        }
    }
}
