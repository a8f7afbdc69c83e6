/*
 * Base exception for the filter library; the message and inner-exception constructors reject null
 * arguments, which are checked only after the base constructor has run.
 */
using System;

namespace Dratavo.ExpressionFilters.Exception
{
    public class FilterException : System.Exception
    {
        /// <summary>
        /// Only this constructor leaves the message unset.
        /// </summary>
        public FilterException()
        {
        }

        public FilterException(string message)
            : base(message)
        {
            if (message == null)
            {
                throw new ArgumentNullException(nameof(message));
            }
        }

        public FilterException(string message, System.Exception inner)
            : base(message, inner)
        {
            if (message == null)
            {
                throw new ArgumentNullException(nameof(message));
            }
            if (inner == null)
            {
                throw new ArgumentNullException(nameof(inner));
            }
        }
    }
}
