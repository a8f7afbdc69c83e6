/*
 * Disposable workflow scheduler. It turns a rule evaluation result and captured values into a
 * read-only payload. It enqueues a workflow for given scheduler data and a payload, with a
 * completion callback and a cancellation token, and it reports diagnostics.
 */
using Dratavo.Connect.Common.Diagnostics;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.Rules.Engine2.Expressions;
using Dratavo.Connect.ManagementServer.Services.Actions;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Dratavo.Connect.ManagementServer.Rules.Engine2;

namespace Dratavo.Connect.ManagementServer.Services.ActionWorkflow;

public interface IWorkflowSchedulerService : IDisposable
{
    PayloadReadOnly UnwrapRuleActions(RuleEvalResult ruleEval,
                                      Dictionary<int, Dictionary<string, string>> captured);

    Task EnqueueWorkflowAsync(IWorkflowSchedulerData workflowSchedulerData,
                              PayloadReadOnly payload,
                              ActionResultCallback deviceWorkflowCompletion,
                              System.Threading.CancellationToken cancellationToken);

    DiagnosticReport GetDiagnosticReport();
}
