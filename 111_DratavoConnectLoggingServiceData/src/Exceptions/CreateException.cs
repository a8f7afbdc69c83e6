/*
 * Exception type that wraps a message and the inner exception behind it, keeping the original
 * cause.
 */
using System;

namespace Dratavo.Connect.LoggingService.Database.Exceptions
{
    public class CreateException : Exception
    {
        public CreateException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
