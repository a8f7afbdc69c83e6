/*
 * Lets message handlers subscribe to a connection's events and unsubscribe from them, either per
 * named event or for all events, with an optional async callback and a priority.
 */
using Dratavo.Connect.Protocols.Utilities.PACommon.Connections;

namespace Dratavo.Connect.Protocols.Stacks.Base.Communication;

public interface IListenerManager
{
    void AddListener(IMessageHandler listener, string? eventName = null, Func<IListenerManager, EventArgs, Task>?
        callback = null,
        int listenerPriorityForEvent = 0);

    void RemoveListener(IMessageHandler listener, string? eventName = null);
}
