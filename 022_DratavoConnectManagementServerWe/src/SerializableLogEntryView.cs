/*
 * Copies a SerializableLogEntry from the logging service field by field into a view that both
 * Newtonsoft.Json and System.Text.Json write with camelCase names. Most identifiers here are
 * strings: component, message, device, device type, protocol and protocol instance. TransactionId
 * is a nullable int and TimeStamp is a DateTimeOffset.
 */
using System;
using JsonConverterAttribute = System.Text.Json.Serialization.JsonConverterAttribute;
using Dratavo.Connect.Common.Json;
using Newtonsoft.Json;
using Dratavo.Connect.LoggingService.Models;
using JsonPropertyNameAttribute = System.Text.Json.Serialization.JsonPropertyNameAttribute;

namespace Dratavo.Connect.ManagementServer.WebEntities
{
    public class SerializableLogEntryView
    {
        /// <summary>
        /// This is the only constructor, and it has no null check, so a null entry throws
        /// NullReferenceException at the first read. Values are assigned without conversion.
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
        [JsonPropertyName("componentId")]
        public string ComponentId { get; set; }

        /// <summary>
        /// Nullable, so an entry without a transaction id serializes "transactionId": null under
        /// both serializers' default settings.
        /// </summary>
        [JsonProperty("transactionId")]
        [JsonPropertyName("transactionId")]
        public int? TransactionId { get; set; }

        [JsonProperty("messageId")]
        [JsonPropertyName("messageId")]
        public string MessageId { get; set; }

        [JsonProperty("deviceId")]
        [JsonPropertyName("deviceId")]
        public string DeviceId { get; set; }

        [JsonProperty("deviceTypeId")]
        [JsonPropertyName("deviceTypeId")]
        public string DeviceTypeId { get; set; }

        [JsonProperty("protocolId")]
        [JsonPropertyName("protocolId")]
        public string ProtocolId { get; set; }

        [JsonProperty("protocolInstanceId")]
        [JsonPropertyName("protocolInstanceId")]
        public string ProtocolInstanceId { get; set; }

        [JsonProperty("domain")]
        [JsonPropertyName("domain")]
        public string Domain { get; set; }

        [JsonProperty("exceptionString")]
        [JsonPropertyName("exceptionString")]
        public string ExceptionString { get; set; }

        [JsonProperty("identity")]
        [JsonPropertyName("identity")]
        public string Identity { get; set; }

        /// <summary>
        /// A plain string taken from the entry, not an enum, so level values pass through exactly
        /// as given.
        /// </summary>
        [JsonProperty("level")]
        [JsonPropertyName("level")]
        public string Level { get; set; }

        [JsonProperty("loggerName")]
        [JsonPropertyName("loggerName")]
        public string LoggerName { get; set; }

        [JsonProperty("message")]
        [JsonPropertyName("message")]
        public string Message { get; set; }

        [JsonProperty("threadName")]
        [JsonPropertyName("threadName")]
        public string ThreadName { get; set; }

        /// <summary>
        /// Both serializers write DateTimeOffset by default as an ISO 8601 string that includes the
        /// offset, so the entry's original offset is kept.
        /// </summary>
        [JsonProperty("timeStamp")]
        [JsonPropertyName("timeStamp")]
        public DateTimeOffset TimeStamp { get; set; }

        [JsonProperty("userName")]
        [JsonPropertyName("userName")]
        public string UserName { get; set; }
    }
}
