using System.Collections.Generic;

using Dratavo.IoT.ManagementServer.Rules.Context.Entities;

namespace Dratavo.IoT.ManagementServer.Rules.Context.Actions.OnEntities
{
    /// <summary>
    /// Context of an action call that is related to an entity.
    /// </summary>
    public class EntityActionCallContext : BaseActionCallContext, IEntityActionCallContext
    {
        /// <summary>
        /// Entity context.
        /// </summary>
        public IEntityContext EntityContext { get; }

        /// <summary>
        /// Context of an action call that is related to an entity.
        /// </summary>
        /// <param name="entityContext">Entity context.</param>
        /// <param name="action">Action. (e.g. device.to-uppercase)</param>
        /// <param name="actionInputContexts">Action input with assignment contexts.</param>
        /// <param name="storeActionStateUpdate">Stores the state update in the action if true.</param>
        public EntityActionCallContext(IEntityContext entityContext, string action, IEnumerable<IAssignmentContext> actionInputContexts, bool storeActionStateUpdate) : base(action, actionInputContexts, storeActionStateUpdate)
        {
            // The action name, inputs and store flag have already been set by the base
            // constructor. Only the entity scope is added here. Its Ids list is shared with the
            // caller rather than copied, so the scope follows later changes to that list.
            EntityContext = entityContext;
        }
    }
}
