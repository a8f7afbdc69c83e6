namespace Dratavo.IoT.TransactionEngine.Messages
{
    /// <summary>
    /// Base class for all incoming messages (both protocol adapters messages and management server messages)
    /// </summary>
    public abstract class BaseMessage
    {
        /// <summary>
        /// Messages types
        /// </summary>
        /// <remarks>
        /// Make sure to update method `JsonPolymorphicTypeResolver.ResolveTypeDiscriminatorToPolymorphicType` when adding new message type.
        /// </remarks>
        public MessageType Type { get; set; }
    }

    /// <summary>
    /// Messages to/from the management server (handled similarly to incoming protocol adapter messages)
    /// </summary>
    public sealed class BaseMSMessage : BaseMessage
    {
        public string Data { get; set; }

        /// <summary>
        /// The type discriminator is fixed in the constructor so deserialised and new instances
        /// agree.
        /// </summary>
        public BaseMSMessage() => Type = MessageType.MSMessage;
    }
}
