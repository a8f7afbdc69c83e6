using System.Collections.Generic;
using System.Threading.Tasks;

using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.WebEntities.StoredProperties;

namespace Dratavo.Connect.ManagementServer.Services.Database;

/// <summary>
/// A service that provides access to the MSC Database for the Stored Properties
/// </summary>
public interface IStoredPropertyDeviceGroupDatabaseService
{
    /// <summary>
    /// Upserts <see cref="StoredPropertyDeviceGroup"/> values on the device group level.
    /// </summary>
    /// <param name="dbContext">Database context.</param>
    /// <param name="values">Collection of stored property values per device group.</param>
    /// <returns>Task that represents completion of the operation.</returns>
    ValueTask UpsertDeviceGroupValuesAsync(ApplicationDbContext dbContext, IReadOnlyList<StoredPropertyDeviceGroupValueView> values);

    /// <summary>
    /// Deleted all stored property values associated with the collection of stored properties.
    /// </summary>
    /// <param name="dbContext">Database context.</param>
    /// <param name="propertyDeviceGroups">Stored properties per device group.</param>
    /// <returns>Task that represents completion of the operation.</returns>
    ValueTask DeleteDeviceGroupValuesAsync(ApplicationDbContext dbContext, IReadOnlyList<StoredPropertyDeviceGroupView> propertyDeviceGroups);
}
