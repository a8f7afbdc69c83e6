/*
 * Manages device groups and the devices in them: it creates groups, renames and describes them,
 * adds, removes, moves and copies devices between groups, and answers queries about a group's
 * contents, usage and device types. Group rows are written through the EF context and then
 * mirrored into the in-memory group cache. Membership changes work the other way: they are made in
 * the cache first and then flushed to the database with SyncToDBNowBlockingAsync. A membership
 * change is usually followed by an audit entry, that flush, a forced group mapping run for the
 * affected devices, the OnDeviceGroupChanged event and, optionally, the stored property handler.
 * GroupMappingsService does not come from the constructor, so Init must run before any method that
 * changes membership.
 */
namespace Dratavo.Connect.ManagementServer.Services
{
    using Dratavo.Connect.Common.Extensions;
    using Dratavo.Connect.ManagementServer.Cache;
    using Dratavo.Connect.ManagementServer.Database;
    using Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities;
    using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
    using Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions;
    using Dratavo.Connect.ManagementServer.Rules.Engine2;
    using Dratavo.Connect.ManagementServer.Services.Database;
    using Dratavo.Connect.ManagementServer.Services.Database.Helpers;
    using Dratavo.Connect.ManagementServer.Services.Dto;
    using Dratavo.Connect.ManagementServer.Services.GroupMappings;
    using Dratavo.Connect.ManagementServer.Services.DeviceTypes;
    using Dratavo.Connect.ManagementServer.Services.Rules;
    using Dratavo.Connect.ManagementServer.Services.StoredProperties;
    using WebEntities;
    using WebEntities.RuleEntities;
    using WebEntities.Settings;
    using Utilities.Pagination;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using System.Threading.Tasks;


    public partial class DeviceGroupService : IDeviceGroupService
    {
        /// <summary>
        /// Serilog logger tagged with this class as its source context, shared by all instances.
        /// </summary>
        private static readonly Serilog.ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Upper bound on group name length in characters, checked by ValidateGroupName on create
        /// and update.
        /// </summary>
        private static readonly int GroupNameMaxSize = 100;

        /// <summary>
        /// All collaborators are injected here except the group mappings service, which arrives
        /// later through Init.
        /// </summary>
        public DeviceGroupService(
            IDeviceGroupsDatabaseService deviceGroupDatabaseService,
            IDeviceTypesInMemoryService deviceTypesInMemoryService,
            IDevicesDatabaseService devicesDatabaseService,
            IRulesService2 rulesService2,
            ISettingsService settingsService,
            IUserRolesFilteringHelper userRolesFilteringHelper,
            ICacheManager cacheManager,
            IAuditLoggingService auditLoggingService,
            IStoredPropertyDeviceGroupValueService storedPropertyDeviceGroupValueService)
        {
            DeviceGroupDatabaseService = deviceGroupDatabaseService;
            DeviceTypesInMemoryService = deviceTypesInMemoryService;
            DevicesDatabaseService = devicesDatabaseService;
            RulesService2 = rulesService2;
            SettingsService = settingsService;
            UserRolesFilteringHelper = userRolesFilteringHelper;
            CacheManager = cacheManager;
            AuditLoggingService = auditLoggingService;
            // The group-specific cache is fetched once and kept, so every group and membership
            // lookup below goes through the same instance.
            CacheManagerDeviceGroup = cacheManager.GetCacheManagerDeviceGroup();
            StoredPropertyDeviceGroupValueService = storedPropertyDeviceGroupValueService;
        }

        /// <summary>
        /// Sets the mappings service after construction. Until this runs, GroupMappingsService is
        /// null and every method that calls ExecuteGroupMappingDeviceForced would fail at that
        /// step.
        /// </summary>
        public void Init(IGroupMappingsService groupMappingsService)
        {
            GroupMappingsService = groupMappingsService;
        }

        private ICacheManager CacheManager { get; }
        private ICacheManagerDeviceGroup CacheManagerDeviceGroup { get; }
        private IRulesService2 RulesService2 { get; }
        private IAuditLoggingService AuditLoggingService { get; }
        private IDeviceGroupsDatabaseService DeviceGroupDatabaseService { get; }
        private IDeviceTypesInMemoryService DeviceTypesInMemoryService { get; }
        private IDevicesDatabaseService DevicesDatabaseService { get; }
        private ISettingsService SettingsService { get; }
        private IUserRolesFilteringHelper UserRolesFilteringHelper { get; }
        /// <summary>
        /// Has a setter because Init assigns it after the constructor has finished.
        /// </summary>
        private IGroupMappingsService GroupMappingsService { get; set; }
        private IStoredPropertyDeviceGroupValueService StoredPropertyDeviceGroupValueService { get; set; }

        /// <summary>
        /// Raised with the device ids of a membership change, after the cache has been synced to
        /// the database. MoveDevicesBetweenGroupsDragDropAsync can raise it several times for one
        /// drag.
        /// </summary>
        public event Action<IEnumerable<int>> OnDeviceGroupChanged;

        /// <summary>
        /// First narrows the requested ids to those the current user may see, then reads those
        /// groups from the cache. Ids that are not allowed are dropped without an error.
        /// </summary>
        public List<IDeviceGroup> FindByIds(ApplicationDbContext context, IEnumerable<int> ids)
        {
            var allowedGroupIds = UserRolesFilteringHelper.GetGroupIdsAllowedForUser(context, ids.ToList());
            return CacheManagerDeviceGroup.GetGroupsByIds(allowedGroupIds).ToList();
        }

        /// <summary>
        /// Returns null when the user may not see the group. A permitted id that has no group in
        /// the cache makes GetGroupById throw EntityNotFoundException.
        /// </summary>
        public IDeviceGroup FindById(ApplicationDbContext context, int id)
        {
            bool isGroupIdAllowedForCurrentUser = UserRolesFilteringHelper.CheckGroupIdIsAllowed(context, id);
            if (!isGroupIdAllowedForCurrentUser)
            {
                return null;
            }

            return GetGroupById(id);
        }

        /// <summary>
        /// Loads the groups and their parents from the database and builds one view per group
        /// found.
        /// </summary>
        public List<DeviceGroupView> GetGroupViewByIds(ApplicationDbContext context, IEnumerable<int> ids)
        {
            var groups = DeviceGroupDatabaseService.FindByIdsWithParent(context, ids);
            return groups.Select(x => DeviceGroupView.BuildDeviceGroupViewLazyLoadingVulnerable(x)).ToList();
        }

        /// <summary>
        /// Uses the context-based GetGroupById, so the detail view is built from the database row
        /// rather than the cached group, and an unknown id throws EntityNotFoundException.
        /// </summary>
        public DeviceGroupDetailedView GetDetailedDeviceGroupById(ApplicationDbContext dbContext, int groupId)
        {
            var group = GetGroupById(dbContext, groupId);
            return CreateDetailedDeviceGroup(group);
        }

        public (PaginatedItems<DeviceGroupView> deviceGroups, bool isRestricted) GetDeviceGroups(ApplicationDbContext dbContext, string query, string sortProperty, bool sortAsc, int skip, int take)
        {
            // The database service returns a page of groups together with an optional list of
            // group ids the user is allowed to access.
            var groups = DeviceGroupDatabaseService.GetDeviceGroupsWithParents(dbContext, query, sortProperty, sortAsc, skip, take);

            // The predicate reports whether each group id is in the allowed list. When that list
            // is null, the predicate returns false for every id.
            var deviceGroups = groups.Groups.Items?.Select(x => DeviceGroupView.BuildDeviceGroupViewLazyLoadingVulnerable(x, gId => groups.AllowedGroupIds?.Contains(gId) ?? false)).ToList();
            // A null page becomes an empty list. The second element is true only when an
            // allowed-id list came back, meaning the result was restricted for this user.
            return (new PaginatedItems<DeviceGroupView>() { Items = deviceGroups ?? new List<DeviceGroupView>(), TotalCount = groups.Groups.TotalCount }, groups.AllowedGroupIds != null);
        }

        public DeviceGroupView AddUserDeviceGroup(ApplicationDbContext dbContext, string groupName, string description, int? userId)
        {
            // Rejects empty, whitespace-only and over-long names before anything is created.
            ValidateGroupName(groupName);

            var deviceGroup = new DeviceGroup
            {
                GroupName = groupName,
                Description = description,
                CreationDate = DateTimeOffset.UtcNow,
                UserId = userId
            };

            // The initializer never sets ParentId, so this checks access to the root (null
            // parent). parentGroup is then null, and uniqueness is checked among groups that have
            // no parent.
            ValidateGroupAccessPermissions(dbContext, deviceGroup.ParentId);
            var parentGroup = deviceGroup.ParentId.HasValue ? GetGroupById(deviceGroup.ParentId.Value) : null;
            EnsureUniqueName(dbContext, deviceGroup, parentGroup?.Id);
            // The row is saved before the cache upsert and the audit entry, so both receive the
            // group as stored.
            dbContext.DeviceGroups.Add(deviceGroup);
            dbContext.SaveChanges();

            CacheManagerDeviceGroup.UpsertDeviceGroupInMemory(deviceGroup);
            AuditLoggingService.GroupCreated(deviceGroup.Id, deviceGroup);
            return DeviceGroupView.BuildDeviceGroupViewLazyLoadingVulnerable(deviceGroup);
        }

        public void UpdateDeviceGroup(ApplicationDbContext dbContext, int groupId, DeviceGroupView deviceGroupView)
        {
            // Order matters here: the null check comes first, then access to the group, then name
            // validation. Only after all three pass is the database row loaded and changed.
            if (deviceGroupView is null)
            {
                throw new InvalidArgumentException(WebEntities.ErrorCode.NullInput, nameof(deviceGroupView));
            }

            ValidateGroupAccessPermissions(dbContext, groupId);
            ValidateGroupName(deviceGroupView.GroupName);
            // Non-breaking spaces become ordinary spaces after validation. The length stays the
            // same, and a name made only of non-breaking spaces has already been rejected as
            // whitespace.
            deviceGroupView.GroupName = deviceGroupView.GroupName.Replace('\u00A0', ' ');
            var deviceGroup = GetGroupById(dbContext, groupId);
            // Snapshot taken before any field changes, because deviceGroup is the tracked entity
            // that is changed in place, and the audit entry needs the old values.
            var oldDeviceGroup = Clone(deviceGroup);

            // Description and Tag are always overwritten, even with null values from the view.
            deviceGroup.Description = deviceGroupView.Description;
            deviceGroup.Tag = deviceGroupView.Tag;

            if (deviceGroup.GroupName != deviceGroupView.GroupName)
            {
                deviceGroup.GroupName = deviceGroupView.GroupName;
                EnsureUniqueName(dbContext, deviceGroup, deviceGroup.ParentId);
            }

            dbContext.SaveChanges();

            CacheManagerDeviceGroup.UpsertDeviceGroupInMemory(deviceGroup);
            AuditLoggingService.GroupUpdated(groupId, deviceGroup, oldDeviceGroup);
        }

        public DeviceGroupView AddChildDeviceGroup(ApplicationDbContext dbContext, int parentGroupId, string groupName, string description, int userId)
        {
            // Access to the parent group is checked first. The cached parent lookup then throws if
            // the parent is unknown, so parentGroup is never null at the uniqueness check.
            ValidateGroupAccessPermissions(dbContext, parentGroupId);
            ValidateGroupName(groupName);

            var parentGroup = GetGroupById(parentGroupId);

            var deviceGroup = new DeviceGroup
            {
                GroupName = groupName,
                Description = description,
                ParentId = parentGroupId,
                UserId = userId,
                CreationDate = DateTimeOffset.UtcNow,
            };

            // Uniqueness is checked within the parent's children, before the row is added and
            // saved.
            EnsureUniqueName(dbContext, deviceGroup, parentGroup?.Id);
            dbContext.DeviceGroups.Add(deviceGroup);
            dbContext.SaveChanges();

            CacheManagerDeviceGroup.UpsertDeviceGroupInMemory(deviceGroup);
            AuditLoggingService.GroupCreated(deviceGroup.Id, deviceGroup);
            return DeviceGroupView.BuildDeviceGroupViewLazyLoadingVulnerable(deviceGroup);
        }

        /// <summary>
        /// checkIfSameRoot rejects or drops devices already somewhere in the target group's tree.
        /// throwException chooses between throwing and reporting problem ids in the result. isCopy
        /// only changes the audit entry. runGroupLevelRules controls whether the stored property
        /// handler runs at the end.
        /// </summary>
        public async Task<DeviceGroupResultDto> AddDevicesToGroupAsync(
            ApplicationDbContext context,
            IList<int> deviceIds,
            int groupId,
            bool checkIfSameRoot = true,
            bool throwException = true,
            bool isCopy = false,
            bool runGroupLevelRules = true)
        {
            if (deviceIds is null)
            {
                throw new InvalidArgumentException(WebEntities.ErrorCode.NullInput, nameof(deviceIds));
            }

            var result = new DeviceGroupResultDto();
            // Throws EntityNotFoundException before any validation if the target group is not in
            // the cache.
            var group = GetGroupById(groupId);

            // With throwException true this throws on any unknown device id. Otherwise the unknown
            // ids are returned and recorded in the result.
            var (validIds, invalidIds) = ValidateDeviceIds(context, deviceIds, out _, throwException);
            result.InvalidDeviceIds = invalidIds;

            // From here on, deviceIds holds only ids that exist in the database.
            deviceIds = deviceIds.Except(invalidIds).ToList();

            if (checkIfSameRoot)
            {
                // For example, if root 1 has children 2 and 3, and device 7 is in group 3, then
                // adding 7 to group 2 reports 7 here.
                var deviceIdsAlreadyInGroupTree = GetDeviceIdsAlreadyInGroupTree(deviceIds, groupId);
                result.SameRootDeviceIds = deviceIdsAlreadyInGroupTree;
                if (deviceIdsAlreadyInGroupTree.Any())
                {
                    // Removed even when the call is about to throw, so the non-throwing path
                    // continues with only the new devices.
                    deviceIds = deviceIds.Except(deviceIdsAlreadyInGroupTree).ToList();

                    if (throwException)
                    {
                        var deviceIdsString = string.Join(',', deviceIdsAlreadyInGroupTree);
                        throw new InvalidStateException(WebEntities.ErrorCode.DeviceGroupDeviceAlreadyExistsInGroupTreeError, $"Devices '{deviceIdsString}' in tree of group '{groupId}'");
                    }
                }
            }

            // Changes membership in the cache only. If the user may not access the group, it logs
            // an error and returns without adding anything; the steps below still run.
            AddDevicesToGroupInternal(context, deviceIds, groupId);
            var devices = CacheManager.GetCacheManagerDevice().GetDeviceByIds(deviceIds);

            AuditLoggingService.DevicesMoveGroup(devices, groupId, group, true, isCopy);

            // Flushes the cache to the database before the mappings, event subscribers and the
            // stored property handler act on the new membership.
            await CacheManager.SyncToDBNowBlockingAsync();
            GroupMappingsService.ExecuteGroupMappingDeviceForced(deviceIds);
            OnDeviceGroupChanged?.Invoke(deviceIds);
            if (runGroupLevelRules)
            {
                await StoredPropertyDeviceGroupValueService.HandleDevicesMovedOverDeviceGroupsAsync(deviceIds);
            }

            return result;
        }

        /// <summary>
        /// skipValidation bypasses both the group permission check and the per-device permission
        /// filter. Without it, a denied group adds nothing, and denied devices are logged and left
        /// out.
        /// </summary>
        private void AddDevicesToGroupInternal(ApplicationDbContext context, IList<int> deviceIds, int groupId, bool skipValidation = false)
        {
            var allowedDeviceIds = deviceIds;
            if (!skipValidation)
            {
                bool isGroupIdAllowedForCurrentUser = UserRolesFilteringHelper.CheckGroupIdIsAllowed(context, groupId);
                if (!isGroupIdAllowedForCurrentUser)
                {
                    Log.Error("Can't add devices to group {GroupId} cause lack of permissions", groupId);
                    return;
                }

                allowedDeviceIds = UserRolesFilteringHelper.FilterDeviceIdsAllowedForUser(context, deviceIds);
                var notAllowedDeviceIds = deviceIds.Except(allowedDeviceIds);
                foreach (var deviceId in notAllowedDeviceIds)
                {
                    Log.Error("Can't add device {DeviceId} to group {GroupId} cause lack of permissions", deviceId, groupId);
                }
            }

            CacheManagerDeviceGroup.AddDevicesToGroup(allowedDeviceIds, groupId);
        }

        /// <summary>
        /// Returns the ids found in the database and the ids that were not found. It also returns
        /// the found devices through the out parameter.
        /// </summary>
        private (List<int>, List<int>) ValidateDeviceIds(ApplicationDbContext context, IEnumerable<int> deviceIds, out List<IDevice> foundDevices, bool throwException = true)
        {
            foundDevices = DevicesDatabaseService.FindByIds(context, deviceIds).ToList();

            var validDeviceIds = foundDevices.Select(x => x.Id).ToList();

            // Fast path: when every id was found, the invalid list is empty and no set difference
            // is needed.
            if (validDeviceIds.Count == deviceIds.Count())
            {
                return (validDeviceIds, new());
            }

            // Except is a set difference, so each missing id appears once in the invalid list.
            var invalidDeviceIds = deviceIds.Except(validDeviceIds).ToList();
            if (throwException)
            {
                var invalidDeviceIdJoined = invalidDeviceIds.ToCommaSeparated();
                Log.Error("Add devices to group failed because device ids '{InvalidDeviceIdJoined}' are not found", invalidDeviceIdJoined);
                throw new InvalidArgumentException(WebEntities.ErrorCode.NotFoundDevice, nameof(deviceIds), $"Invalid device ids '{invalidDeviceIdJoined}'");
            }

            return (validDeviceIds, invalidDeviceIds);
        }

        public async Task RemoveDevicesFromGroupAsync(ApplicationDbContext context, int[] deviceIds, int groupId, bool runGroupLevelRules = true)
        {
            if (deviceIds is null)
            {
                throw new InvalidArgumentException(WebEntities.ErrorCode.NullInput, nameof(deviceIds));
            }

            var group = GetGroupById(groupId);

            // check if device ids are part of the group
            var idsInGroupTree = CacheManagerDeviceGroup.GetDeviceIdsInGroupTree(groupId);
            var notInGroupIds = deviceIds.Except(idsInGroupTree).ToList();

            // Throws when the tree has no devices, even for an empty request. It also throws when
            // any requested id is outside the tree. The message lists the ids that are not in the
            // tree.
            if (idsInGroupTree == null || idsInGroupTree.Count < 1 || notInGroupIds.Any())
            {
                var notInGroupIdsString = string.Join(',', notInGroupIds);
                var errorMessage = $"Fail to remove devices from the group. Devices {notInGroupIdsString} are not in the group {groupId}";
                Log.Error(errorMessage);
                throw new InvalidStateException(WebEntities.ErrorCode.DeviceGroupDeviceDoesNotExistInGroupError, errorMessage);
            }

            // The access check comes after the membership check, so an unknown device id is
            // reported as not in the group before any permission error.
            ValidateGroupAccessPermissions(context, groupId);

            CacheManagerDeviceGroup.RemoveDevicesFromGroup(deviceIds, groupId);

            var devices = CacheManager.GetCacheManagerDevice().GetDeviceByIds(deviceIds);
            AuditLoggingService.DevicesMoveGroup(devices, groupId, group, false);

            // The steps after the cache change mirror AddDevicesToGroupAsync: flush, forced
            // mappings, event, then the optional stored property handler.
            await CacheManager.SyncToDBNowBlockingAsync();
            GroupMappingsService.ExecuteGroupMappingDeviceForced(deviceIds);
            OnDeviceGroupChanged?.Invoke(deviceIds);
            if (runGroupLevelRules)
            {
                await StoredPropertyDeviceGroupValueService.HandleDevicesMovedOverDeviceGroupsAsync(deviceIds);
            }
        }

        /// <summary>
        /// Skips the membership check but still enforces group access. It does not flush the cache,
        /// run mappings or raise the event. RemoveAllDevicesFromGroupAndSubgroupsAsync does those
        /// once after its loop.
        /// </summary>
        public void RemoveDevicesFromGroupWithoutValidation(ApplicationDbContext context, IList<int> deviceIds, int groupId)
        {
            ValidateGroupAccessPermissions(context, groupId);

            CacheManagerDeviceGroup.RemoveDevicesFromGroup(deviceIds, groupId);

            var group = GetGroupById(groupId);
            var devices = CacheManager.GetCacheManagerDevice().GetDeviceByIds(deviceIds);
            AuditLoggingService.DevicesMoveGroup(devices, groupId, group, false);
        }

        /// <summary>
        /// Reads straight from the cache with no permission filtering.
        /// </summary>
        public HashSet<int> GetAllDeviceGroupIds(int deviceId)
        {
            return CacheManagerDeviceGroup.GetAllGroupIdsForDevice(deviceId);
        }

        /// <summary>
        /// Returns false instead of throwing when the user may not access either the device or the
        /// group. A denied check therefore looks the same to callers as "not a member".
        /// </summary>
        public bool DeviceExistsInGroup(ApplicationDbContext dbContext, int deviceId, int groupId)
        {
            var isDeviceIdAllowedForCurrentUser = UserRolesFilteringHelper.CheckDeviceIdIsAllowed(dbContext, deviceId);
            var isGroupIdAllowedForCurrentUser = UserRolesFilteringHelper.CheckGroupIdIsAllowed(dbContext, groupId);
            if (!isDeviceIdAllowedForCurrentUser || !isGroupIdAllowedForCurrentUser)
            {
                Log.Error("Can't check if device {DeviceId} is in group {GroupId} cause lack of permissions", deviceId, groupId);
                return false;
            }

            // Checks direct membership of the group only, not its subgroups.
            return CacheManagerDeviceGroup.GetDeviceIdsByGroupId(groupId).Contains(deviceId);
        }

        /// <summary>
        /// Checks each source selection and combines the answers with bitwise AND, starting from
        /// Both. The result keeps only the options that every selection allows.
        /// </summary>
        public DevicesDragDropOption CheckDragAndDropDevicesToGroupOption(ApplicationDbContext dbContext, DeviceDragDropView deviceDragDropView)
        {
            ValidateDeviceDragDropView(deviceDragDropView);

            var result = DevicesDragDropOption.Both;
            foreach (var dragDevicesFromGroupView in deviceDragDropView.DragDevicesFromGroupViews)
            {
                var resultForSelection = CheckDragAndDropDevicesToGroupOption(dbContext, dragDevicesFromGroupView.DeviceIds, dragDevicesFromGroupView.FromGroupId, deviceDragDropView.ToGroupId);
                result &= resultForSelection;
            }

            return result;
        }

        /// <summary>
        /// Throws when the device is not a direct member of fromGroup, or when DeviceExistsInGroup
        /// denied access. After that, any of the three conflicts below yields None.
        /// </summary>
        public DevicesDragDropOption CheckDragAndDropDeviceToGroupOption(ApplicationDbContext dbContext, int deviceId, IDeviceGroup fromGroup, IDeviceGroup toGroup)
        {
            if (!DeviceExistsInGroup(dbContext, deviceId, fromGroup.Id))
            {
                throw new InvalidStateException(WebEntities.ErrorCode.DeviceGroupDeviceDoesNotExistInGroupError);
            }

            // Dropping onto the same group is never offered.
            if (similarNodes(fromGroup, toGroup))
            {
                return DevicesDragDropOption.None;
            }

            // Moving within one tree is not offered. The same-tree test is false if either group
            // has no root in the cache.
            if (NodesAreInTheSameGroupTree(fromGroup.Id, toGroup.Id))
            {
                return DevicesDragDropOption.None;
            }

            // Rejects a drop when the device already sits somewhere in the target's tree.
            var deviceIds = GetDeviceIdsAlreadyInGroupTree(new List<int> { deviceId }, toGroup.Id);
            if (deviceIds.Count != 0)
            {
                return DevicesDragDropOption.None;
            }

            return DevicesDragDropOption.Both;

            static bool similarNodes(IDeviceGroup fromGroup, IDeviceGroup toGroup)
                => fromGroup.Id == toGroup.Id;
        }

        public async Task MoveDevicesBetweenGroupsDragDropAsync(ApplicationDbContext context, DeviceDragDropView deviceDragDropView)
        {
            ValidateDeviceDragDropView(deviceDragDropView);

            // Resolving each id through GetGroupById throws for any unknown source or target
            // group. Distinct keeps the count-based permission check below from tripping over
            // repeated ids.
            var relatedGroupIds = deviceDragDropView.DragDevicesFromGroupViews.Select(x => x.FromGroupId)
                                                              .Append(deviceDragDropView.ToGroupId)
                                                              .Select(x => GetGroupById(x).Id)
                                                              .Distinct()
                                                              .ToList();
            ValidateGroupAccessPermissions(context, relatedGroupIds);

            var deviceIds = deviceDragDropView.DragDevicesFromGroupViews.SelectMany(c => c.DeviceIds).Distinct().ToList();
            // Fails when any dragged device is already a direct member of the target group.
            if (CacheManagerDeviceGroup.GetDeviceIdsByGroupId(deviceDragDropView.ToGroupId).Any(x => deviceIds.Contains(x)))
            {
                throw new InvalidStateException(WebEntities.ErrorCode.DeviceGroupDeviceAlreadyExistsInGroupTreeError);
            }

            // Every dragged device must be a direct member of the source group it was dragged
            // from.
            foreach (var item in deviceDragDropView.DragDevicesFromGroupViews)
            {
                var idsInGroups = CacheManagerDeviceGroup.GetDeviceIdsByGroupId(item.FromGroupId);
                if (item.DeviceIds.Any(x => !idsInGroups.Contains(x)))
                {
                    throw new InvalidStateException(WebEntities.ErrorCode.DeviceGroupDeviceDoesNotExistInGroupError);
                }
            }

            // The same-root check is turned off because the devices are about to leave their
            // source groups. Group-level rules are deferred so the stored property handler runs
            // once, after all removals.
            await AddDevicesToGroupAsync(context, deviceIds, deviceDragDropView.ToGroupId, checkIfSameRoot: false, throwException: true, isCopy: false, runGroupLevelRules: false);
            foreach (var item in deviceDragDropView.DragDevicesFromGroupViews)
            {
                // Each call flushes the cache, runs the mappings and raises OnDeviceGroupChanged
                // for its own ids, in addition to the raise below.
                await RemoveDevicesFromGroupAsync(context, item.DeviceIds.ToArray(), item.FromGroupId, runGroupLevelRules: false);
            }

            OnDeviceGroupChanged?.Invoke(deviceIds);
            await StoredPropertyDeviceGroupValueService.HandleDevicesMovedOverDeviceGroupsAsync(deviceIds);
        }

        /// <summary>
        /// Moves only devices found in at least one of the given source groups. The same-root check
        /// ignores those source groups, so a device moving within one tree is not counted as a
        /// duplicate.
        /// </summary>
        public async Task<DeviceGroupResultDto> MoveDevicesToGroupAsync(ApplicationDbContext context, IEnumerable<int> inDeviceIds, int targetGroupId, IEnumerable<int> sourceGroupsIds)
        {
            // Reuses the input when it is already a list. A null input becomes an empty list.
            var deviceIds = inDeviceIds as IList<int> ?? inDeviceIds?.ToList() ?? new List<int>();

            var (validDeviceIds, invalidDeviceIds) = ValidateDeviceIds(context, deviceIds, out _, throwException: false);
            var deviceIdsToAdd = new HashSet<int>();
            var sameRootDeviceIds = GetDeviceIdsAlreadyInGroupTree(validDeviceIds, targetGroupId, sourceGroupsIds);
            var validNotSameRootDeviceIds = validDeviceIds.Except(sameRootDeviceIds).ToList();
            // All source groups and the target must be accessible. This runs before any cache
            // change, so a denial leaves membership untouched.
            ValidateGroupAccessPermissions(context, sourceGroupsIds.Append(targetGroupId).ToList());

            foreach (var sourceGroupId in sourceGroupsIds)
            {
                // For example, if device 5 is valid and in source group 10, it is removed from 10
                // and queued for the target. A valid device in none of the source groups is never
                // added.
                var idsToRemove = CacheManagerDeviceGroup.GetDeviceIdsByGroupId(sourceGroupId).Intersect(validNotSameRootDeviceIds).ToList();
                idsToRemove.ForEach(id => deviceIdsToAdd.Add(id));
                CacheManagerDeviceGroup.RemoveDevicesFromGroup(idsToRemove.ToList(), sourceGroupId);
            }

            // The HashSet makes sure a device found in several source groups is added to the
            // target once.
            CacheManagerDeviceGroup.AddDevicesToGroup(deviceIdsToAdd.ToList(), targetGroupId);

            await CacheManager.SyncToDBNowBlockingAsync();
            // Mappings, the event and the stored property handler receive the full input list,
            // including invalid and skipped ids.
            GroupMappingsService.ExecuteGroupMappingDeviceForced(deviceIds);
            OnDeviceGroupChanged?.Invoke(deviceIds);
            await StoredPropertyDeviceGroupValueService.HandleDevicesMovedOverDeviceGroupsAsync(deviceIds);
            return new DeviceGroupResultDto
            {
                InvalidDeviceIds = invalidDeviceIds,
                SameRootDeviceIds = sameRootDeviceIds
            };
        }

        /// <summary>
        /// Unlike the overload above, this detaches the valid devices from every group before
        /// adding them to the target. skipValidation treats every id as valid and skips the target
        /// access check.
        /// </summary>
        public async Task<DeviceGroupResultDto> MoveDevicesToGroupAsync(ApplicationDbContext context, IEnumerable<int> inDeviceIds, int targetGroupId, bool skipValidation = false)
        {
            var deviceIds = inDeviceIds as IList<int> ?? inDeviceIds?.ToList() ?? new List<int>();
            List<int> invalidDeviceIds;
            List<int> validDeviceIds;

            if (skipValidation)
            {
                validDeviceIds = deviceIds.ToList();
                invalidDeviceIds = new();
            }
            else
            {
                (validDeviceIds, invalidDeviceIds) = ValidateDeviceIds(context, deviceIds, out _, throwException: false);
                ValidateGroupAccessPermissions(context, targetGroupId);
            }

            // Removal comes before the add so the target membership added next is not removed with
            // the rest.
            CacheManagerDeviceGroup.RemoveDevicesFromEveryGroup(validDeviceIds);
            CacheManagerDeviceGroup.AddDevicesToGroup(validDeviceIds, targetGroupId);

            await CacheManager.SyncToDBNowBlockingAsync();
            GroupMappingsService.ExecuteGroupMappingDeviceForced(deviceIds);
            OnDeviceGroupChanged?.Invoke(deviceIds);
            await StoredPropertyDeviceGroupValueService.HandleDevicesMovedOverDeviceGroupsAsync(deviceIds);

            return new DeviceGroupResultDto
            {
                InvalidDeviceIds = invalidDeviceIds,
            };
        }

        public async Task RemoveAllDevicesFromGroupAndSubgroupsAsync(ApplicationDbContext context, int groupId)
        {
            // Called only so that an unknown group throws EntityNotFoundException before anything
            // is removed.
            _ = GetGroupById(groupId);

            // Lists the group and all its subgroups that currently hold devices. The query runs
            // lazily, inside the foreach below.
            var groupsWithDeviceIds = CacheManagerDeviceGroup.GetAllSubGroupsIncludeSelf(new[] { groupId })
                                .Select(gid => (GroupId: gid, DeviceIds: CacheManagerDeviceGroup.GetDeviceIdsByGroupId(gid)))
                                .Where(x => x.DeviceIds.Count > 0);

            var deviceIdsSet = new HashSet<int>();
            foreach (var (gid, deviceIdsInGroup) in groupsWithDeviceIds)
            {
                // Each group's removal checks access to that group and writes its own audit entry.
                // A denied group throws partway through, after earlier groups have already been
                // changed in the cache.
                RemoveDevicesFromGroupWithoutValidation(context, deviceIdsInGroup, gid);
                deviceIdsSet.UnionWith(deviceIdsInGroup);
            }

            // One flush and one round of mappings, event and stored property handling cover every
            // device removed in the loop.
            await CacheManager.SyncToDBNowBlockingAsync();
            GroupMappingsService.ExecuteGroupMappingDeviceForced(deviceIdsSet);
            OnDeviceGroupChanged?.Invoke(deviceIdsSet);
            await StoredPropertyDeviceGroupValueService.HandleDevicesMovedOverDeviceGroupsAsync(deviceIdsSet);
        }

        public async Task MoveAllDevicesBetweenGroupsAsync(ApplicationDbContext context, int fromGroupId, int toGroupId)
        {
            // Both lookups throw for unknown ids. After this, group refers to the target group
            // whenever the two ids differ, and that group goes into the audit entry.
            var group = GetGroupById(fromGroupId);
            if (toGroupId != fromGroupId)
            {
                group = GetGroupById(toGroupId);
            }

            // Takes the devices in the source group's tree that the user may access, after
            // checking access to the source group.
            var deviceIds = GetDeviceIdsInGroupPermissionsFiltered(context, fromGroupId).ToList();

            // The duplicate check is skipped when both groups share a root, because those devices
            // leave the source tree below anyway.
            if (!NodesAreInTheSameGroupTree(fromGroupId, toGroupId))
            {
                var duplicates = GetDeviceIdsAlreadyInGroupTree(deviceIds, toGroupId);
                if (duplicates.Any())
                {
                    var deviceIdsString = string.Join(',', duplicates);
                    throw new InvalidStateException(WebEntities.ErrorCode.DeviceGroupDeviceAlreadyExistsInGroupTreeError, $"Devices '{deviceIdsString}' in tree of group '{toGroupId}'");
                }
            }

            // The devices are added to the target before the source tree is emptied. The sync and
            // follow-up steps then run once, inside RemoveAllDevicesFromGroupAndSubgroupsAsync.
            AddDevicesToGroupInternal(context, deviceIds, toGroupId);
            var devices = CacheManager.GetCacheManagerDevice().GetDeviceByIds(deviceIds);
            AuditLoggingService.DevicesMoveGroup(devices, toGroupId, group, true);
            await RemoveAllDevicesFromGroupAndSubgroupsAsync(context, fromGroupId);
        }

        public async Task CopyAllDevicesBetweenGroupsAsync(ApplicationDbContext context, int fromGroupId, int toGroupId)
        {
            // Copying a group onto itself is rejected up front.
            if (fromGroupId == toGroupId)
            {
                throw new InvalidArgumentException(WebEntities.ErrorCode.DeviceGroupSourceGroupIsSameAsTargetGroup, nameof(fromGroupId));
            }

            var deviceIds = GetDeviceIdsInGroupPermissionsFiltered(context, fromGroupId).ToList();
            // A copy keeps the source membership, so devices already in the target's tree cause a
            // throw. isCopy marks the audit entry as a copy.
            await AddDevicesToGroupAsync(context, deviceIds, toGroupId, checkIfSameRoot: true, throwException: true, isCopy: true, runGroupLevelRules: true);
        }

        /// <summary>
        /// Collects every group that holds any of the accessible devices in this group's tree. The
        /// groups are returned with their parents and without duplicates.
        /// </summary>
        public IEnumerable<DeviceGroupView> GetRelatedGroups(ApplicationDbContext context, int groupId)
        {
            var deviceIds = GetDeviceIdsInGroupPermissionsFiltered(context, groupId);
            return DeviceGroupDatabaseService.FindByDeviceIdsWithParent(context, deviceIds)
                .SelectMany(x => x.Value)
                .Distinct()
                .Select(x => DeviceGroupView.BuildDeviceGroupViewLazyLoadingVulnerable(x));
        }

        public IEnumerable<DeviceTypeView> GetDeviceTypesInGroups(ApplicationDbContext context, IReadOnlyList<int> groupIds, bool includeAbstract)
        {
            if (groupIds is null)
            {
                throw new InvalidArgumentException(WebEntities.ErrorCode.NullInput, nameof(groupIds));
            }

            // An empty list returns early, before any cache or database lookup.
            if (groupIds.Count == 0)
            {
                return new List<DeviceTypeView>();
            }

            // The requested groups are expanded to include all their subgroups before device types
            // are collected.
            var groupSubTree = CacheManagerDeviceGroup.GetAllSubGroupsIncludeSelf(groupIds);
            var deviceTypeIds = DeviceGroupDatabaseService.GetDeviceTypeIdsInGroups(context, groupSubTree);
            var deviceTypes = new List<DeviceType>();

            deviceTypes.AddRange(DeviceTypesInMemoryService.FindByIds(deviceTypeIds));

            // Abstract types are hidden in DM but can still exist as parent for other device types
            // We need to include them, so the results can be properly processed
            if (includeAbstract)
            {
                // Parent types are added only when they resolve in the in-memory type service.
                // Distinct below removes types reached from more than one child.
                foreach (var deviceTypeId in deviceTypeIds)
                {
                    var parents = DeviceTypesInMemoryService.GetParentTypes(deviceTypeId);
                    foreach (var parent in parents)
                    {
                        var parentType = DeviceTypesInMemoryService.FindById(parent.Id);
                        if (parentType != null)
                        {
                            deviceTypes.Add(parent);
                        }
                    }
                }
            }

            // The result is ordered by type name.
            return deviceTypes.Distinct().Select(t => new DeviceTypeView(t)).OrderBy(t => t.Name);
        }

        /// <summary>
        /// Throws UnauthorizedAccessException for a denied group. For a permitted group, it returns
        /// only the devices in the group's tree that the user may access.
        /// </summary>
        public IEnumerable<int> GetDeviceIdsInGroupPermissionsFiltered(ApplicationDbContext context, int groupId)
        {
            ValidateGroupAccessPermissions(context, groupId);
            var deviceIds = CacheManagerDeviceGroup.GetDeviceIdsInGroupTree(groupId);
            return UserRolesFilteringHelper.FilterDeviceIdsAllowedForUser(context, deviceIds);
        }

        /// <summary>
        /// The mappings service is passed in as a parameter rather than read from the field, so
        /// this works even before Init has run.
        /// </summary>
        public async ValueTask<DeviceGroupUsageView> GetDeviceGroupUsage(ApplicationDbContext dbContext, int groupId, IGroupMappingsService mappingsService)
        {
            ValidateGroupAccessPermissions(dbContext, groupId);
            var query = new RuleQuery();
            query.AddGroupId(groupId);
            // Queries rules that reference this group. Only whether any rule is returned matters
            // here.
            var rules = await RulesService2.QueryRules(dbContext, null, query, null, false, true, default);
            return new DeviceGroupUsageView
            {
                HasDevices = CacheManagerDeviceGroup.GetDeviceIdsByGroupId(groupId).Count > 0,
                HasSubGroups = CacheManagerDeviceGroup.GetAllSubGroups(new[] { groupId }).Count > 0,
                IncludedInRules = rules.Any(),
                IncludedInMappings = mappingsService.IsGroupIdUsedByAnyMapping(groupId),
            };
        }

        /// <summary>
        /// Reads from the cache with no permission filtering.
        /// </summary>
        public Dictionary<int, string> GetDeviceGroupFullPaths(IList<int> groupIds)
        {
            return CacheManagerDeviceGroup.GetFullGroupPathsByIds(groupIds);
        }

        /// <summary>
        /// Does nothing unless the unique-group-names setting is present and true. When enabled, a
        /// name already used under the same parent throws DeviceGroupDuplicateName.
        /// </summary>
        private void EnsureUniqueName(ApplicationDbContext dbContext, IDeviceGroup group, int? parentGroupId)
        {
            var uniqueGroupNamesConfig = SettingsService.GetUniqueGroupNamesConfigView(dbContext);
            if (!uniqueGroupNamesConfig.Enabled.HasValue || !uniqueGroupNamesConfig.Enabled.Value)
            {
                return;
            }

            if (!CacheManagerDeviceGroup.IsGroupNameUnique(group.GroupName, parentGroupId))
            {
                throw new InvalidStateException(WebEntities.ErrorCode.DeviceGroupDuplicateName);
            }
        }

        /// <summary>
        /// A null groupId means the root, and the error message names it as 'root'.
        /// </summary>
        private void ValidateGroupAccessPermissions(ApplicationDbContext dbContext, int? groupId)
        {
            var isGroupIdAllowedForCurrentUser = UserRolesFilteringHelper.CheckGroupIdIsAllowed(dbContext, groupId);
            if (!isGroupIdAllowedForCurrentUser)
            {
                throw new ErrorHandling.Exceptions.UnauthorizedAccessException(WebEntities.ErrorCode.GeneralPermissionsFail, $"Group {(groupId?.ToString() ?? "'root'")} cannot be accessed");
            }
        }

        /// <summary>
        /// Compares counts, so the list must be free of duplicates. A missing group id raises one
        /// UnauthorizedAccessException that lists every denied id.
        /// </summary>
        private void ValidateGroupAccessPermissions(ApplicationDbContext context, List<int> groupIds)
        {
            var allowedGroupIds = UserRolesFilteringHelper.GetGroupIdsAllowedForUser(context, groupIds);
            if (allowedGroupIds.Count != groupIds.Count)
            {
                var notAllowedGroupIds = string.Join(",", groupIds.Except(allowedGroupIds));
                throw new ErrorHandling.Exceptions.UnauthorizedAccessException(WebEntities.ErrorCode.GeneralPermissionsFail, $"Groups: {notAllowedGroupIds} cannot be accessed");
            }
        }

        /// <summary>
        /// Both groups are resolved once, before the loop, which throws for unknown ids. Each
        /// device is then checked, and the answers are combined with bitwise AND, starting from
        /// Both.
        /// </summary>
        private DevicesDragDropOption CheckDragAndDropDevicesToGroupOption(ApplicationDbContext dbContext, IList<int> deviceIds, int fromGroupId, int toGroupId)
        {
            if (deviceIds is null)
            {
                throw new InvalidArgumentException(WebEntities.ErrorCode.NullInput, nameof(deviceIds));
            }

            var fromGroup = GetGroupById(fromGroupId);
            var toGroup = GetGroupById(toGroupId);

            var result = DevicesDragDropOption.Both;
            foreach (var deviceId in deviceIds)
            {
                var deviceToGroupDragDrop = CheckDragAndDropDeviceToGroupOption(dbContext, deviceId, fromGroup, toGroup);
                result &= deviceToGroupDragDrop;
            }

            return result;
        }

        private void ValidateDeviceDragDropView(DeviceDragDropView deviceDragDropView)
        {
            // A null view, a null selection list or an empty selection list are all rejected with
            // the same error code.
            if (deviceDragDropView?.DragDevicesFromGroupViews is null || deviceDragDropView.DragDevicesFromGroupViews.Count <= 0)
            {
                throw new InvalidArgumentException(WebEntities.ErrorCode.DeviceDragDropViewNullOrNotComplete, nameof(deviceDragDropView));
            }
            foreach (var dragDevicesFromGroupView in deviceDragDropView.DragDevicesFromGroupViews)
            {
                // Any selection whose source is the target group rejects the whole drag.
                if (dragDevicesFromGroupView.FromGroupId == deviceDragDropView.ToGroupId)
                {
                    Log.Debug("Cannot move devices {DeviceIds} as they have same source and target group id {ToGroupId}", dragDevicesFromGroupView.DeviceIds, deviceDragDropView.ToGroupId);
                    throw new InvalidArgumentException(WebEntities.ErrorCode.DeviceGroupSourceGroupIsSameAsTargetGroup, nameof(deviceDragDropView));
                }
            }
        }

        /// <summary>
        /// Two groups are in the same tree only when both have a root in the cache and the two
        /// roots are equal.
        /// </summary>
        private bool NodesAreInTheSameGroupTree(int group1Id, int group2Id)
        {
            if (!CacheManagerDeviceGroup.TryGetRootIdOfGroup(group1Id, out int rootGroup1Id))
            {
                return false;
            }

            if (!CacheManagerDeviceGroup.TryGetRootIdOfGroup(group2Id, out int rootGroup2Id))
            {
                return false;
            }

            return rootGroup1Id == rootGroup2Id;
        }

        /// <summary>
        /// Builds the detail view of a group from the group row and the group cache: its direct
        /// sub groups, the devices directly in the group and those in any group below it, and the
        /// distinct device type names of each device set.
        /// </summary>
        private DeviceGroupDetailedView CreateDetailedDeviceGroup(DeviceGroup group)
        {
            // GetAllSubGroups is filtered by ParentId, so only direct children are counted and
            // named.
            var subGroups = CacheManagerDeviceGroup.GetGroupsByIds(CacheManagerDeviceGroup.GetAllSubGroups(new[] { group.Id }))
                .Where(x => x.ParentId == group.Id).ToList();
            // Direct members of the group, as a set so the count has no duplicates.
            var devicesInGroup = CacheManagerDeviceGroup.GetDeviceIdsByGroupId(group.Id).ToHashSet();
            // Devices in any group below this one. A device in several subgroups is counted once.
            var devicesInSubGroups = CacheManagerDeviceGroup.GetAllSubGroups(new[] { group.Id })
                .SelectMany(CacheManagerDeviceGroup.GetDeviceIdsByGroupId).ToHashSet();

            // Maps each device to its type through the device cache and resolves the types in
            // memory. It returns the distinct type names in sorted order.
            IEnumerable<string> DeviceTypeNames(IEnumerable<int> deviceIds) => DeviceTypesInMemoryService
                .FindByIds(deviceIds.Select(CacheManager.GetCacheManagerDevice().GetDeviceTypeId))
                .Select(x => x.Name).Distinct().OrderBy(x => x).ToList();

            // CreatedBy and ParentName are null when the User or Parent navigation of the row is
            // null.
            return new DeviceGroupDetailedView
            {
                Id = group.Id,
                GroupName = group.GroupName,
                Description = group.Description,
                Tag = group.Tag,
                CreationDate = group.CreationDate,
                CreatedBy = group.User?.GetUserName(),
                ParentId = group.ParentId,
                ParentName = group.Parent?.GroupName,
                NumberOfSubGroups = subGroups.Count,
                NumberOfDevicesInGroup = devicesInGroup.Count,
                NumberOfDevicesInSubGroups = devicesInSubGroups.Count,
                SubGroupNames = subGroups.Select(x => x.GroupName).OrderBy(x => x).ToList(),
                UniqueDeviceTypeNamesInGroup = DeviceTypeNames(devicesInGroup),
                UniqueDeviceTypeNamesInSubGroup = DeviceTypeNames(devicesInSubGroups),
                GroupStoredPropertyValues = StoredPropertyDeviceGroupValueService.GetCachedDeviceGroupValues(new[] { group.Id }),
            };
        }

        /// <summary>
        /// Looks up by key through the context, which can return an entity the context is already
        /// tracking. A missing row throws EntityNotFoundException.
        /// </summary>
        private DeviceGroup GetGroupById(ApplicationDbContext context, int groupId)
        {
            var group = context.DeviceGroups.Find(groupId);

            if (group is null)
            {
                throw new EntityNotFoundException(WebEntities.ErrorCode.InvalidArgument, groupId, $"Invalid device group id '{groupId}'");
            }

            return group;
        }

        /// <summary>
        /// Cache-backed lookup used by the membership methods. A missing group throws the same
        /// exception as the database variant.
        /// </summary>
        private IDeviceGroup GetGroupById(int groupId)
        {
            var group = CacheManagerDeviceGroup.GetGroupById(groupId);
            if (group is null)
            {
                throw new EntityNotFoundException(WebEntities.ErrorCode.InvalidArgument, groupId, $"Invalid device group id '{groupId}'");
            }

            return group;
        }

        private List<int> GetDeviceIdsAlreadyInGroupTree(IEnumerable<int> deviceIds, int groupId, IEnumerable<int> exceptGroupIds = null)
        {
            // Without a known root there is no tree to compare against, so no device counts as a
            // duplicate.
            if (!CacheManagerDeviceGroup.TryGetRootIdOfGroup(groupId, out int rootGroupId))
            {
                return new List<int>();
            }

            // Takes the devices of the whole tree under the root. When exceptGroupIds is given,
            // the callback drops those groups from the set of tree groups first.
            var deviceIdsInTargetTree = CacheManagerDeviceGroup.GetDeviceIdsInGroupTree(rootGroupId, groupIdsInTargetTree => exceptGroupIds is null ? groupIdsInTargetTree : groupIdsInTargetTree.Except(exceptGroupIds).ToHashSet());
            // Keeps only the requested ids that are already somewhere in that tree.
            deviceIdsInTargetTree.IntersectWith(deviceIds);
            return deviceIdsInTargetTree.ToList();
        }

        private void ValidateGroupName(string groupName)
        {
            // Null, empty and whitespace-only names fail with DeviceGroupNullGroupName. Names
            // longer than GroupNameMaxSize fail with DeviceGroupInvalidGroupName.
            if (string.IsNullOrWhiteSpace(groupName))
            {
                throw new InvalidArgumentException(WebEntities.ErrorCode.DeviceGroupNullGroupName, nameof(groupName));
            }
            if (groupName.Length > GroupNameMaxSize)
            {
                throw new InvalidArgumentException(WebEntities.ErrorCode.DeviceGroupInvalidGroupName, nameof(groupName));
            }
        }

        /// <summary>
        /// Copies only scalar fields, not navigation properties. The copy stays fixed while the
        /// tracked entity is changed, which gives the update audit its before-values.
        /// </summary>
        private static DeviceGroup Clone(DeviceGroup x) => x is null ? null : new DeviceGroup
        {
            Id = x.Id,
            GroupName = x.GroupName,
            Description = x.Description,
            Tag = x.Tag,
            ParentId = x.ParentId,
            CreationDate = x.CreationDate,
            UserId = x.UserId,
        };
    }
}
