/*
 * Exception type that carries only a message, with no inner exception.
 */
using System;

namespace Dratavo.Connect.LoggingService.Database.Exceptions
{
    public class NoItemsException : Exception
    {
        public NoItemsException(string message) : base(message)
        {
        }
    }
}
