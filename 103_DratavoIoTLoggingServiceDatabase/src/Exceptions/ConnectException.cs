/*
 * Exception type that hands a message and its underlying inner exception to the base class.
 */
namespace Dratavo.IoT.LoggingService.Database.Exceptions
{
    public class ConnectException(string message, Exception innerException) : Exception(message, innerException)
    {
    }
}
