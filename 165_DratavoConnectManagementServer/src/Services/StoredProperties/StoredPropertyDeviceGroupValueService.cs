/*
 * Keeps an in-memory cache of device-group stored property values and their root defaults, guarded
 * by one reader/writer lock, and answers value lookups from it. InitAsync fills the cache from the
 * database. Value upserts and deletes write through the database service and then patch the cache,
 * while default updates change only the cache. Lookups climb from a group through its ancestors
 * and fall back to the root default. After changes are made and the lock is released, the service
 * sends browser notifications, raises an event and asks the rules service to run rules for the
 * affected property ids.
 */
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Serilog;
using Serilog.Events;
using Dratavo.Connect.Common;
using Dratavo.Connect.ManagementServer.Cache;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.Rules.Engine2;
using Dratavo.Connect.ManagementServer.Services.Communication;
using Dratavo.Connect.ManagementServer.Services.Database;
using Dratavo.Connect.ManagementServer.Services.Database.Helpers;
using Dratavo.Connect.ManagementServer.Services.Rules;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Connect.ManagementServer.WebEntities.StoredProperties;
using Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities;
using System.Runtime.InteropServices;
using Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions;
using UnauthorizedAccessException = Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions.UnauthorizedAccessException;

namespace Dratavo.Connect.ManagementServer.Services.StoredProperties;

/// <summary>
/// The primary constructor's dependencies are copied into fields. The
/// IDynamicPropertyValueInterceptor role is served by ResolveDynamicProperty.
/// </summary>
public class StoredPropertyDeviceGroupValueService(
    ICacheManagerDeviceGroup cacheManagerDeviceGroup,
    IStoredPropertyDeviceGroupDatabaseService storedPropertyDeviceGroupDatabaseService,
    IRulesService2 rulesService,
    IUserRolesFilteringHelper userRolesFilteringHelper,
    IBrowserNotificationService browserNotificationService)
    : IStoredPropertyDeviceGroupValueService, IDynamicPropertyValueInterceptor, IAsyncDisposable
{
    private ICacheManagerDeviceGroup cacheManagerDeviceGroup = cacheManagerDeviceGroup;
    private IStoredPropertyDeviceGroupDatabaseService storedPropertyDeviceGroupDatabaseService = storedPropertyDeviceGroupDatabaseService;
    private IRulesService2 rulesService = rulesService;
    private IUserRolesFilteringHelper userRolesFilteringHelper = userRolesFilteringHelper;
    private IBrowserNotificationService browserNotificationService = browserNotificationService;
    /// <summary>
    /// Reads take the synchronous read scope and writes await the write scope. Every acquisition
    /// passes watchDogTimeout, and only write acquisitions also pass the service cancellation
    /// token.
    /// </summary>
    private readonly ReaderAsyncWriterLock readerWriterLock = new();
    private readonly TimeSpan watchDogTimeout = TimeSpan.FromMinutes(10);
    /// <summary>
    /// This token is cancelled in DisposeAsync, so write-lock waits that use it observe
    /// cancellation.
    /// </summary>
    private readonly CancellationTokenSource serviceCancellationTokenSource = new();
    /// <summary>
    /// A key with a null DeviceGroupId holds a property's root default. Any other key holds a value
    /// set directly on that group, never an inherited one.
    /// </summary>
    private readonly Dictionary<ValueKey, string> groupValues = [];
    /// <summary>
    /// Maps each property id to its ambiguity resolution value. Its key set also acts as the list
    /// of known group-level properties, which the listing and device-move paths enumerate.
    /// </summary>
    private readonly Dictionary<string, string> allGroupLevelProperties = [];

    private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType!);

    /// <summary>
    /// A resolved value plus where it came from. OriginDeviceGroup is null only when the root
    /// default was used.
    /// </summary>
    private record struct ValueEntry(
        string Value,
        StoredPropertyDeviceGroupValueOrigin Origin,
        (int Id, string Name)? OriginDeviceGroup);

    private record struct ValueKey(int? DeviceGroupId, string PropertyId);

    /// <summary>
    /// Both queries run before the lock is taken, so the write lock covers only the rebuild in
    /// memory. Clearing first means a repeated call replaces the cache rather than merging into it.
    /// </summary>
    public async ValueTask InitAsync(ApplicationDbContext dbContext)
    {
        // Every group-level property gives its root default (null group) and ambiguity value;
        // every value set on a group is keyed by that group and the property id of its attribute.
        var attributes = await dbContext.StoredPropertyDeviceGroupAttributes.AsNoTracking()
            .Join(dbContext.StoredProperties, a => a.StoredPropertyId, p => p.Id, (a, p) => new { a.Id, p.PropertyId, a.DefaultValue, a.AmbiguityResolutionValue })
            .ToListAsync();
        var values = await dbContext.StoredPropertyDeviceGroupValues.AsNoTracking().ToListAsync();
        // Value rows reference attributes, not properties, so this map turns an attribute id into
        // the property id the cache is keyed by.
        var propertyIdsByAttributeId = attributes.ToDictionary(a => a.Id, a => a.PropertyId);

        await using (await readerWriterLock.EnterWriteScopeAsync(watchDogTimeout, serviceCancellationTokenSource.Token))
        {
            allGroupLevelProperties.Clear();
            groupValues.Clear();
            foreach (var attribute in attributes)
            {
                allGroupLevelProperties[attribute.PropertyId] = attribute.AmbiguityResolutionValue;
                groupValues[new ValueKey(null, attribute.PropertyId)] = attribute.DefaultValue;
            }

            foreach (var value in values)
            {
                // Value rows whose attribute is missing from the joined list are ignored rather
                // than cached.
                if (propertyIdsByAttributeId.TryGetValue(value.StoredPropertyDeviceGroupAttributeId, out var propertyId))
                {
                    groupValues[new ValueKey(value.DeviceGroupId, propertyId)] = value.Value;
                }
            }
        }
    }

    /// <summary>
    /// Yields one entry per known property and requested group, with the value resolved through
    /// inheritance. Pairs with no value anywhere and no default are left out. For example, 2
    /// properties and 3 groups give at most 6 entries, ordered by property first.
    /// </summary>
    public IReadOnlyList<StoredPropertyDeviceGroupValueDetailsView> GetCachedDeviceGroupValues(
        IReadOnlyList<int> groupIds)
    {
        // ReadGroupValueOrDefaultUnsafe reads the dictionaries without locking, so this scope must
        // cover the whole loop.
        using var readLock = readerWriterLock.EnterReadScope(watchDogTimeout);

        var values = new List<StoredPropertyDeviceGroupValueDetailsView>();
        foreach (var propertyId in allGroupLevelProperties.Keys)
        {
            foreach (var groupId in groupIds)
            {
                var value = ReadGroupValueOrDefaultUnsafe(groupId, propertyId);
                if (value is not { } nonNull)
                {
                    continue;
                }

                values.Add(new StoredPropertyDeviceGroupValueDetailsView
                {
                    DeviceGroupId = groupId,
                    PropertyId = propertyId,
                    Value = nonNull.Value,
                    Origin = nonNull.Origin,
                    OriginDeviceGroup = nonNull.OriginDeviceGroup is { } e ? new StoredPropertyDeviceGroupValueOriginGroupView
                    {
                        Id = e.Id,
                        Name = e.Name,
                    } : null,
                });
            }
        }

        return values;
    }

    /// <summary>
    /// Each requested pair is resolved on its own, so a repeated pair yields a repeated entry.
    /// </summary>
    public IReadOnlyList<StoredPropertyDeviceGroupValueDetailsView> GetCachedPropertyDeviceGroupValues(
        IReadOnlyList<StoredPropertyDeviceGroupView> ids)
    {
        using var readLock = readerWriterLock.EnterReadScope(watchDogTimeout);

        var values = new List<StoredPropertyDeviceGroupValueDetailsView>();

        foreach (var id in ids)
        {
            var value = ReadGroupValueOrDefaultUnsafe(id.DeviceGroupId, id.PropertyId);
            if (value is not { } nonNull)
            {
                continue;
            }

            values.Add(new StoredPropertyDeviceGroupValueDetailsView
            {
                DeviceGroupId = id.DeviceGroupId,
                PropertyId = id.PropertyId,
                Value = nonNull.Value,
                Origin = nonNull.Origin,
                OriginDeviceGroup = nonNull.OriginDeviceGroup is { } e ? new StoredPropertyDeviceGroupValueOriginGroupView
                {
                    Id = e.Id,
                    Name = e.Name,
                } : null,
            });
        }

        return values;
    }

    /// <summary>
    /// Authorisation is checked on the distinct group ids before the lock is taken. The database
    /// write happens inside the lock and before the cache update, so if it throws, the cache stays
    /// unchanged and nothing is notified.
    /// </summary>
    public async ValueTask UpsertDeviceGroupValuesAsync(ApplicationDbContext dbContext, IReadOnlyList<StoredPropertyDeviceGroupValueView> values, bool skipOnCompleteActivities = false)
    {
        if (values == null || !values.Any())
        {
            throw new InvalidArgumentException(ErrorCode.StoredPropertyGroupValueListIsEmpty, nameof(values));
        }

        if (!userRolesFilteringHelper.CheckDeviceGroupIdsAreAllowed(dbContext, values.Select(x => x.DeviceGroupId).Distinct()))
        {
            throw new UnauthorizedAccessException(ErrorCode.UnauthorisedToAccessDeviceGroup
                , "Cannot get access to the device groups");
        }

        await using (await readerWriterLock.EnterWriteScopeAsync(watchDogTimeout, serviceCancellationTokenSource.Token))
        {
            await storedPropertyDeviceGroupDatabaseService.UpsertDeviceGroupValuesAsync(dbContext, values);

            foreach (var value in values)
            {
                // Overwrites any earlier cached value for the same group and property. When the
                // list repeats a pair, the later item wins.
                groupValues[new ValueKey(value.DeviceGroupId, value.PropertyId)] = value.Value;
            }
        }

        // When true, no rule run or notification happens here. The caller can invoke
        // OnUpsertValuesCompleted itself.
        if (!skipOnCompleteActivities)
        {
            await OnUpsertValuesCompleted(values);
        }
    }

    /// <summary>
    /// Runs rules with no device restriction, passing the distinct changed property ids, and only
    /// then notifies subscribers.
    /// </summary>
    public async Task OnUpsertValuesCompleted(IReadOnlyList<StoredPropertyDeviceGroupValueView> values)
    {
        var propertyIds = values!.Select(x => x.PropertyId).Distinct().ToList();
        await ScheduleRuleRunAsync(null, propertyIds);
        NotifySubscribers(propertyIds);
    }

    /// <summary>
    /// Raised synchronously from NotifySubscribers on the calling thread, after the write lock has
    /// been released.
    /// </summary>
    public event Action<IReadOnlyList<(string PropertyId, int? DeviceGroupId)>>? OnGroupPropertyValueChanged;

    /// <summary>
    /// Uses the same empty-list and authorisation checks as the upsert path. A pair with no cached
    /// value only logs a warning and does not fail the delete. Here notification comes before the
    /// rule run.
    /// </summary>
    public async ValueTask DeleteGroupValuesAsync(ApplicationDbContext dbContext, IReadOnlyList<StoredPropertyDeviceGroupView> propertyDeviceGroups)
    {
        if (propertyDeviceGroups == null || !propertyDeviceGroups.Any())
        {
            throw new InvalidArgumentException(ErrorCode.StoredPropertyGroupValueListIsEmpty, nameof(propertyDeviceGroups));
        }

        if (!userRolesFilteringHelper.CheckDeviceGroupIdsAreAllowed(dbContext, propertyDeviceGroups.Select(x => x.DeviceGroupId).Distinct()))
        {
            throw new UnauthorizedAccessException(ErrorCode.UnauthorisedToAccessDeviceGroup
                , "Cannot get access to the device groups");
        }

        await using (await readerWriterLock.EnterWriteScopeAsync(watchDogTimeout, serviceCancellationTokenSource.Token))
        {
            await storedPropertyDeviceGroupDatabaseService.DeleteDeviceGroupValuesAsync(
                dbContext,
                propertyDeviceGroups);

            foreach (var dg in propertyDeviceGroups)
            {
                var key = new ValueKey(dg.DeviceGroupId, dg.PropertyId);
                // Remove sits on the left of the && so it runs whatever the log level is. Putting
                // the IsEnabled check first would skip removals.
                if (!groupValues.Remove(key) && Log.IsEnabled(LogEventLevel.Warning))
                {
                    Log.Warning(
                        "Could not find a value for property {ValuePropertyId} for device group {ValueDeviceGroupId} during removal.",
                        dg.PropertyId,
                        dg.DeviceGroupId);
                }
            }
        }

        // Deleting values sends notifications and schedules a rule run for the changed properties.
        var deletedPropertyIds = propertyDeviceGroups.Select(dg => dg.PropertyId).Distinct().ToList();
        NotifySubscribers(deletedPropertyIds);
        await ScheduleRuleRunAsync(null, deletedPropertyIds);
    }

    /// <summary>
    /// Touches only the cache, not the database. A known property has its default and ambiguity
    /// value overwritten and triggers a rule run. A new property is only registered and notified.
    /// </summary>
    public async ValueTask UpsertPropertyDefaultsAsync(string propertyId, string defaultValue, string ambiguityResolutionValue)
    {
        bool scheduleRuleRun = false;
        await using (await readerWriterLock.EnterWriteScopeAsync(watchDogTimeout, serviceCancellationTokenSource.Token))
        {
            if (allGroupLevelProperties.ContainsKey(propertyId))
            {
                allGroupLevelProperties[propertyId] = ambiguityResolutionValue;
                groupValues[new ValueKey(null, propertyId)] = defaultValue;
                scheduleRuleRun = true;
            }
            else
            {
                // Add throws if a root default already exists for a property missing from
                // allGroupLevelProperties. Because it runs first, a throw leaves
                // allGroupLevelProperties untouched.
                groupValues.Add(new ValueKey(null, propertyId), defaultValue);
                allGroupLevelProperties.Add(propertyId, ambiguityResolutionValue);
            }
        }

        NotifySubscribers([propertyId]);

        if (scheduleRuleRun)
        {
            await ScheduleRuleRunAsync(null, [propertyId]);
        }
    }

    /// <summary>
    /// Behaves like the single-item overload, under one lock. A repeated id within items is first
    /// added and then treated as existing. For example, two items for "p" give allPropertyIds
    /// ["p","p"] and schedule "p" once.
    /// </summary>
    public async ValueTask UpsertPropertyDefaultsAsync(List<(string PropertyId, string DefaultValue, string AmbiguityResolutionValue)> items)
    {
        var allPropertyIds = new List<string>();
        var propertyIdsToScheduleRuleRun = new List<string>();
        await using (await readerWriterLock.EnterWriteScopeAsync(watchDogTimeout, serviceCancellationTokenSource.Token))
        {
            foreach (var (propertyId, defaultValue, ambiguityResolutionValue) in items)
            {
                if (allGroupLevelProperties.ContainsKey(propertyId))
                {
                    allGroupLevelProperties[propertyId] = ambiguityResolutionValue;
                    groupValues[new ValueKey(null, propertyId)] = defaultValue;
                    propertyIdsToScheduleRuleRun.Add(propertyId);
                }
                else
                {
                    groupValues.Add(new ValueKey(null, propertyId), defaultValue);
                    allGroupLevelProperties.Add(propertyId, ambiguityResolutionValue);
                }
                allPropertyIds.Add(propertyId);
            }
        }

        NotifySubscribers(allPropertyIds);

        if (propertyIdsToScheduleRuleRun.Count > 0)
        {
            await ScheduleRuleRunAsync(null, propertyIdsToScheduleRuleRun);
        }
    }

    /// <summary>
    /// For each id, removes its ambiguity entry and every cached value for it, including the root
    /// default. Subscribers are notified, but no rule run is scheduled.
    /// </summary>
    public async ValueTask DeletePropertyAsync(IReadOnlyList<string> propertyIds)
    {
        await using (await readerWriterLock.EnterWriteScopeAsync(watchDogTimeout, serviceCancellationTokenSource.Token))
        {
            foreach (var propertyId in propertyIds)
            {
                if (!allGroupLevelProperties.Remove(propertyId) && Log.IsEnabled(LogEventLevel.Warning))
                {
                    Log.Warning("Could not find the group stored property {PropertyId} during removal.", propertyId);
                }

                // The matching keys are copied with ToList first because a Dictionary cannot be
                // modified while its keys are being enumerated.
                foreach (var key in groupValues.Keys
                             .Where(k => Equals(k.PropertyId, propertyId))
                             .ToList())
                {
                    groupValues.Remove(key);
                }
            }
        }

        // Reuses the argument when it already is a List<string>, and otherwise copies it.
        NotifySubscribers(propertyIds as List<string> ?? propertyIds.ToList());
    }

    /// <summary>
    /// Moving devices can change what every group-level property resolves to for them. So all known
    /// properties are notified, and rules run restricted to the moved device ids.
    /// </summary>
    public async Task HandleDevicesMovedOverDeviceGroupsAsync(ICollection<int> deviceIds)
    {
        if (deviceIds is not { Count: > 0 })
        {
            return;
        }

        List<string>? propertiesToNotify = null;

        // The property list is snapshotted under the read lock. Notification and the rule run
        // happen after the lock is released.
        using (readerWriterLock.EnterReadScope(watchDogTimeout))
        {
            if (allGroupLevelProperties.Count > 0)
            {
                propertiesToNotify = [.. allGroupLevelProperties.Keys];
            }
        }

        if (propertiesToNotify is { Count: > 0 })
        {
            NotifySubscribers(propertiesToNotify);
            await ScheduleRuleRunAsync([.. deviceIds], propertiesToNotify);
        }
    }

    /// <summary>
    /// Collects one resolved entry per group the device belongs to. A device with no groups (a null
    /// or empty list) uses only the root default.
    /// </summary>
    public string? ResolveDynamicProperty(int deviceId, string propertyId)
    {
        using var readLock = readerWriterLock.EnterReadScope(watchDogTimeout);

        var deviceGroupIds = cacheManagerDeviceGroup.GetAllGroupIdsForDevice(deviceId);
        var entries = new List<ValueEntry>();
        if (deviceGroupIds?.Count > 0)
        {
            foreach (var deviceGroupId in deviceGroupIds)
            {
                if (ReadGroupValueOrDefaultUnsafe(deviceGroupId, propertyId) is { } entry)
                {
                    entries.Add(entry);
                }
            }
        }
        else if (ReadGroupValueOrDefaultUnsafe(null, propertyId) is { } defaultEntry)
        {
            entries.Add(defaultEntry);
        }

        // One entry returns its value. More than one returns the ambiguity value even if all
        // entries agree, and null if the property is not registered. For example, a device in two
        // groups where neither has a value gets two default entries and so gets the ambiguity
        // value. Zero entries give null.
        switch (entries.Count)
        {
            case 1:
            {
                var (value, _, _) = entries[0];
                return value;
            }
            case > 1 when allGroupLevelProperties.TryGetValue(propertyId, out var allGroupValue):
                return allGroupValue;
            default:
                return null;
        }
    }

    /// <summary>
    /// Returns only values set directly on a group, with no inheritance or defaults. results.Add
    /// throws if the input repeats a pair that has a value.
    /// </summary>
    public Dictionary<(int GroupId, string PropertyId), string> GetExistingValues(IEnumerable<(int GroupId, string PropertyId)> groupIdPropertyIdPairs)
    {
        using var readLock = readerWriterLock.EnterReadScope(watchDogTimeout);
        var results = new Dictionary<(int GroupId, string PropertyId), string>();
        foreach (var groupIdPropertyIdPair in groupIdPropertyIdPairs)
        {
            var (groupId, propertyId) = groupIdPropertyIdPair;
            if (!groupValues.TryGetValue(new ValueKey(groupId, propertyId), out var value))
            {
                continue;
            }

            results.Add((groupId, propertyId), value);
        }
        return results;
    }

    /// <summary>
    /// The caller must hold the lock. The first group on the way up that has a value wins, and it
    /// is marked ThisGroup only if it is the starting group. For example, group 5 with parent 2,
    /// where only 2 has a value, yields ParentGroup with origin (2, its name). A null or uncached
    /// group id skips straight to the root default.
    /// </summary>
    private ValueEntry? ReadGroupValueOrDefaultUnsafe(int? groupId, string propertyId)
    {
        // Note we only search "up" the tree for parent values.
        // Child group values are not inherited by parent groups.
        // (Parent level values are inherited by devices in child groups)
        ValueEntry? foundEntry = null;

        IDeviceGroup? currentNode = groupId is { } groupIdForCurrentNode
            ? cacheManagerDeviceGroup.GetGroupById(groupIdForCurrentNode)
            : null;

        while (currentNode is not null)
        {
            if (groupValues.TryGetValue(new ValueKey(currentNode.Id, propertyId), out var groupValue))
            {
                foundEntry = new ValueEntry(
                    Value: groupValue,
                    Origin: currentNode.Id == groupId
                        ? StoredPropertyDeviceGroupValueOrigin.ThisGroup
                        : StoredPropertyDeviceGroupValueOrigin.ParentGroup,
                    OriginDeviceGroup: (currentNode.Id, currentNode.GroupName));
                break;
            }

            // The climb stops when a node has no parent or when the parent id is not found in the
            // group cache.
            currentNode = currentNode.ParentId is not { } parentId
                ? null
                : cacheManagerDeviceGroup.GetGroupById(parentId);
        }

        if (foundEntry is null &&
            groupValues.TryGetValue(new ValueKey(DeviceGroupId: null, propertyId), out var rootValue))
        {
            foundEntry = new ValueEntry(
                Value: rootValue,
                Origin: StoredPropertyDeviceGroupValueOrigin.Default,
                OriginDeviceGroup: null);
        }

        return foundEntry;
    }

    /// <summary>
    /// A null device list becomes an empty one. The changed property ids are passed as condition
    /// properties, and the run is tagged with the group-value-change reason.
    /// </summary>
    private async Task ScheduleRuleRunAsync(List<int>? deviceIds, List<string> allProps)
    {
        Log.Information("Conditional rules have been run due to changes in device group stored properties.");
        await rulesService.RunRulesAsync(new RuleFilters
        {
            initiator = new RuleRunInitiator(RunRuleReason.StoredPropertyDeviceGroupValueChange),
            conditionProperties = allProps,
            deviceIds = deviceIds ?? []
        });
    }

    /// <summary>
    /// Does nothing for an empty list. The browser push goes only to the context user when one is
    /// set, and otherwise userIds is null. The event is raised afterwards.
    /// </summary>
    private void NotifySubscribers(List<string> propertyIds)
    {
        if (propertyIds is not { Count: > 0 })
        {
            return;
        }

        int? userId = userRolesFilteringHelper.ContextUserId is int id ? id : null;
        List<int>? userIds = userId is int uid ? [uid] : null;

        browserNotificationService.SendPushNotificationForDevicesUpdate(
            deviceIds: null,
            userIds: userIds,
            propertyIds: propertyIds);

        OnGroupPropertyValueChanged?.Invoke(
            [.. propertyIds.Select(pId => (pId, userRolesFilteringHelper.ContextUserId))]);
    }

    /// <summary>
    /// Cancels the service token, which affects write-lock acquisitions that use it. Read scopes do
    /// not take the token.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        await serviceCancellationTokenSource.CancelAsync();
    }
}
