using System;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.IoT.ManagementServer.Rules.Engine2;
using Dratavo.IoT.ManagementServer.Rules.Engine2.Expressions;

namespace Dratavo.IoT.ManagementServer.Services.ActionWorkflow;

public interface IActionWorkflowService : IDisposable
{
    /// <summary>
    /// Turns a rule evaluation into queued actions. A ValueTask may be awaited only once.
    /// </summary>
    ValueTask<RuleRunResult> EnqueueFromRuleEval(
        RuleRunInitiator initiator,
        RuleEvalResult ruleEval,
        CancellationToken cancellationToken);
}
