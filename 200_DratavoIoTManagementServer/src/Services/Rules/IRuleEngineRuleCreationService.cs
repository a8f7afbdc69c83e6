/*
 * Contract that turns each of four input rule views, action, automation, individual automation and
 * enrollment, into a string result; the individual automation view is referenced through an
 * explicit alias of the imported type.
 */
using Dratavo.IoT.ManagementServer.WebEntities.RuleEntities;
using InputIndividualAutomationRuleView = Dratavo.IoT.ManagementServer.WebEntities.RuleEntities.InputIndividualAutomationRuleView;

namespace Dratavo.IoT.ManagementServer.Services.Rules
{
    public interface IRuleEngineRuleCreationService
    {
        string CreateActionRule(InputActionRuleView actionRuleView);

        string CreateAutomationRule(InputAutomationRuleView automationRuleView);

        string CreateIndividualAutomationRule(InputIndividualAutomationRuleView inputIndividualAutomationRuleView);

        string CreateEnrollmentRule(InputEnrollmentRuleView enrollmentRuleView);
    }
}
