/*
 * Validates, stores, reads and expands action configurations. Each configuration is a named list
 * of actions bound to device types, with its actions kept as a JSON string, and an action with id
 * Global_ApplyConfiguration nests another configuration by id. Add and update run one validation
 * chain, map the view to an entity, write through the database service and record an audit entry;
 * delete first refuses while another configuration or a rule still references a target. Read paths
 * turn entities into views, refresh file availability on inputs, compute a per-user read-only flag
 * and mask sensitive inputs last. Nested configurations are walked recursively, and a shared list
 * of parent ids acts as a stack that rejects a configuration already on the current path.
 */
using Microsoft.EntityFrameworkCore;
using Serilog;
using Dratavo.Connect.Common.Extensions;
using Dratavo.Connect.Common.Json;
using Dratavo.Connect.ManagementServer.DataStructures;
using Dratavo.Connect.ManagementServer.DataStructures.Configurations;
using Dratavo.Connect.ManagementServer.DataStructures.Permissions;
using Dratavo.Connect.ManagementServer.DataStructures.Views;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.Connect.ManagementServer.Rules.Engine2;
using Dratavo.Connect.ManagementServer.Services.ActionWorkflow;
using Dratavo.Connect.ManagementServer.Services.Actions;
using Dratavo.Connect.ManagementServer.Services.Actions.Global.Builders;
using Dratavo.Connect.ManagementServer.Services.Database;
using Dratavo.Connect.ManagementServer.Services.Database.Helpers;
using Dratavo.Connect.ManagementServer.Services.DeviceTypes;
using Dratavo.Connect.ManagementServer.Services.Profiles;
using Dratavo.Connect.ManagementServer.Services.Rules;
using Dratavo.Connect.ManagementServer.Utilities.Pagination;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Connect.ManagementServer.WebEntities.Configurations;
using Dratavo.Connect.ProtocolDefinitions.Models.Actions;
using System.Reflection;
using System.Text.Json;
using Action = Dratavo.Connect.ProtocolDefinitions.Models.Actions.Action;
using UnauthorizedAccessException = Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions.UnauthorizedAccessException;

namespace Dratavo.Connect.ManagementServer.Services.Configuration
{
    /// <summary>
    /// Service to handle the action configuration related requests.
    /// </summary>
    public class ActionConfigurationService : IActionConfigurationService
    {
        /// <summary>
        /// Logger for the service.
        /// </summary>
        private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Max length for Action Configuration name.
        /// </summary>
        private static readonly int ActionConfigurationNameMaxSize = 100;

        /// <summary>
        /// Rule validation service to handle rule related request.
        /// </summary>
        private IRuleValidationProxyService RuleValidationProxyService { get; }

        /// <summary>
        /// Action configuration database service to handle the database operations.
        /// </summary>
        private IActionConfigurationDatabaseService ActionConfigurationDatabaseService { get; }

        /// <summary>
        /// Device Type in memory service to handle device type related requests.
        /// </summary>
        private IDeviceTypesInMemoryService DeviceTypesInMemoryService { get; }

        /// <summary>
        /// Device database service to handle the device database related record operations.
        /// </summary>
        private IDevicesDatabaseService DevicesDatabaseService { get; }

        /// <summary>
        /// This will hold the Execution Context Service reference. 
        /// </summary>
        private IExecutionContextService ExecutionContextService { get; }

        /// <summary>
        /// Profile and state parser service to handle the profile and state parsing. 
        /// </summary>
        private IProfileAndStateParserService ProfileAndStateParserService { get; }

        /// <summary>
        /// User roles filtering helper.
        /// </summary>
        private IUserRolesFilteringHelper UserRolesFilteringHelper { get; }

        /// <summary>
        /// Auditing service to log the user actions.
        /// </summary>
        private IAuditLoggingService AuditLoggingService { get; }

        /// <summary>
        /// Input File updating service.
        /// </summary>
        private IActionInputFileUpdater ActionInputFileUpdater { get; }

        /// <summary>
        /// The action creation service.
        /// </summary>
        private IActionCreationService ActionCreationService { get; }

        /// <summary>
        /// The rules database service.
        /// </summary>
        private IRulesDatabaseService RulesDatabaseService { get; }

        /// <summary>
        /// Masks sensitive inputs of each action of each view on the page, in place, through
        /// MaskPasswordHelper. The paginated wrapper and its count are left as they are and only
        /// the input dictionaries change, so any step that needs the stored values has to run
        /// before this.
        /// </summary>
        private void RemoveSensitiveInformation_Paginated(PaginatedItems<ActionConfigurationView> paginatedItems)
        {
            foreach (var actionConfigurationView in paginatedItems.Items)
            {
                foreach (var action in actionConfigurationView.Actions)
                {
                    MaskPasswordHelper.RemoveSensitiveInputs(action.Inputs);
                }
            }
        }

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="ActionConfigurationService"/> class.
        /// </summary>
        /// <param name="ruleValidationProxyService">Rule validation service reference.</param>
        /// <param name="actionConfigurationDatabaseService">Action configuration database service reference.</param>
        /// <param name="deviceTypesInMemoryService">Device Type in memory service reference.</param>
        /// <param name="devicesDatabaseService">Device database service reference.</param>
        /// <param name="executionContextService">Execution context service reference.</param>
        /// <param name="profileAndStateParserService">Profile and state parser service reference.</param>
        /// <param name="userRolesFilteringHelper">User roles filtering helper reference.</param>
        /// <param name="auditLoggingService">Audit logging service reference.</param>
        /// <param name="actionInputFileUpdater">Input File updating service reference.</param>
        /// <param name="actionCreationService">The action creation service.</param>
        public ActionConfigurationService(
            IRuleValidationProxyService ruleValidationProxyService,
            IActionConfigurationDatabaseService actionConfigurationDatabaseService,
            IDeviceTypesInMemoryService deviceTypesInMemoryService,
            IDevicesDatabaseService devicesDatabaseService,
            IExecutionContextService executionContextService,
            IProfileAndStateParserService profileAndStateParserService,
            IUserRolesFilteringHelper userRolesFilteringHelper,
            IAuditLoggingService auditLoggingService,
            IActionInputFileUpdater actionInputFileUpdater,
            IActionCreationService actionCreationService,
            IRulesDatabaseService rulesDatabaseService
        )
        {
            // Only stores the injected services; nothing is validated or loaded here.
            RuleValidationProxyService = ruleValidationProxyService;
            ActionConfigurationDatabaseService = actionConfigurationDatabaseService;
            DeviceTypesInMemoryService = deviceTypesInMemoryService;
            DevicesDatabaseService = devicesDatabaseService;
            ExecutionContextService = executionContextService;
            ProfileAndStateParserService = profileAndStateParserService;
            UserRolesFilteringHelper = userRolesFilteringHelper;
            AuditLoggingService = auditLoggingService;
            ActionInputFileUpdater = actionInputFileUpdater;
            ActionCreationService = actionCreationService;
            RulesDatabaseService = rulesDatabaseService;
        }

        #endregion

        #region Public Methods

        /// <inheritdoc />
        public async Task AddActionConfigurationAsync(ApplicationDbContext context, ActionConfigurationView actionConfigurationView)
        {
            // The null check comes first because every later step dereferences the view.
            // EnsureUniqueIds runs before mapping, so every action has an ActionConfigurationId by
            // the time the view is mapped.
            ValidateNullActionConfigurationView(actionConfigurationView);
            EnsureUniqueIds(actionConfigurationView);
            foreach (var deviceTypeId in actionConfigurationView.DeviceTypeIds)
            {
                // Each device type id is checked on its own; the first unknown one throws
                // EntityNotFoundException and nothing is written.
                ValidateDeviceTypeId(context, deviceTypeId);
            }
            // Checks that actions exist, that the name is within the 100-character limit and that
            // the view is not read-only for the current user; this also sets ReadOnly on the
            // incoming view.
            ValidateActionConfigurationView(context, actionConfigurationView);
            // Action inputs are validated for each device type against the current user's
            // permissions, and nested Global_ApplyConfiguration chains are followed here as well.
            ValidateActionInputs(context, actionConfigurationView, ExecutionContextService.ExecutionContext.User.Permissions);
            // The add path passes the current user id twice and true. The update path below passes
            // the user id, null and false, so the mapper receives different arguments for the two
            // cases.
            var actionConfiguration = ActionConfigurationServiceMapper.CreateActionConfigurationObjectFromView(actionConfigurationView, ExecutionContextService.ExecutionContext.User.UserId, ExecutionContextService.ExecutionContext.User.UserId, true);

            // The entity returned by the database service replaces the mapped one, so the audit
            // entry is built from what the database service handed back.
            actionConfiguration = await ActionConfigurationDatabaseService.AddActionConfigurationAsync(context, actionConfiguration).ConfigureAwait(false);

            AuditLoggingService.ActionConfigurationCreated(actionConfiguration.Id, actionConfiguration);
        }

        /// <inheritdoc />
        public async Task UpdateActionConfigurationAsync(ApplicationDbContext context, ActionConfigurationView actionConfigurationView)
        {
            // Runs the same validation chain as the add path, so a stored configuration that is
            // read-only for this user cannot be updated.
            ValidateNullActionConfigurationView(actionConfigurationView);
            EnsureUniqueIds(actionConfigurationView);
            foreach (var deviceTypeId in actionConfigurationView.DeviceTypeIds)
            {
                ValidateDeviceTypeId(context, deviceTypeId);
            }
            ValidateActionConfigurationView(context, actionConfigurationView);
            ValidateActionInputs(context, actionConfigurationView, ExecutionContextService.ExecutionContext.User.Permissions);
            var actionConfiguration = ActionConfigurationServiceMapper.CreateActionConfigurationObjectFromView(actionConfigurationView, ExecutionContextService.ExecutionContext.User.UserId, null, false);

            // The database service returns the new state and the state before the change. A null
            // new state is treated here as an id that matched no row.
            var (updatedConfig, currentConfig) = await ActionConfigurationDatabaseService.UpdateActionConfigurationAsync(context, actionConfiguration).ConfigureAwait(false);

            if (updatedConfig == null)
            {
                Log.Error("Invalid action configuration id {Id}", actionConfigurationView.Id);
                throw new InvalidArgumentException(ErrorCode.InvalidActionConfigurationId, "Id");
            }

            // Both the updated and the previous configuration are passed, so the audit record
            // receives both states.
            AuditLoggingService.ActionConfigurationUpdated(actionConfigurationView.Id, updatedConfig, currentConfig);
        }

        /// <inheritdoc />
        public async Task DeleteActionConfigurationByIdsAsync(
            ApplicationDbContext context,
            IEnumerable<int> actionConfigurationIds
        )
        {
            // Deletion is refused in a fixed order: first a configuration that applies one of the
            // targets, then a rule that uses one, and only then are rows removed. A target applied
            // by another target in the same request still counts as linked.
            if (CheckLinkedConfigurationExist(context, actionConfigurationIds, out var linkedConfigurationId))
            {
                Log.Error("Can not delete configurations because of linked configuration: {LinkedConfigurationId}", linkedConfigurationId);
                throw new InvalidArgumentException(ErrorCode.LinkedConfigurationExists, $"Can not delete configurations because of linked configuration: {linkedConfigurationId}");
            }

            // Any match in the rule view blocks the whole request. Only the first match goes into
            // the log and the message, rendered through its ToString.
            var linkedRules = await context.ViewRuleActionConfigurations.Where(rac => actionConfigurationIds.Contains(rac.ActionConfigurationId)).ToListAsync();
            if (linkedRules.Count > 0)
            {
                var linkedRule = linkedRules[0];
                Log.Error("Can not delete configurations because of linked rule: {ViewRuleActionConfiguration}", linkedRule);
                var message = $"Can not delete configurations because of linked rule: {linkedRule}";
                throw new InvalidArgumentException(ErrorCode.LinkedRuleExists, message);
            }

            var deletedConfigurations = await ActionConfigurationDatabaseService.DeleteActionConfigurationsAsync(context, actionConfigurationIds).ConfigureAwait(false);

            // A null result from the database service is reported as invalid ids, after both link
            // checks have passed.
            if (deletedConfigurations == null)
            {
                Log.Error("Invalid action configuration ids {ActionConfigurationIds}", actionConfigurationIds);
                throw new InvalidArgumentException(ErrorCode.InvalidActionConfigurationId, nameof(actionConfigurationIds));
            }

            AuditLoggingService.ActionConfigurationsDeleted(deletedConfigurations);
        }

        /// <inheritdoc />
        public async Task<PaginatedItems<ActionConfigurationView>> GetAllActionConfigurationsAsync(
            ApplicationDbContext context,
            string sortProperty,
            bool sortAsc,
            int skip,
            int take)
        {
            // Sorting, skipping and taking are delegated to the database service. TotalCount is
            // copied as returned, while views are built only for the items of this page.
            var actionConfigurationListFromDb = ActionConfigurationDatabaseService.GetAllActionConfigurations(context, sortProperty, sortAsc, skip, take);

            var actionConfigurationViewList = new List<ActionConfigurationView>();
            foreach (var actionConfiguration in actionConfigurationListFromDb.Items)
            {
                // Each entity becomes a view, its file inputs get their availability refreshed,
                // and the read-only flag is computed for the current user. These steps run per
                // configuration and may read the database again for nested configurations.
                var actionConfigurationView = new ActionConfigurationView(actionConfiguration);
                foreach (var actionFileAction in actionConfigurationView.Actions)
                {
                    await ActionInputFileUpdater.UpdateFileStoreFileAvailabilityAsync(actionFileAction.Inputs);
                }
                var actionConfigurationViewWithCheckedReadOnlyFlag = CheckReadOnlyFlag(context, actionConfigurationView);
                actionConfigurationViewList.Add(actionConfigurationViewWithCheckedReadOnlyFlag);
            }

            // Related rules and referencing configurations are attached for the whole page at
            // once, after every view exists, so each helper can match across the list.
            await AddRelatedRulesAsync(context, actionConfigurationViewList);
            AddRelatedConfigurations(context, actionConfigurationViewList);

            var paginatedItems = new PaginatedItems<ActionConfigurationView>
            {
                Items = actionConfigurationViewList,
                TotalCount = actionConfigurationListFromDb.TotalCount
            };

            // Masking runs last, so the read-only check above sees the inputs as loaded.
            RemoveSensitiveInformation_Paginated(paginatedItems);
            return paginatedItems;
        }

        /// <inheritdoc />
        public async Task<IEnumerable<ActionConfigurationView>> GetActionConfigurationByIdsAsync(
            ApplicationDbContext context,
            IList<int> actionConfigurationIds)
        {
            // Duplicates are removed first so the count comparison below is sound. Requesting [5,
            // 5, 9] asks for two rows, and if only 5 exists the error names 9.
            var actionConfigurationIdsDistinct = actionConfigurationIds.Distinct().ToList();
            var actionConfigurationsFromDb = (await ActionConfigurationDatabaseService.GetActionConfigurationByIdsAsync(context,
                actionConfigurationIdsDistinct).ConfigureAwait(false)).ToList();

            //check action configurationIds that are requested and are really exist in the database.
            if (actionConfigurationsFromDb.Count != actionConfigurationIdsDistinct.Count)
            {
                // Except yields the requested ids that have no matching row; they are joined with
                // the ToCommaSeparated extension for both the log and the error text.
                var invalidIds = actionConfigurationIdsDistinct.Except(actionConfigurationsFromDb.Select(a => a.Id)).ToList().ToCommaSeparated();
                Log.Error("Invalid action configuration ids: {ActionConfigurationIds}", invalidIds);
                throw new InvalidArgumentException(ErrorCode.InvalidActionConfigurationId, nameof(actionConfigurationIds), $"Invalid action configuration ids: {invalidIds}");
            }

            var actionConfigurationViewList = new List<ActionConfigurationView>();
            foreach (var actionConfiguration in actionConfigurationsFromDb)
            {
                var actionConfigurationView = new ActionConfigurationView(actionConfiguration);
                foreach (var actionFileAction in actionConfigurationView.Actions)
                {
                    await ActionInputFileUpdater.UpdateFileStoreFileAvailabilityAsync(actionFileAction.Inputs);
                }
                var actionConfigurationViewWithCheckedReadOnlyFlag = CheckReadOnlyFlag(context, actionConfigurationView);
                actionConfigurationViewList.Add(actionConfigurationViewWithCheckedReadOnlyFlag);
            }

            // Unlike the paged read, this path sets no related rules or configurations; it only
            // masks sensitive inputs before returning.
            MaskPasswordHelper.RemoveSensitiveInformation_Enum(actionConfigurationViewList);

            return actionConfigurationViewList;
        }

        /// <inheritdoc />
        public async Task<IEnumerable<ActionConfigurationView>> GetActionConfigurationByDeviceIdsAsync(ApplicationDbContext context, int[] deviceIds, bool skipReadOnly)
        {
            // Null and empty arrays are rejected with a device-specific error code before any
            // lookup.
            if (deviceIds == null || !deviceIds.Any())
            {
                throw new InvalidArgumentException(ErrorCode.DeviceNullInputDeviceIds, "device id", "Invalid device Id; null or empty input.");
            }

            // Device ids are resolved to the device types of active devices. If none resolve, the
            // array passed on is empty and the call below throws its own invalid-argument error.
            var deviceTypes = DevicesDatabaseService.GetActiveDeviceTypeIdsByDeviceIds(context, deviceIds);
            var actionConfigurationViewList = await GetActionConfigurationByDeviceTypeIdsAsync(context, deviceTypes.ToArray());

            if (skipReadOnly)
            {
                // A null ReadOnly counts as writable. The filter is lazy, so it runs when the
                // sequence is enumerated.
                actionConfigurationViewList = actionConfigurationViewList.Where(x => !x.ReadOnly.GetValueOrDefault());
            }

            MaskPasswordHelper.RemoveSensitiveInformation_Enum(actionConfigurationViewList);
            return actionConfigurationViewList;
        }

        /// <inheritdoc />
        public async Task<IEnumerable<ActionConfigurationView>> GetActionConfigurationByDeviceTypeIdsAsync(ApplicationDbContext context, int[] deviceTypeIds, int? configurationId = null)
        {
            // The input must be non-empty; each id must also be a known device type, or
            // GetCommonDeviceAncestors throws.
            if (deviceTypeIds == null || !deviceTypeIds.Any())
            {
                throw new InvalidArgumentException(
                    ErrorCode.InvalidArgument,
                    "device type id",
                    "Invalid device type Id; null or empty input.");
            }

            // Each requested type maps to itself plus its parent types. The union of these sets is
            // sent to the database, so a configuration bound to any ancestor of any requested type
            // is fetched as a candidate.
            var deviceTypeAncestors = GetCommonDeviceAncestors(deviceTypeIds);

            var commonDeviceTypeIds = new HashSet<int>();

            foreach (var ancestors in deviceTypeAncestors.Values)
            {
                commonDeviceTypeIds.UnionWith(ancestors);
            }

            // When configurationId is null, x.Id != null is true for every row, so nothing is
            // excluded; when it is set, that configuration itself is dropped.
            var actionConfigurations = ActionConfigurationDatabaseService.GetActionConfigurationsByDeviceTypesIds(context, commonDeviceTypeIds)
                .Where(x => x.Id != configurationId);
            var actionConfigurationViews = new List<ActionConfigurationView>();
            foreach (var actionConfiguration in actionConfigurations)
            {
                var actionConfigurationView = new ActionConfigurationView(actionConfiguration);
                foreach (var actionFileAction in actionConfigurationView.Actions)
                {
                    await ActionInputFileUpdater.UpdateFileStoreFileAvailabilityAsync(actionFileAction.Inputs);
                }
                var actionConfigurationViewWithCheckedReadOnlyFlag = CheckReadOnlyFlag(context, actionConfigurationView);
                actionConfigurationViews.Add(actionConfigurationViewWithCheckedReadOnlyFlag);
            }

            var idsToRemove = new List<int>();

            // A candidate is kept only if it shares a device type with the ancestor set of every
            // requested type. Example: ancestors of 5 are {1, 2, 5} and of 7 are {1, 3, 7}; a
            // configuration for {2} misses the set of 7 and is removed, while one for {1} stays.
            foreach (var actionConfigurationView in actionConfigurationViews)
            {
                foreach (var ancestors in deviceTypeAncestors)
                {
                    var common = actionConfigurationView.DeviceTypeIds.Intersect(ancestors.Value).Count();
                    if (common == 0)
                    {
                        idsToRemove.Add(actionConfigurationView.Id);
                        break;
                    }
                }
            }

            actionConfigurationViews.RemoveAll(c => idsToRemove.Contains(c.Id));

            // With a configuration id given, configurations that reach it through nested
            // Global_ApplyConfiguration actions are removed as well.
            if (configurationId.HasValue)
            {
                FilterOutActionConfigurationView(actionConfigurationViews, configurationId.Value);
            }

            // Masking happens after filtering, on the views that are actually returned.
            MaskPasswordHelper.RemoveSensitiveInformation_Enum(actionConfigurationViews);

            return actionConfigurationViews;
        }

        /// <summary>
        /// This method will return the Action Configuration, if configuration id is valid and applicable for the passed device types.
        /// </summary>
        /// <param name="context">DB context object.</param>
        /// <param name="deviceTypeIds">List of Device Type Ids.</param>
        /// <param name="configurationInputString">Configuration input string.</param>
        /// <param name="parentConfigurationIds">Parent configuration ids.</param>
        /// <returns>Action Configuration matching the configuration id from input string.</returns>
        public ActionConfiguration GetActionConfigurationWithValidation(
            ApplicationDbContext context,
            IEnumerable<int> deviceTypeIds,
            string configurationInputString,
            IList<int> parentConfigurationIds
        )
        {
            // Only a non-zero integer passes; "abc" and "0" both throw before the database is
            // touched.
            if (!int.TryParse(configurationInputString, out var configurationId) || configurationId == 0)
            {
                Log.Error("Failed to get configuration Id due to invalid apply action configuration input format: {ConfigurationInputString}", configurationInputString);
                throw new InvalidArgumentException(ErrorCode.InvalidActionConfigurationId, "Failed to get configuration Id due to invalid apply action configuration input format");
            }

            // The parent list is the current nesting path. Finding the id there means the
            // configuration would apply itself, directly or through its children, so it is
            // rejected.
            if (parentConfigurationIds != null
                && parentConfigurationIds.Contains(configurationId))
            {
                Log.Error("Invalid action configuration id: {ConfigurationId} which is already used by parent configuration {Join}", configurationId, string.Join(", ", parentConfigurationIds));

                throw new InvalidArgumentException(ErrorCode.InvalidActionConfigurationId,
                    $"Invalid action configuration id: {configurationId} which is already used by parent configuration {string.Join(", ", parentConfigurationIds)}");
            }

            // A missing row and a row with null inputs are rejected the same way.
            var actionConfiguration = ActionConfigurationDatabaseService.GetActionConfigurationById(context, configurationId);
            if (actionConfiguration?.ActionConfigurationInputs == null)
            {
                Log.Error("Invalid action configuration id: {ConfigurationId}", configurationId);
                throw new InvalidArgumentException(ErrorCode.InvalidActionConfigurationId, "configurationId");
            }


            // Every requested device type must be one of the configuration's types or derived from
            // one of them. An empty request passes, because the empty set is a subset of any set.
            if (!ValidateConfigurationDeviceType(deviceTypeIds, actionConfiguration.ActionConfigurationDeviceTypes.Select(d => d.DeviceTypeId)))
            {
                var inputDeviceTypeIds = deviceTypeIds.ToCommaSeparated();
                Log.Error("Configuration: {ConfigurationId} is not valid for device types: {DeviceTypeIdsJoined} of devices", configurationId, inputDeviceTypeIds);
                throw new InvalidArgumentException(ErrorCode.InvalidActionConfigurationDeviceType, $"Configuration: {configurationId} is not valid for device types: {inputDeviceTypeIds} of devices");
            }

            return actionConfiguration;
        }

        /// <inheritdoc />
        public async Task<(int totalCount, List<ActionConfiguration> items)> FetchActionConfigurationListByStoredPropertyIds(ApplicationDbContext context, List<string> actionIds, int? take)
        {
            // Each id is wrapped in double quotes so the substring search over the stored JSON
            // matches whole string values: an id Foo matches a stored "Foo" but not a stored
            // "FooBar".
            var searchStrings = actionIds.Select(actionId => "\"" + actionId + "\"");
            var query = context.ActionConfiguration
                .Where(x => searchStrings.Any(searchString => x.ActionConfigurationInputs.Contains(searchString)));

            // With take given, the count and the page are two separate queries over the same
            // filter, and no ordering is applied before Take. Without take, one query serves both
            // the list and its count.
            if (take.HasValue)
            {
                var total = await query.CountAsync();
                var list = await query.Take(take.Value).ToListAsync();
                return (total, list);
            }
            else
            {
                var list = await query.ToListAsync();
                return (list.Count, list);
            }
        }

        /// <inheritdoc />
        public async Task<(int totalCount, Dictionary<int, string> items)> GetActionConfigurationsByGroupIdsAsync(ApplicationDbContext context, List<int> groupIds, int? take = null)
        {
            // The database prefilter is a plain substring match on the JSON; exact matching on the
            // action id and the group ids is done in memory on the parsed views.
            var allDbActionConfigurations = await context.ActionConfiguration
                .Where(x => x.ActionConfigurationInputs.Contains("Global_AddDeviceToGroup")).ToListAsync();
            var addToGlobalIdNamePair = new Dictionary<int, string>();
            var count = 0;
            foreach (var actionConfiguration in allDbActionConfigurations)
            {
                var actionConfigView = new ActionConfigurationView(actionConfiguration);
                if (!actionConfigView.Actions.IsNullOrEmpty())
                {
                    // For each add-to-group action, the inputs named in
                    // RuleEngine.ActionInputsWithGroupIds are checked in turn, and the first value
                    // of an input is parsed as a comma-separated id list. Example: groupIds [3]
                    // and a value "1,3" give a match.
                    foreach (var addToGlobalGroupAction in actionConfigView.Actions.Where(ac =>
                                 ac.ActionId == "Global_AddDeviceToGroup"))
                    {
                        foreach (var actionInput in RuleEngine.ActionInputsWithGroupIds)
                        {
                            if (addToGlobalGroupAction.Inputs.Any() && addToGlobalGroupAction.Inputs.ContainsKey(actionInput))
                            {
                                if (addToGlobalGroupAction.Inputs[actionInput].Values
                                    .FirstOrDefault()
                                    .ConvertCsvToEnumerable()
                                    .Any(id => groupIds.Contains(id)))
                                {
                                    // The break leaves only the input loop. A second matching
                                    // action in the same configuration is neither added nor
                                    // counted again.
                                    if (addToGlobalIdNamePair.TryAdd(actionConfiguration.Id, actionConfiguration.Name))
                                    {
                                        count++;
                                    }
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            // count equals the number of dictionary entries, since it only grows when TryAdd
            // succeeds. With take, the count stays the full total while the dictionary is cut to
            // the first take entries in enumeration order.
            return take != null
                ? (count, addToGlobalIdNamePair.Take(take.Value).ToDictionary())
                : (count, addToGlobalIdNamePair);
        }

        /// <inheritdoc />
        public List<IWorkflowOperation> GetWorkflowOperationTree(ApplicationDbContext context, int configurationId, WorkflowOperationSequentialIndex? parentIndex, out string configurationName)
        {
            // Builds the workflow tree recursively. Each stored action becomes a WorkflowAction,
            // except an action that names another configuration, which becomes a
            // WorkflowSubroutine holding that configuration's own tree.
            var actionConfiguration = ActionConfigurationDatabaseService.GetActionConfigurationById(context, configurationId);
            configurationName = actionConfiguration.Name;
            var actions = JsonSerializer.Deserialize<List<ActionConfigurationActionView>>(
                actionConfiguration.ActionConfigurationInputs, JsonSerializerUtilities.DefaultOptions);
            var workflowOperations = new List<IWorkflowOperation>();
            for (var actionIndex = 0; actionIndex < actions!.Count; actionIndex++)
            {
                var actionData = actions[actionIndex];

                // Inputs with no values are dropped and only the first value of each remaining
                // input is kept; a null Inputs passes null to CreateAction.
                var inputs = actionData.Inputs?.Values
                    .Where(c => (c?.Values != null && c.Values.Any()))
                    .ToDictionary(x => x.Id, x => x.Values[0]);
                var jobAction = ActionCreationService.CreateAction(actionData.ActionId, actionData.ActionId, inputs);
                // An action with no parsable flow gets a flow built from
                // ActionFlowReactionInterrupt.Instance.
                var flow = ActionCreationHelper.ParseFlow(actionData.Flow) ?? new ActionFlow(ActionFlowReactionInterrupt.Instance);
                // Indexes are hierarchical: a top-level action at position 2 gets a new index for
                // 2, and child 0 of that subroutine gets the parent index extended through
                // AddChild(0).
                var currentIndex = parentIndex?.AddChild(actionIndex) ?? new WorkflowOperationSequentialIndex(actionIndex);
                // The configuration id is taken from the created action, so a nested configuration
                // is loaded and fully expanded before the loop moves to the next sibling.
                if (ApplyConfigurationActionBuilder.TryToExtractConfigurationId(jobAction, out var subConfigurationId))
                {
                    var children = GetWorkflowOperationTree(context, subConfigurationId, currentIndex, out var subConfigurationName);
                    // A nested configuration that expands to no operations throws. The message
                    // carries the id of the configuration being expanded at this level, not the id
                    // of the nested one.
                    if (children.Count > 0)
                    {
                        // The subroutine is renamed after the nested configuration, so the tree
                        // shows which configuration it applies.
                        jobAction.Name = "Apply Configuration: " + subConfigurationName;
                        workflowOperations.Add(new WorkflowSubroutine(jobAction, jobAction.Name, children, flow, currentIndex));
                    }
                    else
                    {
                        var errorMessage = $"Could not find any action in configuration:{actionConfiguration.Id}";
                        Log.Error(errorMessage);
                        throw new InvalidArgumentException(ErrorCode.InvalidActionConfigurationView, errorMessage);
                    }
                }
                else
                {
                    workflowOperations.Add(new WorkflowAction(jobAction, jobAction.Name, flow, currentIndex));
                }
            }

            return workflowOperations;
        }

        /// <inheritdoc />
        internal static IEnumerable<WorkflowAction> Traverse(IEnumerable<IWorkflowOperation> operations)
        {
            // Depth-first and lazy: a subroutine contributes only the leaf actions of its subtree,
            // in order, and the subroutine node itself is never yielded. Example: [A, Sub(B,
            // Sub(C)), D] yields A, B, C, D.
            foreach (var operation in operations)
            {
                if (operation.IsSubroutine(out var subroutine))
                {
                    foreach (var c in Traverse(subroutine!.Operations))
                    {
                        yield return c;
                    }

                    continue;
                }

                if (operation.IsAction(out var action))
                {
                    yield return action!;
                }
            }
        }

        /// <inheritdoc />
        public IEnumerable<WorkflowAction> TraverseWorkflowActions(ApplicationDbContext context, int configurationId)
        {
            // The tree, with all its database reads, is built when this method is called; only the
            // flattening is deferred until the result is enumerated.
            return Traverse(GetWorkflowOperationTree(context, configurationId, null, out _));
        }

        /// <summary>
        /// Returns list of actions from the given configuration while applying all necessary validations.
        /// </summary>
        /// <param name="context">DB context object.</param>
        /// <param name="deviceTypeIds">List of Device Type IDs.</param>
        /// <param name="applyConfiguration">Apply configuration action.</param>
        /// <param name="parentConfigurationIds">Parent configuration IDs.</param>
        /// <returns>List of <see cref="Action" /> from the given configuration id.</returns>
        public List<Action> GetActionsFromConfigurationWithValidation(
            ApplicationDbContext context,
            IReadOnlyList<int> deviceTypeIds,
            Action applyConfiguration,
            IList<int> parentConfigurationIds = null
        )
        {
            // Anything other than an apply-configuration action yields an empty list, not the
            // action itself.
            if (applyConfiguration.Id != "Global_ApplyConfiguration")
            {
                return new List<Action>();
            }

            // Only the first value of the Configuration input is read.
            var actionConfigurationInputString = applyConfiguration.Inputs["Configuration"].Values.Value[0];

            ActionConfiguration applyActionConfiguration;
            try
            {
                applyActionConfiguration = GetActionConfigurationWithValidation(context, deviceTypeIds, actionConfigurationInputString, parentConfigurationIds);
            }
            catch (Exception e)
            {
                // The failure is logged here and rethrown with throw, which keeps the original
                // stack trace.
                Log.Error(e, "Exception in GetConfigurationWithValidation");
                throw;
            }

            // A null parent list starts a fresh path for this call; a list passed in by the caller
            // is mutated and then restored.
            if (parentConfigurationIds == null)
            {
                parentConfigurationIds = new List<int>();
            }

            // The id is pushed before nested actions are expanded and popped afterwards, so the
            // list is a stack of the current path. Example: A applies B and B applies A; while
            // expanding B the list is [A, B], so the nested A is rejected. A configuration applied
            // twice side by side is allowed, because the first copy is popped before the second is
            // checked.
            parentConfigurationIds.Add(applyActionConfiguration.Id);

            var actionList = new List<Action>();
            List<ActionConfigurationActionView> actionCallList = JsonSerializer.Deserialize<List<ActionConfigurationActionView>>(
                applyActionConfiguration.ActionConfigurationInputs, JsonSerializerUtilities.DefaultOptions);
            foreach (var actionData in actionCallList)
            {
                Dictionary<string, string> inputs = actionData.Inputs?.Values
                    .Where(c => (c.Values != null && c.Values.Any()))
                    .ToDictionary(x => x.Id, x => x.Values[0]);

                // Every stored action is created through the action creation service, including
                // nested apply actions, which are then expanded instead of added.
                var jobAction = ActionCreationService.CreateAction(actionData.ActionId, actionData.ActionId, inputs);

                // Nested configurations are expanded with the original device type ids, so each
                // level is checked against the devices the top-level call received.
                if (actionData.ActionId == "Global_ApplyConfiguration")
                {
                    var configurationActionList = GetActionsFromConfigurationWithValidation(context, deviceTypeIds, jobAction, parentConfigurationIds);
                    actionList.AddRange(configurationActionList);
                }
                else
                {
                    actionList.Add(jobAction);
                }
            }

            //remove the last added configuration id, after extracting all actions from the configuration.
            parentConfigurationIds.RemoveAt(parentConfigurationIds.Count - 1);

            return actionList;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Keys are the distinct requested type ids, and each value is the set of parent type ids
        /// plus the key itself. An empty parent list is treated as an unknown type and throws, so
        /// no partial dictionary is returned.
        /// </summary>
        private Dictionary<int, HashSet<int>> GetCommonDeviceAncestors(int[] deviceTypeIds)
        {
            var ancestors = new Dictionary<int, HashSet<int>>();

            foreach (var deviceTypeId in deviceTypeIds.Distinct())
            {
                var parentTypeIds = DeviceTypesInMemoryService.GetParentTypeIds(deviceTypeId);

                if (parentTypeIds.Any())
                {
                    ancestors[deviceTypeId] = parentTypeIds.ToHashSet();
                }
                else
                {
                    Log.Error("Invalid device type Id {DeviceTypeId}", deviceTypeId);
                    throw new InvalidArgumentException(ErrorCode.InvalidArgument, "device type id", $"Invalid device type Id {deviceTypeId}");
                }

                ancestors[deviceTypeId].Add(deviceTypeId);
            }

            return ancestors;
        }

        private void ValidateDeviceTypeId(ApplicationDbContext context, int deviceTypeId)
        {
            // Any type the rule validation proxy does not accept throws EntityNotFoundException
            // with the InvalidArgument code.
            if (!RuleValidationProxyService.IsValidDeviceType(context, deviceTypeId))
            {
                Log.Error("Invalid device type id {DeviceTypeId}", deviceTypeId);
                throw new EntityNotFoundException(ErrorCode.InvalidArgument, "deviceTypeId", $"Invalid device type id '{deviceTypeId}'");
            }
        }

        private void ValidateActionInputs(ApplicationDbContext context, ActionConfigurationView actionConfigurationView, IReadOnlyDictionary<PermissionTypes, FunctionPermissions> userPermissions)
        {
            // For each action, nested apply-configuration chains are validated first, starting
            // from a parent path that holds this configuration's own id. The action is then
            // checked for every device type of the view with the user's permissions, and the first
            // failure throws.
            if (actionConfigurationView.Actions != null)
            {
                foreach (var configActionView in actionConfigurationView.Actions)
                {
                    if (configActionView.ActionId == "Global_ApplyConfiguration")
                    {
                        ValidateConfigurationActionInputs(context, actionConfigurationView.DeviceTypeIds, configActionView.Inputs, new List<int> { actionConfigurationView.Id });
                    }

                    // A null Inputs is replaced on the view itself, so the validated view carries
                    // an empty dictionary from here on.
                    configActionView.Inputs ??= new Dictionary<string, InputView>();

                    // Values are flattened to one string per input id before validation.
                    var inputDictionary = ConvertActionInputViewToDictionary(configActionView.Inputs.Values.ToList());
                    foreach (var deviceTypeId in actionConfigurationView.DeviceTypeIds)
                    {
                        if (!RuleValidationProxyService.IsValidActionCallForDeviceTypeId(context, deviceTypeId, configActionView.ActionId, inputDictionary, userPermissions))
                        {
                            Log.Error("Invalid action input {ActionId} for the device type {DeviceTypeId}", configActionView.ActionId, deviceTypeId);
                            throw new EntityNotFoundException(ErrorCode.InvalidActionInputForDeviceType, "configurationActionView", $"Invalid action '{configActionView.ActionId}' for deviceTypeId '{deviceTypeId}");
                        }
                    }
                }
            }
        }

        private IReadOnlyDictionary<string, string> ConvertActionInputViewToDictionary(List<InputView> inputs)
        {
            // Inputs without values are dropped and only the first value is kept, so ["a", "b"]
            // becomes "a"; two inputs with the same Id make ToDictionary throw.
            return inputs.Where(c => (c.Values != null && c.Values.Any())).ToDictionary(c => c.Id, c => c.Values[0]);
        }

        private void ValidateNullActionConfigurationView(ActionConfigurationView actionConfigurationView)
        {
            // Thrown with the InvalidActionConfigurationView code before any other check can
            // dereference the view.
            if (actionConfigurationView == null)
            {
                Log.Error("Action configuration view is null");
                throw new InvalidArgumentException(ErrorCode.InvalidActionConfigurationView, nameof(actionConfigurationView));
            }
        }

        private void ValidateActionConfigurationView(ApplicationDbContext context, ActionConfigurationView actionConfigurationView)
        {
            // An action list that fails HasItems is rejected before the name is checked.
            if (!actionConfigurationView.Actions.HasItems())
            {
                Log.Error("Action configuration input view is null");
                throw new InvalidArgumentException(ErrorCode.InvalidActionConfigurationInputView, nameof(actionConfigurationView.Actions));
            }

            ValidateActionConfigurationName(actionConfigurationView.Name);

            // CheckReadOnlyFlag sets ReadOnly on the same instance it returns, so the caller's
            // view carries the computed flag. A configuration holding an action the user is not
            // permitted to run is refused with an unauthorized-access error.
            actionConfigurationView = CheckReadOnlyFlag(context, actionConfigurationView);

            if (actionConfigurationView.ReadOnly.GetValueOrDefault())
            {
                const string Message = "Action configuration input view is readonly and cannot be updated";
                Log.Error(Message);
                throw new UnauthorizedAccessException(ErrorCode.ReadOnlyActionConfigurationUpdateFailure, Message);
            }
        }

        private void ValidateConfigurationActionInputs(ApplicationDbContext context, IEnumerable<int> deviceTypeIds, IDictionary<string, InputView> actionInputViews, IList<int> parentConfigurationIds)
        {
            // Validates only the chain of nested configurations. A missing Configuration input
            // throws, the referenced configuration must pass GetActionConfigurationWithValidation,
            // and its own apply actions are checked recursively with the same push and pop of
            // parent ids.
            if (!actionInputViews.TryGetValue("Configuration", out var input))
            {
                Log.Error("Could not find Configuration Id in the ActionInputView");
                throw new InvalidArgumentException(ErrorCode.InvalidActionConfigurationInputView, "Could not find Configuration Id in the ActionInputView");
            }

            var actionConfig = GetActionConfigurationWithValidation(context, deviceTypeIds, input.Values[0], parentConfigurationIds);

            if (parentConfigurationIds == null)
            {
                parentConfigurationIds = new List<int>();
            }

            parentConfigurationIds.Add(actionConfig.Id);

            List<ActionConfigurationActionView> actionCallList = JsonSerializer.Deserialize<List<ActionConfigurationActionView>>(
                    actionConfig.ActionConfigurationInputs, JsonSerializerUtilities.DefaultOptions)
                .Where(a => a.ActionId == "Global_ApplyConfiguration").ToList();
            foreach (var actionData in actionCallList)
            {
                // Deeper levels are checked against the device types of the configuration one
                // level up, not the types of the view being saved. Example: a view for {5} applies
                // X bound to {2}; the configurations nested in X must fit {2}.
                ValidateConfigurationActionInputs(context, actionConfig.ActionConfigurationDeviceTypes.Select(d => d.DeviceTypeId), actionData.Inputs, parentConfigurationIds);
            }

            parentConfigurationIds.RemoveAt(parentConfigurationIds.Count - 1);
        }

        private bool ValidateConfigurationDeviceType(IEnumerable<int> deviceTypeIds, IEnumerable<int> configurationDeviceTypeIds)
        {
            // Builds the allowed set from each configuration type and its derived types, then
            // requires the requested set to be contained in it. Example: configuration type 4 with
            // derived types 8 and 9 allows {4, 8, 9}; a request for {8} passes and {8, 12} fails.
            var deviceTypeIdsOfConfiguration = new HashSet<int>();

            foreach (var configurationDeviceTypeId in configurationDeviceTypeIds)
            {
                deviceTypeIdsOfConfiguration.UnionWith(DeviceTypesInMemoryService.GetDerivedTypeIds(configurationDeviceTypeId, false));
                deviceTypeIdsOfConfiguration.Add(configurationDeviceTypeId);
            }

            return deviceTypeIds.ToHashSet().IsSubsetOf(deviceTypeIdsOfConfiguration);
        }

        /// <summary>
        /// This method will filter out the viewConfigurations that are related to the input configurationId but not directly linked to it.
        /// </summary>
        /// <param name="actionConfigurationViews">ActionConfiguration Views.</param>
        /// <param name="configId">Configuration Id.</param>
        private void FilterOutActionConfigurationView(List<ActionConfigurationView> actionConfigurationViews, int configId)
        {
            // Maps each view that has apply actions to the raw Configuration values of those
            // actions; views without such actions get no entry.
            var configIdsOfView = new Dictionary<int, IList<string>>();

            foreach (var config in actionConfigurationViews)
            {
                var applyConfigurationActions = config.Actions.Where(a => a.ActionId == "Global_ApplyConfiguration").ToList();
                if (applyConfigurationActions.Any())
                {
                    var configIdsInTheConfiguration = new List<string>();
                    applyConfigurationActions.ForEach(a =>
                    {
                        if (a.Inputs.TryGetValue("Configuration", out var value))
                        {
                            configIdsInTheConfiguration.Add(value.Values[0]);
                        }
                    });

                    configIdsOfView.Add(config.Id, configIdsInTheConfiguration);
                }
            }

            // With no nesting at all there is nothing to filter.
            if (!configIdsOfView.Any())
            {
                return;
            }

            // Every key is flattened in turn; values replaced during one key's pass are reused by
            // later passes.
            foreach (var configIdKey in configIdsOfView.Keys.ToList())
            {
                FlatteningDictionaries(configIdKey, configIdsOfView, new List<string>());
            }

            // Ids are compared as strings because the nested ids are stored as input text, and
            // every view whose flattened list holds the id is removed. configIdsToRemove is lazy
            // and is evaluated inside RemoveAll.
            var configStringId = configId.ToString();
            var configIdsToRemove = configIdsOfView.Where(kv => kv.Value.Contains(configStringId)).Select(x => x.Key);
            actionConfigurationViews.RemoveAll(a => configIdsToRemove.Contains(a.Id));
        }

        /// <summary>
        /// This method will update flatten the dictionaries list, fill flattenChildIds with list of estimated ids and assign it to configId
        /// </summary>
        /// <param name="configId">Id of a specific configuration</param>
        /// <param name="configIdsDictionary">Dictionary of configuration Id, and its child's Ids in action</param>
        /// <param name="flattenChildIds">Estimated Ids for the configuration</param>
        private void FlatteningDictionaries(int configId, IDictionary<int, IList<string>> configIdsDictionary, IList<string> flattenChildIds)
        {
            // Replaces a key's child list with the ids reached by following children until one has
            // no entry of its own, and appends those ids to the caller's list. Example: {10:
            // ["20"], 20: ["30"]} becomes {10: ["30"], 20: ["30"]}, since 20 is a key and 30 is
            // not. Non-numeric child values are skipped.
            if (configIdsDictionary.TryGetValue(configId, out var childIds))
            {
                var ownChildIds = new List<string>();
                foreach (var childId in childIds.Distinct())
                {
                    if (int.TryParse(childId, out var childIdInt))
                    {
                        FlatteningDictionaries(childIdInt, configIdsDictionary, ownChildIds);
                    }
                }

                configIdsDictionary[configId] = ownChildIds.Distinct().ToList();
                foreach (var ownChildId in ownChildIds)
                {
                    flattenChildIds.Add(ownChildId);
                }
            }
            else
            {
                // An id with no entry of its own is a leaf and is reported as itself.
                flattenChildIds.Add(configId.ToString());
            }
        }

        private bool CheckLinkedConfigurationExist(ApplicationDbContext context, IEnumerable<int> actionConfigurationIds, out int linkedConfigurationId)
        {
            // Scans every configuration that has an apply action and stops at the first one
            // applying any of the given ids; its id goes to the out parameter, which stays 0 when
            // nothing is found. int.Parse throws on a non-numeric stored value.
            linkedConfigurationId = 0;
            var actionConfigurationsThatHasConfigAction = ActionConfigurationDatabaseService.GetActionConfigurationsHasConfigurationAction(context);
            foreach (var actionConfigurationThatHasConfigAction in actionConfigurationsThatHasConfigAction)
            {
                var actions = JsonSerializer.Deserialize<List<ActionConfigurationActionView>>(
                    actionConfigurationThatHasConfigAction.ActionConfigurationInputs, JsonSerializerUtilities.DefaultOptions).Where(a => a.ActionId == "Global_ApplyConfiguration").ToList();
                foreach (var action in actions)
                {
                    if (action.Inputs.TryGetValue("Configuration", out var configuration)
                        && actionConfigurationIds.Contains(int.Parse(configuration.Values[0])))
                    {
                        linkedConfigurationId = actionConfigurationThatHasConfigAction.Id;
                        return true;
                    }
                }
            }

            return false;
        }

        private void ValidateActionConfigurationName(string actionConfigurationName)
        {
            // Whitespace-only names count as missing; a name of 100 characters passes and one of
            // 101 fails.
            if (string.IsNullOrWhiteSpace(actionConfigurationName))
            {
                Log.Error("Action configuration name is null");
                throw new InvalidArgumentException(ErrorCode.NullActionConfigurationViewName, nameof(actionConfigurationName));
            }

            if (actionConfigurationName.Length > ActionConfigurationNameMaxSize)
            {
                Log.Error("Action configuration name {ActionConfigurationName} exceeds the max length {I}", actionConfigurationName, ActionConfigurationNameMaxSize);
                throw new InvalidArgumentException(ErrorCode.InvalidActionConfigurationNameLength, nameof(actionConfigurationName));
            }
        }

        private async Task AddRelatedRulesAsync(ApplicationDbContext context, List<ActionConfigurationView> actionConfigurationViews)
        {
            // Collects, per configuration, the ids of the rules whose actions use it, plus the set
            // of all such rule ids for a single lookup.
            var configurationIds = actionConfigurationViews.Select(ac => ac.Id).ToList();
            //Finding rule in db that contains action configurations in its actions.
            var ruleIdsByConfigurationId = new Dictionary<int, List<int>>(); //List of rules for each configuration id.
            var rulesIds = new HashSet<int>();
            foreach (var ruleActionConfiguration in context.ViewRuleActionConfigurations.Where(rac => configurationIds.Contains(rac.ActionConfigurationId)))
            {
                if (!ruleIdsByConfigurationId.TryGetValue(ruleActionConfiguration.ActionConfigurationId, out var rulesIdsOfEachConfig))
                {
                    rulesIdsOfEachConfig = new List<int>();
                    ruleIdsByConfigurationId.Add(ruleActionConfiguration.ActionConfigurationId, rulesIdsOfEachConfig);
                }

                rulesIdsOfEachConfig.Add(ruleActionConfiguration.RuleId);
                rulesIds.Add(ruleActionConfiguration.RuleId);
            }

            // When no rule references any configuration on the page, RelatedRules is not assigned
            // here and keeps whatever the view constructor set.
            if (rulesIds.Count > 0)
            {
                Dictionary<int, string> ruleIdToName = null; //null = the user has no permission

                // Fetching the names and rule types of each related rule.
                var rules = await RulesDatabaseService.FindLightByIdsAsync(context, rulesIds);

                //Checking that the current user has permission to view all related rules.
                if (rules.All(r => UserRolesFilteringHelper.CheckPermissionForRuleType(r.RuleType, FunctionPermissions.Read)))
                {
                    // Names are exposed only when the user may read every related rule type; one
                    // unreadable rule hides all names on the page.
                    ruleIdToName = rules.ToDictionary(x => x.Id, x => x.Name);
                }

                //Now we have the list of related rules for each action configuration and the Id-Name map of the rules.
                //So we can fill out the list of related rules for each action configuration.
                foreach (var actionConfigurationView in actionConfigurationViews)
                {
                    if (ruleIdsByConfigurationId.TryGetValue(actionConfigurationView.Id, out var relatedRuleIds))
                    {
                        if (ruleIdToName != null)
                        {
                            actionConfigurationView.RelatedRules = relatedRuleIds.Select(rId => new KeyValuePair<int, string>(rId, ruleIdToName[rId])).ToList();
                        }
                        else //if the user doesn't have permission to view any related rules, we will send a flag.
                        {
                            // The marker is a single pair of -1 and an empty name, in place of the
                            // real rule list.
                            actionConfigurationView.RelatedRules = new List<KeyValuePair<int, string>> { new(-1, string.Empty) };
                        }
                    }
                    else
                    {
                        // Configurations with no related rule get an empty list, whether or not
                        // names are visible.
                        actionConfigurationView.RelatedRules = new List<KeyValuePair<int, string>>(0);
                    }
                }
            }
        }

        private void AddRelatedConfigurations(ApplicationDbContext context, List<ActionConfigurationView> actionConfigurationViews)
        {
            // Loads every configuration holding an apply action, then for each of its apply
            // actions adds the holder's id and name to the view it targets. Two apply actions
            // pointing at the same view add two entries.
            var actionConfigurationsThatHasConfigAction = ActionConfigurationDatabaseService.GetActionConfigurationsHasConfigurationAction(context);
            foreach (var aConfigView in actionConfigurationViews)
            {
                //initialize related list
                aConfigView.RelatedConfigurations = new List<KeyValuePair<int, string>>(0);
            }

            foreach (var actionConfigurationThatHasConfigAction in actionConfigurationsThatHasConfigAction)
            {
                var deserializedAction = JsonSerializer.Deserialize<List<ActionConfigurationActionView>>(
                    actionConfigurationThatHasConfigAction.ActionConfigurationInputs, JsonSerializerUtilities.DefaultOptions);

                //Find actions related to this configuration (Global/ApplyConfiguration)
                var actions = deserializedAction.Where(a => a.ActionId == "Global_ApplyConfiguration").ToList();

                foreach (var action in actions)
                {
                    //get configId from inputs for each action
                    foreach (var actionConfigView in actionConfigurationViews)
                    {
                        // Matching is by string, so a stored value of "07" does not match id 7.
                        if (action.Inputs.TryGetValue("Configuration", out var configuration)
                            && configuration.Values[0] == actionConfigView.Id.ToString())
                        {
                            actionConfigView.RelatedConfigurations.Add(new KeyValuePair<int, string>(actionConfigurationThatHasConfigAction.Id, actionConfigurationThatHasConfigAction.Name));
                        }
                    }
                }
            }
        }

        private ActionConfigurationView CheckReadOnlyFlag(
            ApplicationDbContext context, ActionConfigurationView actionConfigurationView)
        {
            var allDeviceTypes = DeviceTypesInMemoryService.FindByIds(actionConfigurationView.DeviceTypeIds, false);

            // A count mismatch between requested and found device types makes the view read-only
            // without checking any action.
            if (allDeviceTypes.Count != actionConfigurationView.DeviceTypeIds.Count)
            {
                actionConfigurationView.ReadOnly = true;
                return actionConfigurationView;
            }

            foreach (var deviceType in allDeviceTypes)
            {
                // Read-only when a found type is null, or when some action, or a leaf action of a
                // configuration it applies, is not permitted on that type under the current
                // permissions. With no actions and every type found, the view is writable.
                if (deviceType == null
                    || actionConfigurationView.Actions?.Count > 0
                    && actionConfigurationView.Actions.Any(actionCallView =>
                    {
                        var actionList =
                            new HashSet<string> { actionCallView.ActionId }; //include the main action

                        //based on the flow we add the other actions while not the apply configuration
                        var inputs = actionCallView.Inputs?.Select(i => (i.Key, (IReadOnlyList<string>)i.Value?.Values));
                        // Nested configurations are expanded through TraverseWorkflowActions,
                        // which reads the database for each nested configuration. Only leaf
                        // actions are added; the apply action itself is already in the set as the
                        // main action.
                        if (ApplyConfigurationActionBuilder.TryToExtractConfigurationId(actionCallView.ActionId, inputs, out var configurationId))
                        {
                            var actionWorkflows = TraverseWorkflowActions(context, configurationId);
                            foreach (var nestedActionId in actionWorkflows.Select(wa => wa.Action.Id))
                            {
                                actionList.Add(nestedActionId);
                            }
                        }

                        // One refused action on one device type is enough to mark the whole view
                        // read-only.
                        return actionList.Any(actionId =>
                            !ProfileAndStateParserService.IsActionCallPermitted(deviceType, actionId, [UserRolesFilteringHelper.CurrentContextPermissions], out _));
                    }))
                {
                    actionConfigurationView.ReadOnly = true;
                    return actionConfigurationView;
                }
            }

            // Every return path assigns ReadOnly, overwriting any value the view came in with.
            actionConfigurationView.ReadOnly = false;
            return actionConfigurationView;
        }

        private static void EnsureUniqueIds(ActionConfigurationView actionConfigurationView)
        {
            // Null or empty action lists need no ids.
            if (actionConfigurationView.Actions is not { Count: > 0 }) return;

            // Ids already set are kept. Each missing one gets a fresh Guid, drawn again until it
            // differs from the ids present at the start.
            var existingIds =
                actionConfigurationView
                    .Actions
                    .Where(a => a.ActionConfigurationId.HasValue)
                    .Select(a => a.ActionConfigurationId!.Value)
                    .ToHashSet();
            foreach (var configActionView in actionConfigurationView.Actions
                         .Where(action => !action.ActionConfigurationId.HasValue))
            {
                Guid id;
                do
                {
                    id = Guid.NewGuid();
                } while (existingIds.Contains(id));

                configActionView.ActionConfigurationId = id;
            }
        }

        #endregion
    }
}
