using System.Collections.Generic;
using System.Threading.Tasks;
using Dratavo.IoT.ManagementServer.Cache;
using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.WebEntities.StoredProperties;

namespace Dratavo.IoT.ManagementServer.Services.StoredProperties;

/// <summary>
/// Also acts as a dynamic property value interceptor, so group values it caches can affect property
/// values read elsewhere.
/// </summary>
public interface IStoredPropertyDeviceGroupValueService : IDynamicPropertyValueInterceptor
{
    /// <summary>
    /// Must run before the cached lookups below so the cache is filled from the database.
    /// </summary>
    ValueTask InitAsync(ApplicationDbContext dbContext);
    /// <summary>
    /// Reads only from the cache, so results reflect the last load or upsert, not the database
    /// directly.
    /// </summary>
    IReadOnlyList<StoredPropertyDeviceGroupValueDetailsView> GetCachedDeviceGroupValues(IReadOnlyList<int> groupIds);
    IReadOnlyList<StoredPropertyDeviceGroupValueDetailsView> GetCachedPropertyDeviceGroupValues(IReadOnlyList<StoredPropertyDeviceGroupView> ids);
    /// <summary>
    /// Writes through the given context; the caller owns the context and its lifetime.
    /// </summary>
    ValueTask UpsertDeviceGroupValuesAsync(ApplicationDbContext dbContext, IReadOnlyList<StoredPropertyDeviceGroupValueView> values);
    /// <summary>
    /// Removes values only for the listed property and group pairs; other groups keep their values.
    /// </summary>
    ValueTask DeleteGroupValuesAsync(ApplicationDbContext dbContext, IReadOnlyList<StoredPropertyDeviceGroupView> propertyDeviceGroups);

    /// <summary>
    /// Updates the defaults for a stored property. NULL here means not to update the default value and not reset it.
    /// </summary>
    /// <param name="propertyId">Stored property id</param>
    /// <param name="defaultValue">New default value</param>
    /// <param name="ambiguityResolutionValue">New ambiguity resolution value</param>
    ValueTask UpsertPropertyDefaultsAsync(string propertyId, string defaultValue, string ambiguityResolutionValue);

    /// <summary>
    /// Deletes the cached default values and device group values of the stored properties.
    /// </summary>
    /// <param name="propertyIds">The stored property ids.</param>
    ValueTask DeletePropertyAsync(IReadOnlyList<string> propertyIds);

    /// <summary>
    /// Refreshes the cache device group values of the devices moved over the device groups.
    /// </summary>
    /// <param name="deviceIds">The device ids.</param>
    Task HandleDevicesMovedOverDeviceGroupsAsync(ICollection<int> deviceIds);

}
