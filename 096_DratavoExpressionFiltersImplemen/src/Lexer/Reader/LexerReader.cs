/*
 * Cursor over the filter text that the lexer advances one character at a time, remembering where
 * the current token began.
 */
using System;

namespace Dratavo.ExpressionFilters.Implementation.Filter.Lexer.Reader
{
    internal sealed class LexerReader
    {
        private readonly string _filter;
        private int _startIdx;
        private int _currentIdx;

        public LexerReader(string filter)
        {
            _filter = filter ?? throw new ArgumentNullException(nameof(filter));
        }

        public void Mark()
        {
            _startIdx = _currentIdx;
        }

        /// <summary>
        /// Slice from the last Mark up to, not including, the current position.
        /// </summary>
        public string Literal() => _filter[_startIdx.._currentIdx];

        /// <summary>
        /// At the end both Advance and Peek return '\0' instead of throwing, so scanner loops that
        /// test the character simply stop there.
        /// </summary>
        public char Advance()
        {
            if (IsAtEnd())
            {
                return '\0';
            }

            return _filter[_currentIdx++];
        }

        public char Peek()
        {
            if (IsAtEnd())
            {
                return '\0';
            }

            return _filter[_currentIdx];
        }

        public bool IsAtEnd()
        {
            return _currentIdx >= _filter.Length;
        }
    }
}
