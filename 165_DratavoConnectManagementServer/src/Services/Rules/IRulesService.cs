using Dratavo.Connect.ManagementServer.DataStructures.Permissions;
using Dratavo.Connect.ManagementServer.DataStructures.RuleEntities;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.Services.OAuthHelpers;
using Dratavo.Connect.ManagementServer.WebEntities.RuleEntities;

using System.Collections.Generic;
using System.Threading.Tasks;

namespace Dratavo.Connect.ManagementServer.Services.Rules;

/// <summary>
/// Creates, updates and reads rules of each kind.
/// </summary>
public interface IRulesService
{
	/// <summary>
	/// Creates and adds new action rule based on <paramref name="inputActionRuleView"/>. Provided user permissions are ensured.
	/// </summary>
	ValueTask<Rule?> CreateActionRule(ApplicationDbContext context, InputActionRuleView inputActionRuleView, bool isActive, int userId,
		IReadOnlyDictionary<PermissionTypes, FunctionPermissions> userPermissions);

	/// <summary>
	/// Creates and adds new individual automation rule based on <paramref name="inputIndividualAutomationRuleView"/>. Provided user permissions are ensured.
	/// </summary>
	Rule? CreateIndividualAutomationRule(ApplicationDbContext context, InputIndividualAutomationRuleView inputIndividualAutomationRuleView, bool isActive,
		int userId, IReadOnlyDictionary<PermissionTypes, FunctionPermissions> userPermissions);

	/// <summary>
	/// Takes the token user, not a user id and a permission map as the other create methods do.
	/// </summary>
	ValueTask<Rule?> CreateEnrollmentRule(ApplicationDbContext context, InputEnrollmentRuleView inputEnrollmentRuleView, bool isActive, TokenUser user);

	/// <summary>
	/// Creates and adds new compliance rule based on <paramref name="inputComplianceRuleView"/>. Provided user permissions are ensured.
	/// </summary>
	Rule? CreateComplianceRule(ApplicationDbContext context, InputComplianceRuleView inputComplianceRuleView, bool isActive, int userId,
		IReadOnlyDictionary<PermissionTypes, FunctionPermissions> userPermissions);

	/// <summary>
	/// Returns null when the update cannot be made.
	/// </summary>
	Task<Rule?> UpdateRuleAsync(ApplicationDbContext context, int ruleId, InputRuleWrapperView inputRule, TokenUser user);

	/// <summary>
	/// Renames the rule with the given ruleId.
	/// </summary>
	/// <param name="context">The database context.</param>
	/// <param name="ruleId">The ID of the rule to update.</param>
	/// <param name="ruleName">The new name for the rule.</param>
	/// <param name="description">The new description for the rule.</param>
	ValueTask RenameRule(ApplicationDbContext context, int ruleId, string ruleName, string description);

	/// <summary>
	/// Returns null when there is no rule with the id.
	/// </summary>
	Task<InputRuleWrapperView?> GetRuleById(ApplicationDbContext context, int ruleId);
	/// <summary>
	/// Schedules automatic enrollment for the rule.
	/// </summary>
	Task StartAutoEnrollmentScheduleAsync(ApplicationDbContext context, int enrollmentRuleId, InputEnrollmentRuleView inputEnrollmentRuleView);

	/// <summary>
	/// Get the dependent rule names for the certificate templates.
	/// </summary>
	/// <param name="context">Database context</param>
	/// <param name="certTemplateIds">Collection of certificate template ids</param>
	/// <returns>Dictionary containing certificate template id as key and
	/// string separated by new line containing the concerned rule names as the value</returns>
	Task<Dictionary<int, string>> GetRuleDependenciesForCertTemplatesAsync(ApplicationDbContext context, IEnumerable<int> certTemplateIds);
}
