using System.Collections.Generic;

namespace Dratavo.IoT.ManagementServer.Rules.Context.Actions
{
    /// <summary>
    /// Base context of a call to an action.
    /// </summary>
    public abstract class BaseActionCallContext : IBaseActionCallContext
    {
        /// <summary>
        /// Action. (e.g. to-uppercase, set-device-name)
        /// </summary>
        public string Action { get; }
        
        /// <summary>
        /// Action input with assignment contexts.
        /// </summary>
        public IEnumerable<IAssignmentContext> ActionInputContexts { get; } 
        
        /// <summary>
        /// Stores the state update in the action if true.
        /// </summary>
        public bool StoreActionStateUpdate { get; }

        /// <summary>
        /// Base context of a call to an action.
        /// </summary>
        /// <param name="action">Action. (e.g. to-uppercase)</param>
        /// <param name="actionInputContexts">Action input with assignment contexts.</param>
        /// <param name="storeActionStateUpdate">Stores the state update in the action if true.</param>
        protected BaseActionCallContext(string action, IEnumerable<IAssignmentContext> actionInputContexts, bool storeActionStateUpdate)
        {
            // All three values are set once and exposed read-only. The input sequence is kept as
            // given, without enumeration, so a lazy sequence is re-evaluated on each read. Derived
            // call contexts add their scope only after this runs.
            Action = action;
            ActionInputContexts = actionInputContexts;
            StoreActionStateUpdate = storeActionStateUpdate;
        }
    }
}
