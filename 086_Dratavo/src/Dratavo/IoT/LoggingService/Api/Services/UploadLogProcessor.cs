/*
 * Handles an uploaded log file. The stream is decompressed and deserialized into log entries,
 * which are stored in the log database and then queued for syslog forwarding, all inside a
 * telemetry timing scope. A parse failure is logged and swallowed, so the caller sees success
 * while nothing is stored or forwarded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Serilog;
using Dratavo.IoT.LoggingService.Database;
using Dratavo.IoT.LoggingService.Models;
using Dratavo.IoT.LoggingService.Serialization;
using Dratavo.IoT.LoggingService.Syslog;
using Dratavo.IoT.LoggingService.Utilities.Compression;
using Dratavo.IoT.LoggingService.Utilities.Telemetry;
using Dratavo.IoT.Telemetry;

namespace Dratavo.IoT.LoggingService.Api.Services
{
    public class UploadLogProcessor : IUploadLogProcessor
    {
        private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);
        private IFileCompressor fileCompressor;
        private ILogDatabaseService logDatabaseService;
        private ILogFileStreamSerializer logFileSerializer;
        private readonly ISyslogClientService syslogClientService;
        private LogServerTelemetryHub teleHub;

        public UploadLogProcessor(IFileCompressor fileCompressor, ILogDatabaseService logDatabaseService,
            ILogFileStreamSerializer logFileSerializer, ISyslogClientService syslogClientService, ITelemetryService telemetryService)
        {
            this.fileCompressor = fileCompressor;
            this.logDatabaseService = logDatabaseService;
            this.logFileSerializer = logFileSerializer;
            this.syslogClientService = syslogClientService;
            // Resolved once per processor; if it is null, the ?. in ProcessAsync gives a null
            // using resource, which C# allows.
            teleHub = telemetryService.GetTelemetryHub<LogServerTelemetryHub>("LogServer");
        }

        public async Task ProcessAsync(Stream inputStream)
        {
            using (teleHub?.StartDecompressionAndStore())
            {
                using (var decompressStream = fileCompressor.DecompressStreamIntoStream(inputStream))
                {
                    List<SerializableLogEntry> logEntries;
                    try
                    {
                        logEntries = await logFileSerializer.DeserializeLogFileAsync(decompressStream, CancellationToken.None).ConfigureAwait(false);
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex, "ParsingException occurred while processing upload");
                        return;
                    }

                    // Remove empty entries
                    var nonEmptyEntries = logEntries?.Where(x => x != null).ToList();

                    // Example: three entries with one null insert two, while a null list or
                    // all-null entries insert nothing.
                    if (nonEmptyEntries == null || nonEmptyEntries.Count == 0)
                    {
                        Log.Debug("No log entries to insert");
                        return;
                    }

                    Log.Debug("Inserting log entries into database");
                    await logDatabaseService.InsertLogsAsync(nonEmptyEntries).ConfigureAwait(false);

                    // Runs only after the insert completes, so a failing insert means these
                    // entries are never queued for syslog.
                    await syslogClientService.EnqueueLogsAsync(nonEmptyEntries).ConfigureAwait(false);
                }
            }
        }
    }
}
