using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using Dratavo.IoT.Common.Definitions.FileStoreModels;
using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.Utilities.Pagination;
using Dratavo.IoT.ManagementServer.WebEntities.DeviceFirmware;

namespace Dratavo.IoT.ManagementServer.Services.DeviceFirmware
{
    /// <summary>
    /// Represents a service that manages firmwares of a device.
    /// </summary>
    public interface IDeviceFirmwareService
    {
        /// <summary>
        /// Initializes the service with the given context.
        /// Always scope in a new database context before calling this method.
        /// </summary>
        /// <seealso cref="ApplicationDbContext"/>
        Task InitAsync();


        /// <summary>
        /// Uploads a new firmware file.
        /// </summary>
        Task<FirmwareFileView> UploadFirmwareAsync(ApplicationDbContext context, FirmwareFileUploadView uploadView, CancellationToken ct = default);

        /// <summary>
        /// Updates the metadata of an existing firmware file.
        /// </summary>
        Task<FirmwareFileView> UpdateFirmwareMetadataAsync(ApplicationDbContext context, int firmwareId, FirmwareMetadataUpdateView updateView);

        /// <summary>
        /// Updates the metadata of an existing firmware file using its file token.
        /// </summary>
        Task<FirmwareFileView> UpdateFirmwareMetadataByTokenAsync(ApplicationDbContext context, FileMetadataUpdateRequest updateRequest);

        /// <summary>
        /// Gets the firmware views from the database matching the given filters.
        /// </summary>
        Task<PaginatedItems<FirmwareFileView>> GetFirmwareViewsAsync(ApplicationDbContext context, FirmwareItemsQuery itemsQuery);

        /// <summary>
        /// Finds the firmware view by token.
        /// </summary>
        Task<FirmwareFileView> FindFirmwareViewByTokenAsync(ApplicationDbContext context, string token);

        /// <summary>
        /// Deletes the firmwares by the given file tokens.
        /// </summary>
        Task DeleteFirmwaresByFileTokensAsync(ApplicationDbContext context, IEnumerable<string> fileTokens);

        /// <summary>
        /// Gets all firmwares by the given device type ID.
        /// </summary>
        Task<IEnumerable<FirmwareFileView>> GetFirmwareViewsByDeviceTypeAsync(ApplicationDbContext context, int deviceTypeId);

        /// <summary>
        /// Gets the newer firmwares for the given device ID.
        /// </summary>
        Task<IEnumerable<FirmwareFileView>> GetNewerFirmwaresForDeviceAsync(ApplicationDbContext context, int deviceId);

        /// <summary>
        /// Checks if the device has newer firmware and updates the device properties accordingly.
        /// </summary>
        /// <remarks>
        /// Since this method does not save the database changes, the caller must save the changes afterwards.
        /// </remarks>
        void CheckNewFirmwareForDevice(int deviceId, int? deviceTypeId, HashSet<string> updatedProperties);
    }
}
