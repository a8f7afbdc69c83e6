using Dratavo.IoT.ManagementServer.Rules.Context.Entities;
using Dratavo.IoT.RuleEngine.RuleContext.Events;

namespace Dratavo.IoT.ManagementServer.Rules.Context.Events
{
    /// <summary>
    /// Interface for entity event context.
    /// </summary>
    public interface IEntityEventContext : IEventContext
    {
        /// <summary>
        /// Entity context.
        /// </summary>
        IEntityContext EntityContext { get; }
    }
}
