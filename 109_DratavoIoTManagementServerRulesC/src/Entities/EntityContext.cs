using System.Collections.Generic;

namespace Dratavo.IoT.ManagementServer.Rules.Context.Entities
{
    /// <summary>
    /// Abstract of entity context.
    /// </summary>
    public abstract class EntityContext : IEntityContext
    {
        /// <summary>
        /// Id of an entity.
        /// </summary>
        public IList<int> Ids { get; }

        /// <summary>
        /// Abstract of entity context.
        /// </summary>
        /// <param name="id">Id of an entity.</param>
        protected EntityContext(int id)
        {
            // A single id becomes a one-element array. Through IList, Add or Remove on it throws
            // NotSupportedException.
            Ids = new [] { id };
        }
        
        /// <summary>
        /// Abstract of entity context.
        /// </summary>
        /// <param name="ids">Ids of an entity.</param>
        protected EntityContext(IList<int> ids)
        {
            // The list is stored as given, not copied. Later changes the caller makes to it are
            // visible through Ids.
            Ids = ids;
        }
    }
}
