/*
 * Holds one page of log entries and a separate count; the list starts empty instead of null.
 */
using System.Collections.Generic;
using Dratavo.Connect.LoggingService.Models;

namespace Dratavo.Connect.LoggingService.Database
{
    public class LogQueryResult
    {
        public long totalCount;

        public List<SerializableLogEntry> serializableLogEntries = new List<SerializableLogEntry>();
    }
}
