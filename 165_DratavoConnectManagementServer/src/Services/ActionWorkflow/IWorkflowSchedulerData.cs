/*
 * Scheduler data queried Try-style: each check returns true with a non-null out value of that
 * kind.
 */
using Dratavo.Connect.ManagementServer.Utilities;
using System.Diagnostics.CodeAnalysis;

namespace Dratavo.Connect.ManagementServer.Services.ActionWorkflow;

public interface IWorkflowSchedulerData
{
    bool IsRuleEvalData([NotNullWhen(true)] out RuleEvalData ruleEvalData);
    bool IsConfigurationRunByUser([NotNullWhen(true)] out ConfigurationRunByUser configurationRunByUser);
}
