/*
 * Implements ILogFileSerializer by keeping an append-mode writer open on the buffer file and
 * writing each log4net event as one Utf8Json line. It flushes at the end of each Buffer call.
 * Buffer, Empty and GetSize lock this instance; Empty and GetSize close the writer, act on the
 * file, then reopen it. The first non-null event user name is cached and used for all later
 * entries.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using log4net;
using log4net.Core;
using Dratavo.IoT.Common;
using Dratavo.IoT.LoggingService.Models;
using Utf8Json;

namespace Dratavo.IoT.LoggingService.Serialization.JSON
{
    public class Utf8JsonLogFileSerializer : ILogFileSerializer
    {
        /// <summary>
        /// Path that Open reopens after every Empty and GetSize.
        /// </summary>
        private readonly string bufferFilename;

        /// <summary>
        /// Set from the first event whose UserName is non-null, and never cleared afterwards.
        /// </summary>
        private string cachedUserName;
        private FileStream fileStream;
        private TextWriter textWriter;

        public Utf8JsonLogFileSerializer(string bufferFilename)
        {
            this.bufferFilename = bufferFilename;

            Open();
        }

        public void Buffer(LoggingEvent loggingEvent)
        {
            lock (this)
            {
                WriteSerializedLogEntry(loggingEvent);
                // Flushing inside the lock makes the line visible to GetSize and to readers of the
                // file as soon as the call returns.
                textWriter.Flush();
            }
        }

        public void Buffer(IEnumerable<LoggingEvent> loggingEvents)
        {
            lock (this)
            {
                // Fix makes log4net capture these volatile fields on each event before it is
                // serialized. The same flag set applies to every event in the batch.
                var fixFlags = FixFlags.Message | FixFlags.ThreadName | FixFlags.UserName | FixFlags.Domain | FixFlags.Identity | FixFlags.Exception;
                foreach (var loggingEvent in loggingEvents)
                {
                    loggingEvent.Fix = fixFlags;
                    WriteSerializedLogEntry(loggingEvent);
                }

                // A single flush for the whole batch.
                textWriter.Flush();
            }
        }

        public void Close()
        {
            textWriter?.Close();
            // Closing the writer first pushes its buffered text into the stream.
            fileStream?.Close();
        }

        public void Empty()
        {
            lock (this)
            {
                Close();

                // Leaves an empty file, creating one if none exists.
                File.WriteAllText(bufferFilename, string.Empty);

                Open();
            }
        }

        public int GetSize()
        {
            lock (this)
            {
                Close();

                // Each entry occupies one line, so this count equals the number of buffered
                // entries.
                var lineCount = File.ReadLines(bufferFilename).Count();

                Open();

                return lineCount;
            }
        }

        public void Open()
        {
            Close();

            // Append mode creates a missing file, and FileShare.ReadWrite lets other handles use
            // the file while it stays open.
            fileStream = new FileStream(bufferFilename, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
            textWriter = new StreamWriter(fileStream);

            // Runs on every Open, including the reopen inside each Empty and GetSize.
            FileSystem.GiveEveryonePermission(bufferFilename);
        }

        private void CacheUserName(LoggingEvent loggingEvent)
        {
            if (cachedUserName == null)
            {
                cachedUserName = loggingEvent.UserName;
            }
        }

        private SerializableLogEntry GetLogEntryFromLoggingEventData(LoggingEvent loggingEvent)
        {
            CacheUserName(loggingEvent);

            // Context values are looked up on the event, so each entry keeps its own event's
            // context. A non-int transactionId makes the cast throw.
            return new SerializableLogEntry
            {
                ComponentId = (string) GlobalContext.Properties["ComponentId"],
                Domain = loggingEvent.Domain,
                ExceptionString = loggingEvent.GetExceptionString(),
                Identity = loggingEvent.Identity,
                Level = loggingEvent.Level.DisplayName,
                LoggerName = loggingEvent.LoggerName,
                Message = loggingEvent.RenderedMessage,
                ThreadName = loggingEvent.ThreadName,
                UserName = cachedUserName,
                TimeStamp = loggingEvent.TimeStampUtc,

                MessageId = loggingEvent.LookupProperty("messageId")?.ToString(),
                DeviceId = loggingEvent.LookupProperty("deviceId")?.ToString(),
                DeviceTypeId = loggingEvent.LookupProperty("deviceTypeId")?.ToString(),
                ProtocolId = loggingEvent.LookupProperty("protocolId")?.ToString(),
                ProtocolInstanceId = loggingEvent.LookupProperty("protocolInstanceId")?.ToString(),
                TransactionId = (int?) loggingEvent.LookupProperty("transactionId")
            };
        }

        private void WriteSerializedLogEntry(LoggingEvent loggingEvent)
        {
            // Utf8Json writes compact JSON without line breaks, so each entry fits on the single
            // line the deserializer expects.
            var jsonedLogEntry = JsonSerializer.ToJsonString(GetLogEntryFromLoggingEventData(loggingEvent));
            textWriter.WriteLine(jsonedLogEntry);
        }
    }
}
