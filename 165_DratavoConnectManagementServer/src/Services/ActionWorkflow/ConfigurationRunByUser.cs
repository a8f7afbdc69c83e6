using System.Diagnostics.CodeAnalysis;

namespace Dratavo.Connect.ManagementServer.Services.ActionWorkflow;

/// <summary>
/// Defines the manual command execution by the user
/// </summary>
/// <param name="UserId">ID of the user executing the command</param>
/// <param name="ConfigurationName">Name of the configuration being run</param>
public record ConfigurationRunByUser(int UserId, string ConfigurationName) : IWorkflowSchedulerData
{
    /// <inheritdoc />
    public bool IsRuleEvalData([NotNullWhen(true)] out RuleEvalData? ruleEvalData)
    {
        // A user's configuration run is never rule evaluation data, so this always returns false
        // with a null out value.
        ruleEvalData = null;
        return false;
    }

    /// <inheritdoc />
    public bool IsConfigurationRunByUser([NotNullWhen(true)] out ConfigurationRunByUser? configurationRunByUser)
    {
        // Always true, handing back this same instance.
        configurationRunByUser = this;
        return true;
    }
}
