using Dratavo.IoT.ManagementServer.Rules.Context.Selections;

namespace Dratavo.IoT.ManagementServer.Rules.Context.Entities
{
    /// <summary>
    /// Interface for group type context.
    /// </summary>
    public interface IGroupTypeContext : IGroupContext, ISelectionEntityContext
    {
        /// <summary>
        /// Type id.
        /// </summary>
        int TypeId { get; }
    }
}
