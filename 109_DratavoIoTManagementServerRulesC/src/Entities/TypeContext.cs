namespace Dratavo.IoT.ManagementServer.Rules.Context.Entities
{
    /// <summary>
    /// Type entity context.
    /// </summary>
    public class TypeContext : EntityContext, ITypeContext
    {
        /// <summary>
        /// Type entity context.
        /// </summary>
        /// <param name="id">Type id.</param>
        public TypeContext(int id) : base(id)
        {
        }
    }
}
