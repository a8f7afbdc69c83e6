using CommCommon;

using System;

namespace Dratavo.Connect.Protocols.Stacks.Base.Communication
{
    /// <summary>
    /// Contains information about a registered listener and the event it's registered to.
    /// </summary>
    public class ListenerCallbackInfo
    {
        /// <summary>
        /// Stored for the event registration and read by the listener manager that notifies the listener.
        /// </summary>
        public Action<IListenerManager, EventArgs> Callback { get; }

        public ListenerCallbackInfo(
            IMessageHandler listener,
            string eventName,
            Action<IListenerManager, EventArgs> callback,
            int listenerPriorityForEvent = 0)
        {
            Listener = listener;
            EventName = eventName;
            Callback = callback;
            ListenerPriorityForEvent = listenerPriorityForEvent;
        }

        public IMessageHandler Listener { get; }

        public string EventName { get; }

        public int ListenerPriorityForEvent { get; }
    }
}
