using System;

using log4net;

namespace Dratavo.Connect.LoggingService.Client
{
    /// <summary>
    /// Provides additional log properties for service debugging.
    /// </summary>
    public static class Log4netExtension
    {
        /// <summary>
        /// Writes a debug log entry.
        /// </summary>
        /// <param name="log">The logger.</param>
        /// <param name="message">Log message.</param>
        /// <param name="transactionId">Transaction ID of service operation.</param>
        /// <param name="messageId">Identification code of received message.</param>
        /// <param name="deviceId">Identifier of the device.</param>
        /// <param name="deviceTypeId">Identifier for the device type.</param>
        /// <param name="protocolId">Protocol ID.</param>
        /// <param name="protocolInstanceId">Protocol instance ID.</param>
        public static void Debug(this ILog log, string message, int? transactionId = null, string messageId = null, string deviceId = null, string deviceTypeId = null, string protocolId = null, string protocolInstanceId = null)
        {
            // All six properties are written on every call, even when null, so an entry never
            // carries an id left from an earlier call on this thread. A null transactionId is
            // stored as a null value.
            ThreadContext.Properties["transactionId"] = transactionId;
            ThreadContext.Properties["messageId"] = messageId;
            ThreadContext.Properties["deviceId"] = deviceId;
            ThreadContext.Properties["deviceTypeId"] = deviceTypeId;
            ThreadContext.Properties["protocolId"] = protocolId;
            ThreadContext.Properties["protocolInstanceId"] = protocolInstanceId;
            // The entry reads the per-thread properties while it is written, so this call must
            // stay between setting and clearing them.
            log.Debug(message);
            // Clearing afterwards keeps these ids off later entries that go through the plain ILog
            // methods on the same thread.
            ThreadContext.Properties["transactionId"] = null;
            ThreadContext.Properties["messageId"] = null;
            ThreadContext.Properties["deviceId"] = null;
            ThreadContext.Properties["deviceTypeId"] = null;
            ThreadContext.Properties["protocolId"] = null;
            ThreadContext.Properties["protocolInstanceId"] = null;
        }

        /// <summary>
        /// Writes an info log entry.
        /// </summary>
        /// <param name="log">The logger.</param>
        /// <param name="message">Log message.</param>
        /// <param name="transactionId">Transaction ID of service operation.</param>
        /// <param name="messageId">Identification code of received message.</param>
        /// <param name="deviceId">Identifier of the device.</param>
        /// <param name="deviceTypeId">Identifier for the device type.</param>
        /// <param name="protocolId">Protocol ID.</param>
        /// <param name="protocolInstanceId">	Protocol instance ID.</param>
        public static void Info(this ILog log, string message, int? transactionId = null, string messageId = null, string deviceId = null, string deviceTypeId = null, string protocolId = null, string protocolInstanceId = null)
        {
            // This follows the same set, log and clear order as Debug, so the ids describe only
            // this Info entry.
            ThreadContext.Properties["transactionId"] = transactionId;
            ThreadContext.Properties["messageId"] = messageId;
            ThreadContext.Properties["deviceId"] = deviceId;
            ThreadContext.Properties["deviceTypeId"] = deviceTypeId;
            ThreadContext.Properties["protocolId"] = protocolId;
            ThreadContext.Properties["protocolInstanceId"] = protocolInstanceId;
            // The properties are read here, before they are reset below.
            log.Info(message);
            // Resetting keeps this entry's ids out of later logging on this thread.
            ThreadContext.Properties["transactionId"] = null;
            ThreadContext.Properties["messageId"] = null;
            ThreadContext.Properties["deviceId"] = null;
            ThreadContext.Properties["deviceTypeId"] = null;
            ThreadContext.Properties["protocolId"] = null;
            ThreadContext.Properties["protocolInstanceId"] = null;
        }

        /// <summary>
        /// Writes an error log entry.
        /// </summary>
        /// <param name="log">The logger.</param>
        /// <param name="message">Log message.</param>
        /// <param name="transactionId">Transaction ID of service operation.</param>
        /// <param name="messageId">Identification code of received message.</param>
        /// <param name="deviceId">Identifier of the device.</param>
        /// <param name="deviceTypeId">Identifier for the device type.</param>
        /// <param name="protocolId">Protocol ID.</param>
        /// <param name="protocolInstanceId">Protocol instance ID.</param>
        public static void Error(this ILog log, string message, int? transactionId = null, string messageId = null, string deviceId = null, string deviceTypeId = null, string protocolId = null, string protocolInstanceId = null)
        {
            // This follows the same set, log and clear order, so the ids belong only to this Error
            // entry.
            ThreadContext.Properties["transactionId"] = transactionId;
            ThreadContext.Properties["messageId"] = messageId;
            ThreadContext.Properties["deviceId"] = deviceId;
            ThreadContext.Properties["deviceTypeId"] = deviceTypeId;
            ThreadContext.Properties["protocolId"] = protocolId;
            ThreadContext.Properties["protocolInstanceId"] = protocolInstanceId;
            // The properties are read here, before they are reset below.
            log.Error(message);
            // Resetting keeps this entry's ids out of later logging on this thread.
            ThreadContext.Properties["transactionId"] = null;
            ThreadContext.Properties["messageId"] = null;
            ThreadContext.Properties["deviceId"] = null;
            ThreadContext.Properties["deviceTypeId"] = null;
            ThreadContext.Properties["protocolId"] = null;
            ThreadContext.Properties["protocolInstanceId"] = null;
        }

        /// <summary>
        /// Writes an error log entry with exception information.
        /// </summary>
        /// <param name="log">The logger.</param>
        /// <param name="message">Log message.</param>
        /// <param name="exception">Exception.</param>
        /// <param name="transactionId">Transaction ID of service operation.</param>
        /// <param name="messageId">Identification code of received message.</param>
        /// <param name="deviceId">Identifier of the device.</param>
        /// <param name="deviceTypeId">Identifier for the device type.</param>
        /// <param name="protocolId">Protocol ID.</param>
        /// <param name="protocolInstanceId">Protocol instance ID.</param>
        public static void Error(this ILog log, string message, Exception exception, int? transactionId = null, string messageId = null, string deviceId = null, string deviceTypeId = null, string protocolId = null, string protocolInstanceId = null)
        {
            // The ids must be set before the message and exception are written, so they attach to
            // the entry carrying the exception.
            ThreadContext.Properties["transactionId"] = transactionId;
            ThreadContext.Properties["messageId"] = messageId;
            ThreadContext.Properties["deviceId"] = deviceId;
            ThreadContext.Properties["deviceTypeId"] = deviceTypeId;
            ThreadContext.Properties["protocolId"] = protocolId;
            ThreadContext.Properties["protocolInstanceId"] = protocolInstanceId;
            // The exception goes to log4net together with the message in one entry.
            log.Error(message, exception);
            // Resetting keeps this entry's ids out of later logging on this thread.
            ThreadContext.Properties["transactionId"] = null;
            ThreadContext.Properties["messageId"] = null;
            ThreadContext.Properties["deviceId"] = null;
            ThreadContext.Properties["deviceTypeId"] = null;
            ThreadContext.Properties["protocolId"] = null;
            ThreadContext.Properties["protocolInstanceId"] = null;
        }

        /// <summary>
        /// Writes a warning log entry.
        /// </summary>
        /// <param name="log">The logger.</param>
        /// <param name="message">Log message.</param>
        /// <param name="transactionId">Transaction ID of service operation.</param>
        /// <param name="messageId">Identification code of received message.</param>
        /// <param name="deviceId">Identifier of the device.</param>
        /// <param name="deviceTypeId">Identifier for the device type.</param>
        /// <param name="protocolId">Protocol ID.</param>
        /// <param name="protocolInstanceId">Protocol instance ID.</param>
        public static void Warn(this ILog log, string message, int? transactionId = null, string messageId = null, string deviceId = null, string deviceTypeId = null, string protocolId = null, string protocolInstanceId = null)
        {
            // This follows the same set, log and clear order, so the ids belong only to this Warn
            // entry.
            ThreadContext.Properties["transactionId"] = transactionId;
            ThreadContext.Properties["messageId"] = messageId;
            ThreadContext.Properties["deviceId"] = deviceId;
            ThreadContext.Properties["deviceTypeId"] = deviceTypeId;
            ThreadContext.Properties["protocolId"] = protocolId;
            ThreadContext.Properties["protocolInstanceId"] = protocolInstanceId;
            // The properties are read here, before they are reset below.
            log.Warn(message);
            // Resetting keeps this entry's ids out of later logging on this thread.
            ThreadContext.Properties["transactionId"] = null;
            ThreadContext.Properties["messageId"] = null;
            ThreadContext.Properties["deviceId"] = null;
            ThreadContext.Properties["deviceTypeId"] = null;
            ThreadContext.Properties["protocolId"] = null;
            ThreadContext.Properties["protocolInstanceId"] = null;
        }

        /// <summary>
        /// Writes a fatal log entry.
        /// </summary>
        /// <param name="log">The logger.</param>
        /// <param name="message">Log message.</param>
        /// <param name="transactionId">Transaction ID of service operation.</param>
        /// <param name="messageId">Identification code of received message.</param>
        /// <param name="deviceId">Identifier of the device.</param>
        /// <param name="deviceTypeId">Identifier for the device type.</param>
        /// <param name="protocolId">Protocol ID.</param>
        /// <param name="protocolInstanceId">Protocol instance ID.</param>
        public static void Fatal(this ILog log, string message, int? transactionId = null, string messageId = null, string deviceId = null, string deviceTypeId = null, string protocolId = null, string protocolInstanceId = null)
        {
            // This follows the same set, log and clear order, so the ids belong only to this Fatal
            // entry.
            ThreadContext.Properties["transactionId"] = transactionId;
            ThreadContext.Properties["messageId"] = messageId;
            ThreadContext.Properties["deviceId"] = deviceId;
            ThreadContext.Properties["deviceTypeId"] = deviceTypeId;
            ThreadContext.Properties["protocolId"] = protocolId;
            ThreadContext.Properties["protocolInstanceId"] = protocolInstanceId;
            // The properties are read here, before they are reset below.
            log.Fatal(message);
            // Resetting keeps this entry's ids out of later logging on this thread.
            ThreadContext.Properties["transactionId"] = null;
            ThreadContext.Properties["messageId"] = null;
            ThreadContext.Properties["deviceId"] = null;
            ThreadContext.Properties["deviceTypeId"] = null;
            ThreadContext.Properties["protocolId"] = null;
            ThreadContext.Properties["protocolInstanceId"] = null;
        }
    }
}
