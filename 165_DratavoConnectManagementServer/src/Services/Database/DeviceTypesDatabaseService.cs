/*
 * Stores and reads device types, their stored properties and DTD packages through Entity Framework
 * contexts that callers pass into each method. Before a device-type write, the code asks the
 * injected user-roles helper whether the current user may touch those ids. Writes to stored
 * properties go through one semaphore and keep each affected device type's
 * StoredPropertyJsonProfile JSON in step with the StoredProperty rows and their link tables. Reads
 * build a filtered, paged query and then turn the rows into view objects, resolving device types
 * through a caller-supplied cache function in which a null id stands for the root device type.
 * SetRootDeviceTypeId has to be called before a batch creates group stored properties that have no
 * device types. The DTD methods use a separate context and truncate the table before each insert.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Serilog;
using Dratavo.Connect.Common.Definitions.DataTypes;
using Dratavo.Connect.Common.Extensions;
using Dratavo.Connect.ProtocolDefinitions.Models.Actions;
using Dratavo.Connect.ProtocolDefinitions.Models.Profile;
using Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.Database.DeviceTypeDefinition;
using Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.Connect.ManagementServer.Services.Database.Helpers;
using Dratavo.Connect.ManagementServer.Services.Database.QueryBuilders;
using Dratavo.Connect.ManagementServer.Utilities.Pagination;
using Dratavo.Connect.ManagementServer.WebEntities;

namespace Dratavo.Connect.ManagementServer.Services.Database;

/// <summary>
/// Holds no entity state of its own. Every call works on the context it is given, and the only
/// shared fields are the semaphore, the root device type id and the static logger.
/// </summary>
public class DeviceTypesDatabaseService : IDeviceTypesDatabaseService
{
    /// <summary>
    /// The helper passed in here is the only source of the per-user access checks made in this
    /// class.
    /// </summary>
    public DeviceTypesDatabaseService(IUserRolesFilteringHelper userRolesFilteringHelper)
    {
        this.UserRolesFilteringHelper = userRolesFilteringHelper;
    }

    /// <summary>
    /// Decides whether a device type id, or a set of ids, is visible to the current user. It also
    /// supplies the allowed-types query and the display-by-groups flag that GetStoredProperties
    /// uses.
    /// </summary>
    private IUserRolesFilteringHelper UserRolesFilteringHelper { get; }

    /// <summary>
    /// Returns the DbSet itself with no role filtering, so each enumeration of the result runs a
    /// new database query.
    /// </summary>
    public IEnumerable<DeviceType> GetAllDeviceTypes(ApplicationDbContext context)
    {
        return context.DeviceTypes;
    }

    /// <summary>
    /// Matches on InternalId only and returns null when no row matches. No access check is made
    /// here.
    /// </summary>
    public DeviceType? FindByInternalId(ApplicationDbContext context, string internalId)
    {
        return context.DeviceTypes.FirstOrDefault(c => c.InternalId == internalId);
    }

    /// <summary>
    /// Find looks among tracked entities first and then queries by primary key. An
    /// InvalidOperationException from it becomes a null result, so callers handle a failure the
    /// same way as a missing row.
    /// </summary>
    private DeviceType? FindById(ApplicationDbContext context, int id)
    {
        try
        {
            return context.DeviceTypes.Find(id);
        }
        catch (InvalidOperationException)
        {
            return null;
        }
    }

    /// <summary>
    /// A null profile returns null and nothing is saved. Otherwise the new type is stored active,
    /// with no parent, and saved at once, so any key the database generates is set on the returned
    /// entity.
    /// </summary>
    public DeviceType? AddDeviceType(ApplicationDbContext context, IProfileRepresentation? deviceProfile, bool isAbstract, RemoteControlCapability remoteControlCapability, string? remoteControlTemplate)
    {
        if (deviceProfile != null)
        {
            var deviceType = new DeviceType
            {
                InternalId = deviceProfile.Id,
                Name = deviceProfile.Name,
                Deactivated = false,
                DeviceJsonProfile = ProfileRepresentation.Serialize(deviceProfile as ProfileRepresentation),
                IsAbstract = isAbstract,
                ParentId = null,
                RemoteControlCapability = remoteControlCapability,
                RemoteControlTemplate = remoteControlTemplate
            };

            context.DeviceTypes.Add(deviceType);
            context.SaveChanges();
            return deviceType;
        }

        return null;
    }

    /// <summary>
    /// The row is loaded first and the access check comes second; a denied id throws
    /// System.UnauthorizedAccessException whether or not the row exists. Profile fields change only
    /// when both the row and the profile are present, and the protocol link step below runs on its
    /// own.
    /// </summary>
    public void UpdateDeviceType(ApplicationDbContext context, int deviceTypeId, IProfileRepresentation? deviceProfile,
        bool isAbstract, RemoteControlCapability remoteControlCapability, string? remoteControlTemplate,
        ProtocolCredentialType? credentialType = null, ProtocolDefinition? protocol = null)
    {
        DeviceType? deviceType = FindById(context, deviceTypeId);
        if (!UserRolesFilteringHelper.CheckDeviceTypeIdIsAllowed(context, deviceTypeId))
        {
            throw new System.UnauthorizedAccessException("Current user has no access to this device type");
        }

        if (deviceType != null && deviceProfile != null)
        {
            deviceType.Name = deviceProfile.Name;
            deviceType.InternalId = deviceProfile.Id;
            // The profile is stored as JSON text on the row. The cast to the concrete
            // ProfileRepresentation is what Serialize accepts.
            deviceType.DeviceJsonProfile = ProfileRepresentation.Serialize(deviceProfile as ProfileRepresentation);

            deviceType.IsAbstract = isAbstract;
            deviceType.RemoteControlCapability = remoteControlCapability;
            deviceType.RemoteControlTemplate = remoteControlTemplate;
            // A null credentialType is stored as the enum's default value, so leaving the argument
            // out resets the field rather than keeping its old value.
            deviceType.CredentialType = credentialType.GetValueOrDefault();

            context.SaveChanges();
        }

        if (protocol != null)
        {
            // A link row is added only when no row already pairs this protocol with this type, so
            // calling again with the same protocol adds no second link.
            var existingLink = context.ProtocolToDeviceType.FirstOrDefault(c => c.ProtocolId == protocol.Id && c.DeviceTypeId == deviceType!.Id);
            if (existingLink == null)
            {
                var link = new ProtocolToDeviceType { ProtocolId = protocol.Id, DeviceTypeId = deviceType!.Id };
                context.ProtocolToDeviceType.Add(link);
                context.SaveChanges();
            }
        }
    }

    /// <summary>
    /// Takes the same semaphore as the stored-property writes, so a parent change never runs at the
    /// same time as them within this instance.
    /// </summary>
    public async Task SetParentAsync(ApplicationDbContext context, string deviceTypeInternalId, string parentTypeInternalId)
    {
        await this.StoredPropertyUpdateLocker.WaitAsync().ConfigureAwait(false);
        try
        {
            var deviceType = context.DeviceTypes.FirstOrDefault(c => c.InternalId == deviceTypeInternalId);

            var parentType = context.DeviceTypes.FirstOrDefault(c => c.InternalId == parentTypeInternalId);

            // When either internal id matches no row, the method returns without an error and
            // nothing changes. When both are found, both ids must be allowed, or it throws before
            // ParentId is written.
            if (deviceType != null && parentType != null)
            {
                if (!UserRolesFilteringHelper.CheckDeviceTypeIdIsAllowed(context, deviceType.Id) ||
                    !UserRolesFilteringHelper.CheckDeviceTypeIdIsAllowed(context, parentType.Id))
                {
                    throw new System.UnauthorizedAccessException("Current user has no access to these device types");
                }

                deviceType.ParentId = parentType.Id;
                await context.SaveChangesAsync().ConfigureAwait(false);
            }
        }
        finally
        {
            // The release sits in finally, so an access failure or a save error does not leave the
            // semaphore held and block every later writer.
            this.StoredPropertyUpdateLocker.Release();
        }
    }

    /// <summary>
    /// The ids are put into a HashSet, so duplicates collapse and ids with no row are skipped. Both
    /// flags get the same value, and only the types that were found are returned. This method makes
    /// no access check.
    /// </summary>
    public IEnumerable<DeviceType> UpdateDeviceTypesDeactivated(ApplicationDbContext context, IEnumerable<int> deviceTypeIds, bool deactivated)
    {
        var deviceTypeIdSet = deviceTypeIds.ToHashSet();
        var deviceTypes = context.DeviceTypes
            .Where(t => deviceTypeIdSet.Contains(t.Id))
            .ToList();

        foreach (var deviceType in deviceTypes)
        {
            deviceType.Deactivated = deactivated;
            deviceType.DeactivatedByUser = deactivated;
        }

        context.SaveChanges();
        return deviceTypes;
    }

    /// <summary>
    /// The check passes only when the helper hands back as many ids as were passed in. For example,
    /// with ids [4, 7] and only 4 allowed, the counts are 1 and 2 and it throws. Then every
    /// protocol link of those types is removed in one save.
    /// </summary>
    public void RemoveProtocolToDeviceType(ApplicationDbContext context, IReadOnlyList<int> deviceTypeIds)
    {
        if (UserRolesFilteringHelper.GetDeviceTypesIdsAllowedForUser(context, deviceTypeIds).Count != deviceTypeIds.Count)
        {
            throw new System.UnauthorizedAccessException("Current user has no access to these device types");
        }

        var q = context.ProtocolToDeviceType.Where(x => deviceTypeIds.Contains(x.DeviceTypeId));
        context.ProtocolToDeviceType.RemoveRange(q);
        context.SaveChanges();
    }

    /// <summary>
    /// Uses the same count comparison of allowed ids against requested ids, then marks every
    /// matching DeviceType for deletion and saves once.
    /// </summary>
    public void RemoveDeviceType(ApplicationDbContext context, IReadOnlyList<int> deviceTypeIds)
    {
        if (UserRolesFilteringHelper.GetDeviceTypesIdsAllowedForUser(context, deviceTypeIds).Count != deviceTypeIds.Count)
        {
            throw new System.UnauthorizedAccessException("Current user has no access to these device types");
        }

        var q = context.DeviceTypes.Where(x => deviceTypeIds.Contains(x.Id));
        context.DeviceTypes.RemoveRange(q);
        context.SaveChanges();
    }

    /// <summary>
    /// Steps in order: duplicate check, add the property, point each link at it, merge each device
    /// type's stored profile JSON, then one save. A group attribute needs the generated Id, so it
    /// is saved in a second step after that.
    /// </summary>
    public async Task<StoredProperty> AddStoredPropertyAsync(ApplicationDbContext dbContext, StoredProperty storedProperty,
        List<StoredPropertyDeviceType> storedPropertyDeviceTypes, Dictionary<int, ProfileRepresentation> deviceTypeIdToProfileRepresentationMap, StoredPropertyDeviceGroupAttribute? storedPropertyDeviceGroupAttribute)
    {
        await this.StoredPropertyUpdateLocker.WaitAsync();
        try
        {
            // Runs inside the lock, so two concurrent adds in this instance cannot both pass the
            // duplicate check before either one is saved.
            await ValidateDuplicateStoredPropertyIdNameAsync(dbContext, storedProperty.Name, storedProperty.PropertyId, storedPropertyDeviceTypes);

            var created = dbContext.StoredProperties.Add(storedProperty).Entity;
            foreach (var item in storedPropertyDeviceTypes)
            {
                // The links are tied through the navigation property rather than an id, because
                // the property's Id does not exist until the first SaveChangesAsync below.
                item.StoredProperty = created;
            }

            dbContext.StoredPropertyDeviceTypes.AddRange(storedPropertyDeviceTypes);
            foreach (var keyValue in deviceTypeIdToProfileRepresentationMap)
            {
                // Each entry also checks that the type exists and that the user may access it. A
                // throw here leaves the added entities unsaved, since the save comes later.
                await AddStoredProfileJsonForDeviceTypeAsync(dbContext, keyValue).ConfigureAwait(false);
            }

            await dbContext.SaveChangesAsync();
            if (storedPropertyDeviceGroupAttribute != null)
            {
                // created.Id is filled in by the SaveChangesAsync just above, which is why the
                // attribute is written only after it.
                storedPropertyDeviceGroupAttribute.StoredPropertyId = created.Id;
                dbContext.StoredPropertyDeviceGroupAttributes.Add(storedPropertyDeviceGroupAttribute);
                await dbContext.SaveChangesAsync();
            }
            return created;
        }
        finally
        {
            this.StoredPropertyUpdateLocker.Release();
        }
    }

    /// <summary>
    /// The batch path merges all profile JSON first; that step validates existence and access for
    /// every affected type before any entity is added. Links and attributes are attached through
    /// navigations, so one SaveChangesAsync inserts the whole graph. It does not call
    /// ValidateDuplicateStoredPropertyIdNameAsync.
    /// </summary>
    public async Task<List<StoredProperty>> AddStoredPropertyAsync(ApplicationDbContext dbContext, List<StoredPropertiesBatchCreateDto> items)
    {
        await this.StoredPropertyUpdateLocker.WaitAsync();
        try
        {
            await AddStoredProfileJsonForDeviceTypeAsync(dbContext, items);
            var itemsToAdd = items.Select(x =>
            {
                var properties = x.StoredProperty;
                properties.StoredPropertyDeviceTypes = x.StoredPropertyDeviceTypes;
                properties.StoredPropertyDeviceGroupAttribute = x.StoredPropertyDeviceGroupAttribute;
                return properties;
            }).ToList();
            dbContext.StoredProperties.AddRange(itemsToAdd);
            await dbContext.SaveChangesAsync();
            return itemsToAdd;
        }
        finally
        {
            this.StoredPropertyUpdateLocker.Release();
        }
    }

    /// <summary>
    /// Only Name, LastModifiedBy and LastModifiedDate are copied onto the tracked row; PropertyId
    /// stays as it was. The duplicate check leaves out the row's own Id, so keeping the same name
    /// does not count as a duplicate.
    /// </summary>
    public async Task UpdateStoredPropertyAsync(ApplicationDbContext dbContext, StoredProperty existingStoredProperty, StoredProperty storedProperty,
        List<StoredPropertyDeviceType> storedPropertyDeviceTypes, ProfileRepresentation profileRepresentation, StoredPropertyDeviceGroupAttribute? storedPropertyDeviceGroupAttribute)
    {
        await this.StoredPropertyUpdateLocker.WaitAsync();
        try
        {
            await ValidateDuplicateStoredPropertyIdNameAsync(dbContext, storedProperty.Name, storedProperty.PropertyId, storedPropertyDeviceTypes, existingStoredProperty.Id);

            existingStoredProperty.Name = storedProperty.Name;
            existingStoredProperty.LastModifiedBy = storedProperty.LastModifiedBy;
            existingStoredProperty.LastModifiedDate = storedProperty.LastModifiedDate;

            // A null attribute argument leaves any existing attribute unchanged. Otherwise the
            // attribute is inserted if missing, or has only its DefaultValue and
            // AmbiguityResolutionValue overwritten.
            if (storedPropertyDeviceGroupAttribute != null)
            {
                var attribute = await dbContext.StoredPropertyDeviceGroupAttributes.FirstOrDefaultAsync(a => a.StoredPropertyId == existingStoredProperty.Id);
                if (attribute == null)
                {
                    storedPropertyDeviceGroupAttribute.StoredPropertyId = existingStoredProperty.Id;
                    dbContext.StoredPropertyDeviceGroupAttributes.Add(storedPropertyDeviceGroupAttribute);
                }
                else
                {
                    attribute.DefaultValue = storedPropertyDeviceGroupAttribute.DefaultValue;
                    attribute.AmbiguityResolutionValue = storedPropertyDeviceGroupAttribute.AmbiguityResolutionValue;
                }
            }

            // The JSON of every linked device type is rewritten from the same
            // profileRepresentation. Types that are missing, or have no matching property, are
            // skipped with a warning inside the helper.
            foreach (var item in storedPropertyDeviceTypes)
            {
                await UpdateStoredProfileJsonForDeviceType(dbContext, existingStoredProperty, profileRepresentation, item.DeviceTypeId)
                    .ConfigureAwait(false);
            }

            await dbContext.SaveChangesAsync().ConfigureAwait(false);
        }
        finally
        {
            this.StoredPropertyUpdateLocker.Release();
        }
    }

    /// <summary>
    /// The dictionary keys are PropertyId strings, not row Ids, and the values are the device type
    /// ids whose stored profile JSON holds that property. This matches the shape that
    /// GetStoredPropertyIdToDeviceTypeIdsFromDbAsync returns.
    /// </summary>
    public async Task DeleteStoredPropertiesAsync(ApplicationDbContext dbContext, Dictionary<string, IEnumerable<int>> storedPropertyIdToDeviceTypeIds)
    {
        await this.StoredPropertyUpdateLocker.WaitAsync();
        try
        {
            ProfileRepresentation? storedJsonProfile = null;
            var propertyIds = storedPropertyIdToDeviceTypeIds.Keys;

            // The ids are gathered across all properties and loaded in one query. The access check
            // below covers only the types that were actually found.
            var overallDeviceTypeIds = storedPropertyIdToDeviceTypeIds.Values.SelectMany(id => id).ToHashSet();
            var overallAffectedDeviceTypes =
                await dbContext.DeviceTypes.Where(x => overallDeviceTypeIds.Contains(x.Id)).ToListAsync();
            if (!UserRolesFilteringHelper.CheckDeviceTypeIdsAreAllowed(dbContext,
                    overallAffectedDeviceTypes.Select(x => x.Id)))
            {
                throw new Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions.UnauthorizedAccessException(ErrorCode.NetworkInventoryPermissionDenied, "Current user has no access to this device type");
            }


            // The StoredProperty rows are removed by PropertyId before the JSON is edited. The
            // JSON edits are saved by the single SaveChangesAsync after the loop.
            await dbContext.DeleteWhereAsync<StoredProperty>(x => propertyIds.Contains(x.PropertyId));
            
            foreach (var storedPropertyId in storedPropertyIdToDeviceTypeIds.Keys)
            {
                // Filters the list already loaded, so no extra query is made. A property whose ids
                // match no loaded type only logs a warning.
                var affectedDeviceTypes = overallAffectedDeviceTypes.Where(type => storedPropertyIdToDeviceTypeIds[storedPropertyId].Contains(type.Id));
                if (affectedDeviceTypes.Count() == 0)
                {
                    Log.Warning("Could not find Device type Id while trying to remove stored properties. storedPropertyId = {StoredPropertyId}", storedPropertyId);
                }
                foreach (var deviceType in affectedDeviceTypes)
                {
                    var deviceTypeId = deviceType.Id;
                    try
                    {
                        // A parse failure is logged and not rethrown, so one bad profile does not
                        // stop the other types from being cleaned.
                        storedJsonProfile = ProfileRepresentation.Deserialize(deviceType.StoredPropertyJsonProfile);
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex, "Error is parsing StoredPropertyJsonProfile for device type id {DeviceTypeId} with exception", deviceTypeId);
                    }

                    if (storedJsonProfile == null)
                    {
                        Log.Warning("Could not find stored property with Id {StoredPropertyId} while trying to remove it from device types", storedPropertyId);
                        continue;
                    }

                    // The same key is used to remove both the property and its action, since both
                    // are stored under the stored property id.
                    if (storedJsonProfile.Properties.TryGetValue(storedPropertyId, out var profileProperty) &&
                        profileProperty != null)
                    {
                        storedJsonProfile.Properties.Remove(storedPropertyId);
                    }

                    if (storedJsonProfile.Actions.TryGetValue(storedPropertyId, out var action) && action != null)
                    {
                        storedJsonProfile.Actions.Remove(storedPropertyId);
                    }

                    // The profile is written back even when neither dictionary had the key, which
                    // leaves the JSON content the same after a round trip.
                    deviceType.StoredPropertyJsonProfile = ProfileRepresentation.Serialize(storedJsonProfile);
                }
            }

            await dbContext.SaveChangesAsync();
        }
        finally
        {
            this.StoredPropertyUpdateLocker.Release();
        }
    }

    /// <summary>
    /// Builds one IQueryable from the type filter, the group display restriction, the device-type
    /// filter and then pagination. allowedDeviceTypesQuery is left unexecuted so that it becomes
    /// part of the same SQL statement.
    /// </summary>
    public async Task<PaginatedItems<StoredPropertyView>> GetStoredProperties(ApplicationDbContext databaseContext,
    Func<int?, DeviceType?> deviceTypeCache, Dictionary<int, List<int>> deviceTypeIdDict, string? query, string? sortProperty, StoredPropertyTypeEnum type,
    bool sortAsc,
    int skip,
    int take, bool returnIntersection)
    {

        var allowedDeviceTypesQuery = UserRolesFilteringHelper.GetAllowedDeviceTypesAsQuery(databaseContext, out var isDisplayByGroups)
            .Select(x => x.Id);

        IQueryable<StoredProperty> storedPropertyQuery = databaseContext.StoredProperties;
        switch (type)
        {
            // DeviceType means the property has at least one device type link and no expression
            // row. Expression properties also have links, which is why they are excluded here.
            case StoredPropertyTypeEnum.DeviceType:
                storedPropertyQuery = storedPropertyQuery.Where(sp => databaseContext.StoredPropertyDeviceTypes.Any(spDt => spDt.StoredPropertyId == sp.Id) &&
                !databaseContext.StoredPropertyExpressions.Any(spe => spe.StoredPropertyId == sp.Id));
                break;

            case StoredPropertyTypeEnum.Group:
                storedPropertyQuery = storedPropertyQuery.Where(sp => databaseContext.StoredPropertyDeviceGroupAttributes.Any(spDt => spDt.StoredPropertyId == sp.Id));
                break;

            // Enum values not listed in this switch add no filter, so every stored property stays
            // a candidate.
            case StoredPropertyTypeEnum.Expression:
                storedPropertyQuery = storedPropertyQuery.Where(sp => databaseContext.StoredPropertyExpressions.Any(spDt => spDt.StoredPropertyId == sp.Id));
                break;
        }

        //embeded view
        if (isDisplayByGroups)
        {
            // In group display mode, a property shows only when it is linked to at least one
            // device type the user may see.
            storedPropertyQuery = storedPropertyQuery.Where(sp => databaseContext.StoredPropertyDeviceTypes.Any(spDt => spDt.StoredPropertyId == sp.Id && allowedDeviceTypesQuery.Contains(spDt.DeviceTypeId)));
        }

        //filter by device groups
        if (deviceTypeIdDict != null && deviceTypeIdDict.Count > 0)
        {
            //used by application catalog device filtering
            if (returnIntersection)
            {
                // A closure row pairs a device type Id with a ParentId. Joining on ParentId finds,
                // for each requested type, the properties linked to it through the closure.
                var requestedDeviceTypeList = deviceTypeIdDict.Keys;
                var ancestors = databaseContext.DeviceTypeClosure.AsNoTracking()
                   .Where(c => requestedDeviceTypeList.Contains(c.Id));

                var descendants = databaseContext.StoredPropertyDeviceTypes.AsNoTracking();

                // A property is kept only if it is reached from every requested type. For example,
                // with requested {5, 7} and property P linked to type 2: closure rows (5, 2) and
                // (7, 2) give a distinct count of 2, which equals 2, so P is kept; with only (5,
                // 2) the count is 1 and P is dropped.
                var commonPropertyIdsQuery =
                    from c in ancestors
                    join d in descendants on c.ParentId equals d.DeviceTypeId
                    group c by d.StoredPropertyId into g
                    where g.Select(x => x.Id).Distinct().Count() == requestedDeviceTypeList.Count
                    select g.Key;

                storedPropertyQuery = storedPropertyQuery.Where(p => commonPropertyIdsQuery.Contains(p.Id));
            }
            else
            {
                // The union mode flattens keys and values into one distinct list. A property
                // passes if it is linked to any of those types.
                var deviceTypeIdList = deviceTypeIdDict.Keys.Concat(deviceTypeIdDict.Values.SelectMany((v) => v))
                    .Distinct().ToList();
                storedPropertyQuery = storedPropertyQuery.Where(sp => databaseContext.StoredPropertyDeviceTypes.Any(spDt => spDt.StoredPropertyId == sp.Id && deviceTypeIdList.Contains(spDt.DeviceTypeId)));
            }
        }

        // GetQueryExpressionForStoredProperty returns null for an empty query, so the name filter
        // then adds no condition. Paging and TotalCount come from the Paginate extension.
        var storedPropertyPaginated = storedPropertyQuery.Paginate(filterQuery: GetQueryExpressionForStoredProperty(query), sortProperty: sortProperty, sortAsc: sortAsc,
                skip: skip, take: take);

        return new PaginatedItems<StoredPropertyView>
        {
            Items = await DeserializeStoredPropertiesAsync(databaseContext, storedPropertyPaginated.Items, deviceTypeCache).ConfigureAwait(false),
            TotalCount = storedPropertyPaginated.TotalCount
        };
    }

    /// <summary>
    /// Runs three queries, for links, group attributes and expressions, each keyed by stored
    /// property id, and then builds one view per row from memory. A row whose device types all
    /// resolve to null through deviceTypeCache is left out of the result.
    /// </summary>
    public async Task<List<StoredPropertyView>> DeserializeStoredPropertiesAsync(ApplicationDbContext databaseContext, IList<StoredProperty> dbStoriedProperties,
        Func<int?, DeviceType?> deviceTypeCache)
    {
        var storedPropsDeviceTypes = new Dictionary<int, List<int?>>();
        await foreach (var spDt in databaseContext.StoredPropertyDeviceTypes.Where(spDt => dbStoriedProperties.Select(x => x.Id).Contains(spDt.StoredPropertyId)).AsAsyncEnumerable())
        {
            if (!storedPropsDeviceTypes.TryGetValue(spDt.StoredPropertyId, out var deviceTypeIds))
            {
                deviceTypeIds = new List<int?>();
                storedPropsDeviceTypes.Add(spDt.StoredPropertyId, deviceTypeIds);
            }

            deviceTypeIds.Add(spDt.DeviceTypeId);
        }

        var deviceGroupAttributesBySpId = new Dictionary<int, StoredPropertyDeviceGroupAttributeView>();
        await foreach (var spDt in databaseContext.StoredPropertyDeviceGroupAttributes.Where(spDt => dbStoriedProperties.Select(x => x.Id).Contains(spDt.StoredPropertyId)).AsAsyncEnumerable())
        {
            // Dictionary.Add throws on a repeated key, so this expects at most one group attribute
            // per stored property. Only AmbiguityResolutionValue is copied into the view.
            deviceGroupAttributesBySpId.Add(spDt.StoredPropertyId, new StoredPropertyDeviceGroupAttributeView()
            {
                AmbiguityResolutionValue = spDt.AmbiguityResolutionValue,
            });
        }

        var expressionsBySpId = new Dictionary<int, string>();
        await foreach (var spDt in databaseContext.StoredPropertyExpressions.Where(spDt => dbStoriedProperties.Select(x => x.Id).Contains(spDt.StoredPropertyId)).AsAsyncEnumerable())
        {
            // Like the attributes, this expects at most one expression per stored property, or Add
            // throws.
            expressionsBySpId.Add(spDt.StoredPropertyId, spDt.Expression);
        }

        var storedPropertyViews = new List<StoredPropertyView>();
        foreach (var dbStoriedProperty in dbStoriedProperties)
        {
            //dynamic device group stored properties do not have associated with device types
            StoredPropertyDeviceGroupAttributeView? deviceGroupAttribute = null;
            // With no link rows, the property has to be a group property and is mapped to a single
            // null id, which the cache resolves to the root type. Any other property without links
            // throws.
            if (!storedPropsDeviceTypes.TryGetValue(dbStoriedProperty.Id, out var deviceTypeIds))
            {
                if (deviceGroupAttributesBySpId.TryGetValue(dbStoriedProperty.Id, out deviceGroupAttribute))
                {
                    deviceTypeIds = new List<int?>(1) { null }; //root device type id is null
                }
                else
                {
                    throw new Exception($"Could not find any device type for stored property {dbStoriedProperty.Id}");
                }

            }


            // Ids the cache returns null for are dropped. For example, links [3, 4, 9] with 9
            // unresolved give 2 types against 3 ids, so limitedAccess is true.
            var deviceTypes = deviceTypeIds.Select(deviceTypeCache)
                .Where(dt => dt != null).ToList();

            var firstDeviceType = deviceTypes.FirstOrDefault();

            //dynamic device group properties contains the root device type only, thus incorrect 'limited access' indicator
            if (firstDeviceType != null)
            {
                // The definitions of the property and its action are read from the first resolved
                // type's stored profile only. An empty profile stands in when Deserialize returns
                // null.
                var storedJsonProfile = ProfileRepresentation.Deserialize(firstDeviceType.StoredPropertyJsonProfile) ?? new ProfileRepresentation();

                storedJsonProfile.Properties.TryGetValue(dbStoriedProperty.PropertyId, out var profileProperty);

                storedJsonProfile.Actions.TryGetValue(dbStoriedProperty.PropertyId, out var action);

                var deviceTypeIdList = deviceTypes.Select(dt => dt!.Id).ToArray();

                var limitedAccess = deviceTypeIdList.Length < deviceTypeIds.Count;
                StoredPropertyDeviceTypeView? deviceTypeView = null;
                if (deviceGroupAttribute ==null)
                {
                    // With an expression row, the view class follows the property's type: boolean
                    // gives a JSON boolean filter, StringMacro keeps the raw string, and anything
                    // else, including a missing profile property, is parsed as an arithmetic tree.
                    // Without an expression, the view records the action name.
                    deviceTypeView = expressionsBySpId.TryGetValue(dbStoriedProperty.Id, out var exp)
                        ? (profileProperty?.Type.Type)switch
                        {
                            PropertyType.boolean => new StoredPropertyDeviceTypeExprBoolView
                            {
                                Expression = JsonSerializer.Deserialize<FilterExBoolBase>(exp)
                            },
                            PropertyType.StringMacro => new StoredPropertyDeviceTypeExprStrMacroView
                            {
                                Expression = exp
                            },
                            _ => new StoredPropertyDeviceTypeExprArithmeticView
                            {
                                Expression = JsonSerializer.Deserialize<ArithmeticExNode>(exp)
                            }
                        }
                        : new StoredPropertyDeviceTypeViaActionView
                        {
                            DeviceTypeIds = deviceTypeIdList,
                            ActionName = action?.Name
                        };

                    // Set after the switch so that expression views carry the resolved ids too,
                    // not only the action view.
                    deviceTypeView.DeviceTypeIds = deviceTypeIdList;
                }


                var storedPropView = new StoredPropertyView(dbStoriedProperty, profileProperty, deviceTypeView, limitedAccess);
                // For group properties deviceTypeView stays null, and the view carries the group
                // relation with the device type relation cleared.
                if (deviceGroupAttribute != null)
                {
                    storedPropView.DeviceGroupRelation = deviceGroupAttribute;
                    storedPropView.DeviceTypeRelation = null;
                }
                storedPropertyViews.Add(storedPropView);
            }
        }

        return storedPropertyViews;
    }

    /// <summary>
    /// Throws EntityNotFoundException when the Id has no row. Each returned pair holds a link and
    /// the whole stored profile of that device type, not only this property's entry.
    /// </summary>
    public async Task<StoredPropertyContainer> GetStoredPropertyByIdAsync(ApplicationDbContext databaseContext, Func<int?, DeviceType?> deviceTypeCache, int id)
    {
        var storedProperty = await databaseContext.StoredProperties.FirstOrDefaultAsync(x => x.Id == id).ConfigureAwait(false);

        if (storedProperty == null)
        {
            Log.Error("Cannot fetch storedProperty for the id {Id}. Invalid stored property id", id);
            throw new EntityNotFoundException(ErrorCode.InvalidStoredPropertyId);
        }

        var storedPropertyPerDeviceType = new List<(StoredPropertyDeviceType, ProfileRepresentation)>();
        var limitedAccess = false;

        //if not device group stored property
        if (!storedProperty.IsDeviceGroupStoredProperty)
        {
            //Fetch all devicetypes and profiles
            var storedPropertyDeviceTypes = await databaseContext.StoredPropertyDeviceTypes
                .Where(x => x.StoredPropertyId == id).ToListAsync();
            // Each type the cache cannot resolve sets limitedAccess and is left out of the list,
            // and the rest are still returned.
            foreach (var deviceTypeId in storedPropertyDeviceTypes.Select(x => x.DeviceTypeId).ToList())
            {
                var deviceType = deviceTypeCache(deviceTypeId);
                if (deviceType != null)
                {
                    try
                    {
                        var storedJsonProfile = ProfileRepresentation.Deserialize(deviceType.StoredPropertyJsonProfile) ?? new ProfileRepresentation();

                        // First picks the first link row for that type id. The loop runs over the
                        // same list, so a match always exists.
                        var storedPropertyDeviceType = storedPropertyDeviceTypes.First(x => x.DeviceTypeId == deviceType.Id);
                        storedPropertyPerDeviceType.Add((storedPropertyDeviceType, storedJsonProfile));
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex, "Error is parsing StoredPropertyJsonProfile for device type id {DeviceTypeId} with exception", deviceType.Id);
                        // A profile that cannot be parsed is logged and reported to the caller as
                        // an invalid stored property id.
                        throw new EntityNotFoundException(ErrorCode.InvalidStoredPropertyId);
                    }
                }
                else
                {
                    limitedAccess = true;
                }
            }
        }
        else
        {
            // Group properties have no link rows, so the root type comes from cache(null). A link
            // object is built only to pair it with the profile and is never added to the context.
            var deviceType = deviceTypeCache(null);
            if (deviceType != null)
            {
                var storedJsonProfile = ProfileRepresentation.Deserialize(deviceType.StoredPropertyJsonProfile) ?? new ProfileRepresentation();


                storedPropertyPerDeviceType.Add((new StoredPropertyDeviceType()
                {
                    DeviceType = deviceType,
                    StoredProperty = storedProperty,
                    StoredPropertyId = storedProperty.Id,
                }, storedJsonProfile));

            }
            else
            {
                limitedAccess = true;
            }
        }

        //here the profile will contains information for a specific device type and stored property.  
        //The following assumptions is made if there are n actions each action will be associated with 1 out of n different device types.
        return new StoredPropertyContainer()
        {
            StoredProperty = storedProperty,
            StoredPropertyPerDeviceType = storedPropertyPerDeviceType,
            LimitedAccess = limitedAccess
        };
    }

    /// <summary>
    /// Builds the PropertyId-to-device-type-ids map that DeleteStoredPropertiesAsync expects. If
    /// any linked type fails to resolve through the cache, the whole call is rejected before any id
    /// is checked for existence.
    /// </summary>
    public async Task<Dictionary<string, IEnumerable<int>>> GetStoredPropertyIdToDeviceTypeIdsFromDbAsync(ApplicationDbContext databaseContext,
        Func<int?, DeviceType?> deviceTypeCache, List<int> ids)
    {
        var dict = new Dictionary<string, IEnumerable<int>>();

        var storedPropertyDeviceTypes =
            await databaseContext.StoredPropertyDeviceTypes.Where(x => ids.Contains(x.StoredPropertyId)).ToListAsync();

        var storedProperties =
            await databaseContext.StoredProperties.Where(x => ids.Contains(x.Id)).ToListAsync();

        var groupAttributes =
            await databaseContext.StoredPropertyDeviceGroupAttributes.Where(x => ids.Contains(x.StoredPropertyId))
                .Select(x => x.StoredPropertyId).ToListAsync();

        foreach (var deviceTypeId in storedPropertyDeviceTypes)
        {
            if (deviceTypeCache(deviceTypeId.DeviceTypeId) == null)
            {
                string errorMessage =
                    $"Stored property is readonly and cannot be updated. {deviceTypeId.StoredPropertyId}";
                Log.Error(errorMessage); //this is safe to be logged, internal error only
                throw new Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions.UnauthorizedAccessException(ErrorCode.NetworkInventoryPermissionDenied,
                    errorMessage);
            }
        }

        foreach (var id in ids)
        {
            // Searches the list already loaded. An id with no row throws EntityNotFoundException,
            // so any unknown id fails the whole request.
            var storedProperty = storedProperties.Find(x => x.Id == id);

            if (storedProperty == null)
            {
                Log.Error("Delete stored property failed. Invalid stored property Id {Id}", id);
                throw new EntityNotFoundException(ErrorCode.InvalidStoredPropertyId);
            }

            var isDynamicGroupSP = groupAttributes.Contains(id);

            var deviceTypeIdList = storedPropertyDeviceTypes.Where(x => x.StoredPropertyId == id)
                .Select(x => x.DeviceTypeId).ToList();

            // A property with no links is valid only as a group property. For those, the root type
            // id from cache(null) is added so the delete step also cleans the root's profile JSON.
            if (!deviceTypeIdList.Any() && !isDynamicGroupSP)
            {
                Log.Error("Cannot fetch storedProperty for the id {Id}. Invalid stored property id", id);
                throw new EntityNotFoundException(ErrorCode.InvalidStoredPropertyId);
            }

            if (isDynamicGroupSP)
            {
                deviceTypeIdList.Add(deviceTypeCache(null)!.Id);
            }

            // Dictionary.Add throws on a repeated key, so the same id appearing twice in ids ends
            // the call with an exception.
            dict.Add(storedProperty.PropertyId, deviceTypeIdList);
        }

        return dict;
    }

    /// <summary>
    /// Merges the first property, and the first action if it has one, from the given representation
    /// into the device type's stored profile JSON. It throws InvalidArgumentException for a missing
    /// type and UnauthorizedAccessException for a denied one. Nothing is saved here; the caller's
    /// SaveChangesAsync writes the change.
    /// </summary>
    private async Task AddStoredProfileJsonForDeviceTypeAsync(ApplicationDbContext dbContext, KeyValuePair<int, ProfileRepresentation> deviceTypeProfileRepresentation)
    {
        var deviceType = await dbContext.DeviceTypes.FirstOrDefaultAsync(x => x.Id == deviceTypeProfileRepresentation.Key).ConfigureAwait(false);
        if (deviceType == null)
        {
            Log.Error("Could not add stored property and action for the device type {Key}", deviceTypeProfileRepresentation.Key);
            throw new InvalidArgumentException(ErrorCode.DeviceTypeIdInvalidForStoredProperty, "deviceTypeId");
        }

        if (!UserRolesFilteringHelper.CheckDeviceTypeIdIsAllowed(dbContext, deviceType.Id))
        {
            throw new Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions.UnauthorizedAccessException(ErrorCode.NetworkInventoryPermissionDenied, "Current user has no access to this device type");
        }

        // A null, empty or whitespace JSON column starts a fresh profile instead of being parsed.
        var storedPropertyProfile = string.IsNullOrWhiteSpace(deviceType.StoredPropertyJsonProfile) ? new ProfileRepresentation() : ProfileRepresentation.Deserialize(deviceType.StoredPropertyJsonProfile);

        var storedPropertyAndAction = deviceTypeProfileRepresentation.Value.Properties.FirstOrDefault();
        var storedPropertyAction = deviceTypeProfileRepresentation.Value.Actions.FirstOrDefault();

        storedPropertyProfile.Properties.Add(storedPropertyAndAction.Key, storedPropertyAndAction.Value);
        if (storedPropertyAction.Value != null)
        {
            storedPropertyProfile.Actions.Add(storedPropertyAction.Key, storedPropertyAction.Value);
        }

        deviceType.StoredPropertyJsonProfile = ProfileRepresentation.Serialize(storedPropertyProfile);
    }

    /// <summary>
    /// Batch version of the merge. Each DTO's profile map is cut down to the device types it is
    /// linked to, grouped by type so each type's JSON is parsed and serialized once, and then
    /// checked for existence and access before anything is changed.
    /// </summary>
    private async Task AddStoredProfileJsonForDeviceTypeAsync(ApplicationDbContext dbContext, IReadOnlyList<StoredPropertiesBatchCreateDto> updates)
    {
        var groupedByDeviceType = updates
            .SelectMany((storedProperty) =>
            {
                // Get device type ids for this stored property
                var storedPropertyDeviceTypeIds = storedProperty.StoredPropertyDeviceTypes
                    .Select(x => x.DeviceTypeId)
                    .ToList();

                // If it's a device group parameter AND doesn't have any device types, use the root device type id
                if (storedProperty.StoredPropertyDeviceGroupAttribute != null &&
                    storedPropertyDeviceTypeIds.Count == 0)
                {
                    // Uses the value set through SetRootDeviceTypeId. For example, a group DTO
                    // with no links and a root of 1 has its map entry for key 1 kept.
                    storedPropertyDeviceTypeIds = [rootDeviceTypeId];
                }

                // IntersectBy keeps only map entries whose key is one of the linked ids. For
                // example, links {3, 4} with map keys {3, 4, 5} keep 3 and 4 and drop 5.
                return storedProperty.DeviceTypeIdToProfileUpdateMap
                    .IntersectBy(storedPropertyDeviceTypeIds, profile => profile.Key);
            })
            .GroupBy(x => x.Key, x => x.Value);

        var deviceTypeIds = groupedByDeviceType.Select(x => x.Key).ToList();
        var deviceTypes = await dbContext.DeviceTypes
            .Where(x => deviceTypeIds.Contains(x.Id))
            .ToDictionaryAsync(x => x.Id)
            .ConfigureAwait(false);

        // Any requested id without a row makes the counts differ. The missing ids are logged as a
        // comma-separated list before the throw.
        if (deviceTypeIds.Count != deviceTypes.Count)
        {
            var notFoundIds = deviceTypeIds.Except(deviceTypes.Select(x => x.Key)).ToCommaSeparated();
            Log.Error("Could not add stored property and action for the device types {NotFoundIds}", notFoundIds);
            throw new InvalidArgumentException(ErrorCode.DeviceTypeIdInvalidForStoredProperty, "deviceTypeId");
        }

        if (!UserRolesFilteringHelper.CheckDeviceTypeIdsAreAllowed(dbContext, deviceTypeIds))
        {
            throw new Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions.UnauthorizedAccessException(ErrorCode.NetworkInventoryPermissionDenied, "Current user has no access to this device types");
        }

        foreach (var group in groupedByDeviceType)
        {
            var deviceType = deviceTypes[group.Key];
            var storedPropertyProfile = string.IsNullOrWhiteSpace(deviceType.StoredPropertyJsonProfile)
                ? new ProfileRepresentation()
                : ProfileRepresentation.Deserialize(deviceType.StoredPropertyJsonProfile);

            //populate with each stored property under the specific device type
            foreach (var action in group)
            {
                // Each DTO in the group adds its property, and its action when present, under
                // their own Ids. As with the single version, nothing is saved here.
                storedPropertyProfile.Properties.Add(action.Property.Id, action.Property);

                if (action.Action != null)
                {
                    storedPropertyProfile.Actions.Add(action.Action.Id, action.Action);
                }
            }

            deviceType.StoredPropertyJsonProfile = ProfileRepresentation.Serialize(storedPropertyProfile);
        }
    }

    /// <summary>
    /// Rewrites one property, and its action if found, inside a device type's stored profile JSON.
    /// A missing type, a profile that cannot be parsed, or a missing property only logs and
    /// returns, and the row stays as it was; only a denied type throws.
    /// </summary>
    private async Task UpdateStoredProfileJsonForDeviceType(ApplicationDbContext dbContext, StoredProperty storedProperty, ProfileRepresentation profileRepresentation, int deviceTypeId)
    {
        ProfileRepresentation? storedJsonProfile = null;
        var deviceType = await dbContext.DeviceTypes.FirstOrDefaultAsync(x => x.Id == deviceTypeId).ConfigureAwait(false);
        if (deviceType == null)
        {
            Log.Warning("Could not update stored property {StoredPropertyName} for device type id {DeviceTypeId}. Device type does not exist", storedProperty.Name, deviceTypeId);
            return;
        }

        if (!UserRolesFilteringHelper.CheckDeviceTypeIdIsAllowed(dbContext, deviceType.Id))
        {
            throw new Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions.UnauthorizedAccessException(ErrorCode.NetworkInventoryPermissionDenied, "Current user has no access to this device type");
        }
        // The new values come from the first property and the first action of the representation,
        // and their keys are used to look up the stored entries.
        var storedPropertyAndAction = profileRepresentation.Properties.FirstOrDefault();
        var storedPropertyActionAndId = profileRepresentation.Actions.FirstOrDefault();

        try
        {
            storedJsonProfile = ProfileRepresentation.Deserialize(deviceType.StoredPropertyJsonProfile);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Error is parsing StoredPropertyJsonProfile for device type id {DeviceTypeId} with exception", deviceTypeId);
        }

        if (storedJsonProfile == null)
        {
            Log.Warning("Stored json profile in db could not be updated for property id {PropertyKey} for device type {DeviceTypeId}", storedPropertyAndAction.Key, deviceTypeId);
            return;
        }
        storedJsonProfile.Properties.TryGetValue(storedPropertyAndAction.Key, out var profileProperty);
        Dratavo.Connect.ProtocolDefinitions.Models.Actions.Action? action = null;
        if (storedPropertyActionAndId.Key != null)
        {
            storedJsonProfile.Actions.TryGetValue(storedPropertyActionAndId.Key, out action);
        }

        if (profileProperty == null)
        {
            Log.Warning("Could not update stored property {StoredPropertyName} for device type id {DeviceTypeId}. stored property id/action id invalid for the device type", storedProperty.Name, deviceTypeId);
            return;
        }

        // The new Name is copied into both Name and LongName. The type metadata is replaced field
        // by field on the existing entry, so the fields not listed here keep their stored values.
        profileProperty.Name = storedPropertyAndAction.Value.Name;
        profileProperty.LongName = storedPropertyAndAction.Value.Name;
        profileProperty.Type.DisplayPrecision = storedPropertyAndAction.Value.Type.DisplayPrecision;
        profileProperty.Type.StepSize = storedPropertyAndAction.Value.Type.StepSize;
        profileProperty.Type.EnumValues = storedPropertyAndAction.Value.Type.EnumValues;
        profileProperty.Type.RangeValues = storedPropertyAndAction.Value.Type.RangeValues;
        profileProperty.Type.PreferredImperialUnits = storedPropertyAndAction.Value.Type.PreferredImperialUnits;
        profileProperty.Type.PreferredMetricUnits = storedPropertyAndAction.Value.Type.PreferredMetricUnits;
        profileProperty.Type.UnitOfMeasure = storedPropertyAndAction.Value.Type.UnitOfMeasure;
        profileProperty.Type.Type = storedPropertyAndAction.Value.Type.Type;
        profileProperty.Type.DefaultValue = storedPropertyAndAction.Value.Type.DefaultValue;

        // Removing and then adding under the same key puts the edited entry back into the
        // dictionary.
        storedJsonProfile.Properties.Remove(storedPropertyAndAction.Key);
        storedJsonProfile.Properties.Add(storedPropertyAndAction.Key, profileProperty);

        if (action != null)
        {
            action.Name = storedPropertyActionAndId.Value.Name;
            var newAction = storedPropertyActionAndId.Value.Inputs.Values.FirstOrDefault();
            var existingAction = action.Inputs.Values.FirstOrDefault();

            // The inputs are reduced to one input keyed by the new input's name. Its type comes
            // from the new input, while ArgSemanticType, Optional, Secret and ResourceReference
            // are carried over from the old first input. DefaultValue is reset to empty and IsList
            // to false.
            action.Inputs.Clear();
            action.Inputs.Add(newAction.Name,
                new ActionInput
                {
                    ArgSemanticType = existingAction.ArgSemanticType,
                    Id = newAction.Name,
                    Optional = existingAction.Optional,
                    Secret = existingAction.Secret,
                    Name = newAction.Name,
                    ResourceReference = existingAction.ResourceReference,
                    Type = new ActionInputType
                    {
                        Type = newAction.Type.Type,
                        DefaultValue = new List<string>(),
                        IsList = false,
                        RangeValues = newAction.Type.RangeValues,
                        EnumValues = newAction.Type.EnumValues,
                        UnitOfMeasure = newAction.Type.UnitOfMeasure,
                        PreferredMetricUnits = newAction.Type.PreferredMetricUnits,
                        PreferredImperialUnits = newAction.Type.PreferredImperialUnits,
                    }
                });

            storedJsonProfile.Actions.Remove(storedPropertyActionAndId.Key);
            storedJsonProfile.Actions.Add(storedPropertyActionAndId.Key, action);
        }

        // The field is only changed on the tracked entity. UpdateStoredPropertyAsync saves it.
        deviceType.StoredPropertyJsonProfile = ProfileRepresentation.Serialize(storedJsonProfile);
    }

    /// <summary>
    /// Candidates are other stored properties whose name matches case-insensitively or whose
    /// PropertyId matches; storedPropertyId leaves out the row being updated. A candidate counts as
    /// a duplicate only when it shares a device type with the new links, or, when there are no
    /// links, when it is itself a group property.
    /// </summary>
    private async Task ValidateDuplicateStoredPropertyIdNameAsync(ApplicationDbContext context, string name, string propertyId, List<StoredPropertyDeviceType>? storedPropertyDeviceTypes, int? storedPropertyId = null)
    {
        var possibleDuplicates = await context.StoredProperties.ConditionalWhere(storedPropertyId.HasValue, x => x.Id != storedPropertyId!.Value)
            .Where(x => x.Name.ToLower().Equals(name.ToLower()) || x.PropertyId == propertyId).Select(x => x.Id).ToListAsync();

        if (possibleDuplicates.Count == 0)
        {
            return;
        }

        //relevant for standard stored properties
        if (storedPropertyDeviceTypes?.Count > 0)
        {
            // Example: "Temp" already linked to type 3. A new "temp" on type 4 passes, but one on
            // type 3 throws StoredPropertyNameDuplicate.
            var affectedDeviceTypeIds = storedPropertyDeviceTypes.Select(x => x.DeviceTypeId).Distinct().ToList();
            if (await context.StoredPropertyDeviceTypes.AnyAsync(x => affectedDeviceTypeIds.Contains(x.DeviceTypeId) && possibleDuplicates.Contains(x.StoredPropertyId)))
            {
                Log.Error("stored property name/id {Name}/{StoredPropertyId} is duplicate", name, storedPropertyId);
                throw new InvalidArgumentException(ErrorCode.StoredPropertyNameDuplicate, nameof(name));
            }
        }
        else //relevant to dynamic device group stored properties
        {
            if (await context.StoredPropertyDeviceGroupAttributes.AnyAsync(dga => possibleDuplicates.Contains(dga.StoredPropertyId)))
            {
                Log.Error("stored property name/id {Name}/{StoredPropertyId} is duplicate", name, storedPropertyId);
                throw new InvalidArgumentException(ErrorCode.StoredPropertyNameDuplicate, nameof(name));
            }
        }
    }

    /// <summary>
    /// Returns a substring match on Name, or null when the query is null or empty so that no name
    /// filter is applied.
    /// </summary>
    private static Expression<Func<StoredProperty, bool>>? GetQueryExpressionForStoredProperty(string? query)
    {
        return !string.IsNullOrEmpty(query) ? (type => type.Name.Contains(query)) : null;
    }

    /// <summary>
    /// Takes the first row with no ordering. The replace method below keeps the table to a single
    /// package.
    /// </summary>
    public DtdPackage? GetLatestDtdZip(DtdDbContext context)
    {
        return context.DtdPackages.FirstOrDefault();
    }

    public async Task<bool> CheckNewDtdPackageAvailableInDbAsync(DtdDbContext context, DateTimeOffset installedDtdImportTime)
    {
        // With no rows, the result is the default DateTimeOffset, which is never later than
        // installedDtdImportTime, so the method reports false.
        var dtdDbImportTime = await context.DtdPackages.Select(p => p.ImportAt).FirstOrDefaultAsync().ConfigureAwait(false);
        return dtdDbImportTime > installedDtdImportTime;
    }

    public async Task ReplaceLatestDtdZipInDbAsync(DtdDbContext context, byte[] content, DateTimeOffset importAt, string? version)
    {
        // The old timeout is saved so the finally block can restore it on the shared context even
        // if the truncate or the insert throws.
        var oldSqlTimeout = context.Database.GetCommandTimeout();
        // Raised to 60 seconds for this truncate and the insert of the zip bytes only.
        context.Database.SetCommandTimeout(60);
        try
        {
            // Raw SQL with a bracketed table name. It empties the table before the one new package
            // row is added, so at most one package remains.
            await context.Database.ExecuteSqlRawAsync("TRUNCATE TABLE [DtdPackages]").ConfigureAwait(false);
            context.DtdPackages.Add(new DtdPackage { ImportAt = importAt, ZipFile = content, Version = version });
            await context.SaveChangesAsync().ConfigureAwait(false);
        }
        finally
        {
            context.Database.SetCommandTimeout(oldSqlTimeout);
        }
    }

    /// <summary>
    /// Runs each closure update statement from the query builder in order, through a database
    /// object built from the context and disposed when the method returns.
    /// </summary>
    public async Task EnsureDeviceTypeClosure(ApplicationDbContext context)
    {
        //must be by sqexpress in order to support huge batch inserts
        using var database = context.CreateSqDatabase();
        foreach (var query in DeviceDataQueryBuilder.GetDeviceTypeClosureUpdateQueries())
            await database.Exec(query).ConfigureAwait(false);
    }

    /// <summary>
    /// Must run before AddStoredPropertyAsync is given a batch with group properties that have no
    /// device types; until then the field holds the int default.
    /// </summary>
    public void SetRootDeviceTypeId(int rootDeviceTypeId)
    {
        this.rootDeviceTypeId = rootDeviceTypeId;
    }

    /// <summary>
    /// Read only by the batch profile merge, as the device type that group properties without links
    /// are stored under.
    /// </summary>
    private int rootDeviceTypeId;
    /// <summary>
    /// Initial and maximum count of 1, so one caller at a time per instance runs SetParent and the
    /// stored-property add, update and delete methods.
    /// </summary>
    private readonly SemaphoreSlim StoredPropertyUpdateLocker = new(1, 1);
    /// <summary>
    /// A static logger tagged with this class through reflection. It hides Serilog's static Log
    /// inside the class, so Log calls here go to this logger.
    /// </summary>
    private static readonly ILogger Log = Serilog.Log.ForContext(System.Reflection.MethodBase.GetCurrentMethod()?.DeclaringType!);
}
