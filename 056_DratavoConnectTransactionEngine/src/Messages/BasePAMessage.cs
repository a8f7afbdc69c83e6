using System.Text.Json.Nodes;

namespace Dratavo.Connect.TransactionEngine.Messages;

/// <summary>
/// Base class for incoming messages safely decoded from the protocol adapter.
/// The field Data is populated according to the message specific against the Dratavo Common Device protocol definition and MUST be consistent with the contents Javascript field
/// Clients that deal with messages from platform adapters to the management server should be based on this class to ensure that they have the required context to process them
/// </summary>
public sealed class BasePAMessage : BaseMessage
{
    /// <summary>
    /// The parameterless constructor allows deserializers and object initializers to fill the
    /// properties after Type is set.
    /// </summary>
    public BasePAMessage()
    {
        // Type is fixed at construction so every instance reaches the handler as a protocol
        // adapter message, whatever the caller sets afterwards.
        Type = MessageType.PAMessage;
    }

    /// <summary>
    /// The decoded Json structure represented that conforms to the Message payload structure defined in the Dratavo Common Device protocol definition
    /// The Data will be null if this object represents a fault report
    /// </summary>
    public JsonNode Data { get; set; }

    /// <summary>
    /// The device id that identifies the device that sent this
    /// If this instance is a cluster message, then the device id MAY BE NULL
    /// If this instance is a processing fault, then the device id SHALL be NULL
    /// </summary>
    public string DeviceId { get; set; }

    /// <summary>
    /// The device type ID available in the device profile that has provided the device with the specified DeviceId. 
    /// Matches the "apiId" property value under a device type within a protocol definition JSON file.
    ///
    /// It is suggested that this is the value that is used to determine the device profile rather than ProtocolId alone when keying into the TE semantic engine as this
    /// will allow better differentiation of the capabilities of the device
    /// 
    /// If this instance is a processing fault, then the DeviceProfileApiId SHALL be NULL
    /// </summary>
    public string DeviceProfileApiId { get; set; }

    /// <summary>
    /// A guid used by the protocol adapter to uniquely identify the message that it sent 
    /// If this instance is a processing fault, then the MessageId SHALL be NULL
    /// </summary>
    public string MessageId { get; set; }

    /// <summary>
    /// The protocol adapter ID that identifies the platform adapter that sent this
    /// </summary>
    public string ProtocolAdapterId { get; set; }

    /// <summary>
    /// The protocol ID that identifies the protocol that applies to the message
    /// The protocol ID will be SCDP for all cluster messages
    /// If this instance is a cluster message or fault , then the protocol ID MAY BE NULL
    /// </summary>
    public string ProtocolId { get; set; }

    /// <summary>
    /// The protocol instance ID that identifies the endpoint used to communicate with the device (e.g. TCP/IP address)
    /// If this instance is a processing fault, then the protocol instance ID SHALL be NULL
    /// </summary>
    public string ProtocolInstanceId { get; set; }

    /// <summary>
    /// The request ID that identifies the source request for this message as determined by the management server
    /// </summary>
    public uint RequestId { get; set; }

    /// <summary>
    /// The error ID that identifies the error condition for this message if this instance is a processing fault, otherwise it is null
    /// </summary>
    public string ErrorId { get; set; }

    /// <summary>
    /// The Operation ID that uniquely identifies the transaction (request+response or notification) that caused this message to be sent.
    /// This can be used to track the flow of a single operation invocation (entailing one or more messages) across the solution components.
    /// </summary>
    public string OperationId { get; set; }

    /// <summary>
    /// The operation result value that identifies success,failure or in-progress of an operation.
    /// </summary>
    public string OperationResult { get; set; }

    /// <summary>
    /// Returns a string representation of this instance.
    /// </summary>
    /// <returns>A string that represents this object.</returns>
    public override string ToString()
    {
        // ToString tolerates null fields: null OperationId prints as empty, and blank DeviceId or
        // DeviceProfileApiId drops that segment, so fault reports with no device fields still log
        // cleanly.
        return $"{nameof(BasePAMessage)} trid:{RequestId} opid:{OperationId ?? ""} messageId:{MessageId}" +
            (!string.IsNullOrWhiteSpace(DeviceId) ? " deviceId:" + DeviceId : "") +
            (!string.IsNullOrWhiteSpace(DeviceProfileApiId) ? " deviceTypeId:" + DeviceProfileApiId : "") +
            " protocolId:" + ProtocolId +
            " protocolAdapterId:" + ProtocolAdapterId +
            " protocolInstanceId:" + ProtocolInstanceId;
    }
}
