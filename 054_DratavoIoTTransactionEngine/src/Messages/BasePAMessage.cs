using System.Text.Json.Nodes;

namespace Dratavo.IoT.TransactionEngine.Messages
{
    /// <summary>
    /// Base class for PA transaction message classes in the transactions engine
    /// </summary>
    public sealed class BasePAMessage : BaseMessage
    {
        /// <summary>
        /// Parameterless constructor
        /// </summary>
        public BasePAMessage()
        {
            // The type tag is fixed here so every instance reports itself as a PA message without
            // callers having to set it.
            Type = MessageType.PAMessage;
        }

        /// <summary>
        /// Data associated with the message
        /// </summary>
        public JsonNode Data { get; set; }

        /// <summary>
        /// Unique identifier for the device that generated the message
        /// </summary>
        public string DeviceId { get; set; }

        /// <summary>
        /// Unique identifier for the device type of the device that generated the message
        /// </summary>
        public string DeviceProfileApiId { get; set; }

        /// <summary>
        /// Unique identifier for the message
        /// </summary>
        public string MessageId { get; set; }

        /// <summary>
        /// Unique identifier for the protocol adapter that generated the message
        /// </summary>
        public string ProtocolAdapterId { get; set; }

        /// <summary>
        /// Unique identifier for the protocol that the message was generated in
        /// </summary>
        public string ProtocolId { get; set; }

        /// <summary>
        /// Unique network identifier for the device that generated the message
        /// </summary>
        public string ProtocolInstanceId { get; set; }

        /// <summary>
        /// Unique identifier for the request associated with the message (requestids are grouped by batch id if available)
        /// In case of outgoing messages, this would contain the batch id for batch operations
        /// </summary>
        public uint RequestId { get; set; }

        /// <summary>
        /// Optional unique identifier for the error that set the message
        /// </summary>
        public string ErrorId { get; set; }

        /// <summary>
        /// Optional unique identifier for the operation that set the message
        /// </summary>
        public string OperationId { get; set; }

        /// <summary>
        /// Optional field for the result that was set by the operation
        /// </summary>
        public string OperationResult { get; set; }

        /// <summary>
        /// Optional identifiers are left out when blank, while protocol fields are always written,
        /// so an empty protocol id still shows as an empty value.
        /// </summary>
        public override string ToString()
        {
            // A null operation id prints as an empty string rather than being dropped, which keeps
            // the "opid:" key in every line.
            return $"{nameof(BasePAMessage)} trid:{RequestId} opid:{OperationId ?? ""} messageId:{MessageId}"
                + (!string.IsNullOrWhiteSpace(DeviceId) ? " deviceId:" + DeviceId : "")
                + (!string.IsNullOrWhiteSpace(DeviceProfileApiId) ? " deviceTypeId:" + DeviceProfileApiId : "")
                + " protocolId:" + ProtocolId
                + " protocolAdapterId:" + ProtocolAdapterId
                + " protocolInstanceId:" + ProtocolInstanceId;
        }
    }
}
