using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.Database.DeviceTypeDefinition;
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.IoT.ManagementServer.Utilities.Pagination;
using Dratavo.IoT.ManagementServer.WebEntities;
using Dratavo.IoT.ProtocolDefinitions.Models.Profile;

namespace Dratavo.IoT.ManagementServer.Services.Database;

/// <summary>
/// Device Type database service interface.
/// </summary>
public interface IDeviceTypesDatabaseService
{
    /// <summary>
    /// Returns all device types from the db.
    /// </summary>
    /// <param name="context">The database context.</param>
    /// <returns>All device types defintiions.</returns>
    IEnumerable<DeviceType> GetAllDeviceTypes(ApplicationDbContext context);

    /// <summary>
    /// Finds desired device type by the internal id.
    /// </summary>
    /// <param name="context">The database context.</param>
    /// <param name="internalId">The internal id.</param>
    /// <returns>Device type definition.</returns>
    DeviceType FindByInternalId(ApplicationDbContext context, string internalId);

    /// <summary>
    /// Adds device type to the db.
    /// </summary>
    /// <param name="context">The db context.</param>
    /// <param name="deviceProfile">The device profile.</param>
    /// <param name="isAbstract">Whether device type is abstract.</param>
    /// <param name="remoteControlCapability">RC capabilities.</param>
    /// <param name="remoteControlTemplate">RC template.</param>
    /// <returns>The added device type.</returns>
    DeviceType AddDeviceType(
        ApplicationDbContext context,
        IProfileRepresentation deviceProfile,
        bool isAbstract,
        RemoteControlCapability remoteControlCapability,
        string remoteControlTemplate);

    /// <summary>
    /// Updates device type with new data.
    /// </summary>
    /// <param name="context">The db context.</param>
    /// <param name="deviceTypeId">The device type id.</param>
    /// <param name="deviceProfile">The device profile.</param>
    /// <param name="isAbstract">Whether device type is abstract.</param>
    /// <param name="remoteControlCapability">RC capabilities.</param>
    /// <param name="remoteControlTemplate">RC template.</param>
    /// <param name="credentialType">Credential type.</param>
    /// <param name="protocol">Protocol.</param>
    void UpdateDeviceType(
        ApplicationDbContext context,
        int deviceTypeId,
        IProfileRepresentation deviceProfile,
        bool isAbstract,
        RemoteControlCapability remoteControlCapability,
        string remoteControlTemplate,
        ProtocolCredentialType? credentialType = null,
        ProtocolDefinition protocol = null);

    /// <summary>
    /// Sets a parent for device type.
    /// </summary>
    /// <param name="context">The database context.</param>
    /// <param name="deviceTypeInternalId">The internal id of preset.</param>
    /// <param name="parentTypeInternalId">The parent internal device type id.</param>
    /// <returns>Task.</returns>
    Task SetParentAsync(ApplicationDbContext context, string deviceTypeInternalId, string parentTypeInternalId);

    /// <summary>
    /// Activates or Deactivates given device types.
    /// </summary>
    /// <param name="context">The db context.</param>
    /// <param name="deviceTypeIds">The device types.</param>
    /// <param name="deactivated">The new deactivated value.</param>
    /// <returns>Updated device type defintiions.</returns>
    IEnumerable<DeviceType> UpdateDeviceTypesDeactivated(ApplicationDbContext context, IEnumerable<int> deviceTypeIds, bool deactivated);

    /// <summary>
    /// Removes protocol to device type mappings.
    /// </summary>
    /// <param name="context">The database context.</param>
    /// <param name="deviceTypeIds">The device types.</param>
    void RemoveProtocolToDeviceType(ApplicationDbContext context, IReadOnlyList<int> deviceTypeIds);

    /// <summary>
    /// Removes device types by their ids.
    /// </summary>
    /// <param name="context">The db context.</param>
    /// <param name="deviceTypeIds">The device types.</param>
    void RemoveDeviceType(ApplicationDbContext context, IReadOnlyList<int> deviceTypeIds);

    /// <summary>
    /// Adds a <see cref="StoredProperty"/> to a database.
    /// </summary>
    /// <param name="dbContext">The <see cref="ApplicationDbContext"/>.</param>
    /// <param name="storedProperty">The <see cref="StoredProperty"/>.</param>
    /// <param name="storedPropertyDeviceTypes">List of device types for <see cref="StoredPropertyDeviceType"/>.</param>
    /// <param name="deviceTypeIdToProfileRepresentationMap">Represents a dictionary of device type ids to their corresponding profile representations.</param>
    /// <param name="storedPropertyDeviceGroupAttribute">The <see cref="StoredPropertyDeviceGroupAttribute"/>.</param>
    /// <returns>The inserted <see cref="StoredProperty"/>.</returns>
    Task<StoredProperty> AddStoredPropertyAsync(ApplicationDbContext dbContext, StoredProperty storedProperty, List<StoredPropertyDeviceType> storedPropertyDeviceTypes, Dictionary<int, ProfileRepresentation> deviceTypeIdToProfileRepresentationMap, StoredPropertyDeviceGroupAttribute storedPropertyDeviceGroupAttribute);

    /// <summary>
    /// Updates a <see cref="StoredProperty"/> in a database.
    /// </summary>
    /// <param name="dbContext">The <see cref="ApplicationDbContext"/>.</param>
    /// <param name="existingStoredProperty">The <see cref="StoredProperty"/>.</param>
    /// <param name="storedProperty">The <see cref="StoredProperty"/>.</param>
    /// <param name="storedPropertyDeviceTypes">List of device types for <see cref="StoredPropertyDeviceType"/>.</param>
    /// <param name="deviceTypeIdToProfileRepresentation">The device type id to the profile representation.</param>
    /// <param name="storedPropertyDeviceGroupAttribute">The <see cref="StoredPropertyDeviceGroupAttribute"/>.</param>
    Task UpdateStoredPropertyAsync(ApplicationDbContext dbContext, StoredProperty existingStoredProperty, StoredProperty storedProperty, List<StoredPropertyDeviceType> storedPropertyDeviceTypes, ProfileRepresentation deviceTypeIdToProfileRepresentation, StoredPropertyDeviceGroupAttribute storedPropertyDeviceGroupAttribute);

    /// <summary>
    /// Deletes a <see cref="StoredProperty"/> from a database.
    /// </summary>
    /// <param name="dbContext">The <see cref="ApplicationDbContext"/>.</param>
    /// <param name="storedPropertyIdToDeviceTypeIds">dictionary which maps stored property id to device type ids</param>
    /// <returns>The <see cref="Task"/>.</returns>
    Task DeleteStoredPropertiesAsync(ApplicationDbContext dbContext, Dictionary<string, IEnumerable<int>> storedPropertyIdToDeviceTypeIds);

    /// <summary>
    /// Gets a paginated <see cref="StoredPropertyView"/> from database.
    /// </summary>
    /// <param name="databaseContext">The DB context.</param>
    /// <param name="deviceTypeCache">The <see cref="DeviceType"/> cache.</param>
    /// <param name="deviceTypeIdDict">Dictionary whose key is stored property Id and value is a list of device types that the property needs to look up for.</param>
    /// <param name="query">query for filtering entity items.</param>
    /// <param name="sortProperty">sorting property.</param>
    /// <param name="sortAsc">sort as.</param>
    /// <param name="skip">how many items skip.</param>
    /// <param name="take">how many items take.</param>
    /// <param name="returnIntersection">Whether return intersection of the assigned device types.</param>
    /// <returns>The paginated items of <see cref="StoredPropertyView"/>.</returns>
    Task<PaginatedItems<StoredPropertyView>> GetStoredProperties(ApplicationDbContext databaseContext, Func<int?, DeviceType> deviceTypeCache, Dictionary<int, List<int>> deviceTypeIdDict, string query, string sortProperty, bool sortAsc, int skip, int take, bool returnIntersection);

    /// <summary>
    /// Gets a <see cref="StoredProperty"/> by ID from database.
    /// </summary>
    /// <param name="databaseContext">The DB context.</param>
    /// <param name="deviceTypeCache">The <see cref="DeviceType"/> cache.</param>
    /// <param name="id">The <see cref="StoredProperty"/> identifier.</param>
    /// <returns>The <see cref="StoredPropertyContainer"/>.</returns>
    Task<StoredPropertyContainer> GetStoredPropertyByIdAsync(ApplicationDbContext databaseContext, Func<int?, DeviceType> deviceTypeCache, int id);

    /// <summary>
    /// Gets stored Property Ids From Database.
    /// </summary>
    /// <param name="databaseContext">The database context.</param>
    /// <param name="deviceTypeCache">The <see cref="DeviceType"/> cache.</param>
    /// <param name="ids">The stored property ids.</param>
    /// <returns>The Stored property Ids.</returns>
    Task<Dictionary<string, IEnumerable<int>>> GetStoredPropertyIdToDeviceTypeIdsFromDbAsync(ApplicationDbContext databaseContext, Func<int?, DeviceType> deviceTypeCache, List<int> ids);

    /// <summary>
    /// Gets the dtd package that is in the database.
    /// </summary>
    /// <param name="context">The database context.</param>
    /// <returns>returns the dtd package that is stored in the database.</returns>
    public DtdPackage GetLatestDtdZip(DtdDbContext context);

    /// <summary>
    /// Checks if a new DTD package is available for installation.
    /// </summary>
    /// <param name="context">The database context.</param>
    /// <param name="installedDtdImportTime">The import time of the currently installed DTD.</param>
    /// <returns>True if the database contains a DTD package that is newer than the currently installed DTD package, false otherwise.</returns>
    public Task<bool> CheckNewDtdPackageAvailableInDbAsync(DtdDbContext context, DateTimeOffset installedDtdImportTime);

    /// <summary>
    /// Replaces the latest DTD zip in the database.
    /// </summary>
    /// <param name="context">The database context.</param>
    /// <param name="content">The content.</param>
    /// <param name="importAt">The import at.</param>
    /// <param name="version">The version of the DTD.</param>
    /// <returns>Task.</returns>
    public Task ReplaceLatestDtdZipInDbAsync(DtdDbContext context, byte[] content, DateTimeOffset importAt, string version);

    /// <summary>
    /// Ensures the closure table for device types is correctly populated based on the device type hierarchy.
    /// </summary>
    /// <param name="context">The database context.</param>
    /// <returns>The task.</returns>
    public Task EnsureDeviceTypeClosure(ApplicationDbContext context);

    /// <summary>
    /// Sets the root device type ID for device type queries.
    /// </summary>
    /// <param name="rootDeviceTypeId">The root device type ID.</param>
    public void SetRootDeviceTypeId(int rootDeviceTypeId);
}
