using Microsoft.Extensions.Caching.Memory;
using Dratavo.IoT.Common;
using Dratavo.IoT.ManagementServer.Cache;
using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.DataStructures.ManagementServerEntities;
using Dratavo.IoT.ManagementServer.DataStructures.Permissions;
using Dratavo.IoT.ManagementServer.Utilities.Pagination;
using Dratavo.IoT.ManagementServer.WebEntities;
using Dratavo.IoT.ManagementServer.WebEntities.DeviceViews;
using Dratavo.IoT.ProtocolDefinitions.Models.State;

namespace Dratavo.IoT.ManagementServer.Services
{
    /// <summary>
    /// Device queries, updates, deletions, images and history records.
    /// </summary>
    public interface IDevicesService
    {
        /// <summary>
        /// Starts the service.
        /// </summary>
        void Run();

        /// <summary>
        /// Deletes devices from the database and updates the group counts.
        /// </summary>
        /// <param name="context">The DB context.</param>
        /// <param name="deviceIds">The ids of the devices to delete.</param>
        /// <returns>A task.</returns>
        Task DeleteDevicesAsync(ApplicationDbContext context, IList<int> deviceIds);

        /// <summary>
        /// Gets the device state for the given device id.
        /// </summary>
        /// <param name="context">The DB context to use for database operations.</param>
        /// <param name="deviceId">The id of the device to get the state of.</param>
        /// <returns>The device state.</returns>
        StateLite GetDeviceState(ApplicationDbContext context, int deviceId);

        /// <summary>
        /// Gets a list of unapproved devices and the total device count.
        /// </summary>
        /// <param name="context">The DB context to use for database operations.</param>
        /// <param name="query">The query string used to filter the unapproved devices on the specified criteria.</param>
        /// <param name="sortProperty">Defines which property is to be used for sorting.</param>
        /// <param name="sortAsc">If defined as true, indicates to sort in ascending order.</param>
        /// <param name="skip">How many results to skip.</param>
        /// <param name="take">How many results to get per page.</param>
        /// <returns>The paginated items and total device count.</returns>
        ValueTask<(PaginatedItems<UnapprovedDeviceView> entities, int totalDevices)> GetUnApprovedDevices(ApplicationDbContext context, string query, string sortProperty, bool sortAsc, int skip, int take);

        /// <summary>
        /// Gets a list of deleted devices and the total device count.
        /// </summary>
        /// <param name="context">The DB context to use for database operations.</param>
        /// <param name="query">The query string used to filter the deleted devices on the specified criteria.</param>
        /// <param name="sortProperty">Defines which property is to be used for sorting.</param>
        /// <param name="sortAsc">If defined as true, indicates to sort in ascending order.</param>
        /// <param name="skip">How many results to skip.</param>
        /// <param name="take">How many results to get per page.</param>
        /// <returns>The paginated items and total device count.</returns>
        ValueTask<(PaginatedItems<UnapprovedDeviceView> entities, int totalDevices)> GetDeletedDevices(ApplicationDbContext context, string query, string sortProperty, bool sortAsc, int skip, int take);

        /// <summary>
        /// Updates devices with the given id.
        /// </summary>
        /// <param name="context">The DB context to use for database operations.</param>
        /// <param name="deviceId">The id of the device.</param>
        /// <param name="device">The model with new values to update devices with.</param>
        /// <returns>A task.</returns>
        Task UpdateDevice(ApplicationDbContext context, int deviceId, DeviceView device);

        /// <summary>
        /// Gets the device usage for multiple devices.
        /// </summary>
        /// <param name="context">The DB context to use for database operations.</param>
        /// <param name="deviceIds">The IDs of the devices.</param>
        /// <returns>The device usage.</returns>
        ValueTask<DeviceUsageView> GetDeviceUsageUnion(ApplicationDbContext context, IReadOnlyCollection<int> deviceIds);

        /// <summary>
        /// Gets the image associated with the given device.
        /// </summary>
        /// <param name="context">The DB context to use for database operations.</param>
        /// <param name="deviceId">The id of the device.</param>
        /// <returns>a tuple of binary representation of the image, and its MIME type - both null if device can't be found, if neither image, avatar or type avatar exist</returns>
        (byte[] img, string contentType) GetDeviceImage(ApplicationDbContext context, int deviceId);

        /// <summary>
        /// Gets the image associated with the given carousel photo.
        /// </summary>
        /// <param name="context">The DB context to use for database operations.</param>
        /// <param name="deviceId">The id of the device.</param>
        /// <param name="index">The index of the requested carousel image.</param>
        /// <returns>a tuple of binary representation of the image, and its MIME type - both null if device can't be found, if neither image, avatar or type avatar exist</returns>
        (byte[] img, string contentType, int count) GetDeviceCarouselImage(ApplicationDbContext context, int deviceId, int index);

        /// <summary>
        /// Gets Devices by their ids.
        /// </summary>
        ValueTask<IEnumerable<DeviceView>> GetDevices(ApplicationDbContext context, IReadOnlyList<int> deviceIds, ICollection<DeviceInDeviceGroup> deviceInDeviceGroups, bool evaluateHideCondition, bool filterOutInaccessibleDevices, IReadOnlyList<string> deviceStatePropIds);

        /// <summary>
        /// Deletes all devices in the device group and in all children recursively.
        /// </summary>
        /// <param name="context">The DB context to use for database operations.</param>
        /// <param name="groupId">The id of the device group.</param>
        /// <returns>A task.</returns>
        Task DeleteAllDevicesInGroupAndSubgroupsAsync(ApplicationDbContext context, int groupId);

        /// <summary>
        /// Gets all dependencies for devices with the given ids and throws an error if not possible to perform the operation.
        /// </summary>
        /// <param name="context">The DB context to use for database operations.</param>
        /// <param name="deviceIds">The device ids to get dependencies for.</param>
        /// <param name="isDelete">Is this a delete operation?</param>
        /// <param name="take">How many results to get per page.</param>
        /// <returns>A task to await.</returns>
        Task<EntityDependencyView> GetAllDependenciesAsync(ApplicationDbContext context, List<int> deviceIds, bool isDelete, int take);

        /// <summary>
        /// Gets all information about the devices according to the group id.
        /// </summary>
        /// <param name="context">The DB context to use for database operations.</param>
        /// <param name="permUserId">The user's id.</param>
        /// <param name="includeDeleted">True for searching within deleted devices.</param>
        /// <param name="groupIds">The ids of the selected groups.</param>
        /// <param name="deviceTypeIds">The ids of the selected device types.</param>
        /// <param name="includeSubGroups">True for including all groups from underlying levels.</param>
        /// <param name="query">The query string used to filter the devices on the specified criteria.</param>
        /// <param name="sortProperty">Defines which property is to be used for sorting.</param>
        /// <param name="sortAsc">If defined as true, indicates to sort in ascending order.</param>
        /// <param name="skip">How many results to skip.</param>
        /// <param name="take">How many results to get per page.</param>
        /// <param name="evaluateHideCondition">True to evaluate the hide condition.</param>
        /// <param name="deviceStatePropIds">The ids of selected device attributes.</param>
        /// <param name="getDevicePerms">True for getting device permissions.</param>
        /// <param name="cancellationToken">A cancellation token.</param>
        /// <returns>A paginated list of devices.</returns>
        ValueTask<PaginatedItems<DeviceView>> GetDevices(ApplicationDbContext context, int? permUserId, bool? includeDeleted, int[] groupIds, int[] deviceTypeIds, bool includeSubGroups, string query, string sortProperty, bool sortAsc, int skip, int? take, bool evaluateHideCondition, IReadOnlyList<string> deviceStatePropIds, bool getDevicePerms = true, CancellationToken cancellationToken = default);

        /// <summary>
        /// Takes a structured filter instead of a query string, and also returns the ids of
        /// restricted groups.
        /// </summary>
        Task<(PaginatedItems<DeviceView> result, List<int> restrictedGroupIds)> GetDevicesAsync(ApplicationDbContext context, int? permUserId, bool? includeDeleted, int[] groupIds, int[] deviceTypeIds, bool includeSubGroups, FilterExBoolBase query, string sortProperty, bool sortAsc, int skip, int? take, bool evaluateHideCondition, IReadOnlyList<string> deviceStatePropIds, bool getDevicePerms = true, CancellationToken cancellationToken = default);

        /// <summary>
        /// Retrieves the list of available device connect key properties.
        /// </summary>
        IList<ProfilePropertyView> GetConnectProperties();

        /// <summary>
        /// Returns the status flag history for a single device.
        /// </summary>
        IEnumerable<DeviceStatusFlagHistoryView> GetDeviceStatusFlagHistories(ApplicationDbContext context, int deviceId);

        /// <summary>
        /// A single entry covers several devices; the rule, user and comment are optional because
        /// ruleId and userId are nullable.
        /// </summary>
        void SaveStatusFlagHistory(int[] deviceIds, DataStructures.SystemComponentEntities.DeviceStatus status,
            int? ruleId, int? userId, string comment);
        /// <summary>
        /// Takes the same parameters as SaveStatusFlagHistory, but records compliance status
        /// instead.
        /// </summary>
        void SaveComplianceHistory(int[] deviceIds, DataStructures.SystemComponentEntities.ComplianceStatus complianceStatus,
            int? ruleId, int? userId, string comment);
        /// <summary>
        /// Reads renderer definitions from files that match the extension, recursing or not
        /// according to the search option.
        /// </summary>
        string LoadRendererDefinitionsFromDirectory(string xmlDirectory, string extension, SearchOption option);
        /// <summary>
        /// Separate from DeleteDevicesAsync; the consistency manager has an OnDevicesHardDeleted
        /// hook for devices removed this way.
        /// </summary>
        Task HardDeleteDeviceAsync(ApplicationDbContext context, IEnumerable<int> deviceIds);

        /// <summary>
        /// Looks up the group memberships for the given devices; the result can be passed to
        /// GetDevices.
        /// </summary>
        ICollection<DeviceInDeviceGroup> GetDeviceInDeviceGroups(ApplicationDbContext context, IReadOnlyCollection<int> deviceIds);
    }
}
