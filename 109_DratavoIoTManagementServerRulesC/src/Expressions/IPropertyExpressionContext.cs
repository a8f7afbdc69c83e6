using Dratavo.IoT.ManagementServer.Rules.Context.Entities;

namespace Dratavo.IoT.ManagementServer.Rules.Context.Expressions
{
    /// <summary>
    /// Interface for property expression context that requires an entity context.
    /// </summary>
    public interface IPropertyExpressionContext : IBaseExpressionContext
    {
        /// <summary>
        /// Entity context.
        /// </summary>
        IEntityContext EntityContext { get; }
    }
}
