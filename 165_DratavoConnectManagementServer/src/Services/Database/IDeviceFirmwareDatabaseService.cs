using Dratavo.Connect.Common.Definitions.FileStoreModels;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.FirmwareFiles;
using Dratavo.Connect.ManagementServer.Utilities.Pagination;
using Dratavo.Connect.ManagementServer.WebEntities.DeviceFirmware;
using Dratavo.Connect.SemanticEngine.Conversions.Interpreters;

namespace Dratavo.Connect.ManagementServer.Services.Database;

/// <summary>
/// Handles device firmware operations.
/// </summary>
public interface IDeviceFirmwareDatabaseService
{

    /// <summary>
    /// Adds firmware file to database.
    /// </summary>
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
    /// Updates firmware file metadata.
    /// </summary>
    Task<FirmwareFile?> UpdateFirmwareMetadataAsync(ApplicationDbContext context, int id, FirmwareMetadataUpdateView updateView);

    /// <summary>
    /// Updates firmware file metadata, using the token returned by the file store service. Only one firmware file matches this token.
    /// </summary>
    Task<FirmwareFile?> UpdateFirmwareMetadataByTokenAsync(ApplicationDbContext context, FileMetadataUpdateRequest updateRequest);

    /// <summary>
    /// Query firmware files in database.
    /// </summary>
    Task<PaginatedItems<FirmwareFile>> GetFirmwareFilesAsync(
        ApplicationDbContext context,
        FirmwareItemsQuery itemsQuery);

    /// <summary>
    /// Gets a firmware file record from the database.
    /// </summary>
    Task<FirmwareFile?> FindByIdAsync(ApplicationDbContext context, int id);

    /// <summary>
    /// Gets firmware file records from the database
    /// </summary>
    Task<IEnumerable<FirmwareFile>> FindByIdsAsync(ApplicationDbContext context, IEnumerable<int> ids);

    /// <summary>
    /// Gets active firmware file records from the database
    /// </summary>
    Task<IEnumerable<FirmwareFile>> FindByDeviceTypeAsync(ApplicationDbContext context, int deviceTypeId, string? model = null, bool onlyActive = false);

    /// <summary>
    /// Gets the active firmware file records from the database.
    /// </summary>
    Task<IEnumerable<FirmwareFile>> GetActiveFirmwareFilesAsync(ApplicationDbContext context);

    /// <summary>
    /// Deletes firmware files from the database by a collection of IDs.
    /// </summary>
    Task DeleteFirmwaresAsync(ApplicationDbContext context, IEnumerable<int> ids);

    /// <summary>
    /// Marks firmware files as removed in database
    /// </summary>
    Task SetFirmwaresAsRemovedAsync(ApplicationDbContext context, Dictionary<int, DateTimeOffset?> toBeRemoved);

    /// <summary>
    /// Gets firmware file records from the database, by a collection of tokens
    /// </summary>
    Task<IEnumerable<FirmwareFile>> FindByFileByTokenAsync(ApplicationDbContext context, IEnumerable<string> tokens);
}
