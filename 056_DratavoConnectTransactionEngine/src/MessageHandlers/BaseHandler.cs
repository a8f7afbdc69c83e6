using Dratavo.Connect.TransactionEngine.Messages;

namespace Dratavo.Connect.TransactionEngine.MessageHandlers;

/// <summary>Base class for handlers for the different message types.</summary>
/// <typeparam name="TMessage">The type of the message.</typeparam>
internal abstract class BaseHandler<TMessage> where TMessage : BaseMessage
{
    /// <summary>Enqueue a management server or platform adapter messages to be processed.</summary>
    /// <param name="message">The source message.</param>
    internal abstract void EnqueueMessage(TMessage message);

    /// <summary>Process a message.</summary>
    /// <param name="message">To process.</param>
    internal abstract void ProcessMessage(BaseMessage message);
}
