using Dratavo.IoT.ManagementServer.Rules.Engine2;
using Dratavo.IoT.ProtocolDefinitions.Models;
using Action = Dratavo.IoT.ProtocolDefinitions.Models.Actions.Action;
using System;
using System.Runtime.CompilerServices;
using Dratavo.IoT.Common.Communication.WebSockets;

namespace Dratavo.IoT.ManagementServer.Services.ActionWorkflow
{
    /// <summary>
    /// Describes how the workflow conducted at the interruption point
    /// </summary>
    public enum WorkflowOperationReaction
    {
        /// <summary>
        /// Continue right to the next <see cref="IWorkflowOperation"/>
        /// </summary>
        Continue,
        
        /// <summary>
        /// Consider the workflow as interrupted but successful (no errors occurred)
        /// All the rest IWorkflowOperation after this interrupted one considered as <see cref="WorkflowActionStatus.Skipped"/>
        /// </summary>
        Interrupt,
        
        /// <summary>
        /// Consider the workflow as cancelled by user
        /// All the rest IWorkflowOperation after this interrupted one considered as <see cref="WorkflowActionStatus.Canceled"/>
        /// </summary>
        Cancel,

        /// <summary>
        /// Consider the workflow as requiring to jumpt to an operation with a given action ID.
        /// </summary>
        GoTo,

        /// <summary>
        /// Consider the workflow as requiring to jump to an operation with a given action ID. But also Indicates that failure/fail counter reached a failure over limit.
        /// </summary>
        GoToOverLimit
    }
}
