/*
 * Declares the contract for device type records, their stored properties and the DTD package.
 * Device type and stored property members take an ApplicationDbContext, while the DTD package
 * members take a separate DtdDbContext. Stored property reads take a Func<int?, DeviceType> from
 * the caller to resolve device types by id. SetRootDeviceTypeId is the only member that takes no
 * context at all.
 */
using SqExpress.SqlExport;

using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.Database.DeviceTypeDefinition;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.Utilities.Pagination;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Connect.ProtocolDefinitions.Models.Profile;

namespace Dratavo.Connect.ManagementServer.Services.Database;

/// <summary>
/// Database service for <see cref="DeviceType"/>.
/// </summary>
public interface IDeviceTypesDatabaseService
{
    IEnumerable<DeviceType> GetAllDeviceTypes(ApplicationDbContext context);
    DeviceType FindByInternalId(ApplicationDbContext context, string internalId);
    DeviceType AddDeviceType(ApplicationDbContext context, IProfileRepresentation deviceProfile, bool isAbstract, RemoteControlCapability remoteControlCapability, string remoteControlTemplate);
    /// <summary>
    /// Unlike AddDeviceType, this addresses the type by its numeric id. credentialType and protocol
    /// are optional and default to null.
    /// </summary>
    void UpdateDeviceType(ApplicationDbContext context, int deviceTypeId, IProfileRepresentation deviceProfile, bool isAbstract, RemoteControlCapability remoteControlCapability, string remoteControlTemplate, ProtocolCredentialType? credentialType = default, ProtocolDefinition protocol = null);
    Task SetParentAsync(ApplicationDbContext context, string deviceTypeInternalId, string parentTypeInternalId);
    IEnumerable<DeviceType> UpdateDeviceTypesDeactivated(ApplicationDbContext context, IEnumerable<int> deviceTypeIds, bool deactivated);
    void RemoveProtocolToDeviceType(ApplicationDbContext context, IReadOnlyList<int> deviceTypeIds);
    void RemoveDeviceType(ApplicationDbContext context, IReadOnlyList<int> deviceTypeIds);

    /// <summary>
    /// This overload takes one property with its device type links, a map from device type id to
    /// profile and a group attribute, and returns one StoredProperty. The overload at the end of
    /// the interface takes a list of batch DTOs and returns a list.
    /// </summary>
    Task<StoredProperty> AddStoredPropertyAsync(ApplicationDbContext dbContext, StoredProperty storedProperty
        , List<StoredPropertyDeviceType> storedPropertyDeviceTypes, Dictionary<int, ProfileRepresentation> deviceTypeIdToProfileRepresentationMap,
        StoredPropertyDeviceGroupAttribute storedPropertyDeviceGroupAttribute);

    Task UpdateStoredPropertyAsync(ApplicationDbContext dbContext, StoredProperty existingStoredProperty,
        StoredProperty storedProperty, List<StoredPropertyDeviceType> storedPropertyDeviceTypes, ProfileRepresentation deviceTypeIdToProfileRepresentation,
        StoredPropertyDeviceGroupAttribute storedPropertyDeviceGroupAttribute);

    Task DeleteStoredPropertiesAsync(ApplicationDbContext dbContext, Dictionary<string, IEnumerable<int>> storedPropertyIdToDeviceTypeIds);

    /// <summary>
    /// Combines a text query, one property type, a sort column and direction, and skip and take
    /// paging. returnIntersection is a flag passed with the id-list map.
    /// </summary>
    Task<PaginatedItems<StoredPropertyView>> GetStoredProperties(
        ApplicationDbContext databaseContext,
        Func<int?, DeviceType> deviceTypeCache,
        Dictionary<int, List<int>> deviceTypeIdDict,
        string query,
        string sortProperty,
        StoredPropertyTypeEnum type,
        bool sortAsc,
        int skip,
        int take,
        bool returnIntersection);

    Task<List<StoredPropertyView>> DeserializeStoredPropertiesAsync(ApplicationDbContext databaseContext, IList<StoredProperty> dbStoriedProperties,
        Func<int?, DeviceType> deviceTypeCache);

    Task<StoredPropertyContainer> GetStoredPropertyByIdAsync(ApplicationDbContext databaseContext, Func<int?, DeviceType> deviceTypeCache, int id);

    /// <summary>
    /// Returns a map from a string key to device type ids, the same shape
    /// DeleteStoredPropertiesAsync accepts.
    /// </summary>
    Task<Dictionary<string, IEnumerable<int>>> GetStoredPropertyIdToDeviceTypeIdsFromDbAsync(ApplicationDbContext databaseContext, Func<int?, DeviceType> deviceTypeCache,
        List<int> ids);

    DtdPackage GetLatestDtdZip(DtdDbContext context);
    Task<bool> CheckNewDtdPackageAvailableInDbAsync(DtdDbContext context, DateTimeOffset installedDtdImportTime);
    Task ReplaceLatestDtdZipInDbAsync(DtdDbContext context, byte[] content, DateTimeOffset importAt, string version);

    Task EnsureDeviceTypeClosure(ApplicationDbContext context);

    void SetRootDeviceTypeId(int rootDeviceTypeId);

    Task<List<StoredProperty>> AddStoredPropertyAsync(ApplicationDbContext dbContext, List<StoredPropertiesBatchCreateDto> items);
}
