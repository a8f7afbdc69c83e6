namespace Dratavo.IoT.ManagementServer.Rules.Context.Actions.OnSelections
{
    /// <summary>
    /// Action context that sets properties related to a selection.
    /// </summary>
    public class SelectionPropertySetterContext : BasePropertySetterContext, ISelectionPropertySetterContext
    {
        /// <summary>
        /// Receptor, channel or arbitrary selection. Can be a custom selection or a pre-defined one. (e.g. device)
        /// </summary>
        public string Selection { get; }

        /// <summary>
        /// Action context that sets properties related to a selection.
        /// </summary>
        /// <param name="selection">Receptor, channel or arbitrary selection. Can be a custom selection or a pre-defined one. (e.g. device)</param>
        /// <param name="assignmentContext">Assignment context.</param>
        public SelectionPropertySetterContext(string selection, IAssignmentContext assignmentContext) : base(assignmentContext)
        {
            // The assignment is stored by the base constructor. The selection is a plain string,
            // predefined or custom, and is not validated here, so an unknown name is accepted
            // unchanged.
            Selection = selection;
        }
    }
}
