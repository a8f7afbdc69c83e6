/*
 * Forward-only cursor over the lexer's token array for the parser, with typed reads that turn a
 * missing or wrong token into a FilterException.
 */
using System;
using Dratavo.ExpressionFilters.Exception;
using Dratavo.ExpressionFilters.Implementation.Filter.Core.Tokens;

namespace Dratavo.ExpressionFilters.Implementation.Filter.Parser.Reader
{
    internal sealed class ParserReader
    {
        private readonly FilterToken[] _tokens;
        private int _currentPosition;

        public ParserReader(FilterToken[] tokens)
        {
            _tokens = tokens ?? throw new ArgumentNullException(nameof(tokens));
        }

        /// <summary>
        /// The token is consumed before its type is checked, so on a mismatch the position has
        /// already moved past it.
        /// </summary>
        public T Read<T>() where T : FilterToken
        {
            if (IsAtEnd())
            {
                throw new FilterException($"No token present when expecting '{typeof(T)}'.");
            }

            if (Advance() is not T token)
            {
                throw new FilterException($"Unexpected token type present when expecting '{typeof(T)}'.");
            }

            return token;
        }

        /// <summary>
        /// Advance and Peek return null at the end rather than throwing; Read and ConsumeKeyword
        /// are the throwing forms.
        /// </summary>
        public FilterToken Advance()
        {
            return IsAtEnd() ? null : _tokens[_currentPosition++];
        }

        public FilterToken Peek()
        {
            return IsAtEnd() ? null : _tokens[_currentPosition];
        }

        /// <summary>
        /// The end check here only gives a message naming the expected keyword; a non-keyword token
        /// fails inside Read, and a keyword of another kind is consumed before the error.
        /// </summary>
        public void ConsumeKeyword(FilterTokenType tokenType)
        {
            if (IsAtEnd())
            {
                throw new FilterException($"No tokens present when expecting '{tokenType}'.");
            }

            var keyword = Read<Keyword>();
            if (keyword.TokenType != tokenType)
            {
                throw new FilterException($"Expected '{tokenType}' while found '{keyword.TokenType}'.");
            }
        }

        public bool IsAtEnd()
        {
            return _currentPosition >= _tokens.Length;
        }
    }
}
