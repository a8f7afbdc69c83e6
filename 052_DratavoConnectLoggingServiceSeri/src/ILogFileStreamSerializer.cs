/*
 * Contract for writing single log entries to a stream and reading a whole log stream back into
 * entries, asynchronously and cancellably.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.Connect.LoggingService.Models;

namespace Dratavo.Connect.LoggingService.Serialization
{
    public interface ILogFileStreamSerializer
    {
        void SerializeAsLogEntry(Stream destination, SerializableLogEntry logEntry);

        Task<List<SerializableLogEntry>> DeserializeLogFileAsync(Stream source, CancellationToken cancellationToken);
    }
}
