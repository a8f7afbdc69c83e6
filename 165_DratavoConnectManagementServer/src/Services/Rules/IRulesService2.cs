using System;
using System.Collections.Generic;
using System.Data;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.RuleEntities;
using Dratavo.Connect.ManagementServer.Rules.Engine2;
using Dratavo.Connect.ManagementServer.Rules.Engine2.Outputs;
using Dratavo.Connect.ManagementServer.Services.Actions;
using Dratavo.Connect.ManagementServer.Services.ActionWorkflow;
using Dratavo.Connect.ManagementServer.Services.Configuration;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Connect.ManagementServer.WebEntities.RuleEntities;
using Rule = Dratavo.Connect.ManagementServer.DataStructures.RuleEntities.Rule;

namespace Dratavo.Connect.ManagementServer.Services.Rules
{
    /// <summary>
    /// Rules 2.0 service
    /// </summary>
    public interface IRulesService2 : IAsyncDisposable
    {
        /// <summary>
        /// Initializes the rules
        /// </summary>
        void Init(IActionFiringService actionFiringService, IWorkflowSchedulerService workflowSchedulerService, IActionConfigurationService actionConfigurationService);

        /// <summary>
        /// runs the rules according to cron and preset
        /// </summary>
        Task Run();

        /// <summary>
        /// Turns a rule active or inactive, by changing the `active` field in the database and running the rule if active and inactive otherwise
        /// </summary>
        /// <param name="context">The database context to use</param>
        /// <param name="ruleId">Id of the rule</param>
        /// <param name="isActive">Should the rule be set active</param>
        /// <exception cref="ArgumentException">Throws if the rule doesn't exist</exception>
        Task SetRuleActiveAsync(ApplicationDbContext context, int ruleId, bool isActive);

        /// <summary>
        /// Checks if a rule is currently active
        /// </summary>
        /// <param name="ruleId">Id of the rule</param>
        /// <returns>True if the rule is active</returns>
        /// <exception cref="ArgumentException">Throws if the rule doesn't exist</exception>
        bool GetRuleActive(int ruleId);

        /// <summary>
        /// Loads the rule from old DS and runs it.
        /// </summary>
        /// <param name="rule">The rule.</param>
        /// <param name="isUpdate">Update present rule.</param>
        /// <param name="triggerRunRule">Trigger run rule</param>
        Task CreateFromLegacyRuleAsync(Rule rule, bool isUpdate = false, bool triggerRunRule = true);

        /// <summary>
        /// Deletes the rules by ID.
        /// </summary>
        /// <param name="ruleIds">The rule ids.</param>
        /// <param name="complianceRuleIds">Rule IDs with compliance rules</param>
        Task DeleteRulesAsync(IEnumerable<int> ruleIds, IEnumerable<int> complianceRuleIds);

        /// <summary>
        /// Load and schedule rules at startup
        /// </summary>
        Task LoadAndActivateRulesAsync(ApplicationDbContext context);

        /// <summary>
        /// Delete a device group.
        /// </summary>
        /// <param name="context">Database context.</param>
        /// <param name="groupId">Id of the device group to delete.</param>
        /// <param name="deleteTree">Whether to delete the full group tree or just this group.</param>
        ValueTask DeleteGroup(ApplicationDbContext context, int groupId, bool deleteTree);

        /// <summary>
        /// Get device type IDs by Rule ID
        /// </summary>
        /// <param name="ruleId">Rule ID</param>
        /// <returns>Device Type IDs</returns>
        List<int> GetDeviceTypeIdsByRuleId(int ruleId);

        /// <summary>
        /// Gets information associated with a rule.
        /// </summary>
        /// <param name="ruleId">Id of the rule.</param>
        /// <returns>Rule info object.</returns>
        RuleInfo GetRuleInfo(int ruleId);

        /// <summary>
        /// Gets a value indicating whether rule is allowed by rescricted functionalities license
        /// </summary>
        /// <param name="context">Entity Framework context.</param>
        /// <param name="ruleId">Id of the rule to check.</param>
        /// <returns>True if the rule is allowed.</returns>
        ValueTask<bool> GetRuleIsAllowed(ApplicationDbContext context, int ruleId);

        /// <summary>
        /// Gets the rules from the database.
        /// </summary>
        /// <param name="context">Entity Framework context.</param>
        /// <param name="filter">Query filter parameters.</param>
        /// <param name="ruleQuery">The rule query.</param>
        /// <param name="ruleTypes">The rule types that are allowed.</param>
        /// <param name="deviceDeleted">The device deleted status</param>
        /// <param name="isDependencyCheck">Check if this is being used for the dependency check..</param>
        /// <param name="token">Cancellation token.</param>
        /// <returns>List of RuleView.</returns>
        ValueTask<List<RuleView>> QueryRules(ApplicationDbContext context, FilterExBoolBase filter, RuleQuery ruleQuery, RuleType[] ruleTypes = null, bool deviceDeleted = false, bool isDependencyCheck = false, CancellationToken token = default);

        /// <summary>
        /// Runs the rules.
        /// </summary>
        /// <param name="ruleFilters">The rule filters.</param>
        Task RunRulesAsync(RuleFilters ruleFilters);

        /// <summary>
        /// Gets the device rules by group id.
        /// </summary>
        /// <param name="context">The database context.</param>
        /// <param name="groupId">The group id.</param>
        /// <returns>The rule view enumerable object.</returns>
        ValueTask<IEnumerable<RuleView>> GetDeviceRulesByGroupId(ApplicationDbContext context, int groupId);

        /// <summary>
        /// Returns Allowed Rule Ids based on the license configuration.
        /// </summary>
        ValueTask<int[]> GetAllowedRuleIds(ApplicationDbContext context);

        /// <summary>
        /// Deletes the references of associated stored properties
        /// </summary>
        /// <param name="context">The context used to execute database operations.</param>
        /// <param name="propertyIds">The Ids of the stored properties that has been deleted in the device group.</param>
        Task OnDeleteStoredPropertiesAsync(ApplicationDbContext context, IEnumerable<string> propertyIds);
    }
}
