/*
 * Workflow scheduling contract. UnwrapRuleActions turns a rule evaluation into the same int-keyed
 * payload of operation lists that EnqueueWorkflowAsync takes. The payload is enqueued together
 * with scheduler data, a completion callback and a cancellation token, and the service also gives
 * a diagnostic report and is disposable.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.IoT.Common.Diagnostics;
using Dratavo.IoT.ManagementServer.Rules.Engine2.Expressions;
using Dratavo.IoT.ManagementServer.Services.Actions;
using Dratavo.IoT.ManagementServer.Services.Actions.ActionTracking;

namespace Dratavo.IoT.ManagementServer.Services.ActionWorkflow
{
    public interface IWorkflowSchedulerService : IDisposable
    {
        IReadOnlyDictionary<int, IReadOnlyList<IWorkflowOperation>> UnwrapRuleActions(RuleEvalResult ruleEval);

        Task EnqueueWorkflowAsync(
            IWorkflowSchedulerData workflowSchedulerData,
            IReadOnlyDictionary<int, IReadOnlyList<IWorkflowOperation>> payload,
            ActionResultCallback deviceWorkflowCompletion,
            CancellationToken cancellationToken
        );

        DiagnosticReport GetDiagnosticReport();
    }
}
