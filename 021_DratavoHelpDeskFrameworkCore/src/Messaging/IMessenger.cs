namespace Dratavo.HelpDesk.Framework.Messaging
{
    using System;
    using System.Threading.Tasks;

    /// <summary>
    /// Publishes messages to their recipients and dispatches received messages to subscribers.
    /// </summary>
    public interface IMessenger
    {
        Task<ResponseStatus> Publish<T>(string name, T content) where T : new();

        void Subscribe<T>(string messageName, Func<IMessage<T>, ResponseStatus> messageHandler) where T : new();

        IMessengerQueue CreateQueue(IMessengerQueue parentQueue);
    }

    /// <summary>
    /// Collects messages and sends them together on Flush.
    /// </summary>
    public interface IMessengerQueue
    {
        void Publish<T>(string name, T content) where T : new();

        Task<ResponseStatus> Flush();
    }

    /// <summary>
    /// A messenger that delivers over the REST APIs of the recipients.
    /// </summary>
    public interface IRestMessenger : IMessenger, IDisposable
    {
        bool HasRecipients(string messageName);
    }
}
