using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.Connect.Common.Definitions.FileStoreModels;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.Utilities.Pagination;
using Dratavo.Connect.ManagementServer.WebEntities.DeviceFirmware;

namespace Dratavo.Connect.ManagementServer.Services.DeviceFirmware
{
    /// <summary>
    /// Provides operations to handle device firmware metadata.
    /// </summary>
    public interface IDeviceFirmwareService
    {
        /// <summary>
        /// A method to init the service.
        /// </summary>
        Task InitAsync();

        /// <summary>
        /// Upload a new device firmware into MSS file store and new firmware metadata to the database.
        /// </summary>
        /// <param name="context">The database context.</param>
        /// <param name="uploadView">The firmware metadata.</param>
        /// <param name="ct">Provides cancellation for asynchronous operations.</param>
        /// <returns>The added <see cref="FirmwareFileView"/> entity.</returns>
        Task<FirmwareFileView> UploadFirmwareAsync(ApplicationDbContext context, FirmwareFileUploadView uploadView, CancellationToken ct = default);

        /// <summary>
        /// Update an existing DeviceFirmware metadata.
        /// </summary>
        /// <param name="context">The database context.</param>
        /// <param name="firmwareId">An existing firmware Id.</param>
        /// <param name="updateView">Updatable firmware metadata.</param>
        /// <returns>The updated <see cref="FirmwareFileView"/> entity.</returns>
        Task<FirmwareFileView?> UpdateFirmwareMetadataAsync(ApplicationDbContext context, int firmwareId, FirmwareMetadataUpdateView updateView);

        /// <summary>
        /// Try to update an existing or new DeviceFirmware metadata using an Update (upload) token.
        /// </summary>
        /// <param name="context">The database context.</param>
        /// <param name="updateRequest">Updatable firmware metadata with token.</param>
        /// <returns>The updated <see cref="FirmwareFileView"/> entity if the token is valid. Otherwise null.</returns>
        Task<FirmwareFileView?> UpdateFirmwareMetadataByTokenAsync(ApplicationDbContext context, FileMetadataUpdateRequest updateRequest);

        /// <summary>
        /// Get a paginated items of found firmware.
        /// </summary>
        /// <param name="context">The database context.</param>
        /// <param name="itemsQuery">A query DTO containing different filter configurations.</param>
        /// <returns><see cref="PaginatedItems{T}"/> which T is <see cref="FirmwareFileView"/> in this case.</returns>
        Task<PaginatedItems<FirmwareFileView>> GetFirmwareViewsAsync(ApplicationDbContext context, FirmwareItemsQuery itemsQuery);

        /// <summary>
        /// Find an existing firmware with an id.
        /// Return a <see cref="FirmwareFileView"/> if found else null.
        /// </summary>
        /// <param name="context">The database context.</param>
        /// <param name="token">The file token.</param>
        /// <returns>An existing firmware.</returns>
        Task<FirmwareFileView?> FindFirmwareViewByTokenAsync(ApplicationDbContext context, string token);

        /// <summary>
        /// Delete multiple firmwares from the MSS File Store file token and from database.
        /// It supports bulk delete.
        /// It will attempt to delete the blobs from MSS file store first and then from database. In case of exceptions, it will log a warning but will not throw any exception.
        /// </summary>
        /// <param name="context">The database context.</param>
        /// <param name="fileTokens">List of the file tokens.</param>
        Task DeleteFirmwaresByFileTokensAsync(ApplicationDbContext context, IEnumerable<string> fileTokens);

        /// <summary>
        /// Get firmware views by a specific device type.
        /// </summary>
        /// <param name="context">The database context.</param>
        /// <param name="deviceTypeId">The target device type that a firmware is for.</param>
        /// <returns>Found list of firmware for a specifice device type.</returns>
        Task<IEnumerable<FirmwareFileView>> GetFirmwareViewsByDeviceTypeAsync(ApplicationDbContext context,
                                                                              int deviceTypeId);

        /// <summary>
        /// Get newer firmware of the passed device Id.
        /// </summary>
        /// <param name="context">The database context.</param>
        /// <param name="deviceId">The target device Id that a firmware will be applied to.</param>
        /// <returns>List of newer firmware based on the passed device Id.</returns>
        Task<IEnumerable<FirmwareFileView>> GetNewerFirmwaresForDeviceAsync(ApplicationDbContext context, int deviceId);

        /// <summary>
        /// Evaluate newly added devices or changed devices about their qualification to receive a firmware, while simultaneously
        /// removing device IDs from firmware that were not targeted on listed updated properties.
        /// </summary>
        /// <param name="deviceId">A device Id to check for new firmwares</param>
        /// <param name="deviceTypeId">Device type Id of the checked devices</param>
        /// <param name="updatedProperties">Property updates</param>
        void CheckNewFirmwareForDevice(int deviceId, int? deviceTypeId, HashSet<string>? updatedProperties);
    }
}
