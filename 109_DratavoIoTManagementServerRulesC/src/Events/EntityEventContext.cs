using Dratavo.IoT.ManagementServer.Rules.Context.Entities;
using Dratavo.IoT.RuleEngine.RuleContext.Events;

namespace Dratavo.IoT.ManagementServer.Rules.Context.Events
{
    /// <summary>
    /// Entity event context.
    /// </summary>
    public class EntityEventContext : EventContext, IEntityEventContext
    {
        /// <summary>
        /// Entity context.
        /// </summary>
        public IEntityContext EntityContext { get; }

        /// <summary>
        /// Entity event context.
        /// </summary>
        /// <param name="event">Event. (e.g. device.connect)</param>
        /// <param name="entityContext">Entity context.</param>
        public EntityEventContext(string @event, IEntityContext entityContext) : base(@event)
        {
            // The event name is stored by the base constructor. The entity context is kept as
            // given, so it shares the caller's Ids list.
            EntityContext = entityContext;
        }
    }
}
