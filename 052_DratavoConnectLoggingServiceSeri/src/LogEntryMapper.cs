using System;
using System.Threading;
using Serilog.Events;
using Dratavo.Connect.LoggingService.Models;

namespace Dratavo.Connect.LoggingService.Serialization
{
    /// <summary>
    /// Maps LogEvent objects to SerializableLogEntry objects with complex property extraction.
    /// Extracts metadata from LogEvent properties including:
    /// - ComponentId, ThreadId, MessageId from event properties
    /// - DeviceId, DeviceTypeId, ProtocolId, ProtocolInstanceId from context
    /// - TransactionId, Priority, OperationId from operation context
    /// - ExceptionString from exceptions
    /// - Domain from application context
    /// Removes surrounding quotes from property values.
    /// </summary>
    public static class LogEntryMapper
    {
        /// <summary>
        /// Maps a LogEvent to a SerializableLogEntry with all properties extracted.
        /// </summary>
        /// <param name="logEvent">Source log event from Serilog</param>
        /// <param name="userName">User name to record with the entry</param>
        /// <returns>Mapped entry ready for serialization</returns>
        public static SerializableLogEntry ToSerializableLogEntry(
            LogEvent logEvent, string userName = null)
        {
            // Optional properties are read once up front; any that are missing come back as null
            // and stay null on the entry.
            var messageId = logEvent.GetPropertyAsString("MessageId");
            var deviceId = logEvent.GetPropertyAsString("DeviceId");
            var deviceTypeId = logEvent.GetPropertyAsString("DeviceTypeId");
            var protocolId = logEvent.GetPropertyAsString("ProtocolId");
            var protocolInstanceId = logEvent.GetPropertyAsString("ProtocolInstanceId");
            // A missing value, or one that does not parse as an int, becomes null and is not
            // reported as an error.
            var transactionId = logEvent.GetPropertyAsInt("TransactionId");
            // Priority must parse into 0..255, so "300" or "-1" becomes null and is not clamped.
            var priority = logEvent.GetPropertyAsByte("Priority");
            var operationId = logEvent.GetPropertyAsString("OperationId");

            // The timestamp is stored as UTC. An event logged at 10:00 +02:00 is stored as 08:00.
            var serializableLogEntry = new SerializableLogEntry
            {
                ComponentId = logEvent.GetPropertyAsString(nameof(SerializableLogEntry.ComponentId)),
                Domain = AppDomain.CurrentDomain.FriendlyName,
                ExceptionString = logEvent.Exception?.ToString(),
                Level = logEvent.Level.ToString(),
                LoggerName = logEvent.GetLoggerName(),
                Message = logEvent.RenderMessage(),
                ThreadName = logEvent.GetPropertyAsString("ThreadId")
                            ?? Thread.CurrentThread.ManagedThreadId.ToString(),
                UserName = userName,
                TimeStamp = logEvent.Timestamp.UtcDateTime,
                MessageId = messageId,
                DeviceId = deviceId,
                DeviceTypeId = deviceTypeId,
                ProtocolId = protocolId,
                ProtocolInstanceId = protocolInstanceId,
                TransactionId = transactionId,
                Priority = priority,
                OperationId = operationId,
            };

            return serializableLogEntry;
        }

        /// <summary>
        /// Extracts logger name from ShortTypeName or SourceContext property.
        /// </summary>
        /// <param name="logEvent">The log event</param>
        /// <returns>Logger name or "Unknown"</returns>
        private static string GetLoggerName(this LogEvent logEvent)
        {
            // ShortTypeName takes precedence over SourceContext, and "Unknown" is used when
            // neither property is present.
            if (logEvent.Properties.TryGetValue("ShortTypeName", out var shortTypeName))
            {
                return TrimQuotes(shortTypeName.ToString());
            }
            if (logEvent.Properties.TryGetValue("SourceContext", out var sourceContext))
            {
                return TrimQuotes(sourceContext.ToString());
            }
            return "Unknown";
        }

        /// <summary>
        /// Gets property value as string from log event.
        /// </summary>
        /// <param name="logEvent">The log event</param>
        /// <param name="propertyName">Name of property</param>
        /// <returns>String value or null</returns>
        private static string GetPropertyAsString(this LogEvent logEvent, string propertyName)
        {
            if (logEvent.Properties.TryGetValue(propertyName, out var property))
            {
                // A non-null scalar is returned as its raw value, so a string value never has
                // quotes added around it.
                if (property is ScalarValue sv && sv.Value is not null)
                {
                    return sv.Value.ToString();
                }
                // Prevent quotes around the string values:
                // Serilog calls (ToString) from LogEventProperty (line 24):  https://github.com/serilog/serilog/blob/44791b6145af499d77cfb92aa4f3fa10f85332ee/src/Serilog/Events/LogEventProperty.cs
                // but doesn't handle LogEventPropertyValue (ScalarValue):    https://github.com/serilog/serilog/blob/44791b6145af499d77cfb92aa4f3fa10f85332ee/src/Serilog/Events/LogEventPropertyValue.cs
                return TrimQuotes(property.ToString());
            }
            return null;
        }

        /// <summary>
        /// Parses property as integer.
        /// </summary>
        /// <param name="logEvent">The log event</param>
        /// <param name="propertyName">Name of property</param>
        /// <returns>Integer value or null</returns>
        private static int? GetPropertyAsInt(this LogEvent logEvent, string propertyName)
        {
            string value = logEvent.GetPropertyAsString(propertyName);
            // int.TryParse on null returns false, so a missing property also ends here as null.
            if (int.TryParse(value, out var result))
            {
                return result;
            }
            return null;
        }

        /// <summary>
        /// Parses property as byte.
        /// </summary>
        /// <param name="logEvent">The log event</param>
        /// <param name="propertyName">Name of property</param>
        /// <returns>Byte value or null</returns>
        private static byte? GetPropertyAsByte(this LogEvent logEvent, string propertyName)
        {
            string value = logEvent.GetPropertyAsString(propertyName);
            if (byte.TryParse(value, out var result))
            {
                return result;
            }
            return null;
        }

        /// <summary>
        /// Removes surrounding quotes from string.
        /// </summary>
        /// <param name="text">The string</param>
        /// <returns>String without quotes, or original if no quotes</returns>
        private static string? TrimQuotes(string? text)
        {
            // Null and empty input are returned unchanged.
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }
            // Remove surrounding quotes if present
            if (text.Length >= 2 && text[0] == '\"' && text[text.Length - 1] == '\"')
            {
                return text.Substring(1, text.Length - 2);
            }
            return text;
        }
    }
}
