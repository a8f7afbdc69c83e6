namespace Dratavo.IoT.ManagementServer.Rules.Context.Actions
{
    /// <summary>
    /// Base context of actions that set properties.
    /// </summary>
    public abstract class BasePropertySetterContext : IBasePropertySetterContext
    {
        /// <summary>
        /// Assignment context.
        /// </summary>
        public IAssignmentContext AssignmentContext { get; }

        /// <summary>
        /// Base context of actions that set properties.
        /// </summary>
        /// <param name="assignmentContext">Assignment context.</param>
        protected BasePropertySetterContext(IAssignmentContext assignmentContext)
        {
            // Each setter carries exactly one assignment. The reference is shared with the caller
            // and cannot be replaced after construction.
            AssignmentContext = assignmentContext;
        }
    }
}
