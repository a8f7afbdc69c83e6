using System.Collections.Generic;

namespace Dratavo.IoT.ManagementServer.Rules.Context.Actions
{
    /// <summary>
    /// Interface for base context of action calls.
    /// </summary>
    public interface IBaseActionCallContext : IBaseActionContext
    {
        /// <summary>
        /// Action. (e.g. to-uppercase, set-device-name)
        /// </summary>
        string Action { get; }
        
        /// <summary>
        /// Action input with assignment contexts.
        /// </summary>
        IEnumerable<IAssignmentContext> ActionInputContexts { get; } 
        
        /// <summary>
        /// Stores the state update in the action if true.
        /// </summary>
        bool StoreActionStateUpdate { get; }
    }
}
