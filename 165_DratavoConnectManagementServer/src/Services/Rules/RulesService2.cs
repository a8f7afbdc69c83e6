using System.Diagnostics.CodeAnalysis;
using System.Diagnostics;
using System.Reflection;
using System.Timers;
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using Quartz;
using Quartz.Impl;
using Quartz.Spi;
using Quartz.Util;
using Serilog;
using Dratavo.Connect.Common.Extensions;
using Dratavo.Connect.Common.ProcessingPriorities;
using Dratavo.Connect.Common.Json;
using Dratavo.Connect.ManagementServer.Cache;
using Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.Connect.ManagementServer.Rules;
using Dratavo.Connect.ManagementServer.Rules.Engine2;
using Dratavo.Connect.ManagementServer.Rules.Engine2.Expressions;
using Dratavo.Connect.ManagementServer.Rules.Engine2.Outputs;
using Dratavo.Connect.ManagementServer.Rules.Engine2.Persistence;
using Dratavo.Connect.ManagementServer.Rules.Engine2.Utility;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.Permissions;
using Dratavo.Connect.ManagementServer.DataStructures.RuleEntities;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.Services.Actions;
using Dratavo.Connect.ManagementServer.Services.Actions.Global.Builders;
using Dratavo.Connect.ManagementServer.Services.ActionWorkflow;
using Dratavo.Connect.ManagementServer.Services.Configuration;
using Dratavo.Connect.ManagementServer.Services.Database;
using Dratavo.Connect.ManagementServer.Services.Database.Helpers;
using Dratavo.Connect.ManagementServer.Services.Database.QueryBuilders;
using Dratavo.Connect.ManagementServer.Services.DataCollection;
using Dratavo.Connect.ManagementServer.Services.DeviceTypes;
using Dratavo.Connect.ManagementServer.Services.ProcessingPriorities;
using Dratavo.Connect.ManagementServer.Services.Profiles;
using Dratavo.Connect.ManagementServer.Services.Rules.TimeConditions;
using Dratavo.Connect.ManagementServer.SchedulerJobs;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Connect.ManagementServer.WebEntities.RuleEntities;
using Dratavo.Connect.Telemetry;
using Timer = System.Timers.Timer;
using UnauthorizedAccessException = Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions.UnauthorizedAccessException;

namespace Dratavo.Connect.ManagementServer.Services.Rules;

public class RulesService2 : IRulesService2, IAsyncDisposable
{
    private static readonly Serilog.ILogger    Log                       = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType!);
    private static readonly string             NotInheritedRule          = "n/a";
    private static readonly int                RuleSaveTimerPeriod       = 300000; /* 5 mins */
    private static readonly string             EnumStrNonCompliance      = ComplianceStatus.NonCompliant.ToString();
    private static readonly string             EnumStrCompliance         = ComplianceStatus.Compliant.ToString();

    public RulesService2(
        IMsDbContextFactory factory,
        IJobFactory jobFactory,
        IRulesDatabaseService rulesDatabaseService,
        IDevicesDatabaseService devicesDatabaseService,
        IDeviceTypesInMemoryService deviceTypesInMemoryService,
        IUserRolesFilteringHelper userRolesFilteringHelper,
        IProfileAndStateParserService profileAndStateParserService,
        ICacheManager cacheManager,
        IAuditLoggingService auditLoggingService,
        ManagementServer.Rules.Engine2.RuleEngine ruleEngine,
        ITelemetryService telemetryService,
        IExecutionContextService executionContextService,
        IDataCollectionService dataCollectionService,
        IActionInfoResolverService actionInfoResolverService)
    {
        DbContextFactory           = factory;
        RulesDatabaseService       = rulesDatabaseService;
        DevicesDatabaseService     = devicesDatabaseService;
        DeviceTypesInMemoryService = deviceTypesInMemoryService;
        UserRolesFilteringHelper   = userRolesFilteringHelper;
        ProfileAndStateParserService = profileAndStateParserService;
        CacheManager               = cacheManager;
        AuditLoggingService        = auditLoggingService;
        ExecutionContextService    = executionContextService;
        DataCollectionService      = dataCollectionService;
        ActionInfoResolverService = actionInfoResolverService;
        teleHub                    = telemetryService.GetTelemetryHub<RuleServiceTeleHub>("RuleService");
        RuleIdToWhenClause         = new Dictionary<int, WhenClause>();
        RuleEngine                 = ruleEngine;
        JobFactory                 = jobFactory;
        // The timer starts at construction and fires every five minutes to write queued rule
        // states.
        ruleSaveTimer              = new Timer(RuleSaveTimerPeriod);
        ruleSaveTimer.Elapsed      += TimerElapsedAsync;
        ruleSaveTimer.Start();
    }

    /* All rules */
    private ManagementServer.Rules.Engine2.RuleEngine RuleEngine           { get; }

    /* Injected */
    private IMsDbContextFactory                DbContextFactory            { get; }

    private IDevicesDatabaseService            DevicesDatabaseService      { get; }

    private IRulesDatabaseService              RulesDatabaseService        { get; }

    private IDeviceTypesInMemoryService        DeviceTypesInMemoryService  { get; }
    private IActionFiringService               ActionFiringService         { get; set; }
    private IActionConfigurationService        ActionConfigurationService  { get; set; }
    private IWorkflowSchedulerService          WorkflowSchedulerService    { get; set; }

    private IUserRolesFilteringHelper          UserRolesFilteringHelper    { get; }

    /* Pair of rule and when clause. The Engine doesn't want this data for its calculations */
    private Dictionary<int, WhenClause>        RuleIdToWhenClause          { get; }

    /* Rule ids whose state is saved on the next timer tick */
    private readonly object                    RuleIdLock                  = new object();
    private HashSet<int>                       RuleIdsToSave               = new HashSet<int>();

    /* Rule state saves to ensure no fires are missed. */
    private Timer                              ruleSaveTimer               { get; }

    /* QUARTZ stuff */
    /// <summary>   Gets the job factory. </summary>
    ///
    /// <value> The job factory. </value>
    private IJobFactory                        JobFactory                  { get; }
    

    /// <summary>   Gets a value indicating whether this object is ready. </summary>
    ///
    /// <value> True if this object is ready, false if not. </value>
    private IScheduler ReadyScheduler =>
        scheduler ?? throw new Exception("The service is not started");
    

    private IProfileAndStateParserService      ProfileAndStateParserService { get; }

    private ICacheManager                      CacheManager                 { get; }

    private IAuditLoggingService               AuditLoggingService          { get; }
    private RuleServiceTeleHub?                teleHub { get; set; }
    private IExecutionContextService           ExecutionContextService        { get; }
    private IDataCollectionService             DataCollectionService        { get; }
    private IActionInfoResolverService         ActionInfoResolverService    { get; }

    /// <summary>   Initializes this object. </summary>
    ///
    /// <remarks>   Cannot be done in constructor because of circular dependency issue. </remarks>
    ///
    /// <param name="actionFiringService">      The action firing service. </param>
    /// <param name="workflowSchedulerService"> The action workflow helper service. </param>
    public void Init(IActionFiringService actionFiringService,
                     IWorkflowSchedulerService workflowSchedulerService,
                     IActionConfigurationService actionConfigurationService)
    {
        ActionFiringService        = actionFiringService;
        WorkflowSchedulerService   = workflowSchedulerService;
        ActionConfigurationService = actionConfigurationService;
    }

    /* QUARTZ */
    /// <summary>  The scheduler. </summary>
    private IScheduler? scheduler = null;

    /// <summary>    Inits this object. </summary>
    ///
    /// <remarks>    Must be called after "Started" event.  cannot be done in constructor because data context is not valid at that point. </remarks>
    public async Task Run()
    {
        // The scheduler is created here and not in the constructor. Scheduling calls before Run
        // throw through ReadyScheduler.
        scheduler     = await new StdSchedulerFactory().GetScheduler();
        scheduler.JobFactory = JobFactory;
        await scheduler.Start().ConfigureAwait(false);
    }

    public async ValueTask DisposeAsync()
    {
        /* shutdown */
        Log.Information("Shutdown - save rule states to DB");
        // On dispose every rule state is written, not only the queued ids, so fires since the last
        // tick are kept.
        await SaveAllRulesAsync();
        teleHub?.Dispose();
    }

    /// <summary>   Loads and activate rules. </summary>
    ///
    /// <param name="context">  The context. </param>
    ///
    /// <returns>   A Task. </returns>
    public async Task LoadAndActivateRulesAsync(ApplicationDbContext context)
    {
        try
        {
            // The type hierarchy is pushed into the cache before any rule is created, since rule
            // loading and running read type ancestry from the cache.
            UpdateTypes(context); /* devices are already loaded */
            var dbRules = RulesDatabaseService.GetAllRules(context).ToList();
            Log.Information("Will convert and load {DbRulesCount} rules", dbRules.Count);
            foreach (var dbRule in dbRules)
            {
                try
                {
                    // Creation runs without trigger so no rule fires before its stored state is
                    // restored just below. A rule that fails to parse still gets its state set.
                    await CreateFromLegacyRuleAsync(dbRule, false, false).ConfigureAwait(false);
                }
                catch (Exception e)
                {
                    Log.Error(e, "Failed to create rule {DbRuleId} on load and activate.", dbRule.Id);
                }
                
                var ruleState = new RuleState()
                {
                    ruleTransitionState = dbRule.TransitionStateJson,
                    isActive            = dbRule.IsActive,
                    lastFired           = dbRule.LastFired
                };
                Log.Debug("restoring rule state - {RuleState}", ruleState);
                // The stored state is restored after the rule is added, because adding the rule
                // may set a fresh state.
                RuleEngine.SetRuleState(dbRule.Id, ruleState);

                // Conditional rules are run once here, after their state is restored, so
                // transitions continue from the saved state.
                if (dbRule.RuleType == RuleType.IndividualAutomation)
                {
                    // This requires that the event be evaluated at boot up.
                    await RunIndividualAutomationRule(dbRule.Id);
                }
            }
        }
        catch (Exception exn)
        {
            Log.Error(exn, "LoadAndActivate rules failed");
        }
    }

    
    /// <summary>   Executes the types update on any thread. </summary>
    ///
    /// <param name="context">  The context. </param>
    private void UpdateTypes(ApplicationDbContext context)
    {
        var tree = DeviceTypesInMemoryService.GetAll().Select(t => (t.Id, t.ParentId)).ToList();
        CacheManager.UpdateTypeStructure(tree);
    }

    /// <summary>   Deletes the group described by groupId. </summary>
    ///
    /// <param name="context">      The context. </param>
    /// <param name="groupId">      Identifier for the group. </param>
    /// <param name="deleteTree"> True to delete all subgroups </param>
    ///
    public async ValueTask DeleteGroup(ApplicationDbContext context, int groupId, bool deleteTree)
    {
        Log.Debug("deleting group {GroupId}", groupId);

        // This method delete rules associated with the given group ID.
        // Noted that if rule is not associated with a Group ID(i.g. Global rule) it won't be deleted.
        var rulesDeleted = await RuleEngine.DeleteRulesUnderGroupId(groupId, deleteTree, CacheManager);

        Log.Debug("deleted {RulesDeleted} rules by deleting group {GroupId}", rulesDeleted, groupId);
    }

    /// <summary>   Gets the device types applies. </summary>
    ///
    /// <param name="ruleId">   Identifier for the rule. </param>
    ///
    /// <returns>   The device types applies. </returns>
    public List<int> GetDeviceTypeIdsByRuleId(int ruleId)
    {
        return RuleEngine.GetDeviceTypeIdsByRuleId(ruleId);
    }

    /// <summary>   Query rules. </summary>
    ///
    /// <param name="context">    The context. </param>
    /// <param name="filter">     (Optional) Specifies the filter. </param>
    /// <param name="ruleQuery">  The rule query. </param>
    /// <param name="ruleTypes">  (Optional) Array of rule types. </param>
    ///
    /// <returns>   A <see cref="List{T}" />. </returns>
    ///
    /// <exception cref="EntityNotFoundException">              Thrown when a specified entity could not be found. </exception>
    /// <exception cref="UnauthorizedAccessException">          Thrown when users must first complete an authorized login. </exception>
    /// <exception cref="EntityNotFoundException" />
    /// <exception cref="UnauthorizedAccessException" />
    public async ValueTask<List<RuleView>> QueryRules(ApplicationDbContext context,
                                                      FilterExBoolBase filter,
                                                      RuleQuery ruleQuery,
                                                      RuleType[]? ruleTypes = null,
                                                      bool deviceDeleted = false,
                                                      bool isDependencyCheck =false,
                                                      CancellationToken token = default(CancellationToken))
    {
        UserAllRolesQuery? filterALLRoles = null;
        // Role filtering applies only when a permission filter user is set.
        if (UserRolesFilteringHelper.PermissionFilterUserId is { } userId) { filterALLRoles = new(userId);  }

        var cacheDevGrp = CacheManager.GetCacheManagerDeviceGroup();
        if (ruleQuery.groupIds != null)
        {
            var groupsRequested = cacheDevGrp.GetGroupsByIds(ruleQuery.groupIds).Select(x => x.Id).ToList();
            // Groups the user may not see count as missing, so the error does not reveal whether
            // they exist.
            if (UserRolesFilteringHelper.GetGroupIdsAllowedForUser(context, groupsRequested).Count < ruleQuery.groupIds.Count)
            { throw new EntityNotFoundException(ErrorCode.GroupNotFound, "groupId", $"group(s) requested do not exist."); }
        }

        token.ThrowIfCancellationRequested();

        // Device existence is not checked when deviceDeleted is set, because the devices may
        // already be gone.
        if (!deviceDeleted && ruleQuery.deviceIds is { } && ruleQuery.deviceIds.Any() &&
            DevicesDatabaseService.FindByIds(context, ruleQuery.deviceIds!).Count() < ruleQuery.deviceIds!.Count)
        {
            throw new EntityNotFoundException(ErrorCode.NotFoundDevice, "deviceId", $"device(s) requested do not exist.");
        }

        token.ThrowIfCancellationRequested();

        // A dependency check skips rule-type read permissions and the permission checker, so it
        // sees every rule.
        if (!isDependencyCheck && ruleTypes is { } && ruleTypes.Length > 0 && !ruleTypes.All(rt => UserRolesFilteringHelper.CheckPermissionForRuleType(rt, FunctionPermissions.Read)))
        {
            throw new UnauthorizedAccessException(ErrorCode.OperationNotPermittedWithRole, "User does not have permission to read the supplied rule type(s)");
        }
        var rules = await RulesDatabaseService.GetAllRulesFilteredAsync(context, ruleTypes!, filter, filterALLRoles);

        if (!isDependencyCheck)
        {
            rules = rules.Where(r => UserRolesFilteringHelper.CheckPermissionForRuleType(r.RuleType, FunctionPermissions.Read)).ToList();
        }

        token.ThrowIfCancellationRequested();

        List<int> rids = rules.Select(r => r.Id).ToList();
        // Only rules that passed the database filter and permissions are passed to the engine
        // query.
        ruleQuery.filterRuleIds = rids;

        /* this is the rule engine query for presentation. Takes optional trigger */
        RulePermissionChecker? rulePermissionChecker = isDependencyCheck ? null : new RulePermissionChecker(context, UserRolesFilteringHelper, ProfileAndStateParserService, DeviceTypesInMemoryService, ActionConfigurationService);
        Log.Debug("Rule Query {RuleQuery} {WithBypassedPermissionsForDependencyCheck}...  ", ruleQuery, isDependencyCheck ? " with bypassed permissions for dependency check" : string.Empty);
        var reResults = await RuleEngine.Query(ruleQuery, CacheManager, rulePermissionChecker);
        token.ThrowIfCancellationRequested();

        Log.Debug("Rule Engine Query found {Count} initially", reResults.Count);
        /* get distinct rule ids, device type ids and group ids from rules */
        var ruleIds = reResults.Select(r => r.ruleId).ToList();
        List<int> deviceTypeIds = reResults.Where(r => r.inheritedTypeId is { }).Select(r => r.inheritedTypeId!.Value).ToList();
        List<int> groupIds = reResults.Where(r => r.inheritedGroupId is { }).Select(r => r.inheritedGroupId!.Value).ToList();

        var qRuleEngResults = reResults.ToDictionary(r => r.ruleId);

        token.ThrowIfCancellationRequested();
        /* load the referenced device types */
        var devTypes = DeviceTypesInMemoryService.FindByIds(deviceTypeIds).ToList();
        /* load the device groups */

        var devGroups = cacheDevGrp.GetGroupsByIds(groupIds).ToList();

        token.ThrowIfCancellationRequested();

        List<RuleView> result = new List<RuleView>();

        foreach (var rule in rules)
        {
            token.ThrowIfCancellationRequested();
            // Rules that the engine query did not return are left out of the result.
            if (qRuleEngResults.ContainsKey(rule.Id))
            {
                var ruleView = new RuleView(rule, null);
                if (!qRuleEngResults.TryGetValue(ruleView.Id, out var ruleQueryResult))
                {
                    throw new KeyNotFoundException($"Could not find find query result for rule '{ruleView.Id}'");
                }

                // A missing isAllowed value is treated as not allowed, so the view is read-only.
                ruleView.ReadOnly      = !ruleQueryResult.isAllowed.GetValueOrDefault();
                ruleView.Active        = ruleQueryResult.isActive;
                ruleView.InheritedFrom = NotInheritedRule;

                if (ruleQueryResult.inheritedGroupId is { })
                {
                    var deviceGroup = devGroups.Find(g => g.Id == ruleQueryResult.inheritedGroupId);
                    ruleView.InheritedFrom = deviceGroup?.GroupName ?? "Unavailable";
                }
                else if (ruleQueryResult.inheritedTypeId is { })
                {
                    var deviceType = devTypes.Find(t => t.Id == ruleQueryResult.inheritedTypeId);
                    ruleView.InheritedFrom = deviceType?.Name ?? "Unavailable";
                }

                // A rule inherited from the first queried group is shown as set directly on that
                // group.
                if (ruleQuery.groupIds != null && ruleQuery.groupIds.Count > 0 && ruleQuery.groupIds[0] == ruleQueryResult.inheritedGroupId)
                {
                    /* we want to see this information directly set on this group */
                    ruleView.InheritedFrom = NotInheritedRule;
                }

                result.Add(ruleView);
            }
        }

        return result;
    }

    /// <summary>   Gets the allowed rule identifiers. </summary>
    ///
    /// <param name="context">  The context. </param>
    ///
    /// <returns>   An array of int. </returns>
    public async ValueTask<int[]> GetAllowedRuleIds(ApplicationDbContext context)
    {
        var ruleQuery         = new RuleQuery {searchUpGroupHierarchy = false, searchUpTypeHierarchy = false};
        RulePermissionChecker rulePermissionChecker = new RulePermissionChecker(context, UserRolesFilteringHelper, ProfileAndStateParserService, DeviceTypesInMemoryService, ActionConfigurationService);
        var reResults         = (await RuleEngine.Query(ruleQuery, CacheManager, rulePermissionChecker)).Select(x=>x.ruleId).Distinct().ToArray();
        return reResults;
    }
    

    /// <summary>   Creates the rule from a legacy rule.  Loads into the rule engine. </summary>
    ///
    /// <param name="dbRule">              The database rule. </param>
    /// <param name="isUpdate">            Is this an update? </param>
    /// <param name="triggerRunRule">      Are we going to run the rules once the rule is created. </param>
    ///
    public async Task CreateFromLegacyRuleAsync(Rule dbRule, bool isUpdate = false, bool triggerRunRule = true)
    {
        Log.Debug("loading rule {RuleId} of type {RuleRuleType}", dbRule.Id, dbRule.RuleType);
        switch (dbRule.RuleType)
        {
            case RuleType.Action:
            case RuleType.DataCollection:
                await CreateActionRuleAsync(dbRule).ConfigureAwait(false);
                break;
            case RuleType.IndividualAutomation:
                CreateConditionalRule(dbRule, triggerRunRule);
                break;
            case RuleType.Enrollment:
                CreateEnrollmentRule(dbRule);
                break;
            case RuleType.Compliance:
                await CreateComplianceRuleAsync(dbRule, isUpdate, triggerRunRule);
                break;
        }

        return;
    }

    /// <summary>   Creates a scheduled action rule by transferring onto the main rule engine and creating a schedule for firing. </summary>
    ///
    /// <param name="dbRule">   The database rule. </param>
    ///
    private async Task CreateActionRuleAsync(Rule dbRule)
    {
        /* parse the json */
        var (ruleBase, inputActionRuleToUpdate) = new RuleParser().ParseActionRule(dbRule);
        /* add to the engine */
        RuleEngine.AddRule(ruleBase);

        if(inputActionRuleToUpdate.IsDataCollectionRule)
        {
            DataCollectionService.SetCollectedProperties(dbRule.Id, inputActionRuleToUpdate.CollectedDeviceProperties!);
        }

        // rule is of type scheduled and at start up we check value of last fired if not zero, it means it fired so not schedule this rule
        if (inputActionRuleToUpdate?.Frequency == 0 && dbRule.LastFired != null)
        {
            Log.Debug("Not scheduling rule {RuleId} since it has already fired", dbRule.Id);
        }
        else
        {
            /* create a quartz schedule to perform the run */
            await CreateScheduleAsync(dbRule.Id, inputActionRuleToUpdate.StartDateTime, inputActionRuleToUpdate.Frequency).ConfigureAwait(false);
        }
    }


    /// <summary>   Creates a conditional rule by first parsing the json, then extracting any when conditions and saving to a map, then transferring the rule onto the main rule engine. </summary>
    ///
    /// <param name="dbRule">       The database rule. </param>
    /// <param name="triggerRule">  True to trigger the rule once it is created. </param>
    ///
    private void CreateConditionalRule(Rule dbRule, bool triggerRule)
    {
        /* parse the json */
        var (ruleBase, inputIARToUpdate) = new RuleParser().ParseConditionalRule(dbRule);
        // The time condition is validated before the rule is added, so an invalid condition throws
        // and leaves the engine unchanged.
        var whenClause                   = GetTimeZoneIdAndIntervals(inputIARToUpdate.TimeCondition);
        /* add to the engine */
        RuleEngine.AddRule(ruleBase);

        /* add to time conditions */
        if (whenClause is { })
        {
            RuleIdToWhenClause[dbRule.Id] = whenClause;
        }
        else
        {
            RuleIdToWhenClause.Remove(dbRule.Id);
        }

        if (triggerRule)
        {
            /* run a trigger */
            /* spin a task since we don't want to wait on any triggered result. This messes up response time as this is called as part of rule processing which affects
             performance in rules save operation. */
            // Run it independent of rule save operation.
            _ = Task.Run(() => RunIndividualAutomationRule(dbRule.Id));
        }

        return;
    }

    /// <summary>   Executes the single rule. </summary>
    ///
    /// <remarks>   Used when a conditional rule is loaded (Event Rules) </remarks>
    ///
    /// <param name="ruleId">   Identifier for the rule. </param>
    private async Task RunIndividualAutomationRule(int ruleId)
    {
        Log.Information("Running Individual Automation Rule {RuleId}", ruleId);
        /* run a trigger */
        var filters = new RuleFilters();
        filters.ruleIds = new List<int>() { ruleId };
        filters.initiator = new RuleRunInitiator(RunRuleReason.IndividualAutomationRule);
        await RunRulesAsync(filters);
    }

    /// <summary>   Creates an enrollment rule by transferring the rule onto the main rule engine. </summary>
    ///
    /// <param name="dbRule">   The database rule. </param>
    ///
    private void CreateEnrollmentRule(Rule dbRule)
    {
        /* parse the json */
        var (ruleBase, inputActionRuleToUpdate) = new RuleParser().ParseEnrollmentRule(dbRule);
        /* add to the engine */
        RuleEngine.AddRule(ruleBase);
    }

    private async Task CreateComplianceRuleAsync(Rule dbRule, bool isUpdate, bool evaluateCompliance)
    {
        var compliantData        = SetComplianceStatusActionBuilder.CreateSetComplianceStatusActionConditionView(true);
        var notCompliantData    = SetComplianceStatusActionBuilder.CreateSetComplianceStatusActionConditionView(false);
        var (ruleBase, inputRuleToUpdate) = new RuleParser().ParseComplianceRule(dbRule, compliantData, notCompliantData);
        HashSet<int>? deviceIdsToReset = null;
        if (isUpdate)
        {
            // On update, the devices covered by the old rule are captured before AddRule replaces
            // it.
            deviceIdsToReset = RuleEngine.GetDeviceIdsAssociatedWithComplianceRule(dbRule.Id, CacheManager);
        }
        RuleEngine.AddRule(ruleBase);
        if (isUpdate)
        {
            //get the device ids after rule addition, and remove them from the old device id to reset list.we should only reset compliant devices which aren't part of this rule.
            var deviceIdsAfterComplianceRuleUpdate = RuleEngine.GetDeviceIdsAssociatedWithComplianceRule(dbRule.Id, CacheManager);
            // Only devices dropped by the updated rule are reset to Null. Devices still covered
            // keep their status until the rule is evaluated again.
            deviceIdsToReset?.ExceptWith(deviceIdsAfterComplianceRuleUpdate);
            await SetComplianceStatusForDevicesAsync(deviceIdsToReset!, dbRule.Id, ComplianceStatus.Pending);
        }
        if (evaluateCompliance)
        {
            // On a new rule deviceIdsToReset is null. That skips the fallback that sets devices
            // Compliant when no compliance rules exist.
            await RunComplianceRulesAsync(deviceIdsToReset);
        }
    }

    private async Task RunComplianceRulesAsync(HashSet<int>? deviceIds)
    {
        var allComplianceRules = GetAllComplianceRules();
        // With no compliance rules left, the given devices are set Compliant directly, since no
        // evaluation would ever set them.
        if (allComplianceRules.Count == 0)
        {
            if (deviceIds is { Count: > 0 })
            {
                await SetComplianceStatusForDevicesAsync(deviceIds, null, ComplianceStatus.Compliant);
            }
            return;
        }
        var filters = new RuleFilters();
        filters.ruleIds = allComplianceRules;
        filters.initiator = new RuleRunInitiator(RunRuleReason.ComplianceRuleUpdated);
        await RunRulesAsync(filters);
    }

    /// <summary>   Creates a schedule. </summary>
    ///
    /// <param name="ruleId">           Identifier for the rule. </param>
    /// <param name="startDateTime">    The date time to start the schedule. </param>
    /// <param name="frequency">        The frequency of the schedule. </param>
    ///
    /// <returns>   A Task. </returns>
    private async Task CreateScheduleAsync(Int32 ruleId, DateTimeOffset? startDateTime, Int32 frequency)
    {
        var st = DateTimeOffset.UtcNow;
        if (startDateTime != null)
        {
            st = startDateTime.Value;
        }

        Log.Debug("rule {RuleId}: Creating schedule starting {ToStringIso} every {Frequency} minutes", ruleId, st.ToStringISO(), frequency);
        var jobDetail = new JobDetailImpl($"rulejob{ruleId}", "jobgroup", typeof(RuleScheduleJob)) { JobDataMap = { ["RuleIdKey"] = ruleId } };
        /* trigger builder */
        var triggerBuilder = TriggerBuilder.Create().WithIdentity(jobDetail.Name, jobDetail.Group).StartAt(st).ForJob(jobDetail);

        // Frequency is in minutes. Zero or less gives a trigger that fires once at the start time.
        if (frequency > 0)
        {
            var sched = SimpleScheduleBuilder.Create();
            sched.WithIntervalInMinutes(frequency);
            sched.RepeatForever();
            triggerBuilder.WithSchedule(sched);
        }

        /* if this ruleId is in use, kill that job */
        await ReadyScheduler.DeleteJob(jobDetail.Key).ConfigureAwait(false);
        /* create the job */
        await ReadyScheduler.ScheduleJob(jobDetail, triggerBuilder.Build()).ConfigureAwait(false);
    }

    /// <summary>   Deletes the schedules described by ruleIds. </summary>
    ///
    /// <param name="ruleIds">  Identifier for the rule. </param>
    ///
    /// <returns>   A Task. </returns>
    private async Task DeleteSchedulesAsync(IEnumerable<int> ruleIds)
    {
        // Keys must match the naming used in CreateScheduleAsync, or the jobs are not found and
        // keep firing.
        List<JobKey> jobKeys = ruleIds.Select(ruleId => new JobKey($"rulejob{ruleId}", "jobgroup")).ToList();
        /* if this ruleId is in use, kill that job */
        await ReadyScheduler.DeleteJobs(jobKeys).ConfigureAwait(false);
    }

    /// <summary>   Deletes the rules as well as any schedules. </summary>
    ///
    /// <param name="ruleIds">          Identifier for the rule. </param>
    /// <param name="complianceRuleIds">    Ids of compliance rules or null if no compliance rules are deleted. </param>
    ///
    /// <returns>   A Task. </returns>
    public async Task DeleteRulesAsync(IEnumerable<int>ruleIds, IEnumerable<int>? complianceRuleIds)
    {
        Log.Debug("deleting rules {Join}", string.Join(", ", ruleIds));
        await DeleteSchedulesAsync(ruleIds).ConfigureAwait(false);
        // For compliance rules the covered devices are collected and reset while the rules still
        // exist in the engine. The rules are deleted only after that, and the remaining compliance
        // rules are then run again.
        if (!complianceRuleIds.IsNullOrEmpty())
        {
            var associatedDeviceIds = new HashSet<int>();
            foreach (var ruleId in complianceRuleIds)
            {
                try
                {
                    // A failure for one rule is logged and the others are still collected, so the
                    // deletion still goes ahead.
                    associatedDeviceIds.UnionWith(RuleEngine.GetDeviceIdsAssociatedWithComplianceRule(ruleId, CacheManager));
                }
                catch (Exception exn)
                {
                    Log.Error(exn, "Failed to get associated device ids for rule {ruleId}", ruleId);
                }
            }

            try
            {
                await SetComplianceStatusForDevicesAsync(associatedDeviceIds, null, ComplianceStatus.Pending);
            }
            catch (Exception exn)
            {
                Log.Error(exn, "Failed to reset compliance state");
            }

            RuleEngine.DeleteRules(ruleIds);
            await RunComplianceRulesAsync(associatedDeviceIds);
        }
        else
        {
            RuleEngine.DeleteRules(ruleIds);
        }

    }


    /// <summary>   Sets the rule active asynchronously. </summary>
    /// <param name="context"> The context. </param>
    /// <param name="ruleId">   Identifier for the rule. </param>
    /// <param name="isActive">     True if active, false if not. </param>
    ///
    /// <returns>   A Task. </returns>
    public async Task SetRuleActiveAsync(ApplicationDbContext context, int ruleId, bool isActive)
    {
        var rule = RulesDatabaseService.FindById(context, ruleId);
        ThrowIfNoRuleTypePermissions(rule.RuleType, FunctionPermissions.Update);

        HashSet<int>? deviceIds = null;
        if (isActive)
        {
            Log.Debug("activating rule {RuleId}", ruleId);
        }
        else
        {
            Log.Debug("suspending rule {RuleId}", ruleId);
            // On suspend, a compliance rule's devices are reset to Null before the rule goes
            // inactive, since an inactive rule no longer reports which devices it covers.
            if (rule.RuleType == RuleType.Compliance)
            {
                deviceIds = RuleEngine.GetDeviceIdsAssociatedWithComplianceRule(ruleId, CacheManager);
                await SetComplianceStatusForDevicesAsync(deviceIds, ruleId, ComplianceStatus.Pending);
            }
        }

        RuleEngine.SetRuleActive(ruleId, isActive);

        try
        {
            await SaveRulesAsync(context, new[] { rule });
            AuditLoggingService.RuleActiveToggled(ruleId, rule, isActive);
            // When a compliance rule is activated, deviceIds is null and all compliance rules are
            // run again. When it is suspended, its devices are re-evaluated by the rules that
            // remain.
            if (rule.RuleType == RuleType.Compliance)
            {
                await RunComplianceRulesAsync(deviceIds);
            }

        }
        catch (Exception)
        {
            Log.Error("Could not update rule info in datebase for :{RuleName}, {RuleId}", rule.Name, ruleId);
        }
    }

    /// <summary>   gets the rule activity of a rule. </summary>
    /// <param name="ruleId">   Identifier of the rule. </param>
    ////
    /// <returns>   A rule active. </returns>
    public bool GetRuleActive(Int32 ruleId)
    {
        var ruleInfo = RuleEngine.GetRuleInfo(ruleId);
        return ruleInfo.active;
    }

    /// <summary>   Gets the rule information. </summary>
    ///
    /// <param name="ruleId">   Identifier for the rule. </param>
    ///
    /// <returns>   The rule information. </returns>
    public RuleInfo GetRuleInfo(int ruleId)
    {
        var ruleInfo = RuleEngine.GetRuleInfo(ruleId);
        return ruleInfo;
    }

    /// <summary>   Gets rule allowed state </summary>
    ///
    /// <param name="context">  ApplicationDbContext </param>
    /// <param name="ruleId">   Identifier of the rule. </param>
    ////
    /// <returns>   allowed state </returns>
    public async ValueTask<bool> GetRuleIsAllowed(ApplicationDbContext context, int ruleId)
    {
        var result = await RuleEngine.GetRuleIsAllowed(ruleId, new RulePermissionChecker(context, UserRolesFilteringHelper, ProfileAndStateParserService, DeviceTypesInMemoryService, ActionConfigurationService));
        return result;
    }

    /// <summary>   Runs the rules. including event rules and timed rules. </summary>
    ///
    /// <param name="ruleFilters">  The rule filters. </param>
    ///
    /// <returns>   A Task. </returns>
    public async Task RunRulesAsync(RuleFilters ruleFilters)
    {
        List<RuleEvalResult> ruleEvalResults;

        using (teleHub?.StartRuleEvaluation())
        {
            /* run the subset of rules  - this method will collate the results and transfer to inner rule passed */
            ruleEvalResults = RuleEngine.RunRules(ruleFilters, CacheManager);
        }
        // An empty evaluation needs no priority change, firing or state save.
        if (ruleEvalResults.Count == 0)
        {
            return;
        }

        // Actions fired from rule runs are given low processing priority.
        PrioritiesHelper.SetAnonymousPriority(ExecutionContextService, Priorities.Low);

        using (teleHub?.StartActionFiring())
        {
            // Compliance results are merged and fired here only when the run was not started by a
            // compliance status change. Otherwise setting a status would start another compliance
            // evaluation that sets the status again.
            if (ruleFilters.initiator.RunReason is not RunRuleReason.ComplianceStatusUpdated)
            {
                // Results holding a Global_SetComplianceStatus action go to the compliance path,
                // and every other result goes to the normal action path. The two filters are
                // complements, so no result is handled twice.
                await ProcessEvaluationForComplianceRule(ruleFilters.initiator, ruleEvalResults.FindAll(r=>r.actions.FindIndex(a=>a.actionName == "Global_SetComplianceStatus")>-1));
            }

            await ProcessEvaluationForRuleAsync(ruleFilters.initiator, ruleEvalResults.FindAll(r => r.actions.FindIndex(a => a.actionName == "Global_SetComplianceStatus") == -1));
        }
    }
    
    /// <summary>   Gets device rules by group identifier. </summary>
    ///
    /// <remarks>   Devices will recursively lookup any rule associated with the device, the device group, any parent groups, the device type, parent device types, or global rules.</remarks>
    ///
    /// <param name="context">  The context. </param>
    /// <param name="groupId">  Identifier for the group. </param>
    ///
    /// <returns>   The device rules by group identifier. </returns>
    public async ValueTask<IEnumerable<RuleView>> GetDeviceRulesByGroupId(ApplicationDbContext context, int groupId)
    {
        var deviceIds = CacheManager.GetCacheManagerDeviceGroup().GetDeviceIdsInGroupTree(groupId).ToList();
        if (!deviceIds.Any())
        {
            return new List<RuleView>();
        }

        var ruleQuery = new RuleQuery { deviceIds = deviceIds };
        return await QueryRules(context, null, ruleQuery);
    }
    
    /// <summary> Gets the time zone ID and intervals. </summary>
    ///
    /// <param name="timeCondition"> The time condition. </param>
    ///
    /// <returns> A WhenClause. </returns>
    private WhenClause? GetTimeZoneIdAndIntervals(TimeConditionView? timeCondition)
    {
        if (timeCondition == null)
        {
            return null;
        }

        ValidateTimeCondition(timeCondition);

        return new WhenClause
        {
            timeZoneId = timeCondition?.TimeZoneId,
            TimeIntervals = ComputeTimeIntervalsFor(timeCondition)
        };
    }

    /// <summary> Computes the time intervals for. </summary>
    ///
    /// <param name="timeCondition"> The time condition. </param>
    ///
    /// <returns> The calculated time intervals for. </returns>
    private static List<Services.Rules.TimeConditions.TimeInterval> ComputeTimeIntervalsFor(TimeConditionView? timeCondition)
    {
        // When both interval lists are null this returns early. A single null list is treated as
        // empty.
        if (timeCondition == null || (timeCondition.MultipleDayTimeIntervals == null && timeCondition.OneDayTimeIntervals == null))
        {
            Log.Debug("No time conditions specified");
            return new();
        }
        Log.Debug("Time conditions are specified");
        IEnumerable<Services.Rules.TimeConditions.TimeInterval>? multiTimeInterval = (timeCondition.MultipleDayTimeIntervals ?? []).Select(
            interval => new Services.Rules.TimeConditions.TimeInterval
            {
                StartDay = (int)interval.StartDay,
                EndDay = (int)interval.EndDay,
                StartTime = interval.StartTime,
                EndTime = interval.EndTime
            }
        );
        List<Services.Rules.TimeConditions.TimeInterval> oneDayTimeInterval = new(timeCondition.OneDayTimeIntervals?.Count ?? 0);
        foreach (OneDayTimeIntervalsView oneDayTimeInterval1 in timeCondition.OneDayTimeIntervals ?? [])
        {
            foreach (OneDayTimeIntervalView intervals in oneDayTimeInterval1.Intervals)
            {
                oneDayTimeInterval.AddRange(oneDayTimeInterval1.WeekDays.Select(weekDay =>
                    new Services.Rules.TimeConditions.TimeInterval
                    {
                        StartDay = (int)weekDay,
                        EndDay = -1,
                        StartTime = intervals.StartTime,
                        EndTime = intervals.EndTime
                    }
                ));
            }
        }

        // Union removes duplicate intervals. One-day intervals use EndDay -1 and get one entry per
        // weekday. For example, Mon and Wed with 09:00–17:00 give two intervals.
        List<Services.Rules.TimeConditions.TimeInterval> timeIntervalsList = multiTimeInterval.Union(oneDayTimeInterval).ToList();
        return timeIntervalsList;
    }

    /// <summary> Validates the given time condition. </summary>
    ///
    /// <param name="timeCondition"> The time condition. </param>
    ///
    /// <exception cref="InvalidArgumentException">           Thrown when the supplied argument is invalid. </exception>
    private void ValidateTimeCondition(TimeConditionView timeCondition)
    {
        // When both lists are null the time zone is not checked either.
        if (timeCondition.MultipleDayTimeIntervals == null && timeCondition.OneDayTimeIntervals == null)
        {
            return;
        }
        foreach (var timeInterval in timeCondition.MultipleDayTimeIntervals ?? [])
        {
            if (timeInterval.StartDay < 0 || timeInterval.StartDay > DayOfWeek.Saturday)
            {
                Log.Error("Invalid start day entered: {IntervalStartDay}", timeInterval.StartDay);
                throw new InvalidArgumentException(ErrorCode.RuleInvalidTimeConditionStartDay, "StartDay", "Start day of week entered is out of range 0-6");
            }

            if (timeInterval.EndDay < 0 || timeInterval.EndDay > DayOfWeek.Saturday)
            {
                Log.Error("Invalid end day entered: {IntervalEndDay}", timeInterval.EndDay);
                throw new InvalidArgumentException(ErrorCode.RuleInvalidTimeConditionEndDay, "EndDay", "End day of week entered is out of range 0-6");
            }
        }

        foreach (var timeInterval in timeCondition.OneDayTimeIntervals ?? [])
        {
            foreach (var dayOfWeek in timeInterval.WeekDays)
            {
                if (dayOfWeek < 0 || dayOfWeek > DayOfWeek.Saturday)
                {
                    Log.Error("Invalid week day entered: {DayOfWeek}", dayOfWeek);
                    throw new InvalidArgumentException(ErrorCode.RuleInvalidTimeConditionWeekday, "Weekday", "Weekday entered is out of range 0-6");
                }
            }
        }

        // A time zone is required whenever any intervals are given.
        if (timeCondition.TimeZoneId == null)
        {
            Log.Error("Null timezone identifier specified: {TimeConditionTimeZoneId}", timeCondition.TimeZoneId);
            throw new InvalidArgumentException(ErrorCode.RuleInvalidTimeConditionTimeZone, "TimeZoneId", "Null timezone identifier specified");
        }

        try
        {
            // The IANA id is checked only by converting it. The result is discarded.
            TimeZoneConverter.TZConvert.IanaToWindows(timeCondition.TimeZoneId);
        }
        catch (InvalidTimeZoneException exn)
        {
            Log.Error(exn, "Invalid timezone identifier specified: {TimeConditionTimeZoneId}", timeCondition.TimeZoneId);
            throw new InvalidArgumentException(ErrorCode.RuleInvalidTimeConditionTimeZone, "TimeZoneId", "No timezone found with that identifier");
        }
    }

    /// <summary>   Timer elapsed. </summary>
    ///
    /// <param name="sender">      Source of the event. </param>
    /// <param name="e">    Elapsed event information. </param>
    ///
    async void TimerElapsedAsync(object? sender, ElapsedEventArgs e)
    {
        try
        {
            List<int> ruleIdsToSave;
            // The pending ids are copied and cleared in one step under the lock. Ids added while
            // the save runs wait for the next tick. Ids taken here are not put back if the save
            // fails, so their state is written next by a later evaluation or a full save.
            lock (RuleIdLock)
            {
                ruleIdsToSave = RuleIdsToSave.ToList();
                RuleIdsToSave.Clear();
            }

            Log.Debug("Saving {Count} rules to database", ruleIdsToSave.Count);
            Stopwatch sw = new Stopwatch();
            sw.Start();
            if (ruleIdsToSave.Count == 0)
            {
                Log.Debug("No rules to save");
            }
            else
            {
                // Each tick uses its own short-lived context, because the timer runs outside any
                // request scope.
                using var context = DbContextFactory.CreateNewApplicationDbContext();
                var rulesToSave = RulesDatabaseService.FindByIds(context, ruleIdsToSave).ToList();
                await SaveRulesAsync(context, rulesToSave);
                sw.Stop();
                Log.Debug("Saving Rules took {SwElapsedMilliseconds}", sw.ElapsedMilliseconds);
            }
        }
        catch (Exception exn)
        {
            Log.Error(exn, "Failed to save Rules");
        }
    }
    
    /// <summary> Process an evaluation for rule asynchronously. </summary>
    ///
    /// <param name="initiator">   The initiator. </param>
    ///
    /// <returns> A Task. </returns>
    private async Task ProcessEvaluationForRuleAsync(RuleRunInitiator initiator, List<RuleEvalResult> ruleEvalResults)
    {
        // Every evaluated rule is queued for a state save, even one whose actions are blocked by
        // its time condition or that has no actions, because evaluation may have changed its
        // transition state.
        List<int> newRuleIdsToSave = [];
        foreach (var ruleEvalResult in ruleEvalResults)
        {
            /* save rule state */
            newRuleIdsToSave.Add(ruleEvalResult.ruleId);

            /* fire resultant actions, if any */
            if (ruleEvalResult.actions.Count != 0)
            {
                var allowedByTimeCondition = true; // whether this rule passes the time condition - true by default
                // A rule with no entry in this map has no time condition and is always allowed to
                // fire.
                if (RuleIdToWhenClause.ContainsKey(ruleEvalResult.ruleId))
                {
                    /* if this rule has time conditions, we need to evaluate those before we act */

                    var whenClause = RuleIdToWhenClause[ruleEvalResult.ruleId];
                    /* evaluate current time against the when clause */
                    allowedByTimeCondition = TimeConditionEvaluator.Evaluate(whenClause.TimeIntervals, whenClause.timeZoneId, DateTimeOffset.Now);
                    Log.Debug("rule {ResultRuleId} has a when time condition and it evaluates to {AllowedByTimeCondition}", ruleEvalResult.ruleId, allowedByTimeCondition);
                }

                if (allowedByTimeCondition)
                {
                    // group rule result actions by actual device ids, to pass to the event evaluation fire action
                    Log.Debug("Processing rule evaluation, result: {Result}", ruleEvalResult);
                    var propertyAccessMap = new Dictionary<int, Dictionary<string, string>>();
                    foreach (var action in ruleEvalResult.actions)
                    {
                        var actionPropertyReservations = ActionInfoResolverService.GetActionPropertyReservations(action.actionName);

                        // Actions that reserve no device properties add nothing to the property
                        // map.
                        if (actionPropertyReservations is not { } || !actionPropertyReservations.Any())
                            continue;

                        foreach (var actualDeviceId in action.actualDeviceIds)
                        {
                            // A map built for the same device by an earlier action in this result
                            // is kept, so reserved properties of all actions are merged per device.
                            propertyAccessMap.TryAdd(actualDeviceId, new(actionPropertyReservations.Count));
                            foreach (var propertyName in actionPropertyReservations)
                            {
                                // A property is added only if the cache holds a value for it, so a
                                // missing property leaves no key instead of a null.
                                if (CacheManager.GetCacheManagerDevice().TryGetDeviceProp_Legacy(actualDeviceId, propertyName, out var value))
                                    propertyAccessMap[actualDeviceId][propertyName] = value!;
                            }
                        }
                    }

                    var payloads = WorkflowSchedulerService.UnwrapRuleActions(ruleEvalResult, propertyAccessMap);

                    // A workflow is queued only when unwrapping gives at least one payload. A null
                    // or empty result fires nothing.
                    if (payloads?.Count is { } c and > 0)
                    {
                        await WorkflowSchedulerService.EnqueueWorkflowAsync(
                            new RuleEvalData(ruleEvalResult.ruleId, ruleEvalResult.ruleName, ruleEvalResult.ruleType, initiator, ruleEvalResult.ruleEvalTrigger),
                            payloads, null, default);
                    }
                }
            }
        }

        // Rule ids are merged into the shared pending set under the lock, because the save timer
        // swaps that set out on another thread.
        if (newRuleIdsToSave.Count > 0)
        {
            lock (RuleIdLock)
            {
                RuleIdsToSave.UnionWith(newRuleIdsToSave);
            }
        }
    }

    /// <summary>
    /// Process an evaluation for compliance rules. The actual compliance status is only evaluated at the end of the whole evaluate procedure,
    /// one device could be evaluated against many compliance rules but when it comes to the result, it may have different target status, therefore
    /// we need to deduplicate it.
    /// </summary>
    private async Task ProcessEvaluationForComplianceRule(RuleRunInitiator initiator, List<RuleEvalResult> complianceEvalResults)
    {
        if (complianceEvalResults.Count == 0)
        {
            return;
        }

        var result = GetMergedDeviceIdsFromComplianceEvalResults(complianceEvalResults);
        foreach (var evalRes in complianceEvalResults)
        {
            lock (RuleIdLock)
            {
                RuleIdsToSave.Add(evalRes.ruleId);
            }
        }

        foreach (var info in result)
        {
            //fire compliance actions per rule.
            if (info.Value.CompliantDeviceIds.Count > 0)
            {
                await ActionFiringService.FireSetComplianceActionsFromRe2Async(info.Value.CompliantDeviceIds, info.Key, ComplianceStatus.Compliant, initiator.ChainId);
            }
            if (info.Value.NonCompliantDeviceIds.Count > 0)
            {
                await ActionFiringService.FireSetComplianceActionsFromRe2Async(info.Value.NonCompliantDeviceIds, info.Key, ComplianceStatus.NonCompliant, initiator.ChainId);
            }
        }
    }

    /// <summary>
    /// Go through evaluation results which contain actions set by compliance rule.
    /// The ruleEvalResults is sorted by rule priority which is basically rule id, so we can go through the list with ascending key
    ///  and the top priority will always win.
    /// </summary>
    private Dictionary<int, DevicesCompliantInfo> GetMergedDeviceIdsFromComplianceEvalResults(List<RuleEvalResult> complianceEvalResults)
    {
        //the two dictionaries are only for local usage for preventing duplication.
        //foundInCompliant holds <DeviceId, RuleId>
        var foundInCompliant = new Dictionary<int, int>();
        //foundInNotCompliant holds <DeviceId, RuleId>
        var foundInNotCompliant = new Dictionary<int, int>();
        //ret holds <RuleId, DevicesCompliantInfo>, is the final result return to caller
        var ret = new Dictionary<int, DevicesCompliantInfo>();

        // Results are walked in ascending rule id, so the lowest rule id claims a device first. A
        // device marked compliant by an earlier rule is moved to not-compliant if any later rule
        // says not-compliant. A device already not-compliant is never moved back to compliant.
        foreach (var rer in complianceEvalResults.OrderBy(x=>x.ruleId))
        {
            int ruleId = rer.ruleId;
            // The compliant action is the Global_SetComplianceStatus action whose first input
            // value equals the Compliant enum name. An input whose Values list is empty would
            // throw here.
            var compliantResultAction = rer.actions.FirstOrDefault(a => a.actionName.Equals("Global_SetComplianceStatus") && a.inputs.FirstOrDefault(kv => kv.Value.Values[0] == EnumStrCompliance).Value is not null);
            //try to build a device list which contains all the compliant devices and won't be overridden by non-compliant ones.
            if (compliantResultAction is not null)
            {
                foreach (var devId in compliantResultAction.actualDeviceIds)
                {
                    if (!foundInNotCompliant.ContainsKey(devId))
                    {
                        // TryAdd keeps only the first rule that marks a device compliant, so each
                        // device lands in at most one rule's compliant list.
                        if (foundInCompliant.TryAdd(devId, ruleId))
                        {
                            ret.GetOrAdd(ruleId, new DevicesCompliantInfo(new(), new())).CompliantDeviceIds.Add(devId);
                        }
                    }
                }
            }

            var notCompliantResultAction = rer.actions.FirstOrDefault(a => a.actionName.Equals("Global_SetComplianceStatus") && a.inputs.FirstOrDefault(kv => kv.Value.Values[0] == EnumStrNonCompliance).Value is not null);
            if (notCompliantResultAction is not null)
            {
                foreach (var devId in notCompliantResultAction.actualDeviceIds)
                {
                    //the device is already found in Compliant Devices, remove it from there because of it's Not NotCompliant.
                    if (foundInCompliant.Remove(devId, out var val))
                    {
                        //remote it from previously added compliant rule slot
                        if (ret.TryGetValue(val, out var slot))
                        {
                            slot.CompliantDeviceIds.Remove(devId);
                        }
                        foundInNotCompliant.TryAdd(devId, ruleId);
                        ret.GetOrAdd(ruleId, new DevicesCompliantInfo(new(), new())).NonCompliantDeviceIds.Add(devId);
                    }
                    else
                    {
                        //this device is not in the list of either compliank or noncompliant
                        if (foundInNotCompliant.TryAdd(devId, ruleId))
                        {
                            ret.GetOrAdd(ruleId, new DevicesCompliantInfo(new(), new())).NonCompliantDeviceIds.Add(devId);
                        }
                    }
                }
            }
        }

        foundInCompliant.Clear();
        foundInNotCompliant.Clear();
        return ret;
    }

    /// <summary>
    /// Get all the compliance rule ids.
    /// </summary>
    private List<int> GetAllComplianceRules()
    {
        return RuleEngine.GetComplianceRuleIds();
    }
    
    /// <summary>
    /// update compliance status before rule re-evaluation, usually right after compliance rule deletion or suspend.
    /// </summary>
    /// <param name="ruleId"> rule id </param>
    private async Task SetComplianceStatusForDevicesAsync(HashSet<int> deviceIds, int? ruleId, ComplianceStatus status)
    {
        await ActionFiringService.FireSetComplianceActionsFromRe2Async(deviceIds, ruleId, status, null);
    }
    
    /// <summary>   Saves all rule states asynchronously. </summary>
    ///
    /// <returns>   A Task. </returns>
    /// <remarks>
    ///  Normally the rules are saved by the timer but this exists if it needs to occur immediately.
    /// </remarks>
    public async Task SaveAllRulesAsync()
    {
        try
        {
            using var context = DbContextFactory.CreateNewApplicationDbContext();
            var sw = Stopwatch.StartNew();

            var ruleStates = RuleEngine.GetAllRuleStates();
            var rules      = RulesDatabaseService.GetAllRules(context).ToDictionary(x => x.Id);
            await SaveRulesAsync(context, rules, ruleStates);

            sw.Stop();
            Log.Debug("Rules saved in {Time}ms", sw.ElapsedMilliseconds);
        }
        catch (Exception e)
        {
            Log.Error(e, "Could not save rule states to DB");
        }
    }

    /// <summary>   Saves the rules asynchronously. </summary>
    ///
    /// <param name="context">  The context. </param>
    /// <param name="rules">    Every rule to be saved. </param>
    ///
    /// <returns>   An asynchronous result. </returns>
    private async Task SaveRulesAsync(ApplicationDbContext context, IEnumerable<Rule> rules)
    {
        // Duplicate rules are removed by id before building the dictionary, because ToDictionary
        // throws on a repeated key.
        var rulesMap   = rules.DistinctBy(x => x.Id).ToDictionary(rule => rule.Id, rule => rule);
        var ruleStates = rulesMap.Keys.ToDictionary(id => id, id => RuleEngine.GetRuleState(id));
        
        await SaveRulesAsync(context, rulesMap, ruleStates);
    }

    private async Task SaveRulesAsync(ApplicationDbContext context, Dictionary<int, Rule> rules, Dictionary<int, RuleState> ruleStates)
    {
        // A failed save is logged and swallowed, so callers such as SetRuleActiveAsync do not see
        // it.
        try
        {
            foreach (var (ruleId, ruleState) in ruleStates)
            {
                // States for rules that are not in the loaded set are skipped. Only tracked
                // entities get their fields updated before SaveChangesAsync writes them.
                if (rules.TryGetValue(ruleId, out var rule))
                {
                    rule.TransitionStateJson = ruleState.ruleTransitionState;
                    rule.IsActive            = ruleState.isActive;
                    rule.LastFired           = ruleState.lastFired;
                }
            }

            await context.SaveChangesAsync();
            Log.Information("{RuleStatesCount} rule states saved", ruleStates.Count);
        }
        catch (Exception e)
        {
            Log.Error(e, "Could not save rule states to DB");
        }
    }

    public async Task OnDeleteStoredPropertiesAsync(ApplicationDbContext context, IEnumerable<string> propertyIds)
    {
        await RemovePropertiesFromDcRuleAsync(context, propertyIds);
    }

    /// <summary>
    /// Removes the property identifiers from data collection rule and updates the rule.
    /// </summary>
    /// <param name="context">The context.</param>
    /// <param name="propertyIds">The property ids to remove.</param>
    private async Task RemovePropertiesFromDcRuleAsync(ApplicationDbContext context, IEnumerable<string> propertyIds)
    {
        // A dependency check is used so every global action rule is found whatever the caller's
        // permissions.
        var rules = await QueryRules(context, null, new RuleQuery(), new RuleType[] { RuleType.DataCollection }, deviceDeleted: false, true);
        var dbRules = RulesDatabaseService.FindByIds(context, rules.Select(x => x.Id)).ToList();
        foreach (var dbRule in dbRules)
        {
            var rule = JsonSerializer.Deserialize<InputActionRuleView>(dbRule.RuleJson, JsonSerializerUtilities.DefaultOptions);
            if (rule.CollectedDeviceProperties is not null && rule.CollectedDeviceProperties.ContainsAny(propertyIds))
            {
                rule.CollectedDeviceProperties.RemoveAll(property => propertyIds.Contains(property));
                var json = JsonSerializer.Serialize(rule, JsonSerializerUtilities.DefaultOptions);

                var rt = RulesDatabaseService.UpdateRule(context, dbRule.Id, dbRule.Name, dbRule.Description, json, dbRule.RuleType, dbRule.CreatedBy);
                // Reloading without a trigger updates collected properties and the schedule
                // without running the rule.
                await this.CreateFromLegacyRuleAsync(rt.Item1, isUpdate: true, triggerRunRule: false);
            }
        }
    }

    private void ThrowIfNoRuleTypePermissions(RuleType ruleType, FunctionPermissions permission)
    {
        if (!UserRolesFilteringHelper.CheckPermissionForRuleType(ruleType, permission))
        {
            throw new UnauthorizedAccessException(ErrorCode.OperationNotPermittedWithRole, "User does not have permission to " + permission.ToString().ToLowerInvariant() + " the given rule type");
        }
    }
}
