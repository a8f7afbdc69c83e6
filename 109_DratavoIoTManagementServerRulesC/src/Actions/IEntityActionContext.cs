using Dratavo.IoT.ManagementServer.Rules.Context.Entities;

namespace Dratavo.IoT.ManagementServer.Rules.Context.Actions
{
    /// <summary>
    /// Interface for action context which is meant to be used with an entity (requires an entity to define scope).
    /// </summary>
    public interface IEntityActionContext : IBaseActionContext
    {
        /// <summary>
        /// Entity context.
        /// </summary>
        IEntityContext EntityContext { get; }
    }
}
