using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.DataStructures.RuleEntities;
using Dratavo.IoT.ManagementServer.Rules.Engine2;
using Dratavo.IoT.ManagementServer.Rules.Engine2.Outputs;
using Dratavo.IoT.ManagementServer.Rules.Engine2.Persistence;
using Dratavo.IoT.ManagementServer.Services.Actions;
using Dratavo.IoT.ManagementServer.Services.ActionWorkflow;
using Dratavo.IoT.ManagementServer.WebEntities;
using Dratavo.IoT.ManagementServer.WebEntities.RuleEntities;
namespace Dratavo.IoT.ManagementServer.Services.Rules;

/// <summary>
/// Interface for the Rules service.
/// </summary>
public interface IRulesService2 : IAsyncDisposable
{
    /// <summary>
    /// Initialize <see cref="IRulesService2" /> with its dependencies.
    /// </summary>
    void Init(IActionFiringService actionFiringService, IWorkflowSchedulerService workflowSchedulerService);
    
    /// <summary>
    /// Runs rule engine.
    /// </summary>
    Task Run();
    
    /// <summary>
    /// Activate and deactivates a rule(s).
    /// </summary>
    /// <param name="context">ApplicationDbContext object.</param>
    /// <param name="ruleId">Rule Id.</param>
    /// <param name="isActive">Mark as active or inactive.</param>
    Task SetRuleActiveAsync(ApplicationDbContext context, int ruleId, bool isActive);

    /// <summary>
    /// Gets the <see cref="RuleState" /> entity which represents the rule state.
    /// </summary>
    /// <param name="ruleId">ID of the Rule<see cref="Rule" /> to be evaluated.</param>
    /// <exception cref="InvalidArgument">If ruleId is invalid.</exception>
    bool GetRuleActive(int ruleId);

    /// <summary>
    /// Create a <see cref="RuleEntity"/> with a legacy rule.
    /// </summary>
    /// <param name="rule"><see cref="Rule" />Legacy rule.</param>
    /// <param name="isUpdate">Indicate rule is under update or not.</param>
    /// <param name="triggerRunRule">A flag to whether trigger run rule or not.</param>
    Task CreateFromLegacyRuleAsync(Rule rule, bool isUpdate = false, bool triggerRunRule = true);
    
    /// <summary>
    /// Deletes many rules.
    /// </summary>
    /// <param name="ruleIds">Rule ids to delete.</param>
    /// <param name="complianceRuleIds">Compliance rule ids to delete.</param>
    /// <remarks>This method removes all rules from memory and database. The transaction engine records are also removed.</remarks>
    Task DeleteRulesAsync(IEnumerable<int> ruleIds, IEnumerable<int> complianceRuleIds);

    /// <summary>
    /// Adds active rules to the engine as per the buckets and rule type.
    /// </summary>
    /// <remarks>
    /// This method populates <see cref="RuleMemory"/> with instances of <see cref="RuleEntity"/>.
    /// This method is supposed to be called at the service initialization.
    /// </remarks>
    System.Threading.Tasks.Task LoadAndActivateRulesAsync(ApplicationDbContext context);
    
    /// <summary>
    /// Deletes a device group from filters of rules.
    /// </summary>
    /// <remarks>If the group is not found, caller has to ensure that the group-based filter wasn't
    /// left in the rule, since such a rule will generally do nothing.</remarks>
    /// <param name="context">The database object to perform deletion over.</param>
    /// <param name="groupId">The group being deleted. This can include the ROOTGROUP.</param>
    /// <param name="deleteTree">To determine whether to delete sub-group. True will include sub-group when deletion take place. Setting it to false will not modify subgroup in the rules.</param>
    ValueTask DeleteGroup(ApplicationDbContext context, int groupId, bool deleteTree);

    /// <summary>
    /// Get the device type id(s) of a device rule.
    /// </summary>
    /// <param name="ruleId">Rule id to search for.</param>
    /// <returns>Return device type ids.</returns>
    List<int> GetDeviceTypeIdsByRuleId(int ruleId);

    /// <summary>
    /// Gets the <see cref="RuleState" /> entity which represents the rule state.
    /// </summary>
    /// <param name="ruleId">ID of the Rule<see cref="Rule" /> to be evaluated.</param>
    /// <exception cref="InvalidArgument">If ruleId is invalid.</exception>
    RuleState GetRuleState(int ruleId);

    /// <summary>
    /// Gets the <see cref="RuleInfo" /> entity which represents the rule info.
    /// </summary>
    /// <param name="ruleId">ID of the Rule<see cref="Rule" /> to be evaluated.</param>
    /// <exception cref="InvalidArgument">If ruleId is invalid.</exception>
    RuleInfo GetRuleInfo(int ruleId);

    /// <summary>
    /// This method will check if the rule is allowed to be executed.
    /// </summary>
    /// <param name="context">ApplicationDbContext object.</param>
    /// <param name="ruleId"><see cref="Rule"/> Id.</param>
    /// <returns>True if the rule is allowed to be executed, false otherwise.</returns>
    ValueTask<bool> GetRuleIsAllowed(ApplicationDbContext context, int ruleId);

    /// <summary>
    /// Retrieves rules as per the filters <see cref="RuleQuery" />, and <paramref name="ruleTypes" /> and <paramref name="deviceDeleted" />.
    /// </summary>
    /// <param name="context">DB context.</param>
    /// <param name="filter">The <see cref="FilterExBoolBase"/>; cannot be null.</param>
    /// <param name="ruleQuery">Common <see cref="RuleQuery" /> fields used for filtering RuleStates.</param>
    /// <param name="ruleTypes">The rule types to include in the evaluation. If not set, compliance rules are evaluated.</param>
    /// <param name="deviceDeleted">When used with <paramref name="ruleTypes" /> it pins down the device deleted rules, when set to true.</param>
    /// <param name="isDependencyCheck">When true restricts the report to the rules active on the device.</param>
    /// <param name="token">The cancellation token.</param>
    /// <returns>Returns a <see cref="Task" /> that represents the query.</returns>
    ValueTask<List<RuleView>> QueryRules(ApplicationDbContext context, FilterExBoolBase filter, RuleQuery ruleQuery
        , RuleType[] ruleTypes = null, bool deviceDeleted = false, bool isDependencyCheck = false, CancellationToken token = default);

    /// <summary>
    /// Runs and executes rules which are in <see cref="RuleStatus.PrepRequired" /> state in rule storage.
    /// </summary>
    /// <remarks>
    /// This runs and executes all the rules which are marked <see cref="RuleStatus.PrepRequired" />
    /// and are evaluated by the buckets which match at least one of the buckets given by the filters.
    /// Note that the filters also include <see cref="RuleType" />, which this method accepts compliance and non-compliance
    /// rule types. <see cref="RuleType.ActionRule"/>, <see cref="RuleType.ActionWorkflow"/>,<see cref="RuleType.ComplianceRule"/>
    /// and <see cref="RuleType.DeviceGroupRule"/> are treated as part of the non-compliance rule types along with
    /// workflows steps.
    /// </remarks>
    /// <param name="ruleFilters">Rule filters object.</param>
    Task RunRulesAsync(RuleFilters ruleFilters);

    /// <summary>
    /// Configure RuleEntity debugging for all rules or a single rule.
    /// </summary>
    /// <param name="ruleId">Id of a rule or null if setting for all rules.</param>
    /// <param name="isDebug">True or false.</param>
    /// <returns>True or false for success.</returns>
    bool SetRuleDebugInfo(int? ruleId, bool isDebug);

    /// <summary>
    /// Dumps the rules and certain properties of the rule as a form of summary string.
    /// </summary>
    /// <param name="detail">Allows you to request minimal or additional debugging information</param>
    string DumpRulesAndState(int detail = 0);

    /// <summary>
    /// Returns a read-only list of dependent device rules against a Device group.
    /// </summary>
    /// <param name="context">ApplicationDbContext object.</param>
    /// <param name="groupId">The device group Id to gather dependent rules for.</param>
    /// <returns>A read-only list of dependent device rules against a Device group.</returns>
    ValueTask<IEnumerable<RuleView>> GetDeviceRulesByGroupId(ApplicationDbContext context, int groupId);

    /// <summary>
    /// Gets all allowed bucket rule ids.
    /// </summary>
    /// <param name="context">ApplicationDbContext object.</param>
    /// <returns>Collection of rule ids.</returns>
    ValueTask<int[]> GetAllowedRuleIds(ApplicationDbContext context);

    /// <summary>
    /// Deletes propertyId from device groups, storedProperty conditions
    /// </summary>
    /// <param name="context">ApplicationDbContext object.</param>
    /// <param name="propertyIds">The list of propertyIds to delete.</param>
    Task OnDeleteStoredPropertiesAsync(ApplicationDbContext context, IEnumerable<string> propertyIds);
}
