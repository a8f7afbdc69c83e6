/*
 * Stores, validates and audits group mapping rules, and applies them to devices. A rule sends a
 * device to a target group based on an IPv4 range or mask, an FQDN match, manufacturer or model,
 * custom attribute values and optional source groups. After each write,
 * LoadGroupMappingDefinitions rebuilds a per-device-type index of enabled rules as a new
 * GroupMappingsData snapshot and swaps it in atomically. Each device is then evaluated against
 * that snapshot, and the newest matching rule wins. Results with a target go into a background
 * buffer, which moves devices between groups and applies auto-names in batches. Run must be called
 * before any device evaluation queues a result.
 */
using SqExpress;

using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Extensions;
using Dratavo.Connect.Common.DataStructures;
using Dratavo.Connect.ProtocolDefinitions.Models.State;
using Dratavo.Connect.ManagementServer.Cache;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures;
using Dratavo.Connect.ManagementServer.DataStructures.Settings;
using Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.Connect.ManagementServer.Services.Database;
using Dratavo.Connect.ManagementServer.Services.Database.Helpers;
using Dratavo.Connect.ManagementServer.Services.Database.QueryBuilders;
using Dratavo.Connect.ManagementServer.Services.DeviceTypes;
using Dratavo.Connect.ManagementServer.Services.Macros;
using Dratavo.Connect.ManagementServer.Utilities.Pagination;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Connect.ManagementServer.WebEntities.DeviceViews;
using Dratavo.Connect.ManagementServer.WebEntities.GroupMappings;
using Dratavo.Connect.ManagementServer.Services.Rules;
using Dratavo.Connect.SemanticEngine.Parser;

using Log = Serilog.Log;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Reflection;
using System.Text.RegularExpressions;
using ExtensionMethods;
using Microsoft.FeatureManagement;
using Array = System.Array;

namespace Dratavo.Connect.ManagementServer.Services.GroupMappings
{
    /// <summary>
    /// Group Mappings related operations. For example, creation, editing etc.
    /// </summary>
    public class GroupMappingsService : IGroupMappingsService
    {
        /// <summary>
        /// Logger tagged with this class as its source context, so every entry below can be
        /// filtered by service.
        /// </summary>
        private static readonly Serilog.ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Key used in the in-memory index for rules that have no device type rows.
        /// ExecuteGroupMappingDeviceForced appends it as the last candidate type, so these
        /// catch-all rules are tried only after the device's own type and its parents.
        /// GetFqdnPropertyIdAndValue turns it into a null type filter.
        /// </summary>
        private readonly int allDeviceTypesFakeId = -1;
        /// <summary>
        /// Upper bound on custom attribute conditions per rule, enforced in
        /// ValidateGroupMappingView: 8 entries pass, 9 are rejected.
        /// </summary>
        private readonly int maxCustomPropertyCount = 8;
        /// <summary>
        /// Semantic types whose properties trigger re-evaluation in ShouldEvaluateGroupMapping when
        /// one of them changes on a device.
        /// </summary>
        private static readonly DataPointSemanticType[] SemanticTypesToConsider = new DataPointSemanticType[] { DataPointSemanticType.IPv4, DataPointSemanticType.Fqdn, DataPointSemanticType.HardwareModel, DataPointSemanticType.Manufacturer };
        /// <summary>
        /// Current index snapshot. It is never mutated after publication, only replaced as a whole
        /// by Interlocked.Exchange, so methods copy the reference into a local to work on one
        /// consistent version.
        /// </summary>
        private GroupMappingsData groupMappingsData = new GroupMappingsData();
        /// <summary>
        /// Null until Run creates it. ExecuteGroupMappingDeviceForced dereferences it with '!', so
        /// Run must happen before any device evaluation produces a target.
        /// </summary>
        private IBackgroundBuffer<GroupMappingResult>? GroupMappingUpdateBuffer;

        private IMsDbContextFactory DbContextFactory { get; }

        private IGroupMappingsDatabaseService GroupMappingsDatabaseService { get; }

        private IDeviceTypesInMemoryService DeviceTypesInMemoryService { get; }

        private IDeviceTypesService DeviceTypesService { get; }

        private IDeviceGroupService DeviceGroupService { get; }

        private IDevicesDatabaseService DevicesDatabaseService { get; }

        private ICacheManager CacheManager { get; }

        private IUserRolesFilteringHelper UserRolesFilteringHelper { get; }

        private IAuditLoggingService AuditLoggingService { get; }

        private IMacrosService MacrosService { get; }

        private IRulesService2 RulesService2 { get; }

        private IBackgroundBufferizator BackgroundBufferizator { get; }

        public GroupMappingsService(IMsDbContextFactory factory, IGroupMappingsDatabaseService groupMappingsDatabaseService,
            IDeviceTypesInMemoryService deviceTypesInMemoryService, IDeviceGroupService deviceGroupService, IDevicesDatabaseService devicesDatabaseService,
            IDeviceTypesService deviceTypesService, ICacheManager cacheManager, IUserRolesFilteringHelper userRolesFilteringHelper, IAuditLoggingService auditLoggingService,
            IBackgroundBufferizator backgroundBufferizator, IMacrosService macrosService, IRulesService2 rulesService2)
        {
            // The constructor only stores the collaborators. No rules are loaded and no buffer
            // exists until LoadGroupMappingDefinitions and Run are called.
            DbContextFactory = factory;
            GroupMappingsDatabaseService = groupMappingsDatabaseService;
            DeviceTypesInMemoryService = deviceTypesInMemoryService;
            DeviceGroupService = deviceGroupService;
            DevicesDatabaseService = devicesDatabaseService;
            DeviceTypesService = deviceTypesService;
            CacheManager = cacheManager;
            UserRolesFilteringHelper = userRolesFilteringHelper;
            AuditLoggingService = auditLoggingService;
            BackgroundBufferizator = backgroundBufferizator;
            MacrosService = macrosService;
            RulesService2 = rulesService2;
        }

        /// <inheritdoc />
        public void Run()
        {
            // Creates the buffer that collects GroupMappingResult items and hands them in batches
            // to BufferedGroupMappingUpdateProcessingAsync together with a context factory and a
            // cancellation token.
            GroupMappingUpdateBuffer = BackgroundBufferizator.GetBackgroundBuffer<GroupMappingResult>(BufferedGroupMappingUpdateProcessingAsync, 1000);
        }

        /// <inheritdoc />
        public void CreateMultipleGroupMappings(ApplicationDbContext context, List<GroupMappingView> groupMappingViews, bool deleteAll, int userId)
        {
            // A null list is an argument error. An empty list returns below before anything
            // happens, so deleteAll has no effect when no new rules are given.
            if (groupMappingViews == null)
            {
                Log.Error("Input list of group mapping view is null.");
                throw new InvalidArgumentException(ErrorCode.InvalidGroupMappingView, nameof(groupMappingViews));
            }

            if (!groupMappingViews.Any())
            {
                return;
            }

            // Every view is validated and turned into a pack before anything is deleted or
            // written. One bad view therefore stops the whole batch while the existing rules are
            // still in place.
            var createMultipleGMPacks = new List<CreateMultipleGroupMappingsPack>();

            foreach (var groupMappingView in groupMappingViews)
            {
                // Order matters: ValidateGroupMappingView may reset an unknown Property to FQDN,
                // and ValidateDeviceTypeProperty reads that Property to choose the semantic
                // properties each device type must have.
                ValidateGroupMappingView(groupMappingView);
                ValidateGroupIds(context, groupMappingView, out var targetGroupName);
                ValidateDeviceTypeProperty(groupMappingView, out var deviceTypes);

                var pack = new CreateMultipleGroupMappingsPack
                {
                    GroupMapping = CreateGroupMappingObject(groupMappingView, userId),
                    DeviceTypesIds = groupMappingView.DeviceTypeIds,
                    CustomAttributes = CreateAttributeListFromView(groupMappingView.GroupMappingPropertyList),
                    DeviceTypes = deviceTypes,
                    TargetGroupName = targetGroupName
                };

                createMultipleGMPacks.Add(pack);
            }

            // With deleteAll the call replaces the rule set: every stored rule is deleted and
            // audited first, then the new packs are inserted.
            if (deleteAll)
            {
                var allGroupMappingIds = GroupMappingsDatabaseService.GetAllGroupMappingIds(context);
                DeleteGroupMappingsInternal(context, allGroupMappingIds);
            }

            // Inserts all packs in one call. The packs carry the resolved device types and target
            // name so the audit below can use them without more lookups.
            GroupMappingsDatabaseService.CreateMultipleGroupMappings(context, createMultipleGMPacks);

            AuditLoggingService.GroupMappingsCreated(createMultipleGMPacks);

            //Load these back as they could have changes that we'll need to use
            LoadGroupMappingDefinitions(context);

            // Re-evaluation of every device runs on the thread pool and is not awaited. The caller
            // returns at once, and an exception in that run does not reach this method.
            Task.Run(ExecuteGroupMappingForAllDevices);
        }

        /// <inheritdoc />
        public async Task<PaginatedItems<GroupMappingView>> GetAllGroupMappings(ApplicationDbContext context, string sortProperty, bool sortAsc, int skip, int take,
            bool sortOnCustomAttributes, FilterExBoolBase? searchFilter, IReadOnlyList<int>? id)
        {
            // A role query is built only when the helper has a user to filter by. Otherwise null
            // is passed to the database query.
            UserAllRolesQuery? userAllRolesQuery = null;

            if (UserRolesFilteringHelper.PermissionFilterUserId != null)
            {
                // The '?? default' branch never applies here, because the null case was excluded
                // on the line above.
                userAllRolesQuery = new UserAllRolesQuery(UserRolesFilteringHelper.PermissionFilterUserId ?? default);
            }

            var mappings = await GroupMappingsDatabaseService.GetAllGroupMappingsAsync(context, searchFilter, sortProperty, sortAsc, skip, take, userAllRolesQuery, id);

            // Collects the target and source group ids of the whole page so all full paths come
            // from one GetDeviceGroupFullPaths call instead of one call per rule.
            var groupIds = new HashSet<int>();
            foreach (var mapping in mappings.Items)
            {
                groupIds.Add(mapping.TargetGroup.Id);
                if (mapping.SourceGroupIds is { Count: > 0 })
                {
                    foreach (var id_ in mapping.SourceGroupIds)
                    {
                        groupIds.Add(id_);
                    }
                }
            }

            // May be null. Each use below checks for that and leaves the path fields null.
            var groupPaths = DeviceGroupService.GetDeviceGroupFullPaths(groupIds.ToList());

            // Fills in custom attributes on the entities before the views are built from them.
            await SetCustomAttributesListForMappingsAsync(context, mappings.Items);

            var results = mappings.Items.Select(x =>
            {
                // The device type entities shown in the view come from the in-memory service, not
                // from the database query.
                var deviceTypeIds = x.DeviceTypesInGroupMapping.Select(deviceType => deviceType.DeviceTypeId);
                var dtInMappings = DeviceTypesInMemoryService.FindByIds(deviceTypeIds);
                var groupSeparator = CacheManager.GetCacheManagerDeviceGroup().GroupSeparator;
                return new GroupMappingView(x, dtInMappings)
                {
                    TargetGroupPath = groupPaths != null && groupPaths.TryGetValue(x.TargetGroup.Id, out var targetPath)
                        ? targetPath.Split(groupSeparator).ToList()
                        : null,
                    SourceGroupNames = x.SourceGroupIds is { Count: > 0 }
                        ? DeviceGroupService.FindByIds(context, x.SourceGroupIds).Select(g => g.GroupName).ToList()
                        : null,
                    SourceGroupPaths = x.SourceGroupIds is { Count: > 0 } && groupPaths != null
                        ? x.SourceGroupIds.Select(gId => groupPaths.GetValueOrDefault(gId)).Where(path => !string.IsNullOrEmpty(path)).Select(path => path!.Split(groupSeparator).ToList()).ToList()
                        : null,
                };
            }).ToList();

            // Marks rules whose groups or device types fall outside the caller's permissions, so
            // the UI can block edits to them.
            var readOnlyMappings = GetReadOnlyMappings(context, results);

            foreach (var r in results)
            {
                r.Readonly = readOnlyMappings.Contains(r.Id);
            }

            // TotalCount is the database total for the filter, not the size of this page.
            return new PaginatedItems<GroupMappingView>
            {
                Items = results,
                TotalCount = mappings.Total,
            };
        }

        /// <summary>
        /// Helper method to set the custom attribute list for the given mappings based on mapping id.
        /// </summary>
        ///
        /// <param name="context">Context.</param>
        /// <param name="mappings">Group mappings to set the custom attributes for.</param>
        private async ValueTask SetCustomAttributesListForMappingsAsync(ApplicationDbContext context, IReadOnlyList<PropertyBasedGroupMaping> mappings)
        {
            // Fetches attributes for all ids on the page in one query. Rules with no entry in the
            // result keep whatever GroupMappingsCustomAttributes they already had.
            var mappingId2Attributes = await GroupMappingsDatabaseService.GetCustomAttributesForMappings(context, mappings.Select(m => m.Id).ToList());
            foreach (var gm in mappings)
            {
                if (mappingId2Attributes.ContainsKey(gm.Id))
                {
                    gm.GroupMappingsCustomAttributes = mappingId2Attributes[gm.Id];
                }
            }
        }

        /// <inheritdoc />
        public IAsyncEnumerable<IReadOnlyList<string>> GetGroupMappingsExportData(ApplicationDbContext context, string sortProperty, bool sortAsc, FilterExBoolBase? searchFilter, IReadOnlyList<int>? id)
        {
            // A static local iterator, so nothing runs until the caller enumerates it. The header
            // row is yielded before any database work starts.
            static async IAsyncEnumerable<IReadOnlyList<string>> Generator(GroupMappingsService service, ApplicationDbContext context, string sortProperty, bool sortAsc, FilterExBoolBase? searchFilter, IReadOnlyList<int>? id)
            {
                // Eleven columns, filled in row order: the rule kind goes under "Match", the
                // device type names under "Type", and the two blank headers sit above the match
                // text and the IP range end.
                yield return new[]
                {
                    "Name",
                    "Match",
                    "Type",
                    "Source Group",
                    "Target Group",
                    "",
                    "",
                    "Manufacturer",
                    "Model",
                    "Custom Attributes",
                    "Custom Attribute Values",
                };
                // Reuses the grid query with the same sort and filter, custom-attribute sorting
                // off, and skip and take both 0.
                var data = await service.GetAllGroupMappings(context, sortProperty, sortAsc, 0, 0, false, searchFilter, id);
                // Same separator GetAllGroupMappings split on, so each path is rebuilt to its
                // original form.
                var groupSeparatorChar = service.CacheManager.GetCacheManagerDeviceGroup().GroupSeparator;
                foreach (var m in data.Items)
                {
                    // Several source paths are joined with ';' and the segments of each with the
                    // separator. With '/' as separator, [["A","B"],["C"]] becomes "A/B;C".
                    yield return new[]
                    {
                        m.Name,
                        GetGroupMapTypeString(m),
                        string.Join(',', m.DeviceTypeNames ?? new List<string>()),
                        string.Join(';', m.SourceGroupPaths?.Select(p => string.Join(groupSeparatorChar, p)) ?? Array.Empty<string>()),
                        string.Join(groupSeparatorChar, m.TargetGroupPath ?? new List<string>()),
                        GetMatchTextString(m),
                        GetMatchEndTextString(m),
                        m.Manufacturer,
                        m.Model,
                        GetGroupMapCustomAttributesListString(m),
                        GetGroupMapCustomAttributesListValueString(m),
                    };
                }
            }

            return Generator(this, context, sortProperty, sortAsc, searchFilter, id);
        }

        /// <summary>
        /// First match column. FQDN rules give FqdnMatch, IP rules with a mask give the mask, IP
        /// range rules give the start address, and None gives an empty string.
        /// GetMatchEndTextString supplies the range end.
        /// </summary>
        private static string GetMatchTextString(GroupMappingView mapping)
        {
            if (mapping.Property == MappingProperty.FQDN)
            {
                return mapping.FqdnMatch;
            }
            else if (mapping.Property == MappingProperty.IPAddress && !string.IsNullOrEmpty(mapping.IpAddressMask))
            {
                return mapping.IpAddressMask;
            }
            else if (mapping.Property == MappingProperty.IPAddress && string.IsNullOrEmpty(mapping.IpAddressMask))
            {
                return mapping.IpAddressFrom;
            }
            else
                return string.Empty;
        }

        /// <summary>
        /// Gets the second text when in IPRange mode - the IpAddressTo, otherwise returns empty as it's not relevant for the Mapping properties.
        /// </summary>
        ///
        /// <param name="mapping">The mapping to extract the value from.</param>
        ///
        /// <returns>The IpAddressTo string if in IP Range mode, empty otherwise.</returns>
        private static string GetMatchEndTextString(GroupMappingView mapping)
        {
            // Same IP range test as the last IP branch of GetMatchTextString, so the export's
            // second match column is filled only for From/To rules.
            if (mapping.Property == MappingProperty.IPAddress && string.IsNullOrEmpty(mapping.IpAddressMask))
            {
                return mapping.IpAddressTo;
            }
            else
                return string.Empty;
        }

        /// <summary>
        /// Gets the string describing the group mapping, taken directly from the WebUI.
        /// </summary>
        ///
        /// <param name="mapping">The mapping to build a display string for.</param>
        ///
        /// <returns>The mapping type as a string.</returns>
        private static string GetGroupMapTypeString(GroupMappingView mapping)
        {
            // An enum value outside the three known ones throws and ends the export stream.
            // ValidateGroupMappingView resets such values to FQDN when rules are created or
            // updated.
            return mapping.Property switch
            {
                MappingProperty.FQDN => "fqdn",
                MappingProperty.IPAddress => string.IsNullOrEmpty(mapping.IpAddressMask) ? "iprange" : "ipmask",
                MappingProperty.None => "none",
                _ => throw new ArgumentOutOfRangeException(),
            };
        }

        /// <summary>
        /// Gets the string describing the group mapping list of attributes, taken directly from the WebUI.
        /// </summary>
        ///
        /// <param name="mapping">The mapping to build a display string for.</param>
        ///
        /// <returns>The mapping's attributes as a string.</returns>
        private static string GetGroupMapCustomAttributesListString(GroupMappingView mapping)
        {
            // Names are emitted in list order, the same order
            // GetGroupMapCustomAttributesListValueString uses for values, so the n-th name lines
            // up with the n-th value.
            const char charSeparator = ',';
            return string.Join(charSeparator, mapping.GroupMappingPropertyList?.Select(p => p.StoredPropertyName) ?? Array.Empty<string>());
        }

        /// <summary>
        /// Gets the string describing the group mapping list of attributes, taken directly from the WebUI.
        /// </summary>
        ///
        /// <remarks>
        /// The WebUI calls this group mapping 'property value' and displays like described here but actually gets the value check from custom attributes. 
        /// </remarks>
        ///
        /// <param name="mapping">The mapping to build a display string for.</param>
        ///
        /// <returns>The mapping's attributes values as a string.</returns>
        private static string GetGroupMapCustomAttributesListValueString(GroupMappingView mapping)
        {
            // Values come in the same order as the names in the previous column.
            const char charSeparator = ',';
            return string.Join(charSeparator, mapping.GroupMappingPropertyList?.Select(p => p.Value) ?? Array.Empty<string>());
        }

        /// <inheritdoc />
        public void UpdateGroupMapping(ApplicationDbContext context, int groupMappingId, GroupMappingView groupMappingView)
        {
            //have to get copy of current state so we can run the updates before we change the state
            //if we try after the fact, we end up in trouble as we don't have the original data anymore
            var dataToUse = groupMappingsData;
            // Stays null if the id is not found, and the check below then throws
            // InvalidGroupMappingId.
            PropertyBasedGroupMaping? groupMappingUpdated = null;
            // All validation happens before any unmapping or database write, so an invalid view
            // leaves the stored rule and group membership unchanged.
            ValidateGroupMappingView(groupMappingView);
            ValidateGroupIds(context, groupMappingView, out var targetGroupName);
            ValidateDeviceTypeProperty(groupMappingView, out var deviceTypes);
            // Carries only the editable fields. Creator, creation date and enabled state are not
            // part of this object.
            var inputMapping = new PropertyBasedGroupMaping
            {
                Name = groupMappingView.Name,
                MappingProperty = groupMappingView.Property,
                IpAddressFrom = groupMappingView.IpAddressFrom,
                IpAddressTo = groupMappingView.IpAddressTo,
                IpAddressMask = groupMappingView.IpAddressMask,
                FqdnMatch = groupMappingView.FqdnMatch,
                TargetGroupId = groupMappingView.TargetGroupId,
                SourceGroupIds = groupMappingView.SourceGroupIds,
                Model = groupMappingView.Model,
                Manufacturer = groupMappingView.Manufacturer,
                AutoNameTemplate = groupMappingView.AutoNameTemplate,
            };

            // Loads the stored rule so its old target group and old device types are still known
            // for unmapping and auditing.
            var uneditedMapping = GroupMappingsDatabaseService
                .GetGroupMappingsFromIds(context, new List<int> { groupMappingId }).FirstOrDefault();

            // Cloned before the update so the audit entry can show the state before the edit.
            var uneditedMappingClone = uneditedMapping?.Clone();

            if (uneditedMapping != null)
            {
                // A rule with no device type rows applied to every type. Devices of all types that
                // have the rule's semantic property are removed from its old target group.
                if (uneditedMapping.DeviceTypesInGroupMapping.Count == 0)
                {
                    UnMappingGroupFromGroupIds(dataToUse, context, groupMappingId, uneditedMapping);
                }
                else
                {
                    // Device types dropped by the edit. For example, old types {3,5,7} with new
                    // types {5} give [3,7]. Types that are kept or added cause no removal.
                    var deviceTypeIdsToUnmap =
                        uneditedMapping.DeviceTypesInGroupMapping.Select(x => x.DeviceTypeId).Except(groupMappingView.DeviceTypeIds).ToList();
                    if (deviceTypeIdsToUnmap.Any())
                    {
                        UnMappingGroupFromGroupIds(dataToUse, context, groupMappingId, uneditedMapping, deviceTypeIdsToUnmap);
                    }
                }

                // Writes the edited fields, the new custom attribute list and the new device type
                // ids. The result is null when the update finds nothing.
                groupMappingUpdated = GroupMappingsDatabaseService.UpdateGroupMapping(context, groupMappingId, inputMapping, CreateAttributeListFromView(groupMappingView.GroupMappingPropertyList), groupMappingView.DeviceTypeIds);
            }

            // Covers both an unknown id and a null result from the database update.
            if (groupMappingUpdated == null)
            {
                Log.Error("Invalid group mapping id {GroupMappingId}", groupMappingId);
                throw new InvalidArgumentException(ErrorCode.InvalidGroupMappingId, nameof(groupMappingId));
            }

            // The audit gets the updated entity, the pre-edit clone, and the device types and
            // target name resolved during validation.
            AuditLoggingService.GroupMappingUpdated(groupMappingId, groupMappingUpdated, uneditedMappingClone, deviceTypes, targetGroupName);

            //Load these back as they could have changes that we'll need to use
            LoadGroupMappingDefinitions(context);

            //Apply the Group mappings off the thread so the API call can terminate before a potentially long operation
            Task.Run(ExecuteGroupMappingForAllDevices);
        }

        /// <inheritdoc />
        public void DeleteGroupMappings(ApplicationDbContext context, List<int> groupMappingIds)
        {
            // Null is rejected. An empty list deletes nothing, but the snapshot is still reloaded
            // and all devices are re-evaluated below.
            if (groupMappingIds == null)
            {
                Log.Error("Input list of group mapping Ids is null.");
                throw new InvalidArgumentException(ErrorCode.InvalidGroupMappingId, nameof(groupMappingIds));
            }

            DeleteGroupMappingsInternal(context, groupMappingIds);
            //Load these back as they could have changes that we'll need to use
            LoadGroupMappingDefinitions(context);

            //Apply the Group mappings off the thread so the API call can terminate before a potentially long operation
            Task.Run(ExecuteGroupMappingForAllDevices);
        }

        /// <summary>
        /// Shared by DeleteGroupMappings and the deleteAll path of CreateMultipleGroupMappings. It
        /// deletes, then audits what the database reports as deleted.
        /// </summary>
        private void DeleteGroupMappingsInternal(ApplicationDbContext context, List<int> groupMappingIds)
        {
            if (!groupMappingIds.Any())
            {
                return;
            }

            // A null result is treated as an invalid id list. Any other result, even an empty one,
            // is audited.
            var deletedMappings = GroupMappingsDatabaseService.DeleteGroupMappings(context, groupMappingIds);

            if (deletedMappings == null)
            {
                Log.Error("Invalid list of group mapping ids");
                throw new InvalidArgumentException(ErrorCode.InvalidGroupMappingId, nameof(groupMappingIds));
            }
            else
            {
                AuditLoggingService.GroupMappingsDeleted(deletedMappings.ToList());
            }
        }

        /// <inheritdoc />
        public void ExecuteGroupMappingDevice(int deviceId, HashSet<string>? updatedProperties)
        {
            // The device type comes from the cache, and ShouldEvaluateGroupMapping decides from it
            // and the changed property ids whether evaluation is needed.
            var deviceTypeId = CacheManager.GetCacheManagerDevice().GetDeviceTypeId(deviceId);
            if (!ShouldEvaluateGroupMapping(deviceTypeId, updatedProperties))
            {
                return;
            }

            ExecuteGroupMappingDeviceForced(deviceId);
        }

        /// <inheritdoc />
        public void ExecuteGroupMappingDeviceForced(IEnumerable<int> deviceIds)
        {
            // Devices are evaluated one after another on the calling thread. Each one with a
            // target adds one item to the buffer.
            foreach (var deviceId in deviceIds)
            {
                ExecuteGroupMappingDeviceForced(deviceId);
            }
        }

        /// <inheritdoc />
        public void ExecuteGroupMappingDeviceForced(int deviceId)
        {
            // Takes the snapshot once so this device is evaluated against one consistent version,
            // even if a reload swaps groupMappingsData meanwhile.
            var dataToUse = groupMappingsData;
            // With no rules loaded nothing is evaluated or queued, and no timing is logged.
            if (dataToUse.DeviceTypeIdToMappings.IsNullOrEmpty())
            {
                return;
            }

            var sw = Stopwatch.StartNew();

            var baseTypeId = CacheManager.GetCacheManagerDevice().GetDeviceTypeId(deviceId);

            // Candidate types are the device's own type, then its parent types in the order
            // GetParentTypeIds returns them, then the catch-all key. For type 12 with parents
            // [4,1] this gives [12,4,1,-1]. The first type that yields a match decides.
            var typesContained = DeviceTypesInMemoryService.GetParentTypeIds(baseTypeId);
            typesContained.Insert(0, baseTypeId);

            //1 more loop to add the device types marked for all
            typesContained.Add(allDeviceTypesFakeId);

            // Groups the device is in right now. Rules with source groups match only if the device
            // is in at least one of them.
            var groupIds = DeviceGroupService.GetAllDeviceGroupIds(deviceId);

            // A copy of the device state, so all rules are tested against the same property
            // values.
            var stateLite = CacheManager.GetCacheManagerDevice().GetDeviceStateCopy(deviceId);

            //Check all group mappings to determine if this device should be added/updated in a Group
            //Within this method, check to see which mapping belongs to a which Device Type and then
            //decide whether the device should be part of that mapping or not
            var mappingResult = GroupMappingForDevice(dataToUse, deviceId, stateLite, groupIds, typesContained);

            // The level check avoids rendering the result object when Debug logging is off.
            if (Log.IsEnabled(Serilog.Events.LogEventLevel.Debug))
            {
                Log.Debug("{GroupMappingResult}", mappingResult);
            }

            // Only results with a target are queued. A device that matches no rule keeps its
            // current groups.
            if (mappingResult.MoveDeviceToGroupId != null)
            {
                // Throws if Run has not been called yet, because the buffer is still null.
                GroupMappingUpdateBuffer!.Add(mappingResult);
            }

            sw.Stop();

            Log.Debug("Group mapping for deviceId = {DeviceId} took {SwElapsed}", deviceId, sw.Elapsed);
        }

        public bool ShouldEvaluateGroupMapping(int deviceTypeId, HashSet<string>? updatedProperties)
        {
            // Null or empty changes never trigger evaluation, so forced evaluation must go through
            // ExecuteGroupMappingDeviceForced.
            if (updatedProperties == null || updatedProperties.Count == 0)
            {
                return false;
            }

            // Device types without any semantic property are skipped even if stored properties
            // changed.
            if (!DeviceTypesInMemoryService.HasSemanticProperty(deviceTypeId))
            {
                return false;
            }

            // A change to an IPv4, FQDN, model or manufacturer property, or to the synthetic
            // active IP address, is enough to re-evaluate.
            var semanticPropertyIds = DeviceTypesInMemoryService.GetPropertyIdsBySemanticType(SemanticTypesToConsider);
            if (updatedProperties.Overlaps(semanticPropertyIds) || updatedProperties.Contains("synthetic#active_ip_address"))
            {
                return true;
            }

            // Otherwise any change to one of the type's stored properties counts, since custom
            // attribute conditions refer to stored property ids.
            var storedProperties = DeviceTypesInMemoryService.FindStoredPropertiesByDeviceTypeId(deviceTypeId);
            return storedProperties != null && updatedProperties.Overlaps(storedProperties.Keys);
        }

        public void ExecuteGroupMappingForAllDevices()
        {
            // Runs on the thread pool after each rule change. The whole pass is timed and logged
            // once at Information level.
            var sw = Stopwatch.StartNew();
            Log.Information("Executing group mapping for all devices...");
            var numDevices = 0;
            foreach (var deviceId in CacheManager.GetCacheManagerDevice().GetAllDeviceIds())
            {
                // Only approved devices that are not deleted are evaluated and counted.
                if (CacheManager.GetCacheManagerDevice().GetApproved(deviceId) && !CacheManager.GetCacheManagerDevice().GetDeleted(deviceId))
                {
                    ExecuteGroupMappingDeviceForced(deviceId);
                    numDevices++;
                }
            }

            Log.Information("Done Executing group mapping for {NumDevices} devices in {SwElapsedMilliseconds} ms", numDevices, sw.ElapsedMilliseconds);
        }

        private GroupMappingResult GroupMappingForDevice(GroupMappingsData groupMappingsDataToUse, int deviceId, StateLite stateLite, HashSet<int> deviceGroupIds, List<int> deviceTypeIdsToMap)
        {
            // Holds the device id, the skip counters, the target group and the auto-name macro,
            // and it times the evaluation.
            var mappingResult = new GroupMappingResult(deviceId);
            var cacheManagerDevice = CacheManager.GetCacheManagerDevice();
            //goes through a list of possible device types this device belongs to
            foreach (var deviceTypeId in deviceTypeIdsToMap)
            {
                // Types with no rules in the snapshot are passed over, and the next type is tried.
                if (groupMappingsDataToUse.DeviceTypeIdToMappings.TryGetValue(deviceTypeId, out var groupMappingsInOrder))
                {
                    // The active IP is read for each candidate type. The IP range index is used
                    // only when it parses as an address.
                    var currentIP = cacheManagerDevice.GetActiveIpAddress(deviceId);
                    GroupMappingInMemory? groupMappingInMemory = null;

                    if (!currentIP.IsNullOrEmpty() && IpAddressUtilities.GetIpAddressFromString(currentIP.AsSpan()) != null)
                    {
                        groupMappingInMemory = EvaluateIPv4RangeMappings(groupMappingsDataToUse, currentIP, deviceTypeId, stateLite, deviceGroupIds);
                    }

                    // The FQDN property id and value are read once per type. Both are reused below
                    // for the exact-match lookup and the wildcard rules.
                    var (fqdnPropertyId, fqdnPropertyValue) = GetFqdnPropertyIdAndValue(deviceTypeId, stateLite);

                    // Finds the newest exact FQDN rule, using the case-insensitive string index
                    // built in LoadGroupMappingDefinitions.
                    var fqdnStringGroupMappings =
                                EvaluateFqdnStringMappings(groupMappingsDataToUse, deviceTypeId, fqdnPropertyValue, stateLite, deviceGroupIds);

                    if (fqdnStringGroupMappings != null)
                    {
                        // Between the IP and exact FQDN candidates the newer creation date wins.
                        // If the dates are equal, the IP candidate stays.
                        if (groupMappingInMemory == null || fqdnStringGroupMappings.CreationDate.CompareTo(groupMappingInMemory.CreationDate) > 0)
                        {
                            groupMappingInMemory = fqdnStringGroupMappings;
                        }
                    }

                    // The remaining rules for this type are wildcard FQDN rules, None rules and
                    // unparsable ones, scanned newest first. The lookup never misses, because
                    // every type key in DeviceTypeIdToMappings gets an index list.
                    foreach (var nonIpv4MappingIndex in groupMappingsDataToUse.DeviceTypeIdToNonIpv4MappingIndexes[deviceTypeId])
                    {
                        var gMapping = groupMappingsInOrder[nonIpv4MappingIndex];
                        // The list is sorted newest first, so once the current candidate is newer
                        // than this rule, every rule after it is older too and the scan stops.
                        if (groupMappingInMemory != null && groupMappingInMemory.CreationDate.CompareTo(gMapping.CreationDate) > 0)
                        {
                            break;
                        }
                        if (!TestSourceGroupConditions(gMapping, deviceGroupIds))
                        {
                            continue;
                        }
                        // For FQDN rules the counters record why they were skipped: the type has
                        // no FQDN property, or the device has no value for it.
                        if (gMapping.PropertySemanticType == SemanticType.FQDN)
                        {
                            if (fqdnPropertyId.IsNullOrEmpty())
                            {
                                mappingResult.NumSkippedDueToNoFQDN++;
                                continue;
                            }
                            if (fqdnPropertyValue.IsNullOrEmpty())
                            {
                                mappingResult.NumSkippedDueToNoProperty++;
                                continue;
                            }
                            // FqdnRegex is non-null for FQDN rules because validation requires a
                            // non-blank FqdnMatch, and CreateRegexForFqdnMatching builds a regex
                            // for any non-blank input.
                            if (!gMapping.FqdnRegex!.IsMatch(fqdnPropertyValue))
                            {
                                continue;
                            }
                        }
                        // Manufacturer, model and custom attribute conditions must all hold.
                        if (!EvaluateGroupMappingForOtherConditions(gMapping, stateLite))
                        {
                            continue;
                        }

                        // The first rule that passes and is newer than the candidate wins. Later
                        // rules are older, so the loop stops.
                        if (groupMappingInMemory == null || gMapping.CreationDate.CompareTo(groupMappingInMemory.CreationDate) > 0)
                        {
                            groupMappingInMemory = gMapping;
                            break;
                        }
                    }

                    // The first type with any match decides, so a rule on the device's own type
                    // beats one on a parent type or a catch-all rule.
                    if (groupMappingInMemory != null)
                    {
                        mappingResult.MoveDeviceToGroupId = groupMappingInMemory.TargetGroupId;
                        mappingResult.AutoNameMacro = groupMappingInMemory.AutoNameMacro;
                        mappingResult.StopTimer();
                        return mappingResult;
                    }
                }
            }
            // No type produced a match, so the result has no target and is not queued.
            mappingResult.StopTimer();
            return mappingResult;
        }

        private GroupMappingInMemory? EvaluateFqdnStringMappings(GroupMappingsData groupMappingsDataToUse, int deviceTypeId, string? propertyValue, StateLite stateLite, HashSet<int> deviceGroupIds)
        {
            // No FQDN value, or no exact-match index for this type, means no candidate from this
            // path.
            if (propertyValue.IsNullOrEmpty() ||
                !groupMappingsDataToUse.DevTypeIdToFqdnStringsDictionary.TryGetValue(deviceTypeId, out var typeIdToFqdnIndex))
            {
                return null;
            }

            // The index uses a case-insensitive comparer, so a device value "Host.Lab.Local" finds
            // a rule stored as "host.lab.local".
            if (!typeIdToFqdnIndex.ContainsKey(propertyValue!))
            {
                return null;
            }

            // The index values are positions in this type's list, which was sorted newest first
            // when the index was built.
            var gMappings = groupMappingsDataToUse.DeviceTypeIdToMappings[deviceTypeId];
            var fqdnMatchingMappings = typeIdToFqdnIndex[propertyValue!];
            GroupMappingInMemory? gMappingToReturn = null;
            // Among rules with the same FQDN string, the newest one that passes the source group
            // and attribute checks is returned.
            foreach (var gmIndex in fqdnMatchingMappings)
            {
                var gMapping = gMappings[gmIndex];
                if (TestSourceGroupConditions(gMapping, deviceGroupIds) && EvaluateGroupMappingForOtherConditions(gMapping, stateLite))
                {
                    if (gMappingToReturn == null || gMapping.CreationDate.CompareTo(gMappingToReturn.CreationDate) > 0)
                    {
                        gMappingToReturn = gMapping;
                    }
                }
            }

            return gMappingToReturn;
        }

        private (string? propPropertyId, string? propPropertyValue) GetFqdnPropertyIdAndValue(int deviceTypeId, StateLite stateLite)
        {
            // The catch-all key is turned into null, so FQDN properties are looked up across
            // device types instead of for one type.
            int? deviceTypeIdOrNull = deviceTypeId == allDeviceTypesFakeId ? null : deviceTypeId;
            var fqdnPropertyDictionary = DeviceTypesService.GetDeviceTypePropertiesBySemanticType(SemanticType.FQDN, deviceTypeIdOrNull);
            // Returns no id and no value when no FQDN property is defined. The caller then counts
            // FQDN rules as skipped for lack of a property.
            if (fqdnPropertyDictionary == null || !fqdnPropertyDictionary.Any() || fqdnPropertyDictionary.FirstOrDefault().Value == null || !fqdnPropertyDictionary.FirstOrDefault().Value.Any())
            {
                return (null, null);
            }

            // Uses the first property of the first dictionary entry. For the catch-all key that
            // entry may belong to any type.
            var fqdnPropertyId = fqdnPropertyDictionary.FirstOrDefault().Value.FirstOrDefault()!.Id;
            // A missing value leaves propertyValue null while the id is still returned. This lets
            // the caller tell "no property" apart from "no value".
            stateLite.Properties.TryGetValue(fqdnPropertyId, out var propertyValue);

            return (fqdnPropertyId, propertyValue);
        }

        private GroupMappingInMemory? EvaluateIPv4RangeMappings(GroupMappingsData groupMappingsDataToUse, string currentIP, int devicetypeId, StateLite stateLite, HashSet<int> deviceGroupIds)
        {
            // Needs both the ordered rule list and the range index for this type, and returns no
            // candidate if either is missing.
            if (!groupMappingsDataToUse.DeviceTypeIdToMappings.TryGetValue(devicetypeId, out var groupMappingsInOrder))
            {
                return null;
            }

            if (!groupMappingsDataToUse.DeviceTypeIdToRangeDictionary.TryGetValue(devicetypeId, out var rangeDictionary))
            {
                return null;
            }

            // The device IP is parsed to the same integer form the range index was built with in
            // LoadGroupMappingDefinitions.
            var deviceIpAddressInt = IpAddressUtilities.GetIpAddressInt32(currentIP);
            if (!deviceIpAddressInt.HasValue)
            {
                Log.Error("Unable to parse ip address of the device {CurrentIp}", currentIP);
                return null;
            }

            // Returns the list positions of every stored range that contains the address.
            // Overlapping ranges are all returned, for example both a /24 and a /16 that cover it.
            var ipv4DeviceResults = rangeDictionary.Lookup(deviceIpAddressInt.Value);
            GroupMappingInMemory? gMappingToReturn = null;

            // The newest matching rule that passes the source group and attribute checks wins. If
            // dates are equal, the first one found stays.
            foreach (var gmIndex in ipv4DeviceResults)
            {
                var gMapping = groupMappingsInOrder[gmIndex];
                if (TestSourceGroupConditions(gMapping, deviceGroupIds) && EvaluateGroupMappingForOtherConditions(gMapping, stateLite))
                {
                    if (gMappingToReturn == null || gMapping.CreationDate.CompareTo(gMappingToReturn.CreationDate) > 0)
                    {
                        gMappingToReturn = gMapping;
                    }
                }
            }

            return gMappingToReturn;
        }

        private void UnMappingGroupFromGroupIds(GroupMappingsData groupMappingsDataToUse, ApplicationDbContext context, int groupMappingId, PropertyBasedGroupMaping groupMapping, IList<int>? deviceTypeIds = null)
        {
            // Get all of the device type Ids that will need updating
            if (deviceTypeIds == null)
            {
                // Without explicit types, the rule applied to every type. The affected types are
                // all those with a property of the rule's semantic type, and None rules are
                // counted as FQDN here.
                var semanticType = groupMapping.MappingProperty == MappingProperty.IPAddress ? SemanticType.IPv4 : SemanticType.FQDN;
                var fqdnPropertyDictionary = DeviceTypesService.GetDeviceTypePropertiesBySemanticType(semanticType, null);
                deviceTypeIds = fqdnPropertyDictionary.Keys.Distinct().ToList();
            }
            else
            {
                // Each removed type is expanded to its concrete derived types, since devices are
                // stored under non-abstract types.
                deviceTypeIds = deviceTypeIds.SelectMany(DeviceTypesService.GetDerivedNonAbstractDeviceTypeIds).Distinct().ToList();
            }

            // Uses the snapshot taken before the update and keeps only types that also have some
            // rule other than this one. Devices of types where this rule was the only one stay in
            // its old target group.
            var validTypeIds = deviceTypeIds.Where(x => groupMappingsDataToUse.DeviceTypeIdToMappings.ContainsKey(x) &&
                                                        groupMappingsDataToUse.DeviceTypeIdToMappings.TryGetValue(x, out var mm) &&
                                                        mm.Count(b => b.GroupMappingId != groupMappingId) > 0).ToList();

            if (validTypeIds.Any())
            {
                // Only active devices of those types are affected.
                var deviceIds = DevicesDatabaseService.FindActiveDevicesByDeviceTypeIds(context, validTypeIds).Select(x => x.Id).ToList();

                if (deviceIds.Any())
                {
                    // Devices are removed from the rule's old target group through the database
                    // service, not through the cache buffer used for new matches.
                    DeviceGroupService.RemoveDevicesFromGroupWithoutValidation(context, deviceIds, groupMapping.TargetGroupId);
                }
            }
        }

        private bool EvaluateGroupMappingForOtherConditions(GroupMappingInMemory groupMappingInMemory, StateLite stateLite)
        {
            // Every entry maps a property id to a required value. A rule with no entries passes.
            foreach (var rawMatch in groupMappingInMemory.PropertyIdValueDictionary)
            {
                if (!stateLite.Properties.TryGetValue(rawMatch.Key, out var value))
                {
                    return false;
                }

                // A missing or blank device value fails the condition, even if the required value
                // is also blank.
                if (string.IsNullOrWhiteSpace(value))
                {
                    return false;
                }

                // Values are compared ignoring case, so a required model "m-100" matches a device
                // value "M-100".
                if (!rawMatch.Value.Equals(value, StringComparison.InvariantCultureIgnoreCase))
                {
                    return false;
                }
            }
            return true;
        }

        private bool TestSourceGroupConditions(GroupMappingInMemory groupMapping, HashSet<int> deviceGroupIds)
        {
            // A rule with no source groups applies to all devices. Otherwise the device must be in
            // at least one listed source group.
            if (groupMapping.SourceGroupIds is null || groupMapping.SourceGroupIds.Count <= 0 || groupMapping.SourceGroupIds.Overlaps(deviceGroupIds))
            {
                return true;
            }

            return false;
        }

        #region Helpers

        private PropertyBasedGroupMaping CreateGroupMappingObject(GroupMappingView groupMappingView, int userId)
        {
            // New rules are enabled, stamped with the current UTC time and the creator. That
            // creation date is what decides which rule wins later.
            return new PropertyBasedGroupMaping
            {
                Name = groupMappingView.Name,
                MappingProperty = groupMappingView.Property,
                IpAddressFrom = groupMappingView.IpAddressFrom,
                IpAddressTo = groupMappingView.IpAddressTo,
                IpAddressMask = groupMappingView.IpAddressMask,
                FqdnMatch = groupMappingView.FqdnMatch,
                TargetGroupId = groupMappingView.TargetGroupId,
                SourceGroupIds = groupMappingView.SourceGroupIds,
                CreatedByUserId = userId,
                CreationDate = DateTimeOffset.UtcNow,
                IsEnabled = true,
                Model = groupMappingView.Model,
                Manufacturer = groupMappingView.Manufacturer,
                AutoNameTemplate = groupMappingView.AutoNameTemplate,
            };
        }

        private List<GroupMappingsCustomAttribute>? CreateAttributeListFromView(List<GroupMappingProperty> groupMappingPropertyList)
        {
            // Returns null, not an empty list, when no attributes are given.
            if (groupMappingPropertyList.IsNullOrEmpty())
            {
                return null;
            }

            // Each view property becomes one stored attribute, with the property id string, the
            // required value and the stored property's database id.
            var gmcaList = new List<GroupMappingsCustomAttribute>();
            foreach (var property in groupMappingPropertyList)
            {
                gmcaList.Add(new GroupMappingsCustomAttribute
                {
                    AttributeId = property.StoredPropertyIdString,
                    AttributeValue = property.Value,
                    StoredPropertyId = property.StoredPropertyDbId
                });
            }

            return gmcaList;
        }

        private void ValidateGroupMappingView(GroupMappingView groupMappingView)
        {
            // CreateMultipleGroupMappings reaches here for null list items, so a null view is
            // rejected with the same error code as a null list.
            if (groupMappingView == null)
            {
                Log.Error("Input group mapping view is null.");
                throw new InvalidArgumentException(ErrorCode.InvalidGroupMappingView, nameof(groupMappingView));
            }

            // A name made only of whitespace is rejected like a missing name.
            if (String.IsNullOrWhiteSpace(groupMappingView.Name))
            {
                Log.Error("Group mapping name is null or empty.");
                throw new InvalidArgumentException(ErrorCode.NullGroupMappingViewName, nameof(groupMappingView.Name));
            }

            // Any value other than the three known ones is silently reset to FQDN, so the FQDN
            // match check below then applies.
            if (groupMappingView.Property
                is not MappingProperty.IPAddress
                and not MappingProperty.FQDN
                and not MappingProperty.None)
            {
                groupMappingView.Property = MappingProperty.FQDN;
            }

            // FQDN rules must have a non-blank match string.
            if (groupMappingView.Property == MappingProperty.FQDN && string.IsNullOrWhiteSpace(groupMappingView.FqdnMatch))
            {
                throw new InvalidArgumentException(ErrorCode.InvalidGroupMappingFqdnOrIpAddress, nameof(groupMappingView.FqdnMatch), "Empty FQDN match string");
            }
            // IP rules need both From and To, or else a mask. For example From alone with a mask
            // passes, while From alone without a mask is rejected.
            if (groupMappingView.Property == MappingProperty.IPAddress)
            {
                if (string.IsNullOrWhiteSpace(groupMappingView.IpAddressFrom) ||
                    string.IsNullOrWhiteSpace(groupMappingView.IpAddressTo))
                {
                    if (string.IsNullOrWhiteSpace(groupMappingView.IpAddressMask))
                    {
                        throw new InvalidArgumentException(ErrorCode.InvalidGroupMappingFqdnOrIpAddress, "IpAddress From/To/Mask", "Empty IPAddress From/To strings or empty Mask string");
                    }
                }
            }

            // More than maxCustomPropertyCount attributes is rejected. A null or empty list
            // passes.
            if (!groupMappingView.GroupMappingPropertyList.IsNullOrEmpty() &&
                groupMappingView.GroupMappingPropertyList.Count > maxCustomPropertyCount)
            {
                Log.Error("Max {MaxCustomPropertyCount} custom attributes can be specified", maxCustomPropertyCount);
                throw new InvalidArgumentException(ErrorCode.MaxCustomAttributeCountExceeded, nameof(groupMappingView));
            }

            // Checked before ValidateAddress so that an error about the device type list is not
            // hidden by an address error.
            if (groupMappingView.DeviceTypeIds == null)
            {
                Log.Error("Device types list is null in group mapping {Name}.", groupMappingView.Name);
                throw new InvalidArgumentException(ErrorCode.GroupMappingInvalidDeviceType, nameof(groupMappingView.DeviceTypeIds));
            }

            // None rules carry no address or FQDN condition, so they skip address validation.
            if (groupMappingView.Property != MappingProperty.None)
            {
                ValidateAddress(groupMappingView);
            }

            // A null list was rejected above. This catches an empty list, so every rule names at
            // least one device type.
            if (groupMappingView.DeviceTypeIds.IsNullOrEmpty())
            {
                Log.Error("Device types list is null in group mapping {Name}.", groupMappingView.Name);
                throw new InvalidArgumentException(ErrorCode.GroupMappingInvalidDeviceType, nameof(groupMappingView.DeviceTypeIds));
            }

            // Templates longer than 1024 characters are rejected. Empty or null means no
            // auto-naming.
            if (!string.IsNullOrEmpty(groupMappingView.AutoNameTemplate) &&
                groupMappingView.AutoNameTemplate.Length > 1024)
            {
                throw new InvalidArgumentException(ErrorCode.InvalidGroupMappingAutoNameTemplate, nameof(groupMappingView.AutoNameTemplate), $"Name template cannot be longer than {1024} characters");
            }
        }

        private void ValidateAddress(GroupMappingView groupMappingView)
        {
            // Any non-blank FQDN match passes address validation at once, even when the property
            // is IPAddress.
            if (!string.IsNullOrWhiteSpace(groupMappingView.FqdnMatch))
            {
                return;
            }

            IpAddressUtilities.IpRangeParsingErrorCode errorCode = default;
            int totalCountOfIps = default;

            // A mask takes precedence over From/To. Its parser's error code becomes a more
            // specific error through MappingErrorCodeToReturn.
            if (!string.IsNullOrWhiteSpace(groupMappingView.IpAddressMask))
            {
                if (IpAddressUtilities.ValidateIpMaskRange(groupMappingView.IpAddressMask, out errorCode, out totalCountOfIps))
                {
                    return;
                }

                Log.Error("IpAddressMask has invalid IP address format.");
                throw new InvalidArgumentException(MappingErrorCodeToReturn(errorCode), nameof(groupMappingView.IpAddressMask));
            }

            // Both ends must parse as IPv4 addresses. Their order is not checked here.
            if (!string.IsNullOrWhiteSpace(groupMappingView.IpAddressFrom) &&
                !string.IsNullOrWhiteSpace(groupMappingView.IpAddressTo))
            {
                if (IpAddressUtilities.GetIpAddressInt32(groupMappingView.IpAddressFrom) != null &&
                    IpAddressUtilities.GetIpAddressInt32(groupMappingView.IpAddressTo) != null)
                {
                    return;
                }

                Log.Error("IpAddressFrom or IpAddressTo has invalid IP address format.");
                throw new InvalidArgumentException(ErrorCode.InvalidGroupMappingIpAddressFormat, nameof(groupMappingView.IpAddressFrom) + " or " + nameof(groupMappingView.IpAddressTo));
            }

            // Reached only when the rule needs a condition but has no FQDN match, no mask and no
            // complete From/To pair.
            Log.Error("FQDN match and IP address conditions are null or empty in group mapping {Name}.", groupMappingView.Name);
            throw new InvalidArgumentException(ErrorCode.InvalidGroupMappingFqdnOrIpAddress, nameof(groupMappingView), "Empty condition");
        }

        private ErrorCode MappingErrorCodeToReturn(IpAddressUtilities.IpRangeParsingErrorCode errorCode)
        {
            // Parser codes with no specific mapping fall back to the generic FQDN-or-IP error.
            return errorCode switch
            {
                IpAddressUtilities.IpRangeParsingErrorCode.InvalidMaskFormat => ErrorCode.InvalidGroupMappingIpMaskFormat,
                IpAddressUtilities.IpRangeParsingErrorCode.InvalidCDRValue => ErrorCode.InvalidGroupMappingCdrFormat,
                IpAddressUtilities.IpRangeParsingErrorCode.InvalidBaseIPAddressFormat => ErrorCode.InvalidGroupMappingIpAddressFormat,
                _ => ErrorCode.InvalidGroupMappingFqdnOrIpAddress,
            };
        }

        private void ValidateGroupIds(ApplicationDbContext context, GroupMappingView groupMappingView, out string targetGroupName)
        {
            // Target and source ids go into one set, so duplicates collapse. Target 5 with sources
            // [5,7] gives {5,7}.
            var groupIds = new HashSet<int>();
            groupIds.Add(groupMappingView.TargetGroupId);
            if (groupMappingView.SourceGroupIds is { Count: > 0 })
            {
                groupIds.UnionWith(groupMappingView.SourceGroupIds);
            }
            // A null lookup result is treated as "nothing found", which leads to the not-found
            // error below.
            var result = DeviceGroupService.FindByIds(context, groupIds) ?? new List<IDeviceGroup>();
            // One group per distinct id means all exist. The target's name is then taken from the
            // result for the audit log.
            if (result.Count == groupIds.Count)
            {
                targetGroupName = result.First(x => x.Id == groupMappingView.TargetGroupId).GroupName;
            }
            else
            {
                // Lists every id the lookup did not return, target or source, in the error
                // message.
                var invalidIds = groupIds.Except(result.Select(g => g.Id)).ToList();
                var s = $"Invalid group ids for group mapping {groupMappingView.Name}: {string.Join(", ", invalidIds)}";
                Log.Error(s);
                throw new EntityNotFoundException(ErrorCode.NotFoundDeviceGroup, nameof(groupIds), s);
            }
        }

        private void ValidateDeviceTypeProperty(GroupMappingView groupMappingView, out IList<DeviceType> deviceTypes)
        {
            // Duplicate type ids are removed before lookup so the count comparison and the error
            // report work on distinct ids.
            var deviceTypeIds = groupMappingView.DeviceTypeIds.Distinct().ToList();
            deviceTypes = DeviceTypesInMemoryService.FindByIds(deviceTypeIds, false).ToList();

            // Only the first missing type id is reported in the error.
            var notFoundTypeId = deviceTypeIds.Except(deviceTypes.Select(x => x.Id)).ToList();

            if (notFoundTypeId.Any())
            {
                var failedDeviceTypeId = notFoundTypeId.First();
                throw new EntityNotFoundException(ErrorCode.GroupMappingInvalidDeviceType, "deviceTypeId", $"Invalid device type id '{failedDeviceTypeId}'");
            }

            foreach (var deviceType in deviceTypes)
            {
                // The semantic properties each type must have: IPv4 or FQDN from the match kind,
                // plus model and manufacturer when they are set. A None rule with neither passes
                // an empty list.
                var semanticTypes = new List<SemanticType>();
                if (groupMappingView.Property != MappingProperty.None)
                {
                    semanticTypes.Add((groupMappingView.Property == MappingProperty.IPAddress ? SemanticType.IPv4 : SemanticType.FQDN));
                }
                if (!string.IsNullOrEmpty(groupMappingView.Model))
                {
                    semanticTypes.Add(SemanticType.modelId);
                }
                if (!string.IsNullOrEmpty(groupMappingView.Manufacturer))
                {
                    semanticTypes.Add(SemanticType.manufacturer);
                }

                // Every selected device type must have all these semantic properties, or the whole
                // rule is rejected.
                if (!DeviceTypesService.HasSemanticProperties(semanticTypes, deviceType.Id))
                {
                    throw new InvalidArgumentException(ErrorCode.GroupMappingInvalidDeviceType, nameof(deviceType), "Device type '" + deviceType.Name + "' does not have propertiess of semantic type " + string.Join(",", semanticTypes));
                }

                // Every custom attribute property must exist on every selected device type and be
                // allowed in rules.
                if (!groupMappingView.GroupMappingPropertyList.IsNullOrEmpty())
                {
                    foreach (var propertyValue in groupMappingView.GroupMappingPropertyList!)
                    {
                        if (!DeviceTypesInMemoryService.TryGetPropertyByDeviceTypeIdAndPropertyId(deviceType.Id, propertyValue.StoredPropertyIdString, out _, true))
                        {
                            Log.Error("Invalid property {StoredPropertyIdString} specified for device type {DeviceTypeName} in group mapping", propertyValue.StoredPropertyIdString, deviceType.Name);
                            throw new InvalidArgumentException(ErrorCode.GroupMappingInvalidProperty, nameof(deviceType), $"Device type '{deviceType.Name}' does not have property {propertyValue.StoredPropertyIdString} or the property type is not an allowed type in group mapping");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets the mapping IDs that the current user is not allowed to change (source/destination groups and/or device types outside of permission scope of the user).
        /// </summary>
        ///
        /// <param name="context">Current context.</param>
        /// <param name="groupMappings">Mappings to check for read only conditions.</param>
        ///
        /// <returns>A collection of group mapping IDs that cannot be changed by the user.</returns>
        private IReadOnlyCollection<int> GetReadOnlyMappings(ApplicationDbContext context, IReadOnlyList<GroupMappingView> groupMappings)
        {
            // A set, so a rule failing both the group check and the type check appears once.
            var result = new HashSet<int>();

            // Get allowed groups for curr user
            var userAllowedDgQuery = UserRolesFilteringHelper.GetAllowedDeviceGroupsAsQuery(context, out var isNotFullAccess);

            // Group checks run only for users without full group access.
            if (isNotFullAccess)
            {
                // Gathers all source and target ids on the page so the allowed-group query runs
                // once, limited to those ids.
                var allGroupIds = groupMappings
                    .SelectMany(gm => gm.SourceGroupIds ?? [])
                    .Concat(groupMappings.Select(gm => gm.TargetGroupId))
                    .Distinct()
                    .ToList();

                // The ids from this page that the user is allowed to see.
                var availableGroups = userAllowedDgQuery.Where(ag => allGroupIds.Contains(ag.Id)).Select(ag => ag.Id).ToHashSet();

                foreach (var gm in groupMappings)
                {
                    // A rule is editable for groups only if its target is allowed and every source
                    // is allowed. A null or empty source list counts as all allowed.
                    if (availableGroups.Contains(gm.TargetGroupId))
                    {
                        if (gm.SourceGroupIds is null)
                        {
                            continue;
                        }

                        if (gm.SourceGroupIds.All(gId => availableGroups.Contains(gId)))
                        {
                            continue;
                        }
                    }

                    result.Add(gm.Id);
                    continue;
                }
            }

            // Get allowed device types for curr user
            var allowedDeviceTypes = UserRolesFilteringHelper.GetAllowedDeviceTypesAsQuery(context, out var isNotFullDtAccess);
            // Type checks run only for users without full device type access.
            if (isNotFullDtAccess)
            {
                foreach (var gm in groupMappings)
                {
                    // A rule with no types, or with a type the in-memory service cannot find, is
                    // marked read-only.
                    if (gm.DeviceTypeIds is null || gm.DeviceTypeIds.Count < 1 || gm.DeviceTypeIds.Any(tId => DeviceTypesInMemoryService.FindById(tId) is null))
                    {
                        result.Add(gm.Id);
                        continue;
                    }
                }
            }

            return result;
        }

        #region In-memory
        public void LoadGroupMappingDefinitions(ApplicationDbContext? context = null)
        {
            // Without a context, a new one comes from the factory. This lets the method run at
            // startup as well as after writes.
            if (context == null)
            {
                context = DbContextFactory.CreateNewApplicationDbContext();
            }

            //creation date descending
            var gms = GroupMappingsDatabaseService.GetAllGroupMappings(context, "CreationDate", false, 0, 0)
                .Items.Where(x => x.IsEnabled).ToDictionary(x => x.Id, x => x);
            // Link rows between rules and device types, grouped below into one list of type ids
            // per rule id.
            var deviceTypeInGroupMappings = GroupMappingsDatabaseService.GetAllDeviceTypeInGroupMappings(context).ToList();
            var groupMappingsToDeviceTypesList = new Dictionary<int, List<int>>();
            // Builds the rule-to-type lists. A rule with several types ends up in several per-type
            // lists.
            foreach (var dtgm in deviceTypeInGroupMappings)
            {
                if (!groupMappingsToDeviceTypesList.ContainsKey(dtgm.GroupMappingId))
                {
                    groupMappingsToDeviceTypesList[dtgm.GroupMappingId] = new List<int>();
                }

                groupMappingsToDeviceTypesList[dtgm.GroupMappingId].Add(dtgm.DeviceTypeId);
            }

            //if Group mapping is not in table to device types for some reason, add it to all device types
            foreach (var groupMappingId in gms.Keys.Except(groupMappingsToDeviceTypesList.Keys).ToList())
            {
                // Enabled rules with no link rows are filed under the catch-all key, so devices of
                // any type reach them last.
                groupMappingsToDeviceTypesList.Add(groupMappingId, new List<int> { allDeviceTypesFakeId });
            }

            // New collections are built for every load. The published snapshot is never changed in
            // place.
            var deviceTypeIdToGroupMappingsList = new ConcurrentDictionary<int, IReadOnlyList<GroupMappingInMemory>>();
            var groupIdsToMappingIds = new ConcurrentDictionary<int, IReadOnlyList<int>>();
            foreach (var gmPair in gms)
            {
                var gm = gmPair.Value;
                // Each rule is copied once per device type, because property ids for FQDN,
                // manufacturer and model differ between types.
                foreach (var deviceTypeId in groupMappingsToDeviceTypesList[gmPair.Key])
                {
                    if (!deviceTypeIdToGroupMappingsList.ContainsKey(deviceTypeId))
                    {
                        deviceTypeIdToGroupMappingsList[deviceTypeId] = new List<GroupMappingInMemory>();
                    }

                    // Custom attributes become property id to required value entries, which
                    // EvaluateGroupMappingForOtherConditions checks.
                    var mappingDictionary = new Dictionary<string, string>();
                    if (!gm.GroupMappingsCustomAttributes.IsNullOrEmpty())
                    {
                        mappingDictionary.AddRange(gm.GroupMappingsCustomAttributes?.ToDictionary(x => x.AttributeId, x => x.AttributeValue));
                    }

                    // The auto-name template is analyzed once here. Each per-type copy carries its
                    // own probe, and devices are batched by that probe in the background step.
                    var autoNameMacro = string.IsNullOrEmpty(gm.AutoNameTemplate) ? null : MacrosService.AnalyzeString(gm.AutoNameTemplate);

                    // The regex is built for every rule with a non-blank FqdnMatch. A match
                    // without wildcards is also kept as a plain string for the exact-match index.
                    var fqdnRegex = CreateRegexForFqdnMatching(gm.FqdnMatch, out var hasWildcard);
                    var groupMappingToAdd = new GroupMappingInMemory
                    {
                        TargetGroupId = gm.TargetGroupId,
                        SourceGroupIds = gm.SourceGroupIds == null ? null : gm.SourceGroupIds.ToHashSet(),
                        FqdnRegex = fqdnRegex,
                        IpAddressFrom = gm.IpAddressFrom,
                        IpAddressTo = gm.IpAddressTo,
                        IpAddressMask = gm.IpAddressMask,
                        GroupMappingId = gm.Id,
                        PropertyIdValueDictionary = new Dictionary<string, string>(mappingDictionary),
                        CreationDate = gm.CreationDate,
                        DeviceTypeId = deviceTypeId,
                        AutoNameMacro = autoNameMacro,
                    };
                    // FqdnString stays unset for wildcard matches, which sends them to the regex
                    // scan list instead of the exact index.
                    if (!hasWildcard)
                    {
                        groupMappingToAdd.FqdnString = gm.FqdnMatch;
                    }

                    // None rules keep the default semantic type. They match neither the IPv4 nor
                    // the FQDN branches below, so they end up in the scan list.
                    if (gm.MappingProperty != MappingProperty.None)
                    {
                        groupMappingToAdd.PropertySemanticType = gm.MappingProperty == MappingProperty.IPAddress ? SemanticType.IPv4 : SemanticType.FQDN;
                    }

                    //add the defining properties/values to propertyMatch
                    if (deviceTypeId != allDeviceTypesFakeId)
                    {
                        // Only concrete type copies get type-specific property ids. The catch-all
                        // copy gets no FQDN property id or manufacturer/model conditions.
                        if (groupMappingToAdd.PropertySemanticType == SemanticType.FQDN)
                        {
                            var fqdnPropertyDefinition = DeviceTypesService.GetDeviceTypePropertiesBySemanticType(groupMappingToAdd.PropertySemanticType, deviceTypeId);
                            // 'continue' drops this rule for this type only, and it is not added
                            // to the group index. The type's list may already exist and can stay
                            // empty.
                            if (fqdnPropertyDefinition == null)
                            {
                                Log.Error("Skipping group mapping {GroupMappingName}: cannot find semantic-type property for the Device type '{DeviceTypeId}'", gm.Name, deviceTypeId);
                                continue;
                            }

                            groupMappingToAdd.PropertyId = fqdnPropertyDefinition.FirstOrDefault().Value.FirstOrDefault()?.Id;
                        }

                        // Manufacturer becomes an ordinary property condition, using the id of
                        // this type's manufacturer semantic property.
                        if (!string.IsNullOrWhiteSpace(gm.Manufacturer))
                        {
                            var manufacturerPropertyDefinition = DeviceTypesService.GetDeviceTypePropertiesBySemanticType(SemanticType.manufacturer, deviceTypeId);
                            if (manufacturerPropertyDefinition == null)
                            {
                                Log.Error("Skipping group mapping {GroupMappingName}: cannot find semantic-type property for the Device type '{DeviceTypeId}'", gm.Name, deviceTypeId);
                                continue;
                            }

                            // Adds the manufacturer condition under the first property id found
                            // for that semantic type on this device type.
                            groupMappingToAdd.PropertyIdValueDictionary.Add(manufacturerPropertyDefinition.FirstOrDefault().Value.FirstOrDefault()?.Id!, gm.Manufacturer!);
                        }

                        // Model is handled the same way as manufacturer, through this type's model
                        // semantic property.
                        if (!string.IsNullOrWhiteSpace(gm.Model))
                        {
                            var modelPropertyDefinition = DeviceTypesService.GetDeviceTypePropertiesBySemanticType(SemanticType.modelId, deviceTypeId);
                            if (modelPropertyDefinition == null)
                            {
                                Log.Error("Skipping group mapping {GroupMappingName}: cannot find semantic-type property for the Device type '{DeviceTypeId}'", gm.Name, deviceTypeId);
                                continue;
                            }

                            groupMappingToAdd.PropertyIdValueDictionary.Add(modelPropertyDefinition.FirstOrDefault().Value.FirstOrDefault()?.Id!, gm.Model!);
                        }
                    }

                    // add it to the list per device Type Id
                    ((List<GroupMappingInMemory>)deviceTypeIdToGroupMappingsList[deviceTypeId]).Add(groupMappingToAdd);

                    //also add to groupIdsToMappingIds
                    if (groupIdsToMappingIds.ContainsKey(gm.TargetGroupId))
                    {
                        ((List<int>)groupIdsToMappingIds[gm.TargetGroupId]).Add(groupMappingToAdd.GroupMappingId);
                    }
                    else
                    {
                        // The first rule for a target group starts that group's list. Later rules
                        // are appended, so an id repeats once per device type copy.
                        groupIdsToMappingIds[gm.TargetGroupId] = new List<int>() { groupMappingToAdd.GroupMappingId };
                    }

                    // Source groups are indexed too, so the group-usage lookups see rules that
                    // read from a group as well as rules that write to it.
                    if (gm.SourceGroupIds != null)
                    {
                        foreach (var groupId in gm.SourceGroupIds)
                        {
                            if (groupIdsToMappingIds.ContainsKey(groupId))
                            {
                                ((List<int>)groupIdsToMappingIds[groupId]).Add(groupMappingToAdd.GroupMappingId);
                            }
                            else
                            {
                                groupIdsToMappingIds[groupId] = new List<int>() { groupMappingToAdd.GroupMappingId };
                            }
                        }
                    }
                }
            }

            // Three indexes per type, all holding positions in that type's sorted rule list: IPv4
            // ranges, exact FQDN strings, and everything else to scan.
            var deviceTypeIdToRangeDictionary = new Dictionary<int, IReadOnlyOverlapRangeDictionary<int>>();
            var deviceTypeIdToNonIpv4Matches = new Dictionary<int, IReadOnlyList<int>>();
            var deviceTypeIdToFqdnStringsDictionary = new Dictionary<int, IReadOnlyDictionary<string, List<int>>>();
            foreach (var gmim in deviceTypeIdToGroupMappingsList)
            {
                // Lists with more than one rule are sorted newest first. All positions recorded
                // below refer to this sorted order, and the early stops during evaluation depend
                // on it.
                if (gmim.Value.Count > 1)
                {
                    Log.Warning("There are {ValueCount} group mappings for device type {MKey}, so priority will be based on the most recently created/modified mapping.", gmim.Value.Count, gmim.Key);
                    ((List<GroupMappingInMemory>)gmim.Value).Sort((x, y) => y.CreationDate.CompareTo(x.CreationDate));
                }

                // A fresh range index, exact-string index and scan list are built for each type.
                var overlapRangeDictionary = new OverlapRangeDictionary<int>();
                var nonIpv4Matches = new List<int>();
                var fqdnStringToIndex = new ConcurrentDictionary<string, List<int>>(StringComparer.InvariantCultureIgnoreCase);
                // Position in the sorted list. It is incremented for every rule, including ones
                // that land in no index, so stored positions stay aligned.
                var currIndex = 0;
                foreach (var gm in gmim.Value)
                {
                    //process IPV4 matches
                    if (gm.PropertySemanticType == SemanticType.IPv4)
                    {
                        // These starting values are always replaced, either by the From/To parse
                        // or by the mask parse. A failed mask parse sets both to null.
                        uint? resultLower = 0;
                        uint? resultUpper = 0;
                        // Without a mask the range runs from From to To. With a mask, the first
                        // and last addresses it covers become the bounds.
                        if (gm.IpAddressMask.IsNullOrEmpty())
                        {
                            resultLower = IpAddressUtilities.GetIpAddressInt32(gm.IpAddressFrom);
                            resultUpper = IpAddressUtilities.GetIpAddressInt32(gm.IpAddressTo);
                        }
                        else
                        {
                            // A null result means the mask could not be parsed. Both bounds then
                            // stay null and the rule is logged below.
                            var parseResult = IpAddressUtilities.GetIpAdressInt32BoundaryFromRangeString(gm.IpAddressMask);

                            if (parseResult is not null)
                            {
                                resultLower = parseResult.Value.First;
                                resultUpper = parseResult.Value.Last;
                            }
                        }

                        // A rule whose range cannot be parsed is logged and left out of every
                        // index, so it never matches.
                        if (resultLower != null && resultUpper != null)
                        {
                            overlapRangeDictionary.AddRange(resultLower.Value, resultUpper.Value, currIndex);
                        }
                        else
                        {
                            Log.Error("Unable to parse the ip address range for mapping id {MappingGroupMappingId}", gm.GroupMappingId);
                        }
                    }
                    //process fqdn strings with no wildcards for better in-memory performance
                    else if (gm.PropertySemanticType == SemanticType.FQDN && gm.FqdnRegex != null && !gm.FqdnString.IsNullOrEmpty())
                    {
                        if (fqdnStringToIndex.ContainsKey(gm.FqdnString!))
                        {
                            fqdnStringToIndex[gm.FqdnString!].Add(currIndex);
                        }
                        else
                        {
                            fqdnStringToIndex.TryAdd(gm.FqdnString!, new List<int>() { currIndex });
                        }
                    }
                    else
                    {
                        // Wildcard FQDN rules, None rules, and FQDN rules without a regex are
                        // scanned one by one during evaluation.
                        nonIpv4Matches.Add(currIndex);
                    }

                    // Incremented in every branch so the next rule gets the next list position.
                    currIndex++;
                }

                // The range tree is finalized after all ranges are added and before any Lookup.
                // Types with no IP rules still get an empty index.
                overlapRangeDictionary.BuildTree();
                //regardless of whether we use the above in-memory dictionary, set the non ipv4 regardless, so we don't have to do any if statement checks
                deviceTypeIdToRangeDictionary[gmim.Key] = overlapRangeDictionary;
                //FQDN strings with no regex
                deviceTypeIdToFqdnStringsDictionary[gmim.Key] = fqdnStringToIndex;
                //everything else
                deviceTypeIdToNonIpv4Matches[gmim.Key] = nonIpv4Matches;
            }

            // The new snapshot is published in one step. Evaluations already holding the old
            // reference finish on the old data.
            var newData = new GroupMappingsData(groupIdsToMappingIds, deviceTypeIdToGroupMappingsList, deviceTypeIdToRangeDictionary, deviceTypeIdToFqdnStringsDictionary, deviceTypeIdToNonIpv4Matches);
            Interlocked.Exchange(ref groupMappingsData, newData);
        }

        /// <summary>
        /// Builds an anchored, case-insensitive regex in which '*' in the match string stands for
        /// any run of characters, and reports whether a '*' was found.
        /// </summary>
        private static Regex? CreateRegexForFqdnMatching(string? fqdnMatch, out bool hasWildcard)
        {
            var wildcardExist = false;
            if (!string.IsNullOrWhiteSpace(fqdnMatch))
            {
                // Escaping turns every regex metacharacter literal. '*' becomes the pair "\*", and
                // the loop then rewrites that pair to ".*".
                var escapedMatch = Regex.Escape(fqdnMatch);
                // The buffer is two characters longer than the escaped text, for '^' at the start
                // and '$' at the end. Each source character moves one position right.
                var result = string.Create(escapedMatch.Length + 2, escapedMatch, (buffer, source) =>
                {
                    buffer[0] = '^';
                    buffer[^1] = '$';
                    for (var i = 0; i < source.Length; i++)
                    {
                        var currChar = source[i];
                        // A backslash followed by '*' is written as '.', and the next iteration
                        // copies the '*'. So "*.lab.local" escapes to "\*\.lab\.local" and becomes
                        // "^.*\.lab\.local$".
                        if (i != (source.Length - 1) && currChar == '\\' && source[i + 1] == '*')
                        {
                            buffer[i + 1] = '.';
                            wildcardExist = true;
                        }
                        else
                        {
                            buffer[i + 1] = currChar;
                        }
                    }
                });
                hasWildcard = wildcardExist;
                // Compiled, case-insensitive, and limited by a match timeout from
                // MSParameterInfo.RegexMatchTimeoutInMs.
                return new Regex(result, RegexOptions.IgnoreCase | RegexOptions.Compiled, TimeSpan.FromMilliseconds(MSParameterInfo.RegexMatchTimeoutInMs));
            }
            // Null or blank input gives no regex and no wildcard. The caller then sees neither an
            // exact string nor a regex.
            hasWildcard = wildcardExist;
            return null;
        }

        #endregion

        #region Background processing

        /// <summary>
        /// Applies one batch of results to the cache. It groups additions and removals by group, so
        /// each group gets one bulk call, and then applies auto-names.
        /// </summary>
        private async Task BufferedGroupMappingUpdateProcessingAsync(IReadOnlyList<GroupMappingResult> mappingResults, Func<ApplicationDbContext> dbContextFactory, CancellationToken cancellationToken)
        {
            var sw = Stopwatch.StartNew();
            Log.Debug("{MappingResultsCount} mapping results to process in batch", mappingResults.Count);

            // Group id to device ids to remove, and group id to device ids to add. Auto-name
            // probes map to the devices they name.
            var deviceIdsToRemove = new Dictionary<int, List<int>>();
            var deviceIdsToAdd = new Dictionary<int, List<int>>();
            var macroProbes = new Dictionary<IMacroProbe, List<int>>();
            foreach (var mappingResult in mappingResults)
            {
                // Current membership is read when the batch is processed, not when the device was
                // evaluated.
                var currentGroupIds = CacheManager.GetCacheManagerDeviceGroup().GetAllGroupIdsForDevice(mappingResult.DeviceId);
                if (mappingResult.MoveDeviceToGroupId is { } newGroupId)
                {
                    // A device is added only if it is not already in the target group.
                    if (!currentGroupIds.Contains(newGroupId))
                    {
                        if (!deviceIdsToAdd.TryGetValue(newGroupId, out var list1))
                        {
                            deviceIdsToAdd[newGroupId] = new List<int> { mappingResult.DeviceId };
                        }
                        else
                        {
                            list1.Add(mappingResult.DeviceId);
                        }
                    }

                    // The device is removed from every other group it is in. For example, a device
                    // in {2,9} with target 9 is removed from 2 and not re-added to 9.
                    foreach (var currentGroupId in currentGroupIds)
                    {
                        if (currentGroupId != newGroupId)
                        {
                            if (!deviceIdsToRemove.TryGetValue(currentGroupId, out var list))
                            {
                                deviceIdsToRemove[currentGroupId] = new List<int> { mappingResult.DeviceId };
                            }
                            else
                            {
                                list.Add(mappingResult.DeviceId);
                            }
                        }
                    }

                    // Devices are grouped by probe object, so one rule copy's probe serves all its
                    // devices in the batch.
                    if (mappingResult.AutoNameMacro is not null)
                    {
                        if (!macroProbes.TryGetValue(mappingResult.AutoNameMacro, out var names))
                        {
                            names = new List<int>();
                            macroProbes.Add(mappingResult.AutoNameMacro, names);
                        }
                        names.Add(mappingResult.DeviceId);
                    }
                }
            }

            // Removals run before additions. A group id appears in only one of the two maps for a
            // given device, so the order does not undo its own target.
            foreach (var remove in deviceIdsToRemove)
            {
                var groupId = remove.Key;
                var deviceIds = remove.Value;

                CacheManager.GetCacheManagerDeviceGroup().RemoveDevicesFromGroup(deviceIds, groupId);
            }

            // Additions are bulk calls per target group.
            foreach (var add in deviceIdsToAdd)
            {
                var groupId = add.Key;
                var deviceIds = add.Value;

                CacheManager.GetCacheManagerDeviceGroup().AddDevicesToGroup(deviceIds, groupId);
            }

            // The auto-name is written as a synthetic name update on each device after group
            // changes are applied.
            foreach (var item in macroProbes)
            {
                var (macroProbe, deviceIds) = item;
                // Templates with macros are resolved per device and awaited one device at a time.
                if (macroProbe.HasMacros)
                {
                    foreach (var deviceId in deviceIds)
                    {
                        var name = await macroProbe.ResolveMacrosForDeviceAsync(deviceId);
                        CacheManager.GetCacheManagerDevice().UpdateDeviceState(deviceId, null, new SyntheticDTO { Name = name });
                    }
                }
                else
                {
                    // no macros, just a constant, no need for resolution
                    foreach (var deviceId in deviceIds)
                    {
                        // A template without macros gives every device the same literal name.
                        CacheManager.GetCacheManagerDevice().UpdateDeviceState(deviceId, null, new SyntheticDTO { Name = macroProbe.StringWithMacros });
                    }
                }
            }
            Log.Debug("{MappingResultsCount} mapping results processed in {SwElapsedMilliseconds} ms.", mappingResults.Count, sw.ElapsedMilliseconds);
        }

        #endregion
        #endregion

        public void EnableDisableGroupMappings(ApplicationDbContext context, List<int> groupMappingIds, bool enable)
        {
            // Null is rejected before anything is changed.
            if (groupMappingIds == null)
            {
                Log.Error("Input list of group mapping Ids is null.");
                throw new InvalidArgumentException(ErrorCode.InvalidGroupMappingId, nameof(groupMappingIds));
            }

            // Returns the rules it toggled. Fewer rules than ids means some ids were not found.
            var groupMappings = GroupMappingsDatabaseService.EnableDisableGroupMappings(context, groupMappingIds, enable);

            // The missing ids are logged and returned in the error message as a comma-separated
            // list.
            if (groupMappings.Count != groupMappingIds.Count)
            {
                var notFoundIds = (groupMappingIds.Except(groupMappings.Select(x => x.Id))).ToCommaSeparated();
                Log.Error("Fail to toggle enable/disable part of group mappings because group mappings: {FailedIds} could not be found", notFoundIds);
                throw new InvalidArgumentException(ErrorCode.InvalidGroupMappingId, nameof(groupMappingIds), "Fail to toggle enable/disable part of group mappings because group mappings: " + notFoundIds + " could not be found");
            }

            // Only enabled rules are loaded into the snapshot, so the reload and re-run below make
            // the toggle take effect for devices.
            AuditLoggingService.GroupMappingsActiveToggled(groupMappings, enable);

            //Load these back as they could have changes that we'll need to use
            LoadGroupMappingDefinitions(context);

            //Apply the Group mappings off the thread so the API call can terminate before a potentially long operation
            Task.Run(ExecuteGroupMappingForAllDevices);
        }

        public int GetGroupMappingHighestIndex(ApplicationDbContext context, string nameSubstring)
        {
            // Null is rejected, but an empty substring is passed on to the database service.
            if (nameSubstring == null)
            {
                Log.Error("Input group mapping name is null.");
                throw new InvalidArgumentException(ErrorCode.NullGroupMappingName, nameof(nameSubstring));
            }
            return GroupMappingsDatabaseService.GetGroupMappingHighestIndex(context, nameSubstring);
        }

        public bool IsGroupIdUsedByAnyMapping(int groupId)
        {
            // Answers from the in-memory snapshot. It reflects enabled rules as of the last load,
            // in either a source or a target role.
            return groupMappingsData.GroupIdsUsedByMappings.ContainsKey(groupId);
        }

        public async Task<(Dictionary<int, string>, int)> GetGroupMappingsWithGroupIdsAsync(ApplicationDbContext context, List<int> groupIds, int take)
        {
            //get maps which use these group IDs as source/destination
            var data = groupMappingsData;
            // A set, because one rule can be listed under several groups and repeated once per
            // device type copy. For example, groups 3 and 4 with rules {10,11} and {11,12} give
            // {10,11,12}.
            var hs = new HashSet<int>();
            foreach (var groupId in groupIds)
            {
                if (data.GroupIdsUsedByMappings.ContainsKey(groupId))
                {
                    hs.UnionWith(data.GroupIdsUsedByMappings[groupId]);
                }
            }
            // Takes up to 'take' ids in the set's own order. Only those ids are resolved to names.
            var results = hs.Take(take).ToList();
            //transform to a dictionary of IDs to names
            var retDictionary = await GroupMappingsDatabaseService.GetGroupMappingNamesAsync(context, results);
            // The count returned is the number of distinct rules found, which can be larger than
            // the number of names returned.
            return (retDictionary, hs.Count);
        }
    }
}
