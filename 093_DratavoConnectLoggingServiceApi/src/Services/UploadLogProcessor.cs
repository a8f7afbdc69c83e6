/*
 * Takes an uploaded compressed log stream, decompresses it and deserializes it into log entries.
 * The non-null entries are stored in the log database and then queued for syslog forwarding. A
 * telemetry scope covers the whole decompress-and-store step. A deserialization failure is logged
 * and swallowed, so the returned task completes without error and nothing is stored.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Serilog;
using Dratavo.Connect.Common.Compression;
using Dratavo.Connect.LoggingService.Database;
using Dratavo.Connect.LoggingService.Serialization;
using Dratavo.Connect.LoggingService.Syslog;
using Dratavo.Connect.LoggingService.Utilities.Telemetry;
using Dratavo.Connect.Telemetry;

namespace Dratavo.Connect.LoggingService.Api.Services
{
    public class UploadLogProcessor : IUploadLogProcessor
    {
        private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);

        private IFileCompressor fileCompressor;

        private ILogDatabaseService logDatabaseService;

        private ILogFileStreamSerializer logFileSerializer;

        private ISyslogClientService syslogClientService;

        private LogServerTelemetryHub teleHub;

        public UploadLogProcessor(IFileCompressor fileCompressor, ILogDatabaseService logDatabaseService, ILogFileStreamSerializer logFileSerializer, ISyslogClientService syslogClientService, ITelemetryService telemetryService)
        {
            this.fileCompressor = fileCompressor;
            this.logDatabaseService = logDatabaseService;
            this.logFileSerializer = logFileSerializer;
            this.syslogClientService = syslogClientService;
            // The hub is looked up by the name "LogServer"; ProcessAsync uses it through a
            // null-conditional call, so a missing hub only skips the telemetry.
            teleHub = telemetryService.GetTelemetryHub<LogServerTelemetryHub>("LogServer");
        }

        public async Task ProcessAsync(Stream inputStream)
        {
            // Nested usings dispose the decompression stream before the telemetry scope ends, so
            // the measured time includes both.
            using (teleHub?.StartDecompressionAndStore())
            using (var decompressStream = fileCompressor.DecompressStreamIntoStream(inputStream))
            {
                List<Models.SerializableLogEntry> processedLogs;
                try
                {
                    // CancellationToken.None means the deserialization cannot be cancelled from
                    // here.
                    processedLogs = await logFileSerializer.DeserializeLogFileAsync(decompressStream, CancellationToken.None).ConfigureAwait(false);
                }
                catch (Exception e)
                {
                    // Any exception, not just a parse error, ends the upload here before anything
                    // is stored.
                    Log.Error(e, "ParsingException occurred while processing upload");
                    return;
                }

                // Null entries are dropped, so [a, null, b] stores a and b; a null list is treated
                // as empty.
                var nonEmptyEntries = processedLogs?.Where(x => x != null).ToList();

                if (nonEmptyEntries == null || nonEmptyEntries.Count == 0)
                {
                    Log.Debug("No log entries to insert");
                    return;
                }

                Log.Debug("Inserting log entries into database");
                await logDatabaseService.InsertLogsAsync(nonEmptyEntries)
                    .ConfigureAwait(false);

                // Entries are queued only after the database insert succeeds; if the insert
                // throws, nothing is queued.
                await syslogClientService.EnqueueLogsAsync(nonEmptyEntries).ConfigureAwait(false);
            }
        }
    }
}
