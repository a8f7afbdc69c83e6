/*
 * Writes each log entry as its own MessagePack object with standard options and reads such a
 * stream back into a list. A frame that fails to deserialize is dropped and logged with the
 * analyzer's diagnosis, and reading goes on.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using MessagePack;
using Serilog;
using Dratavo.Connect.LoggingService.Models;

namespace Dratavo.Connect.LoggingService.Serialization.Binary
{
    public class MessagePackLogFileSerializer : ILogFileStreamSerializer
    {
        /// <summary>
        /// Lazy resolves the context logger from the global Serilog logger at first use rather than
        /// when the type initializes.
        /// </summary>
        private static readonly Lazy<ILogger> LazyLog = new(() => Serilog.Log.ForContext(typeof(MessagePackLogFileSerializer)));
        private static ILogger Log => LazyLog.Value;

        private static readonly MessagePackSerializerOptions Options = MessagePackSerializerOptions.Standard;

        public void SerializeAsLogEntry(Stream destination, SerializableLogEntry logEntry)
        {
            MessagePackSerializer.Serialize(destination, logEntry, Options);
        }

        public async Task<List<SerializableLogEntry>> DeserializeLogFileAsync(Stream source, CancellationToken cancellationToken)
        {
            var results = new List<SerializableLogEntry>();
            using var mpReader = new MessagePackStreamReader(source);

            // ReadAsync yields null at end of stream; each non-null sequence is one complete
            // top-level MessagePack object.
            while(await mpReader.ReadAsync(cancellationToken) is {} seq)
            {
                try
                {
                    results.Add(MessagePackSerializer.Deserialize<SerializableLogEntry>(seq, Options, cancellationToken));
                    continue;
                }
                catch (Exception ex)
                {
                    // The same sequence is reanalyzed, so the returned list holds only entries
                    // that deserialized.
                    var cf = MessagePackBadFrameAnalyzer.Analyze(seq);
                    Log.Error(ex, "Corrupt frame skipped: {CorruptFrame}", cf);
                    continue;
                }
            }

            return results;
        }
    }
}
