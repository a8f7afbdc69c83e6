using Dratavo.IoT.Common.Definitions.FileStoreModels;
using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.DataStructures.FirmwareFiles;
using Dratavo.IoT.ManagementServer.Utilities.Pagination;
using Dratavo.IoT.ManagementServer.WebEntities.DeviceFirmware;
using Dratavo.IoT.SemanticEngine.Conversions.Interpreters;

namespace Dratavo.IoT.ManagementServer.Services.Database;

/// <summary>
/// Device's Firmware database service interface.
/// </summary>
public interface IDeviceFirmwareDatabaseService
{
    /// <summary>
    /// Adds a new firmware file record to the database.
    /// </summary>
    /// <param name="context">The database context.</param>
    /// <param name="fileName">Name of the file.</param>
    /// <param name="size">Size of the file.</param>
    /// <param name="fileStoreLocation">The location which contains the firmware in the Filestore.</param>
    /// <param name="uploadedDate">The file upload date.</param>
    /// <param name="removalDate">The date after which the firmware's status become to inactive.</param>
    /// <param name="description">Free description field.</param>
    /// <param name="metadata">The firmware metadata.</param>
    /// <param name="deviceTypeIds">The ids of assigned device types.</param>
    /// <returns>The Task with a Firmware file.</returns>
    Task<FirmwareFile> AddFirmwareFileAsync(
        ApplicationDbContext context,
        string fileName,
        long size,
        string fileStoreLocation,
        DateTimeOffset uploadedDate,
        DateTimeOffset? removalDate,
        string description,
        FirmwareMetadata metadata,
        ISet<int> deviceTypeIds);

    /// <summary>
    /// Updates the firmware metadata.
    /// </summary>
    /// <param name="context">The db context.</param>
    /// <param name="id">The firmware id.</param>
    /// <param name="updateView">The update request.</param>
    /// <returns>The task which represents the firmware file record with updated metadata.</returns>
    Task<FirmwareFile> UpdateFirmwareMetadataAsync(ApplicationDbContext context, int id, FirmwareMetadataUpdateView updateView);

    /// <summary>
    /// Updates the firmware metadata by token.
    /// </summary>
    /// <param name="context">The db context.</param>
    /// <param name="updateRequest">The firmware update request.</param>
    /// <returns>The task which represents the firmware file record with updated metadata.</returns>
    Task<FirmwareFile> UpdateFirmwareMetadataByTokenAsync(ApplicationDbContext context, FileMetadataUpdateRequest updateRequest);

    /// <summary>
    /// Selects firmware file paginated items.
    /// </summary>
    /// <param name="context">The db context.</param>
    /// <param name="itemsQuery">Filter struct.</param>
    /// <returns>The firmware file paginated items.</returns>
    Task<PaginatedItems<FirmwareFile>> GetFirmwareFilesAsync(ApplicationDbContext context, FirmwareItemsQuery itemsQuery);

    /// <summary>
    /// Selects active firmware files.
    /// </summary>
    /// <param name="context">The db context.</param>
    /// <returns>The active firmware files.</returns>
    Task<IEnumerable<FirmwareFile>> GetActiveFirmwareFilesAsync(ApplicationDbContext context);

    /// <summary>
    /// Deletes firmwares by ids.
    /// </summary>
    /// <param name="context">The db context.</param>
    /// <param name="ids">The firmware ids.</param>
    /// <returns>The Task.</returns>
    Task DeleteFirmwaresAsync(ApplicationDbContext context, IEnumerable<int> ids);

    /// <summary>
    /// Updates the removal date field by ids.
    /// </summary>
    /// <param name="context">The db context.</param>
    /// <param name="toBeRemoved">The dictionary of ids and removal dates for the updated.</param>
    /// <returns>The Task.</returns>
    Task SetFirmwaresAsRemovedAsync(ApplicationDbContext context, Dictionary<int, DateTimeOffset?> toBeRemoved);

    /// <summary>
    /// Finds a firmware file by the id.
    /// </summary>
    /// <param name="context">The db context.</param>
    /// <param name="id">The firmware file id.</param>
    /// <returns>The firmware file with the corresponding id.</returns>
    Task<FirmwareFile> FindByIdAsync(ApplicationDbContext context, int id);

    /// <summary>
    /// Finds a firmware file by the ids.
    /// </summary>
    /// <param name="context">The db context.</param>
    /// <param name="ids">The firmware files ids.</param>
    /// <returns>The firmware files with the corresponding ids.</returns>
    Task<IEnumerable<FirmwareFile>> FindByIdsAsync(ApplicationDbContext context, IEnumerable<int> ids);

    /// <summary>
    /// Finds a firmware file by the device type and model.
    /// </summary>
    /// <param name="context">The db context.</param>
    /// <param name="deviceTypeId">The device type.</param>
    /// <param name="model">The device model.</param>
    /// <param name="onlyActive">Whether to filter inactive/removed ones.</param>
    /// <returns>The firmware files with the corresponding type and model.</returns>
    Task<IEnumerable<FirmwareFile>> FindByDeviceTypeAsync(
        ApplicationDbContext context,
        int deviceTypeId,
        string model = null,
        bool onlyActive = false);

    /// <summary>
    /// Finds the firmware file by file store tokens.
    /// </summary>
    /// <param name="context">The db context.</param>
    /// <param name="tokens">The firmware file tokens.</param>
    /// <returns>The firmware files matching the token.</returns>
    Task<IEnumerable<FirmwareFile>> FindByFileByTokenAsync(ApplicationDbContext context, IEnumerable<string> tokens);
}
