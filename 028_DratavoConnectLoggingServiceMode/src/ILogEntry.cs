namespace Dratavo.Connect.LoggingService.Models;

using System;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;

using MessagePack;

/// <summary>
/// Defines the object of a log entry.
/// </summary>
public interface ILogEntry
{
    /// <summary>Gets or sets the ComponentID.</summary>
    string ComponentId { get; set; }

    /// <summary>Gets or sets the TxID.</summary>
    int? TransactionId { get; set; }

    /// <summary>Gets or sets the MessageID.</summary>
    string MessageId { get; set; }

    /// <summary>Gets or sets the deviceID.</summary>
    string DeviceId { get; set; }

    /// <summary>Gets or sets the DeviceTypeID.</summary>
    string DeviceTypeId { get; set; }

    /// <summary>Gets or sets the ProtocolID.</summary>
    string ProtocolId { get; set; }

    /// <summary>Gets or sets the Protocol Instance ID.</summary>
    string ProtocolInstanceId { get; set; }

    /// <summary>Gets or sets the domain.</summary>
    string Domain { get; set; }

    /// <summary>Gets or sets the exception string.</summary>
    string ExceptionString { get; set; }

    /// <summary>Gets or sets the identity of the log.</summary>
    string Identity { get; set; }

    /// <summary>Gets or sets the log-level.</summary>
    string Level { get; set; }

    /// <summary>Gets or sets the name of the logger.</summary>
    string LoggerName { get; set; }

    /// <summary>Gets or sets the log message.</summary>
    string Message { get; set; }

    /// <summary>Gets or sets the name of the thread.</summary>
    string ThreadName { get; set; }

    /// <summary>Gets or sets the log timestamp. In UTC.</summary>
    DateTimeOffset TimeStamp { get; set; }

    /// <summary>Gets or sets the username.</summary>
    string UserName { get; set; }
}

/// <summary>Serializable log entry.</summary>
[MessagePackObject(false)]
public class SerializableLogEntry : ILogEntry
{
    /// <inheritdoc/>
    [MessagePack.Key(0)]
    [DataMember(Name = "componentId")]
    [JsonPropertyName("componentId")]
    public string ComponentId { get; set; }

    /// <inheritdoc/>
    [MessagePack.Key(1)]
    [DataMember(Name = "transactionId")]
    [JsonPropertyName("transactionId")]
    public int? TransactionId { get; set; }

    /// <inheritdoc/>
    [MessagePack.Key(2)]
    [DataMember(Name = "messageId")]
    [JsonPropertyName("messageId")]
    public string MessageId { get; set; }

    /// <inheritdoc/>
    [MessagePack.Key(3)]
    [DataMember(Name = "deviceId")]
    [JsonPropertyName("deviceId")]
    public string DeviceId { get; set; }

    /// <inheritdoc/>
    [MessagePack.Key(4)]
    [DataMember(Name = "deviceTypeId")]
    [JsonPropertyName("deviceTypeId")]
    public string DeviceTypeId { get; set; }

    /// <inheritdoc/>
    [MessagePack.Key(5)]
    [DataMember(Name = "protocolId")]
    [JsonPropertyName("protocolId")]
    public string ProtocolId { get; set; }

    /// <inheritdoc/>
    [MessagePack.Key(6)]
    [DataMember(Name = "protocolInstanceId")]
    [JsonPropertyName("protocolInstanceId")]
    public string ProtocolInstanceId { get; set; }

    /// <inheritdoc/>
    [MessagePack.Key(7)]
    [DataMember(Name = "domain")]
    [JsonPropertyName("domain")]
    public string Domain { get; set; }

    /// <inheritdoc/>
    [MessagePack.Key(8)]
    [DataMember(Name = "exceptionString")]
    [JsonPropertyName("exceptionString")]
    public string ExceptionString { get; set; }

    /// <inheritdoc/>
    [MessagePack.Key(9)]
    [DataMember(Name = "identity")]
    [JsonPropertyName("identity")]
    public string Identity { get; set; }

    /// <inheritdoc/>
    [MessagePack.Key(10)]
    [DataMember(Name = "level")]
    [JsonPropertyName("level")]
    public string Level { get; set; }

    /// <inheritdoc/>
    [MessagePack.Key(11)]
    [DataMember(Name = "loggerName")]
    [JsonPropertyName("loggerName")]
    public string LoggerName { get; set; }

    /// <inheritdoc/>
    [MessagePack.Key(12)]
    [DataMember(Name = "message")]
    [JsonPropertyName("message")]
    public string Message { get; set; }

    /// <inheritdoc/>
    [MessagePack.Key(13)]
    [DataMember(Name = "threadName")]
    [JsonPropertyName("threadName")]
    public string ThreadName { get; set; }

    /// <inheritdoc/>
    [MessagePack.Key(14)]
    [DataMember(Name = "timeStamp")]
    [JsonPropertyName("timeStamp")]
    public DateTimeOffset TimeStamp { get; set; }

    /// <inheritdoc/>
    [MessagePack.Key(15)]
    [DataMember(Name = "userName")]
    [JsonPropertyName("userName")]
    public string UserName { get; set; }

    /// <summary>Gets or sets the priority.</summary>
    [MessagePack.Key(16)]
    [DataMember(Name = "priority")]
    [JsonPropertyName("priority")]
    public byte? Priority { get; set; }

    /// <summary>Gets or sets the operation ID.</summary>
    [MessagePack.Key(17)]
    [DataMember(Name = "operationId")]
    [JsonPropertyName("operationId")]
    public string OperationId { get; set; }
}
