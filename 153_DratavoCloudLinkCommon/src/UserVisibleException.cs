/*
 * Exception that keeps a message for users separate from its technical message.
 */
using System;

namespace Dratavo.CloudLink.Common
{
    public sealed class UserVisibleException : Exception, IUserVisibleException 
    {
        /// <summary>
        /// The technical message is copied from the inner exception, so a null inner exception
        /// throws NullReferenceException.
        /// </summary>
        public UserVisibleException(string message, Exception exception) : base(exception.Message, exception)
        {
            UserMessage = message;
        }

        /// <summary>
        /// The single message serves as both the user message and the exception message.
        /// </summary>
        public UserVisibleException(string message) : this(message, message)
        {
        }

        public UserVisibleException(string userMessage, string exceptionMessage) : base(exceptionMessage)
        {
            UserMessage = userMessage;
        }

        public string UserMessage { get; }
    }
}
