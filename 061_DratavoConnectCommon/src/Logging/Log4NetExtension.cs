/*
 * Extension methods on log4net's ILog take a message plus optional device, protocol and
 * transaction context, and each hands one message object to the matching log level. Every method
 * goes through CreateLogMessage, which returns either the bare string or a LogMessage record that
 * carries the context. Code that inspects the logged object can then read the fields, while
 * ToString still yields only the message text.
 */
using log4net;
using System;
using System.Diagnostics;

namespace Dratavo.Connect.Common.Logging
{
    /// <summary>
    /// A positional record, so two instances with equal field values compare equal. Its field order
    /// differs from the public methods, where transactionId comes right after the message.
    /// </summary>
    public record LogMessage(string? Message, string? MessageId, string? DeviceId, string? DeviceTypeId, string? ProtocolId, string? ProtocolInstanceId, int? TransactionId, byte? Priority, string? OperationId)
    {
        /// <summary>
        /// Every field is null, so ToString on this instance returns null.
        /// </summary>
        public static readonly LogMessage Empty = new(null, null, null, null, null, null, null, null, null);

        /// <summary>
        /// Only the message text, without the context fields, so text output looks the same whether
        /// or not context was attached. The ! only silences the nullable warning, and a null
        /// Message still comes back as null.
        /// </summary>
        public override string ToString() => Message!;
    }

    public static class Log4NetExtension
    {
        /// <summary>
        /// All public methods share this parameter order with transactionId second, so a positional
        /// call such as Debug("x", 5) sets the transaction id and not one of the string fields.
        /// </summary>
        public static void Debug(this ILog log, string message, int? transactionId = null, string? messageId = null, string? deviceId = null, string? deviceTypeId = null, string? protocolId = null, string? protocolInstanceId = null, byte? priority = null, string? operationId = null)
        {
            log.Debug(CreateLogMessage(message,
                    messageId,
                    deviceId,
                    deviceTypeId,
                    protocolId,
                    protocolInstanceId,
                    transactionId,
                    priority,
                    operationId)
                );
        }

        public static void Info(this ILog log, string message, int? transactionId = null, string? messageId = null, string? deviceId = null, string? deviceTypeId = null, string? protocolId = null, string? protocolInstanceId = null, byte? priority = null, string? operationId = null)
        {
            log.Info(CreateLogMessage(message,
                messageId,
                deviceId,
                deviceTypeId,
                protocolId,
                protocolInstanceId,
                transactionId,
                priority,
                operationId)
            );
        }

        public static void Error(this ILog log, string message, int? transactionId = null, string? messageId = null, string? deviceId = null, string? deviceTypeId = null, string? protocolId = null, string? protocolInstanceId = null, byte? priority = null, string? operationId = null)
        {
            log.Error(CreateLogMessage(message,
                    messageId,
                    deviceId,
                    deviceTypeId,
                    protocolId,
                    protocolInstanceId,
                    transactionId,
                    priority,
                    operationId)
            );
        }

        /// <summary>
        /// The same as the other Error overload, except that the exception goes to log4net as its
        /// own argument instead of being part of the message object.
        /// </summary>
        public static void Error(this ILog log, string message, Exception exception, int? transactionId = null, string? messageId = null, string? deviceId = null, string? deviceTypeId = null, string? protocolId = null, string? protocolInstanceId = null, byte? priority = null, string? operationId = null)
        {
            log.Error(CreateLogMessage(message,
                    messageId,
                    deviceId,
                    deviceTypeId,
                    protocolId,
                    protocolInstanceId,
                    transactionId,
                    priority,
                    operationId),
                    exception
            );
        }

        public static void Warn(this ILog log, string message, int? transactionId = null, string? messageId = null, string? deviceId = null, string? deviceTypeId = null, string? protocolId = null, string? protocolInstanceId = null, byte? priority = null, string? operationId = null)
        {
            log.Warn(CreateLogMessage(message,
                messageId,
                deviceId,
                deviceTypeId,
                protocolId,
                protocolInstanceId,
                transactionId,
                priority,
                operationId)

                );
        }

        public static void Fatal(this ILog log, string message, int? transactionId = null, string? messageId = null, string? deviceId = null, string? deviceTypeId = null, string? protocolId = null, string? protocolInstanceId = null, byte? priority = null, string? operationId = null)
        {
            log.Fatal(CreateLogMessage(message,
                    messageId,
                    deviceId,
                    deviceTypeId,
                    protocolId,
                    protocolInstanceId,
                    transactionId,
                    priority,
                    operationId)
            );
        }

        /// <summary>
        /// Returns the bare string when none of the six identifying fields is set. Priority and
        /// operationId are not checked here, so a call that gives only one of them, e.g. Info("x",
        /// priority: 3), logs just the string and that value is not kept.
        /// </summary>
        private static object CreateLogMessage(string message, string? messageId, string? deviceId, string? deviceTypeId, string? protocolId, string? protocolInstanceId, int? transactionId, byte? priority, string? operationId)
        {
            if (messageId == null && deviceId == null && deviceTypeId == null && protocolId == null && protocolInstanceId == null && !transactionId.HasValue)
                return message;
            // Only the device and device type ids go through Truncate(256), and the other strings
            // are stored as given.
            return new LogMessage(message,
                messageId,
                deviceId.Truncate(256),
                deviceTypeId.Truncate(256),
                protocolId,
                protocolInstanceId,
                transactionId,
                priority,
                operationId);
        }
    }
}
