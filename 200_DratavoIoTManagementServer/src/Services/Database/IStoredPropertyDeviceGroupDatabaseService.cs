using System.Collections.Generic;
using System.Threading.Tasks;
using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.WebEntities.StoredProperties;

namespace Dratavo.IoT.ManagementServer.Services.Database;

/// <summary>
/// Provides methods to manage stored property device group values in the database, including upsert and delete operations.
/// </summary>
/// <remarks>
/// Implementations of this interface are responsible for efficiently persisting and removing device group property
/// values using the provided database context. All methods are asynchronous and support batch operations for optimal
/// performance. This interface is typically used in device management scenarios where device properties are stored
/// and synchronized with the server. Thread safety is dependent on the underlying database context and its usage
/// patterns.
/// </remarks>
public interface IStoredPropertyDeviceGroupDatabaseService
{
    /// <summary>
    /// Upsert (insert or update) list of property to the device value to database
    /// </summary>
    /// <param name="dbContext">Database context</param>
    /// <param name="values">List of values need to insert in db</param>
    public ValueTask UpsertDeviceGroupValuesAsync(ApplicationDbContext dbContext,
        IReadOnlyList<StoredPropertyDeviceGroupValueView> values);

    /// <summary>
    /// Delete list of property to the device value from the database
    /// </summary>
    /// <param name="dbContext">Database context</param>
    /// <param name="propertyDeviceGroups">List of property to delete</param>
    public ValueTask DeleteDeviceGroupValuesAsync(ApplicationDbContext dbContext,
        IReadOnlyList<StoredPropertyDeviceGroupView> propertyDeviceGroups);
}
