/*
 * Declares the contract for handlers tied to one message kind: queuing a typed message and
 * processing any base message.
 */
using Dratavo.IoT.TransactionEngine.Messages;

namespace Dratavo.IoT.TransactionEngine.MessageHandlers
{
    internal abstract class BaseHandler<TMessage> where TMessage : BaseMessage
    {
        internal abstract void EnqueueMessage(TMessage message);

        internal abstract void ProcessMessage(BaseMessage message);
    }
}
