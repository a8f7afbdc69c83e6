using Dratavo.IoT.ManagementServer.Rules.Context.Entities;

namespace Dratavo.IoT.ManagementServer.Rules.Context.Actions.OnEntities
{
    /// <summary>
    /// Action context that sets properties related to an entity.
    /// </summary>
    public class EntityPropertySetterContext : BasePropertySetterContext, IEntityPropertySetterContext
    {
        /// <summary>
        /// Entity context.
        /// </summary>
        public IEntityContext EntityContext { get; }

        /// <summary>
        /// Action context that sets properties related to an entity.
        /// </summary>
        /// <param name="entityContext">Entity context.</param>
        /// <param name="assignmentContext">Assignment context.</param>
        public EntityPropertySetterContext(IEntityContext entityContext, IAssignmentContext assignmentContext) : base(assignmentContext)
        {
            // The assignment has already been stored by the base constructor. This adds the entity
            // whose property is set. The entity context and its Ids list are shared with the
            // caller and not copied.
            EntityContext = entityContext;
        }
    }
}
