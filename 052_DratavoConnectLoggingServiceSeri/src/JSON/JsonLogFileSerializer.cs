/*
 * Holds an append-mode writer open on the buffer file and turns each log4net event into a
 * SerializableLogEntry, written as one compact JSON line. Every Buffer call flushes before it
 * returns. Empty and GetSize close the writer, work on the file directly, then reopen it. Buffer
 * needs the writer open: the constructor opens it, and after Close only Open makes Buffer usable
 * again.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using log4net;
using log4net.Core;
using Newtonsoft.Json;
using Dratavo.Connect.Common.HostAccess;
using Dratavo.Connect.LoggingService.Models;

namespace Dratavo.Connect.LoggingService.Serialization.JSON
{
    /// <summary>
    /// Appends each log event to the buffer file as one JSON line. Buffer, Empty and GetSize lock
    /// this instance, so they never interleave.
    /// </summary>
    // Written against an older ILogFileSerializer (Buffer, Empty, GetSize); the interface now serializes one event.
    public class JsonLogFileSerializer
    {
        /// <summary>
        /// Path that Open reopens every time, including inside each Empty and GetSize.
        /// </summary>
        private readonly string bufferFilename;

        /// <summary>
        /// Holds the first non-null user name seen. Once set, it labels every later entry, whatever
        /// user those events carry.
        /// </summary>
        private string cachedUserName;
        private FileStream fileStream;
        /// <summary>
        /// Wraps fileStream and holds text until Flush or Close.
        /// </summary>
        private TextWriter textWriter;

        public JsonLogFileSerializer(string bufferFilename)
        {
            this.bufferFilename = bufferFilename;

            Open();
        }

        public void Buffer(LoggingEvent loggingEvent)
        {
            lock (this)
            {
                WriteSerializedLogEntry(loggingEvent);
                // The flush puts the line on disk before the lock is released, so GetSize and
                // readers of the file see it.
                textWriter.Flush();
            }
        }

        public void Buffer(IEnumerable<LoggingEvent> loggingEvents)
        {
            lock (this)
            {
                foreach (var loggingEvent in loggingEvents)
                {
                    // Fixing these fields makes log4net capture message, thread, user, domain,
                    // identity and exception on the event now. The single-event Buffer does not
                    // set Fix.
                    loggingEvent.Fix = FixFlags.Message | FixFlags.ThreadName | FixFlags.UserName | FixFlags.Domain | FixFlags.Identity | FixFlags.Exception;
                    WriteSerializedLogEntry(loggingEvent);
                }

                // One flush covers the whole batch.
                textWriter.Flush();
            }
        }

        public void Close()
        {
            // The writer closes before the stream so its buffered text reaches the file. The null
            // checks cover the first Open, when neither exists yet.
            textWriter?.Close();
            fileStream?.Close();
        }

        public void Empty()
        {
            lock (this)
            {
                Close();

                // Truncates the file to zero length, creating it if it is absent.
                File.WriteAllText(bufferFilename, string.Empty);

                Open();
            }
        }

        public int GetSize()
        {
            lock (this)
            {
                Close();

                // Each entry is exactly one line, so after three single Buffer calls on an empty
                // file this returns 3.
                var lineCount = File.ReadLines(bufferFilename).Count();

                Open();

                return lineCount;
            }
        }

        public void Open()
        {
            Close();

            // Append mode creates a missing file and writes at its end. FileShare.ReadWrite lets
            // other handles read or write the file while this one is open.
            fileStream = new FileStream(bufferFilename, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
            textWriter = new StreamWriter(fileStream);

            FileSystem.GiveEveryonePermission(bufferFilename);
        }

        private void CacheUserName(LoggingEvent loggingEvent)
        {
            if (cachedUserName == null)
            {
                // Once set, the cache is never cleared, because Empty and Open leave it as it is.
                cachedUserName = loggingEvent.UserName;
            }
        }

        private ILogEntry GetLogEntryFromLoggingEventData(LoggingEvent loggingEvent)
        {
            CacheUserName(loggingEvent);

            // Context values are looked up on the event, so each entry keeps its own event's
            // context. A transactionId that is not an int makes the cast throw.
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
            // Newtonsoft's default formatting writes no line breaks and escapes newlines inside
            // strings, which keeps one entry per line as the deserializer's split expects.
            var jsonedLogEntry = JsonConvert.SerializeObject(GetLogEntryFromLoggingEventData(loggingEvent));
            textWriter.WriteLine(jsonedLogEntry);
        }
    }
}
