/*
 * Deletes device groups from the in-memory group cache, either a single group or a whole subtree,
 * and reports what still refers to a set of groups. Both delete methods follow the same order:
 * look the group up in the cache, check the caller's permission, then run the dependency check in
 * throwing mode so any reference aborts before the cache changes. After that they change the
 * cache, write an audit entry and await a blocking sync to the database. GetAllDependenciesAsync
 * reuses the same check to collect counts and names instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Serilog;
using Dratavo.Connect.ManagementServer.Cache;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities;
using Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.Connect.ManagementServer.Rules.Engine2;
using Dratavo.Connect.ManagementServer.Services.Configuration;
using Dratavo.Connect.ManagementServer.Services.Database.Helpers;
using Dratavo.Connect.ManagementServer.Services.DataCollection;
using Dratavo.Connect.ManagementServer.Services.GroupMappings;
using Dratavo.Connect.ManagementServer.Services.Rules;
using Dratavo.Connect.ManagementServer.WebEntities;
using ErrorCode = Dratavo.Connect.ManagementServer.WebEntities.ErrorCode;
using UnauthorizedAccessException = Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions.UnauthorizedAccessException;

namespace Dratavo.Connect.ManagementServer.Services.DeviceGroups;

public class GroupDeletionService : IGroupDeletionService
{
    private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);

    public GroupDeletionService(
        Services.Rules.IRuleDeletionService ruleDeletionService,
        Services.Rules.IRulesService2 rulesService2,
        IUserRolesFilteringHelper userRolesFilteringHelper,
        IGroupMappingsService groupMappingsService,
        ISettingsService settingsService,
        IAuditLoggingService auditLoggingService,
        ICacheManager cacheManager,
        IDataReportingService dataReportingService,
        IActionConfigurationService actionConfigurationService)
    {
        RuleDeletionService = ruleDeletionService;
        RulesService2 = rulesService2;
        UserRolesFilteringHelper = userRolesFilteringHelper;
        GroupMappingsService = groupMappingsService;
        SettingsService = settingsService;
        AuditLoggingService = auditLoggingService;
        CacheManager = cacheManager;
        // The device group cache is fetched once here and reused by every method.
        CacheManagerDeviceGroup = cacheManager.GetCacheManagerDeviceGroup();
        DataReportingService = dataReportingService;
        ActionConfigurationService = actionConfigurationService;
    }

    private Services.Rules.IRuleDeletionService RuleDeletionService { get; }
    private Services.Rules.IRulesService2 RulesService2 { get; }
    private IUserRolesFilteringHelper UserRolesFilteringHelper { get; }
    private Dratavo.Connect.ManagementServer.Services.GroupMappings.IGroupMappingsService GroupMappingsService { get; }
    private Dratavo.Connect.ManagementServer.Services.ISettingsService SettingsService { get; }
    private IAuditLoggingService AuditLoggingService { get; }
    private Dratavo.Connect.ManagementServer.Cache.ICacheManager CacheManager { get; }
    private Dratavo.Connect.ManagementServer.Cache.ICacheManagerDeviceGroup CacheManagerDeviceGroup { get; }
    private Dratavo.Connect.ManagementServer.Services.DataCollection.IDataReportingService DataReportingService { get; }
    private Dratavo.Connect.ManagementServer.Services.Configuration.IActionConfigurationService ActionConfigurationService { get; }

    public async Task DeleteDeviceGroupAsync(ApplicationDbContext dbContext, int groupId)
    {
        // Lookup goes to the cache rather than dbContext, and a missing id ends the call before
        // the permission check.
        var groupToDelete = CacheManagerDeviceGroup.GetGroupById(groupId);

        if (groupToDelete == null)
            throw new EntityNotFoundException(ErrorCode.NotFoundDeviceGroup, groupId, $"Invalid device group id '{groupId}'");

        if (!UserRolesFilteringHelper.CheckGroupIdIsAllowed(dbContext, groupId))
            throw new UnauthorizedAccessException(ErrorCode.InsufficientPermission, $"Can't remove device group {groupId} cause lack of permissions");

        // Only the group's own id is checked here, not its subgroups. With throwing on, any
        // referencing entity aborts the deletion with the error code for its kind.
        await CheckIfGroupsAreInUseAsync(dbContext,
            new List<int>() { groupId},
            groupId,
            true,
            1);

        // The subgroups are read before DeleteGroup runs and checked for name clashes under
        // parentGroupId, the deleted group's parent.
        var groupIds = CacheManagerDeviceGroup.GetAllSubGroups(new[] { groupId });
        var groupsToReassign = CacheManagerDeviceGroup.GetGroupsByIds(groupIds).ToList();
        var parentGroupId = groupToDelete.ParentId;

        // Renaming happens only when the unique-names setting is true; otherwise subgroup names
        // are kept as they are.
        if (SettingsService.GetUniqueGroupNamesConfigView(dbContext).Enabled == true)
        {
            foreach (var group in groupsToReassign)
            {
                var newName = group.GroupName;
                // Suffixes stack until the name is unique under the parent: "Lab" becomes "Lab
                // (1)", then "Lab (1) (1)" if that is also taken.
                while (!CacheManagerDeviceGroup.IsGroupNameUnique(newName, parentGroupId))
                    newName += " (1)";

                CacheManagerDeviceGroup.RenameDeviceGroup(group.Id, newName);
            }
        }

        CacheManagerDeviceGroup.DeleteGroup(groupId);
        // The null third argument records no subgroup ids, unlike the tree deletion, which passes
        // the removed descendants.
        AuditLoggingService.GroupDeleted(groupId, groupToDelete, null);

        // Cache changes reach the database through this awaited sync, so the method returns only
        // after it completes.
        await CacheManager.SyncToDBNowBlockingAsync();
    }

    /// <summary>
    /// Expands to the group plus all its subgroups when asked, then runs the dependency check.
    /// isDelete becomes throwException, so a delete-mode call throws on the first dependency
    /// instead of returning a view, and take caps how many names each kind lists.
    /// </summary>
    public async Task<EntityDependencyView> GetAllDependenciesAsync(ApplicationDbContext context, int groupId, bool includeSubgroups, bool isDelete, int take)
    {
        var groupIds = new List<int> { groupId };
        if (includeSubgroups)
            groupIds = CacheManagerDeviceGroup.GetAllSubGroupsIncludeSelf(new[]{groupId}).ToList();

        return await CheckIfGroupsAreInUseAsync(context, groupIds, groupId, isDelete, take);
    }

    /// <summary>
    /// Checks four kinds of references in a fixed order: automatic group mappings, rules, saved
    /// reports and action configurations. In throwing mode the first kind found decides the
    /// exception, and later kinds are not queried. Otherwise each kind adds its total to
    /// TotalEntities and its names to its own dictionary. groupId is used only in log messages and
    /// the exception.
    /// </summary>
    public async Task<EntityDependencyView> CheckIfGroupsAreInUseAsync(ApplicationDbContext context, List<int> groupIds, int groupId, bool throwException, int take)
    {
        var resultView = new EntityDependencyView();

        var (groupMappingsDictionary, totalGroupMappingCount) =
            await GroupMappingsService.GetGroupMappingsWithGroupIdsAsync(context, groupIds, take);

        if (groupMappingsDictionary.Any())
        {
            Log.Information("Device group with ID {GroupId} or one of its subgroups is being used by an automatic group mapping", groupId);

            if (throwException)
                throw new InvalidArgumentException(ErrorCode.DeviceGroupInUseByAutoGroupMapping, nameof(groupId));

            // The service is given take and returns a separate total, so TotalEntities can exceed
            // the number of listed entries.
            resultView.TotalEntities += totalGroupMappingCount;
            foreach (var groupMapping in groupMappingsDictionary)
                resultView.GroupMappingIdNameDictionary.Add(groupMapping.Key, groupMapping.Value);
        }

        var ruleQuery = new RuleQuery();
        ruleQuery.groupIds = groupIds;

        var rules = await RulesService2.QueryRules(context, null, ruleQuery, null, false, true);

        if (rules.Any())
        {
            Log.Information("Group or its subgroups exists in rules and cannot be deleted {GroupId}", groupId);

            if (throwException)
                throw new InvalidArgumentException(ErrorCode.DeviceGroupInUseByRules, nameof(groupId));

            // Rules come back as a full list, so the count is taken from it and only the names are
            // cut with Take. For 7 rules and a take of 3, TotalEntities grows by 7 and three names
            // are listed.
            resultView.TotalEntities += rules.Count;
            foreach (var rule in rules.Take(take))
                resultView.RuleIdNameDictionary.Add(rule.Id, rule.Name);
        }

        var (totalSavedReports, savedReportQueries) = await DataReportingService.FetchSavedReportListByGroupIdAsync(context, groupIds, take);

        if (savedReportQueries.Any())
        {
            Log.Information("Group or its subgroups exist in reports and cannot be deleted {GroupId}", groupId);

            if (throwException)
                throw new InvalidArgumentException(ErrorCode.DeviceGroupInUseByReports, nameof(groupId));

            resultView.TotalEntities += totalSavedReports;
            foreach (var savedReport in savedReportQueries)
                resultView.ReportIdNameDictionary.Add(savedReport.Id, savedReport.Name);
        }

        var (totalActionConfigs, actionConfigurationDictionary) = await ActionConfigurationService.GetActionConfigurationsByGroupIdsAsync(context, groupIds, take);

        if (actionConfigurationDictionary.Any())
        {
            Log.Information("Group or its subgroups exist in action configurations and cannot be deleted {GroupId}", groupId);

            if (throwException)
                throw new InvalidArgumentException(ErrorCode.DeviceGroupInUseByActionConfiguration, nameof(groupId));

            resultView.TotalEntities += totalActionConfigs;
            foreach (var actionConfiguration in actionConfigurationDictionary)
                resultView.ActionConfigIdNameDictionary.Add(actionConfiguration.Key, actionConfiguration.Value);
        }

        // These three kinds are never queried here and are returned as null rather than empty.
        resultView.DeviceIdNameDictionary = null; // Allow Deleting Groups That have Devices
        resultView.SavedSearchIdNameDictionary = null;
        resultView.CertificateTemplateIdNameDictionary = null;

        return resultView;
    }

    public async Task DeleteDeviceGroupTreeAsync(ApplicationDbContext dbContext, int groupId)
    {
        var groupToDelete = CacheManagerDeviceGroup.GetGroupById(groupId);

        if (groupToDelete == null)
            throw new EntityNotFoundException(ErrorCode.NotFoundDeviceGroup, groupId, $"Invalid device group id '{groupId}'");

        if (!UserRolesFilteringHelper.CheckGroupIdIsAllowed(dbContext, groupId))
            throw new UnauthorizedAccessException(ErrorCode.InsufficientPermission, $"Can't remove device group {groupId} cause lack of permissions");

        // The id set includes the root group itself, so the dependency check below covers the
        // whole tree, unlike the single-group deletion.
        var groupIds = CacheManagerDeviceGroup.GetAllSubGroupsIncludeSelf(new[] { groupId});

        await CheckIfGroupsAreInUseAsync(dbContext, groupIds.ToList(), groupId, true, 1);

        // Runs only after the whole tree passes the dependency check, so a referenced subgroup
        // leaves the cache untouched.
        CacheManagerDeviceGroup.DeleteGroupTree(groupId);

        // The audit entry lists the removed descendants apart from the root by filtering the
        // root's id out of the tree set.
        AuditLoggingService.GroupDeleted(groupId, groupToDelete, groupIds.Where(id => id != groupId).ToList());

        await CacheManager.SyncToDBNowBlockingAsync();
    }
}
