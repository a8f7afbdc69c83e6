/*
 * Exception type carrying only a message, with no inner exception attached.
 */
namespace Dratavo.IoT.LoggingService.Database.Exceptions
{
    public class NoItemsException(string message) : Exception(message)
    {
    }
}
