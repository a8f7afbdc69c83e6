using System.Diagnostics.CodeAnalysis;
using Dratavo.IoT.ManagementServer.Rules.Engine2;
using Dratavo.IoT.ProtocolDefinitions.Models.Actions;

namespace Dratavo.IoT.ManagementServer.Services.ActionWorkflow
{
    /// <summary>
    /// One step of a workflow.
    /// </summary>
    public interface IWorkflowOperation
    {
        /// <summary>
        /// An action to be executed
        /// </summary>
        Action Action { get; }

        /// <summary>
        /// Action display name
        /// </summary>
        string ActionDisplayName { get; }
        
        /// <summary>
        /// Branching and retry settings for this step.
        /// </summary>
        ActionFlow Flow { get; }

        /// <summary>
        /// Index in action workflow
        /// </summary>
        WorkflowOperationSequentialIndex SequentialIndex { get; }

        /// <summary>
        /// True when the step runs a nested workflow, which is then returned non-null.
        /// </summary>
        bool IsSubroutine([NotNullWhen(true)]out WorkflowSubroutine? subroutine);

        /// <summary>
        /// These return a new operation rather than changing this one.
        /// </summary>
        IWorkflowOperation WithAction(Action action);

        IWorkflowOperation WithActionDisplayName(string displayName);

    }
}
