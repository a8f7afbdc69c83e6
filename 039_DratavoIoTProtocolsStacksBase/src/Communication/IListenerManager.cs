namespace Dratavo.IoT.Protocols.Stacks.Base.Communication;

using System;
using System.Threading.Tasks;

/// <summary>
/// Manages the listeners of a channel
/// </summary>
public interface IListenerManager
{
    /// <summary>
    /// Register a listener
    /// </summary>
    void AddListener(IMessageHandler listener, string eventName = null, Func<IListenerManager, EventArgs, Task> callback = null, int listenerPriorityForEvent = 0);

    /// <summary>
    /// Unregister a listener
    /// </summary>
    void RemoveListener(IMessageHandler listener, string eventName = null);
}
