/*
 * Converts a log4net logging event into one JSON string for a log file. The event's fields, the
 * optional user name and a process-wide ComponentId are copied into a SerializableLogEntry.
 * Message and device identifiers come from the event's message object when it is a LogMessage.
 * Default Json.NET settings write the object on one line, which matches the deserializer's
 * one-entry-per-line reading.
 */
using log4net;
using log4net.Core;
using log4net.Util;
using Newtonsoft.Json;
using Dratavo.Connect.LoggingService.Models;
using Dratavo.Connect.Common.Logging;

namespace Dratavo.Connect.LoggingService.Serialization.JSON
{
    /// <summary>
    /// Implementation of ILogFileSerializer which is based on Newtonsoft (JSON .NET) library.
    /// </summary>
    public class NewtonsoftJsonLogFileSerializer : ILogFileSerializer
    {
        public string SerializeAsLogEntry(
            LoggingEvent loggingEvent,
            string userName = null
        )
        {
            var logEntry = GetLogEntryFromLoggingEventData(loggingEvent, userName);

            return JsonConvert.SerializeObject(logEntry);
        }

        private static ILogEntry GetLogEntryFromLoggingEventData(
            LoggingEvent loggingEvent,
            string userName = null
        )
        {
            // Only the second through seventh positions are used. Any other message object falls
            // back to LogMessage.Empty, so these identifiers take its values instead of failing.
            var (
                    _,
                    messageId,
                    deviceId, 
                    deviceTypeId, 
                    protocolId, 
                    protocolInstanceId, 
                    transactionId,
                    _,
                    _
                ) = loggingEvent.MessageObject as LogMessage ?? LogMessage.Empty;

            var logEntry = new SerializableLogEntry
            {
                ComponentId = (string)GlobalContext.Properties["ComponentId"],
                Domain = loggingEvent.Domain,
                ExceptionString = loggingEvent.GetExceptionString(),
                Identity = loggingEvent.Identity,
                Level = loggingEvent.Level.DisplayName,
                LoggerName = loggingEvent.LoggerName,
                Message = loggingEvent.RenderedMessage,
                ThreadName = loggingEvent.ThreadName,
                UserName = userName,
                TimeStamp = loggingEvent.TimeStampUtc,

                MessageId = messageId,
                DeviceId = deviceId,
                DeviceTypeId = deviceTypeId,
                ProtocolId = protocolId,
                ProtocolInstanceId = protocolInstanceId,
                TransactionId = transactionId
            };

            return logEntry;
        }
    }
}
