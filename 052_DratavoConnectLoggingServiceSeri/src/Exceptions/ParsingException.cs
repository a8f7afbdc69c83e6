using System;

namespace Dratavo.Connect.LoggingService.Serialization.Exceptions
{
    /// <summary>
    /// Exception thrown when parsing fails (MessagePack deserialization, log format parsing, etc.).
    /// Wraps underlying parsing errors with context.
    /// </summary>
    public class ParsingException(string message, Exception innerException) : Exception(message, innerException)
    {
    }
}
