/*
 * Stores and reads property-based group mapping rules through an Entity Framework context that
 * each caller passes in, along with their device type links and custom attribute rows. Update,
 * delete, enable/disable and lookup by id all go through GetEditableGroupMappings, which uses the
 * injected role helper to drop mappings whose device types or groups the current user may not
 * access. Writes save twice when new mappings need their generated keys before child rows can
 * point at them. The paged readers load related data eagerly and without tracking.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Dratavo.Connect.Common.Extensions;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures;
using Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities;
using Dratavo.Connect.ManagementServer.DataStructures.Settings;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.Services.Database.QueryBuilders;
using Dratavo.Connect.ManagementServer.Services.GroupMappings;
using Dratavo.Connect.ManagementServer.Utilities.Pagination;
using SqExpress;
using Dratavo.Connect.ManagementServer.Services.Database.Helpers;
using Dratavo.Connect.ManagementServer.WebEntities;

namespace Dratavo.Connect.ManagementServer.Services.Database
{
    public class GroupMappingsDatabaseService : IGroupMappingsDatabaseService
    {
        /// <summary>
        /// Logger tagged with the declaring type; it falls back to this class when reflection
        /// yields no method.
        /// </summary>
        private static readonly Serilog.ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()?.DeclaringType ?? typeof(GroupMappingsDatabaseService));

        /// <summary>
        /// Role filtering source, used only by GetEditableGroupMappings.
        /// </summary>
        private readonly IUserRolesFilteringHelper userRolesFilteringHelper;

        public GroupMappingsDatabaseService(IUserRolesFilteringHelper userRolesFilteringHelper)
        {
            this.userRolesFilteringHelper = userRolesFilteringHelper;
        }

        /// <summary>
        /// Returns the requested mappings the current user may change. A mapping that doesn't exist
        /// and one the user may not touch are treated alike: both are simply absent from the
        /// result. When neither restriction flag is set, every requested mapping that exists is
        /// returned.
        /// </summary>
        private IEnumerable<PropertyBasedGroupMaping> GetEditableGroupMappings(ApplicationDbContext context, List<int> mappingIds)
        {
            // Kept as a query of ids so it can be composed into the database filter below as well
            // as enumerated in memory.
            var allowedDeviceGroupIds = userRolesFilteringHelper
                .GetAllowedDeviceGroupsAsQuery(context, out var groupAccessIsRestricted)
                .Select(group => group.Id);

            var allowedDeviceTypes = userRolesFilteringHelper.GetAllowedDeviceTypesAsQuery(context, out var typeAccessIsRestricted);

            var query = context.PropertyBasedGroupMappings.Where(m => mappingIds.Contains(m.Id));

            // All() over an empty collection is true, so a mapping with no device types passes
            // this filter even under restricted type rights.
            if (typeAccessIsRestricted)
            {
                query = query.Where(m => m.DeviceTypesInGroupMapping.All(t => allowedDeviceTypes.Any(x => x.Id == t.DeviceTypeId)));
            }

            if (groupAccessIsRestricted)
            {
                // Restricted group rights: keep only rules whose target group is allowed and whose
                // source groups are all allowed. The source check runs in memory after ToList, so
                // SourceGroupIds is tested on loaded entities. An empty or null source list
                // passes. The device type filter above is already part of the query.
                return query.Where(m => allowedDeviceGroupIds.Contains(m.TargetGroupId)).ToList().Where(m => m.SourceGroupIds.IsNullOrEmpty() || m.SourceGroupIds.All(s => allowedDeviceGroupIds.Contains(s))).ToList();
            }

            return query.ToList();
        }

        /// <inheritdoc />
        public void CreateMultipleGroupMappings(ApplicationDbContext context, List<CreateMultipleGroupMappingsPack> groupMappingsContainer)
        {
            // Adds only the mapping entities; their device type and attribute children are added
            // after the first save.
            context.PropertyBasedGroupMappings.AddRange(groupMappingsContainer.Select(x => x.GroupMapping).ToList());

            // Saves first so each new mapping has its Id assigned before that Id is written as the
            // foreign key on its child rows.
            context.SaveChanges();
            foreach (var group in groupMappingsContainer)
            {
                // A null device type list or a null attribute list is skipped by the helpers, so a
                // pack may omit either.
                CreateDeviceTypeInGroupMappings(context, group.GroupMapping.Id, group.DeviceTypesIds);
                CreateCustomAttributeMappings(context, group.GroupMapping.Id, group.CustomAttributes);
            }

            // The second save persists the child rows queued in the loop.
            context.SaveChanges();
        }

        /// <inheritdoc />
        public PaginatedItems<PropertyBasedGroupMaping> GetAllGroupMappings(ApplicationDbContext context, string sortProperty, bool sortAsc, int skip, int take)
        {
            // Sort keys that name a related entity are rewritten for Paginate: the navigation
            // property goes in sortProperty and the field to sort on in sortMethodPropertyType,
            // with sortRule set. Example: "targetGroupName" becomes targetGroup sorted by
            // GroupName. Any other key, or null, is passed through unchanged with sortRule false.
            var sortRule = false;
            var sortMethodPropertyType = "";

            if (sortProperty != null && sortProperty.Equals("targetGroupName"))
            {
                sortProperty = "targetGroup";
                sortMethodPropertyType = "GroupName";
                sortRule = true;
            }
            else if (sortProperty != null && sortProperty.Equals("createdBy"))
            {
                sortProperty = "createdByUser";
                sortMethodPropertyType = "UserName";
                sortRule = true;
            }

            return context.PropertyBasedGroupMappings
                .Include(x => x.GroupMappingsCustomAttributes)
                .ThenInclude(x => x.StoredProperty)
                .Include(x => x.TargetGroup) // Eager load the much needed properties
                .Include(x => x.DeviceTypesInGroupMapping)
                .Include(x => x.CreatedByUser)
                .AsNoTracking()
                .Paginate(skip, take, null, sortProperty, sortAsc, sortRule, sortMethodPropertyType);
        }

        /// <inheritdoc />
        public PaginatedItems<PropertyBasedGroupMaping> GetGroupMappingsSortedOnCustomProperty(ApplicationDbContext context, bool sortAsc, string sortProperty, int skip, int take)
        {
            var query = context.PropertyBasedGroupMappings
                .Include(x => x.GroupMappingsCustomAttributes)
                .ThenInclude(x => x.StoredProperty)
                .Include(x => x.TargetGroup) // Eager load the much needed properties
                .Include(x => x.DeviceTypesInGroupMapping)
                .Include(x => x.CreatedByUser)
                .AsNoTracking();

            // Only attribute rows with this id take part in the join, so each mapping is matched
            // against at most its values for that attribute.
            var customAttributes = context.GroupMappingCustomAttributes.Where(x => x.AttributeId == sortProperty);

            // The left join keeps every mapping once, paired with its first matching attribute or
            // null. globalOrder is 0 without the attribute and 1 with it.
            var groupMappingQuery = query.GroupJoin(customAttributes,
                    groupMapping => groupMapping.Id,
                    customAttribute => customAttribute.MappingId,
                    (groupMapping, customAttribute) =>
                        new
                        {
                            groupMapping, customAttribute = customAttribute.FirstOrDefault()
                        })
                .Select(x => new
                {
                    x.groupMapping,
                    x.customAttribute,
                    globalOrder = x.customAttribute != null ? 1 : 0
                });
            // Counted before ordering and paging, so TotalCount covers all mappings, including
            // those without the attribute.
            var count = groupMappingQuery.Count();
            // globalOrder is always ascending, so mappings lacking the attribute come first in
            // both directions; only the attribute value order flips. Example: skip 10, take 5
            // returns rows 11 to 15 of that combined order.
            groupMappingQuery = sortAsc
                ? groupMappingQuery.OrderBy(x => x.globalOrder).ThenBy(x => x.customAttribute.AttributeValue)
                : groupMappingQuery.OrderBy(x => x.globalOrder).ThenByDescending(x => x.customAttribute.AttributeValue);
            var allGroupMappingsList = groupMappingQuery
                .Skip(skip)
                .Take(take)
                .Select(x => x.groupMapping)
                .ToList();

            return new PaginatedItems<PropertyBasedGroupMaping>
            {
                Items = allGroupMappingsList,
                TotalCount = count
            };
        }

        /// <inheritdoc />
        public async Task<DataPage<PropertyBasedGroupMaping>> GetAllGroupMappingsAsync(
            ApplicationDbContext context,
            FilterExBoolBase searchFilter,
            string sortProperty,
            bool sortAsc,
            int skip,
            int take,
            UserAllRolesQuery tUserRoles,
            IReadOnlyList<int> id)
        {
            // Filtering, sorting, paging and role restriction by tUserRoles are all left to the
            // query builder; this method only forwards its arguments.
            return await GroupMappingDataQueryBuilder
                .GetAllGroupMappingsAsync(context, searchFilter, sortProperty, sortAsc, skip, take, tUserRoles, id);
        }

        /// <summary>
        /// Finds mappings that have at least one custom attribute linked to any of the given stored
        /// property ids.
        /// </summary>
        public async Task<(int Count, List<PropertyBasedGroupMaping> Entities)> GetGroupMappingsByStoredPropertyIdsAsync(
            ApplicationDbContext context,
            List<int> ids,
            int? take = null)
        {
            // Distinct collapses mappings linked through several matching attributes, so each is
            // counted once.
            var mappingIdsQuery = context.GroupMappingCustomAttributes
                .Where(x => x.StoredPropertyId != null && ids.Contains(x.StoredPropertyId.Value))
                .Select(x => x.MappingId)
                .Distinct();

            var mappingsQuery = context.PropertyBasedGroupMappings
                .Where(x => mappingIdsQuery.Contains(x.Id));

            if (take.HasValue)
            {
                // first count, then page 
                var total = await mappingsQuery.CountAsync();

                // No ordering is applied, so which mappings fall into the first take is left to
                // the database.
                var page = await mappingsQuery
                    .Take(take.Value)
                    .ToListAsync();

                return (total, page);
            }
            else
            {
                // Without take the whole match is loaded and its size doubles as the count.
                var list = await mappingsQuery.ToListAsync();
                return (list.Count, list);
            }
        }

        /// <inheritdoc />
        public PropertyBasedGroupMaping UpdateGroupMapping(ApplicationDbContext context, int groupMappingId, PropertyBasedGroupMaping groupMapping, List<GroupMappingsCustomAttribute> attributeList, List<int> deviceTypeIds)
        {
            // Goes through the editable filter, so a mapping the user may not change is handled as
            // if it didn't exist.
            var editableList = GetEditableGroupMappings(context, new List<int>
            {
                groupMappingId
            });

            var existingGroupMaping = editableList.FirstOrDefault();

            if (existingGroupMaping == null)
            {
                // Null tells the caller the mapping is missing or not editable; nothing has been
                // changed.
                return null;
            }

            // Copies the rule fields onto the tracked entity; IsEnabled and the creator are not
            // among them and keep their stored values.
            existingGroupMaping.Name = groupMapping.Name;
            existingGroupMaping.MappingProperty = groupMapping.MappingProperty;
            existingGroupMaping.IpAddressFrom = groupMapping.IpAddressFrom;
            existingGroupMaping.IpAddressTo = groupMapping.IpAddressTo;
            existingGroupMaping.IpAddressMask = groupMapping.IpAddressMask;
            existingGroupMaping.FqdnMatch = groupMapping.FqdnMatch;
            existingGroupMaping.TargetGroupId = groupMapping.TargetGroupId;
            existingGroupMaping.SourceGroupIds = groupMapping.SourceGroupIds;
            existingGroupMaping.Manufacturer = groupMapping.Manufacturer;
            existingGroupMaping.Model = groupMapping.Model;
            existingGroupMaping.AutoNameTemplate = groupMapping.AutoNameTemplate;

            //Delete existing device type-mapping and device type-group mappings
            DeleteDeviceTypeInGroupMappings(context, new List<int> { existingGroupMaping.Id });
            // Children are replaced rather than merged: every existing device type link and
            // attribute row for this mapping is removed, then the passed lists are added.
            DeleteCustomAttributesGroupMapping(context, new List<int> { existingGroupMaping.Id });

            //Recreate device type-mapping and device type-group mappings
            CreateDeviceTypeInGroupMappings(context, existingGroupMaping.Id, deviceTypeIds);

            // A null or empty attribute list leaves the mapping with no custom attributes after
            // the delete above.
            if (!attributeList.IsNullOrEmpty())
            {
                CreateCustomAttributeMappings(context, existingGroupMaping.Id, attributeList);
            }

            // One save commits the field changes and the new child rows together.
            context.SaveChanges();
            return existingGroupMaping;
        }

        /// <inheritdoc />
        public IEnumerable<PropertyBasedGroupMaping> DeleteGroupMappings(ApplicationDbContext context, List<int> groupMappingIds)
        {
            // Materialised once so the count check and the removal act on the same set.
            var result = GetEditableGroupMappings(context, groupMappingIds).ToList();
            // Duplicates in the request are ignored by comparing against distinct ids. Example:
            // ids [1, 2, 2, 5] with 1 and 2 editable gives 2 against 3, so 5 is logged as invalid.
            if (result.Count != groupMappingIds.Distinct().Count())
            {
                var invalidIds = groupMappingIds.Distinct().Except(result.Select(x => x.Id)).ToList();
                Log.Error("Invalid group mapping Id(s): {Join}", string.Join(",", invalidIds));
                // Any missing or forbidden id aborts the whole batch: nothing is removed and the
                // caller gets null.
                return null;
            }

            context.PropertyBasedGroupMappings.RemoveRange(result);

            context.SaveChanges();
            return result;
        }

        /// <inheritdoc />
        public IEnumerable<PropertyBasedGroupMaping> GetGroupMappingsFromIds(ApplicationDbContext context, IEnumerable<int> groupMappingIds)
        {
            // A null id list yields an empty list instead of querying.
            return groupMappingIds == null ? new List<PropertyBasedGroupMaping>() : GetEditableGroupMappings(context, groupMappingIds.ToList());
        }

        /// <inheritdoc />
        public IEnumerable<DeviceTypeInGroupMapping> GetAllDeviceTypeInGroupMappings(ApplicationDbContext context)
        {
            // Returns the set as a query; callers filtering it further compose onto the database
            // query.
            return context.DeviceTypesInGroupMappings.AsQueryable();
        }

        /// <inheritdoc />
        public IList<PropertyBasedGroupMaping> EnableDisableGroupMappings(ApplicationDbContext context, IEnumerable<int> groupMappingIds, bool enable)
        {
            // Unlike delete, ids that are missing or not editable are skipped silently, and only
            // the mappings found are switched.
            var groupMappings = GetEditableGroupMappings(context, groupMappingIds.ToList()).ToList();

            groupMappings.ForEach(x => x.IsEnabled = enable);

            context.SaveChanges();
            return groupMappings.ToList();
        }

        /// <inheritdoc />
        public int GetGroupMappingHighestIndex(ApplicationDbContext context, string nameSubstring)
        {
            // Returns the largest number that follows nameSubstring in existing mapping names, or
            // -1 if none parses.
            nameSubstring = nameSubstring.Trim();

            // Retrieve all group mappings that have a well formed name (Properties_Name_Index)
            var allValidNamingGroupMappings = context.PropertyBasedGroupMappings
                .Where(x => x.Name.StartsWith(nameSubstring))
                .Select(x => x.Name);

            var maxIndex = -1;
            foreach (var groupMappingName in allValidNamingGroupMappings)
            {
                // Example: nameSubstring "Rule" and names "Rule 3", "Rule 12" and "Rule x" give
                // "3", "12" and "x"; the parsed maximum is 12 and "x" is ignored.
                var index = groupMappingName.IndexOf(nameSubstring, StringComparison.Ordinal);
                // If the substring isn't found, the whole name is tried as a number.
                var indexString = index < 0 ? groupMappingName : groupMappingName.Remove(index, nameSubstring.Length).Trim();
                if (int.TryParse(indexString, out var value))
                {
                    maxIndex = value > maxIndex ? value : maxIndex;
                }
            }

            return maxIndex;
        }

        /// <inheritdoc />
        public List<int> GetAllGroupMappingIds(ApplicationDbContext context)
        {
            // Unfiltered by user rights: every stored mapping id is returned.
            return context.PropertyBasedGroupMappings.Select(x => x.Id).ToList();
        }

        /// <summary>
        /// Queues one link row per device type id; duplicate ids in the list produce duplicate
        /// rows. Nothing is saved here.
        /// </summary>
        private void CreateDeviceTypeInGroupMappings(ApplicationDbContext context, int groupMappingId, List<int> deviceTypeIds)
        {
            if (deviceTypeIds == null)
            {
                return;
            }

            foreach (var deviceTypeId in deviceTypeIds)
            {
                var deviceTypeInGroupMapping = new DeviceTypeInGroupMapping
                {
                    GroupMappingId = groupMappingId,
                    DeviceTypeId = deviceTypeId
                };

                context.DeviceTypesInGroupMappings.Add(deviceTypeInGroupMapping);
            }
        }

        private void CreateCustomAttributeMappings(ApplicationDbContext context, int groupMappingId, List<GroupMappingsCustomAttribute> customAttributeList)
        {
            if (customAttributeList == null)
            {
                return;
            }

            // Points each passed attribute at the mapping, so the caller's objects are changed and
            // become tracked additions.
            customAttributeList.ForEach(x => x.MappingId = groupMappingId);
            context.GroupMappingCustomAttributes.AddRange(customAttributeList);
        }

        private void DeleteDeviceTypeInGroupMappings(ApplicationDbContext context, List<int> groupMappingIds)
        {
            // Removes all device type links of the given mappings through the context's
            // DeleteWhere helper.
            context.DeleteWhere<DeviceTypeInGroupMapping>(x => groupMappingIds.Distinct().Contains(x.GroupMappingId));
        }

        private void DeleteCustomAttributesGroupMapping(ApplicationDbContext context, List<int> mappingIds)
        {
            // Removes all custom attribute rows of the given mappings through the same helper.
            context.DeleteWhere<GroupMappingsCustomAttribute>(x => mappingIds.Distinct().Contains(x.MappingId));
        }

        /// <summary>
        /// Maps id to name for the requested ids that exist; unknown ids are just absent from the
        /// dictionary.
        /// </summary>
        public async Task<Dictionary<int, string>> GetGroupMappingNamesAsync(ApplicationDbContext context, List<int> mappingIdsToTake)
        {
            var mappings = context.PropertyBasedGroupMappings
                .Where(mapping => mappingIdsToTake.Contains(mapping.Id));

            return await mappings.ToDictionaryAsync(
                mapping => mapping.Id,
                mapping => mapping.Name);
        }

        /// <summary>
        /// Returns untracked attribute lists keyed by mapping id, each with its stored property
        /// loaded; a mapping without attributes maps to an empty list.
        /// </summary>
        public Task<Dictionary<int, List<GroupMappingsCustomAttribute>>> GetCustomAttributesForMappings(ApplicationDbContext context, List<int> mappingIds)
        {
            return context.PropertyBasedGroupMappings
                .AsNoTracking()
                .Include(x => x.GroupMappingsCustomAttributes)
                .ThenInclude(x => x.StoredProperty)
                .Where(x => mappingIds.Contains(x.Id))
                .ToDictionaryAsync(
                    x => x.Id, 
                    x => x.GroupMappingsCustomAttributes.ToList());
        }
    }
}
