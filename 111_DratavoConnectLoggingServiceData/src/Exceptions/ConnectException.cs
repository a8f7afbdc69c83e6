/*
 * Exception type that carries a message together with the underlying exception that caused it.
 */
using System;

namespace Dratavo.Connect.LoggingService.Database.Exceptions
{
    public class ConnectException : Exception
    {
        public ConnectException(string message, Exception innerException): base(message,innerException)
        {
        }
    }
}
