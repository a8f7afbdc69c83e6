/*
 * Declares a store for device-group stored-property values that is initialised from a database
 * context. It answers reads from a cache, and it upserts or deletes group values and per-property
 * defaults. It also takes part in dynamic property value interception, and it raises an event that
 * names the properties and groups whose values changed.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Dratavo.Connect.ManagementServer.Cache;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.WebEntities.StoredProperties;

namespace Dratavo.Connect.ManagementServer.Services.StoredProperties
{
    public interface IStoredPropertyDeviceGroupValueService : IDynamicPropertyValueInterceptor
    {
        ValueTask InitAsync(ApplicationDbContext dbContext);

        IReadOnlyList<StoredPropertyDeviceGroupValueDetailsView> GetCachedDeviceGroupValues(IReadOnlyList<int> groupIds);

        IReadOnlyList<StoredPropertyDeviceGroupValueDetailsView> GetCachedPropertyDeviceGroupValues(IReadOnlyList<StoredPropertyDeviceGroupView> ids);

        /// <summary>
        /// The skipOnCompleteActivities flag defaults to false.
        /// </summary>
        ValueTask UpsertDeviceGroupValuesAsync(ApplicationDbContext dbContext, IReadOnlyList<StoredPropertyDeviceGroupValueView> values, bool skipOnCompleteActivities = false);

        ValueTask DeleteGroupValuesAsync(ApplicationDbContext dbContext, IReadOnlyList<StoredPropertyDeviceGroupView> propertyDeviceGroups);

        ValueTask UpsertPropertyDefaultsAsync(string propertyId, string defaultValue, string ambiguityResolutionValue);

        ValueTask DeletePropertyAsync(IReadOnlyList<string> propertyIds);

        Task HandleDevicesMovedOverDeviceGroupsAsync(ICollection<int> deviceIds);

        /// <summary>
        /// Each event entry pairs a property id with a nullable group id.
        /// </summary>
        event Action<IReadOnlyList<(string PropertyId, int? DeviceGroupId)>> OnGroupPropertyValueChanged;

        Task OnUpsertValuesCompleted(IReadOnlyList<StoredPropertyDeviceGroupValueView> values);

        /// <summary>
        /// Returns the current values for the requested group and property pairs, keyed by the same
        /// pair.
        /// </summary>
        Dictionary<(int GroupId, string PropertyId), string> GetExistingValues(IEnumerable<(int GroupId, string PropertyId)> groupIdPropertyIdPairs);

        /// <summary>
        /// Batch form of the defaults upsert, which takes tuples of property id, default value and
        /// ambiguity resolution value.
        /// </summary>
        ValueTask UpsertPropertyDefaultsAsync(List<(string PropertyId, string DefaultValue, string AmbiguityResolutionValue)> items);
    }
}
