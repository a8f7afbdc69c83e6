namespace Dratavo.IoT.ManagementServer.Rules.Context.Entities
{
    /// <summary>
    /// Group entity context.
    /// </summary>
    public class GroupTypeContext : GroupContext, IGroupTypeContext
    {
        /// <summary>
        /// Group type id.
        /// </summary>
        public int TypeId { get; }
        
        /// <summary>
        /// Group entity context.
        /// </summary>
        /// <param name="id">Group id.</param>
        /// <param name="typeId">Type id.</param>
        public GroupTypeContext(int id, int typeId) : base(id)
        {
            // The base stores the group id as a one-element Ids list, and the type id sits beside
            // it. For example, (5, 2) gives Ids [5] and TypeId 2.
            TypeId = typeId;
        }
    }
}
