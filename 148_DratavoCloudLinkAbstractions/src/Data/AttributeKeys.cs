namespace Dratavo.CloudLink.Abstractions.Data
{
    /// <summary>
    /// Well-known attributes for CloudLink transport.
    /// </summary>
    public class AttributeKeys
    {
        /// <summary>
        /// Identifier of this node.
        /// </summary>
        public const string NodeId = "NodeId";

        /// <summary>
        /// Defines message type. Can be Request, Response or Error
        /// </summary>
        public const string MessageType = "MessageType";

        /// <summary>
        /// Result of message delivery
        /// </summary>
        public const string DeliveryResult = "DeliveryResult";

        /// <summary>
        /// Message identifier
        /// </summary>
        public const string MessageId = "MessageId ";

        /// <summary>
        /// Recipient identifier
        /// </summary>
        public const string To = "To";

        /// <summary>
        /// Sender identifier
        /// </summary>
        public const string From = "From";

        /// <summary>
        /// Response to target request message
        /// </summary>
        public const string InResponseTo = "InResponseTo";

        /// <summary>
        /// Delivery Type.
        /// </summary>
        public const string DeliveryType = "DeliveryType";

        /// <summary>
        /// Message security configuration identifier.
        /// </summary>
        public const string MessageSecurityConfigurationId = "MessageSecurityConfigurationId ";

        /// <summary>
        /// Filter.
        /// </summary>
        public const string Filter = "Filter";
    }
}
