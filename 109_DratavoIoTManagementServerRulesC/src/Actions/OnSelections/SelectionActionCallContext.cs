using System.Collections.Generic;

namespace Dratavo.IoT.ManagementServer.Rules.Context.Actions.OnSelections
{
    /// <summary>
    /// Context of an action call that is related to a selection.
    /// </summary>
    public class SelectionActionCallContext : BaseActionCallContext, ISelectionActionCallContext
    {
        /// <summary>
        /// Selection. (e.g. device)
        /// </summary>
        public string Selection { get; }

        /// <summary>
        /// Context of an action call that is related to a selection.
        /// </summary>
        /// <param name="selection">Selection. (e.g. device)</param>
        /// <param name="action">Action. (e.g. device.to-uppercase)</param>
        /// <param name="actionInputContexts">Action input with assignment contexts.</param>
        /// <param name="storeActionStateUpdate">Stores the state update in the action if true.</param>
        public SelectionActionCallContext(string selection, string action, IEnumerable<IAssignmentContext> actionInputContexts, bool storeActionStateUpdate) : base(action, actionInputContexts, storeActionStateUpdate)
        {
            // The action fields are set by the base constructor first. The selection name is kept
            // as a plain string and is not checked against known or custom selections here.
            Selection = selection;
        }
    }
}
