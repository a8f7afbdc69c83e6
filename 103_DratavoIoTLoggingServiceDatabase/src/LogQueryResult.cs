/*
 * Pairs a long count with a list of log entries, and the list starts out empty instead of null.
 */
using Dratavo.IoT.LoggingService.Models;

namespace Dratavo.IoT.LoggingService.Database
{
    public class LogQueryResult
    {
        public long totalCount;
        public List<SerializableLogEntry> serializableLogEntries = [];
    }
}
