using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.DataStructures.Permissions;
using Dratavo.IoT.ManagementServer.DataStructures.RuleEntities;
using Dratavo.IoT.ManagementServer.Services.OAuthHelpers;
using Dratavo.IoT.ManagementServer.WebEntities.RuleEntities;
namespace Dratavo.IoT.ManagementServer.Services.Rules;

/// <summary>
/// Interface for the Rules service.
/// </summary>
public interface IRulesService
{
    /// <summary>
    ///     Creates and saves an action rule.
    /// </summary>
    /// <param name="context">ApplicationDbContext object.</param>
    /// <param name="inputActionRuleView">The input action rule obtained from ViewRules page.</param>
    /// <param name="isActive">Specifies whether the rule is active or not.</param>
    /// <param name="userId">User Id.</param>
    /// <param name="userPermissions">User permissions.</param>
    /// <returns>A Rule object with a valid id.</returns>
    ValueTask<Rule> CreateActionRule(ApplicationDbContext context, InputActionRuleView inputActionRuleView, bool isActive, int userId, IReadOnlyDictionary<PermissionTypes, FunctionPermissions> userPermissions);

    /// <summary>
    /// Creates and saves an individual automation rule.
    /// </summary>
    /// <param name="context">ApplicationDbContext object.</param>
    /// <param name="inputIndividualAutomationRuleView">The input individual automation rule obtained from UX page.</param>
    /// <param name="isActive">Specifies whether the rule is active or not.</param>
    /// <param name="userId">User Id.</param>
    /// <param name="userPermissions">User permissions.</param>
    /// <returns>A Rule object with a valid id.</returns>
    Rule CreateIndividualAutomationRule(ApplicationDbContext context, InputIndividualAutomationRuleView inputIndividualAutomationRuleView, bool isActive, int userId, IReadOnlyDictionary<PermissionTypes, FunctionPermissions> userPermissions);

    /// <summary>
    ///     Creates and saves an enrollment rule.
    /// </summary>
    /// <param name="context">ApplicationDbContext object.</param>
    /// <param name="inputEnrollmentRuleView">The input enrollment rule obtained from AddRule page.</param>
    /// <param name="isActive">Specifies whether the rule is active or not.</param>
    /// <param name="user">Token user.</param>
    /// <returns>A Rule object with a valid id.</returns>
    ValueTask<Rule> CreateEnrollmentRule(ApplicationDbContext context, InputEnrollmentRuleView inputEnrollmentRuleView, bool isActive, TokenUser user);

    /// <summary>
    ///     Creates and saves and compliance rule.
    /// </summary>
    /// <param name="context">ApplicationDbContext object.</param>
    /// <param name="inputComplianceRuleView">The input compliance rule.</param>
    /// <param name="isActive">Specifies whether the rule is active or not.</param>
    /// <param name="userId">User Id.</param>
    /// <param name="userPermissions">User permissions.</param>
    /// <returns>A Rule object with a valid id.</returns>
    Rule CreateComplianceRule(ApplicationDbContext context, InputComplianceRuleView inputComplianceRuleView, bool isActive, int userId, IReadOnlyDictionary<PermissionTypes, FunctionPermissions> userPermissions);

    /// <summary>
    /// Updates a rule.
    /// </summary>
    /// <param name="context">ApplicationDbContext object.</param>
    /// <param name="ruleId">Rule Id which needs to be updated.</param>
    /// <param name="inputRule">Updated rule details.</param>
    /// <param name="user">Token user.</param>
    /// <returns>A Rule object with a valid id.</returns>
    Task<Rule> UpdateRuleAsync(ApplicationDbContext context, int ruleId, InputRuleWrapperView inputRule, TokenUser user);

    /// <summary>
    /// Renames a rule.
    /// </summary>
    /// <param name="context">ApplicationDbContext object.</param>
    /// <param name="ruleId">Rule id.</param>
    /// <param name="ruleName">Rule Name.</param>
    /// <param name="description">Rule Description.</param>
    ValueTask RenameRule(ApplicationDbContext context, int ruleId, string ruleName, string description);

    /// <summary>
    ///     Gets all rules from the database.
    /// </summary>
    /// <param name="context">ApplicationDbContext object.</param>
    /// <returns>
    ///     All rules, if no parameters were specified; otherwise the rules that satisfy the specified condition.
    /// </returns>
    IEnumerable<RuleView> GetAllRules(ApplicationDbContext context);

    /// <summary>
    ///     Gets detailed properties of the rule.
    /// </summary>
    /// <param name="context">ApplicationDbContext object.</param>
    /// <param name="ruleId">Rule ID.</param>
    /// <returns>Specified rule on Rule not Found.</returns>
    Task<InputRuleWrapperView> GetRuleById(ApplicationDbContext context, int ruleId);

    /// <summary>
    /// Starts the auto enrollment schedule.
    /// </summary>
    /// <param name="context">Database operations context object.</param>
    /// <param name="enrollmentRuleId">The enrollment rule id.</param>
    /// <param name="inputEnrollmentRuleView">The enrollment rule object.</param>
    Task StartAutoEnrollmentScheduleAsync(ApplicationDbContext context, int enrollmentRuleId, InputEnrollmentRuleView inputEnrollmentRuleView);

    /// <summary>
    /// Retrieves a dictionary of Certificate Template IDs related to certificate generation workflows, mapped to their cert. gen. rule names.
    /// </summary>
    /// <param name="context">ApplicationDbContext object.</param>
    /// <param name="certTemplateIds">Certificate template IDs.</param>
    /// <returns>Returns a dictionary of cert template Ids that have certificates generation workflows related to them.</returns>
    Task<Dictionary<int, string>> GetRuleDependenciesForCertTemplatesAsync(ApplicationDbContext context, IEnumerable<int> certTemplateIds);
}
