using System.Collections.Generic;
using Dratavo.Connect.LoggingService.Models;

namespace Dratavo.Connect.LoggingService.Serialization
{
    /// <summary>
    /// Contracts on stateless functionality, transforming serialized string log content into corresponding .NET types.
    /// </summary>
    public interface ILogFileDeserializer
    {
        /// <summary>
        /// Deserializes contents of a log file into corresponding .NET types.
        /// </summary>
        /// <param name="wholeLogString">String, containing all contents of the log file.</param>
        /// <returns>List of log entries.</returns>
        List<SerializableLogEntry> DeserializeLogFile(string wholeLogString);
    }
}
