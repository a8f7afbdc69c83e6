namespace Dratavo.IoT.ManagementServer.Rules.Context.Actions
{
    /// <summary>
    /// Interface for base context of actions that set properties.
    /// </summary>
    public interface IBasePropertySetterContext : IBaseActionContext
    {
        /// <summary>
        /// Assignment context.
        /// </summary>
        IAssignmentContext AssignmentContext { get; }
    }
}
