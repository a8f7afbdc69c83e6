/*
 * Filter exception tied to a SymbolErrors value. The two constructors that take one put it in
 * front of the message; the others leave Error at the enum's default.
 */
using System;

namespace Dratavo.ExpressionFilters.Exception
{
    public sealed class SymbolException : FilterException
    {
        public SymbolException()
        {
        }

        public SymbolException(string message)
            : base(message)
        {
        }

        public SymbolException(string message, System.Exception innerException)
            : base(message, innerException)
        {
        }

        public SymbolException(SymbolErrors error, string message)
            : base(FormatError(error, message))
        {
            if (message == null)
            {
                throw new ArgumentNullException(nameof(message));
            }
            Error = error;
        }

        public SymbolException(SymbolErrors error, string message, System.Exception inner)
            : base(FormatError(error, message), inner)
        {
            if (message == null)
            {
                throw new ArgumentNullException(nameof(message));
            }
            Error = error;
        }

        public SymbolErrors Error { get; }

        /// <summary>
        /// An error E and the message "bad" give "E: bad."; a null message is formatted as empty
        /// text before the null check throws.
        /// </summary>
        private static string FormatError(SymbolErrors error, string message) => $"{error}: {message}.";
    }
}
