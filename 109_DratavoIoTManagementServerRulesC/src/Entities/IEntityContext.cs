using Dratavo.IoT.ManagementServer.Rules.Context.Selections;

using System.Collections.Generic;

namespace Dratavo.IoT.ManagementServer.Rules.Context.Entities
{
    /// <summary>
    /// Interface for entity context.
    /// </summary>
    public interface IEntityContext
    { 
        /// <summary>
        /// Id of an entity.
        /// </summary>
        IList<int> Ids { get; }
    } 
}
