/*
 * Single-method contract that turns a rule evaluation result and its initiator into a rule run
 * result; implementations must also be disposable.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.Connect.ManagementServer.Rules.Engine2;
using Dratavo.Connect.ManagementServer.Rules.Engine2.Expressions;

namespace Dratavo.Connect.ManagementServer.Services.ActionWorkflow;

public interface IActionWorkflowService : IDisposable
{
    ValueTask<RuleRunResult> EnqueueFromRuleEval(
        RuleRunInitiator initiator,
        RuleEvalResult ruleEval,
        CancellationToken cancellationToken);
}
