using System.Diagnostics.CodeAnalysis;
using Dratavo.IoT.ManagementServer.Services.Actions.ActionTracking;

namespace Dratavo.IoT.ManagementServer.Services.ActionWorkflow
{
    /// <summary>
    /// Optional data attached to action workflow scheduling
    /// </summary>
    /// <remarks>
    /// Necessary to avoid circular dependency between rule engine and action workflow service.
    /// </remarks>
    public interface IWorkflowSchedulerData
    {
        /// <summary>
        /// Like IsConfigurationRunByUser, this hands back the typed data without the scheduler
        /// depending on those types.
        /// </summary>
        bool IsRuleEvalData([NotNullWhen(true)] out RuleEvalData? ruleEvalData);
        bool IsConfigurationRunByUser([NotNullWhen(true)] out ConfigurationRunByUser? configurationRunByUser);
    }
}
