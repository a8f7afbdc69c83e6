using System;

namespace Dratavo.IoT.TransactionEngine.Exceptions
{
    /// <summary>
    /// Defines an invalid transition exception.
    /// </summary>
    /// <seealso cref="Exception" />
    public class InvalidTransitionException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="InvalidTransitionException"/> class.
        /// </summary>
        public InvalidTransitionException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="InvalidTransitionException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        public InvalidTransitionException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="InvalidTransitionException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="inner">The inner.</param>
        public InvalidTransitionException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
