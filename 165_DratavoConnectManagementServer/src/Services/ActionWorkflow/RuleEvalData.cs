using Dratavo.Connect.ManagementServer.DataStructures.RuleEntities;
using Dratavo.Connect.ManagementServer.Rules.Engine2;
using Dratavo.Connect.ManagementServer.Rules.Engine2.Outputs;
using System.Diagnostics.CodeAnalysis;

namespace Dratavo.Connect.ManagementServer.Services.ActionWorkflow;

/// <summary>
/// Implementation of <see cref="IWorkflowSchedulerData"/> that holds data for rule evaluation
/// <para>
/// <inheritdoc />
/// </para>
/// </summary>
/// <param name="ruleId"></param>
/// <param name="ruleName"></param>
/// <param name="ruleType"></param>
/// <param name="initiator"></param>
/// <param name="ruleEvalTrigger"></param>
public class RuleEvalData(
    int ruleId,
    string ruleName,
    RuleType ruleType,
    RuleRunInitiator initiator,
    RuleEvalTrigger ruleEvalTrigger)
    : IWorkflowSchedulerData
{
    /// <summary>
    /// Specific Rule ID to evaluate scoped to target the workflow execution.
    /// </summary>
    public int RuleId { get; } = ruleId;

    /// <summary>
    /// Specific Rule name to run.
    /// </summary>
    public string RuleName { get; } = ruleName;

    /// <summary>
    /// Scopes the type of Rule that will be used at evaluation.
    /// </summary>
    public RuleType RuleType { get; } = ruleType;

    /// <summary>
    /// Defines what initiated the rule evaluation
    /// </summary>
    public RuleRunInitiator Initiator { get; } = initiator;

    /// <summary>
    /// Rule Evaluation Trigger Metadata.
    /// Needed for further processing after <see cref="Rules.Engine2.ScanEvaluationTriggerType.WorkflowSchedule"/> run
    /// </summary>
    public RuleEvalTrigger? RuleEvalTrigger { get; private set; } = ruleEvalTrigger;

    /// <inheritdoc />
    public bool IsRuleEvalData([NotNullWhen(true)] out RuleEvalData? ruleEvalData)
    {
        // This type always reports itself as rule evaluation data, so callers can branch on the
        // kind of scheduler data without casting. ConfigurationRunByUser answers the opposite way.
        ruleEvalData = this;
        return true;
    }

    /// <inheritdoc />
    public bool IsConfigurationRunByUser([NotNullWhen(true)] out ConfigurationRunByUser? configurationRunByUser)
    {
        // Always false here. The out value stays null, which NotNullWhen(true) allows.
        configurationRunByUser = null;
        return false;
    }

    /// <summary>
    /// Cleans up the Rule Evaluation Trigger object not anymore needed
    /// </summary>
    public void CleanupRuleEvalTrigger()
    {
        // After cleanup, RuleEvalTrigger reads null, so later readers must handle null. The setter
        // is private, so this method is the only way it gets cleared.
        RuleEvalTrigger = null;
    }
}
