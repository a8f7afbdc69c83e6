namespace Dratavo.HelpDesk.Framework.Messaging
{
    using System;

    /// <summary>
    /// A named message travelling between services.
    /// </summary>
    public interface IMessage
    {
        Guid Id { get; }

        string Name { get; }

        object Content { get; }

        /// <summary>
        /// When the message was created (UTC).
        /// </summary>
        DateTime TimeStamp { get; }
    }

    /// <summary>
    /// A message whose content has a known type.
    /// </summary>
    public interface IMessage<out T> : IMessage
    {
        T TypedContent { get; }
    }
}
