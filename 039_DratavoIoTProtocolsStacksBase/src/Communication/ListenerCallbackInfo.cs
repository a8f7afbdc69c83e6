namespace Dratavo.IoT.Protocols.Stacks.Base.Communication;

using System;

/// <summary>
/// This class holds info about connection whose lifetime is controlled by message handler at dependency injection, exact object wanted.
/// </summary>
public class ListenerCallbackInfo
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ListenerCallbackInfo"/> class.
    /// </summary>
    /// <param name="listener">The listener.</param>
    /// <param name="eventName">Name of the event.</param>
    /// <param name="callback">The callback.</param>
    /// <param name="listenerPriorityForEvent">Priority when broadcasting</param>
    public ListenerCallbackInfo(
        IMessageHandler listener,
        string eventName,
        Action<IListenerManager, EventArgs> callback,
        int listenerPriorityForEvent = 0)
    {
        // Values are stored as given with no null checks, so callers must supply a non-null
        // listener and event name if later lookups depend on them.
        Listener = listener;
        EventName = eventName;
        // The callback is public, so the listener manager that stores this info can invoke it.
        Callback = callback;
        ListenerPriorityForEvent = listenerPriorityForEvent;
    }

    /// <summary>
    /// Gets the listener.
    /// </summary>
    public IMessageHandler Listener { get; }

    /// <summary>
    /// Gets the name of the event.
    /// </summary>
    public string EventName { get; }

    /// <summary>Gets the callback.</summary>
    public Action<IListenerManager, EventArgs> Callback { get; }

    /// <summary>
    /// Priority for event broadcast
    /// </summary>
    public int ListenerPriorityForEvent { get; }
}
