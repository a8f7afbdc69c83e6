/*
 * Copies a logging-service SerializableLogEntry into a web-facing view with camelCase JSON names
 * for both serializers. Correlation data such as the component, transaction, message, device,
 * device type, protocol and protocol instance sits beside the usual log fields: domain, exception
 * text, identity, level, logger, message, thread, timestamp and user. The ids other than the
 * transaction id stay strings, just as they come from the entry. The only constructor takes a
 * source entry, so views are built from entries and not from empty instances.
 */
using Newtonsoft.Json;
using Dratavo.IoT.LoggingService.Models;
using System;
using SystemJson = System.Text.Json.Serialization;

namespace Dratavo.IoT.ManagementServer.WebEntities
{
    public class SerializableLogEntryView
    {
        /// <summary>
        /// serializableLogEntry must not be null; every field is read from it without a check, and
        /// each value is copied as it is.
        /// </summary>
        public SerializableLogEntryView(SerializableLogEntry serializableLogEntry)
        {
            ComponentId = serializableLogEntry.ComponentId;
            TransactionId = serializableLogEntry.TransactionId;
            MessageId = serializableLogEntry.MessageId;
            DeviceId = serializableLogEntry.DeviceId;
            DeviceTypeId = serializableLogEntry.DeviceTypeId;
            ProtocolId = serializableLogEntry.ProtocolId;
            ProtocolInstanceId = serializableLogEntry.ProtocolInstanceId;
            Domain = serializableLogEntry.Domain;
            ExceptionString = serializableLogEntry.ExceptionString;
            Identity = serializableLogEntry.Identity;
            Level = serializableLogEntry.Level;
            LoggerName = serializableLogEntry.LoggerName;
            Message = serializableLogEntry.Message;
            ThreadName = serializableLogEntry.ThreadName;
            TimeStamp = serializableLogEntry.TimeStamp;
            UserName = serializableLogEntry.UserName;
        }

        [JsonProperty("componentId")]
        [SystemJson.JsonPropertyName("componentId")]
        public string ComponentId { get; set; }

        /// <summary>
        /// The only nullable number, so an entry with no transaction serializes null here instead
        /// of 0.
        /// </summary>
        [JsonProperty("transactionId")]
        [SystemJson.JsonPropertyName("transactionId")]
        public int? TransactionId { get; set; }

        [JsonProperty("messageId")]
        [SystemJson.JsonPropertyName("messageId")]
        public string MessageId { get; set; }

        /// <summary>
        /// The device, device type, protocol and protocol instance ids are kept as strings exactly
        /// as the source gives them, with no numeric parsing.
        /// </summary>
        [JsonProperty("deviceId")]
        [SystemJson.JsonPropertyName("deviceId")]
        public string DeviceId { get; set; }

        [JsonProperty("deviceTypeId")]
        [SystemJson.JsonPropertyName("deviceTypeId")]
        public string DeviceTypeId { get; set; }

        [JsonProperty("protocolId")]
        [SystemJson.JsonPropertyName("protocolId")]
        public string ProtocolId { get; set; }

        [JsonProperty("protocolInstanceId")]
        [SystemJson.JsonPropertyName("protocolInstanceId")]
        public string ProtocolInstanceId { get; set; }

        [JsonProperty("domain")]
        [SystemJson.JsonPropertyName("domain")]
        public string Domain { get; set; }

        /// <summary>
        /// Holds the exception already rendered as text, so the JSON carries a string and not a
        /// nested object.
        /// </summary>
        [JsonProperty("exceptionString")]
        [SystemJson.JsonPropertyName("exceptionString")]
        public string ExceptionString { get; set; }

        [JsonProperty("identity")]
        [SystemJson.JsonPropertyName("identity")]
        public string Identity { get; set; }

        /// <summary>
        /// The level is a string taken as is from the entry, not an enum, so its values depend on
        /// the source.
        /// </summary>
        [JsonProperty("level")]
        [SystemJson.JsonPropertyName("level")]
        public string Level { get; set; }

        [JsonProperty("loggerName")]
        [SystemJson.JsonPropertyName("loggerName")]
        public string LoggerName { get; set; }

        [JsonProperty("message")]
        [SystemJson.JsonPropertyName("message")]
        public string Message { get; set; }

        [JsonProperty("threadName")]
        [SystemJson.JsonPropertyName("threadName")]
        public string ThreadName { get; set; }

        /// <summary>
        /// A DateTimeOffset, so the serialized value keeps the entry's UTC offset.
        /// </summary>
        [JsonProperty("timeStamp")]
        [SystemJson.JsonPropertyName("timeStamp")]
        public DateTimeOffset TimeStamp { get; set; }

        [JsonProperty("userName")]
        [SystemJson.JsonPropertyName("userName")]
        public string UserName { get; set; }
    }
}
