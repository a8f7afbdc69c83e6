namespace Dratavo.IoT.ManagementServer.Rules.Context.Entities
{
    /// <summary>
    /// Group entity context.
    /// </summary>
    public class GroupContext : EntityContext, IGroupContext
    {
        /// <summary>
        /// Group entity context.
        /// </summary>
        /// <param name="id">Group id.</param>
        public GroupContext(int id) : base(id)
        {
        }
    }
}
