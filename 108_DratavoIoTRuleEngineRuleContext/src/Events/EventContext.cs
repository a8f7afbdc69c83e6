/*
 * Immutable holder of an event string, set once through the constructor.
 */
namespace Dratavo.IoT.RuleEngine.RuleContext.Events
{
    public class EventContext : IEventContext
    {
        public EventContext(string @event)
        {
            Event = @event;
        }

        public string Event { get; }
    }
}
