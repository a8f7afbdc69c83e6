using System.Collections.Generic;
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.IoT.ManagementServer.Services.ActivityTracking;

namespace Dratavo.IoT.ManagementServer.Services.ActionWorkflow;

/// <inheritdoc cref="RuleRunCtx"/>
internal record DeviceWorkflowContext(
    IDevice Device,
    IReadOnlyList<WorkflowAction> Actions,
    int RuleId,
    uint? ChainId,
    int? UserId,
    IActivityContext? ActivityContext)
{
    /// <summary>
    /// Initializes instance with <see cref="RuleRunCtx"/>.
    /// </summary>
    public DeviceWorkflowContext(RuleRunCtx ruleRunCtx, IDevice device, IReadOnlyList<WorkflowAction> actions)
        : this(device, actions, ruleRunCtx.RuleId, ruleRunCtx.ChainId, ruleRunCtx.UserId, ruleRunCtx.ActivityContext)
    {
    }
}
