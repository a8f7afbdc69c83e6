/*
 * Stores, updates and looks up firmware file records and their links to device types and models
 * through Entity Framework Core, using the ApplicationDbContext each caller passes in. Every
 * method that returns records loads both link collections along with them. Each method that writes
 * ends with a single SaveChangesAsync, so its changes are saved together. Two notions of removal
 * coexist: the IsRemoved flag, set by SetFirmwaresAsRemovedAsync and read by
 * GetActiveFirmwareFilesAsync, and RemovalDate compared with the current UTC time, used by the
 * device type lookup and the paginated listing.
 */
using Microsoft.EntityFrameworkCore;

using Dratavo.IoT.Common;
using Dratavo.IoT.Common.Definitions;
using Dratavo.IoT.Common.Definitions.FileStoreModels;
using Dratavo.IoT.Common.Definitions.ParsingUtilities;
using Dratavo.IoT.Common.Extensions;
using Dratavo.IoT.Common.Logging;
using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.DataStructures.FirmwareFiles;
using Dratavo.IoT.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.IoT.ManagementServer.Utilities.Pagination;
using Dratavo.IoT.ManagementServer.WebEntities;
using Dratavo.IoT.ManagementServer.WebEntities.DeviceFirmware;
using Dratavo.IoT.SemanticEngine.Conversions.Interpreters;
using System.Linq.Expressions;
using System.Reflection;

namespace Dratavo.IoT.ManagementServer.Services.Database;

public class DeviceFirmwareDatabaseService : IDeviceFirmwareDatabaseService
{
    /// <summary>
    /// Logger keyed to the declaring type; only the token-based update writes to it.
    /// </summary>
    private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper(MethodBase.GetCurrentMethod()?.DeclaringType);

    /// <summary>
    /// Builds the record from the upload details, attaches it to the context, fills its link
    /// collections and saves once. A null metadata leaves Version null and adds no model links, and
    /// a null description is stored as an empty string. deviceTypeIds must not be null, because
    /// Select is called on it directly.
    /// </summary>
    public async Task<FirmwareFile> AddFirmwareFileAsync(ApplicationDbContext context,
                                                         string fileName,
                                                         long size,
                                                         string fileStoreLocation,
                                                         DateTimeOffset uploadedDate,
                                                         DateTimeOffset? removalDate,
                                                         string description,
                                                         FirmwareMetadata metadata,
                                                         ISet<int> deviceTypeIds)
    {
        var fw = new FirmwareFile
        {
            Name = fileName,
            FileStoreLocation = fileStoreLocation,
            Size = size,
            LastModified = uploadedDate,
            RemovalDate = removalDate,
            Version = metadata?.Version,
            Extension = fileName.GetExtensionWithoutDot(),
            Description = description ?? string.Empty,
            Token = FileStoreUrlParser.ExtractToken(fileStoreLocation)
        };

        // The entity is tracked from here on, so the link collections assigned below are found by
        // change detection at save time and inserted with it.
        context.FirmwareFiles.Add(fw);

        // Add many to many relationships for ->Device types, models
        // Device type links are always set; model links only when the metadata carries a model list.
        fw.FirmwareFileToDeviceTypes = [.. deviceTypeIds.Select(static x => new FirmwareFileToDeviceType { DeviceTypeId = x })];
        if (metadata != null && metadata.Models != null)
        {
            fw.FirmwareFileToModels = [.. metadata.Models.Select(static x => new FirmwareFileToModel { Model = x }).Distinct()];
        }

        // One save inserts the firmware row and all its link rows together.
        await context.SaveChangesAsync().ConfigureAwait(false);
        return fw;
    }

    /// <summary>
    /// Throws EntityNotFoundException for an unknown id. Otherwise it replaces both link sets
    /// wholesale and overwrites Version, RemovalDate and Description with the view's values, even
    /// where those values are null.
    /// </summary>
    public async Task<FirmwareFile> UpdateFirmwareMetadataAsync(ApplicationDbContext context, int id, FirmwareMetadataUpdateView updateView)
    {
        var firmware = await context.FirmwareFiles.Include(x => x.FirmwareFileToDeviceTypes)
                                    .Include(x => x.FirmwareFileToModels)
                                    .FirstOrDefaultAsync(x => x.Id == id)
         ?? throw new EntityNotFoundException(ErrorCode.FirmwareFileNotKnown, id);

        // The old link rows are marked deleted here, and the collections rebuilt below then supply
        // the new rows.
        if (firmware.FirmwareFileToDeviceTypes != null)
            context.FirmwareFileToDeviceTypes.RemoveRange(firmware.FirmwareFileToDeviceTypes);
        if (firmware.FirmwareFileToModels != null)
            context.FirmwareFileToModels.RemoveRange(firmware.FirmwareFileToModels);

        firmware.Version = updateView.Version;
        firmware.RemovalDate = updateView.RemovalDate;
        firmware.Description = updateView.Description;
        firmware.FirmwareFileToDeviceTypes = [.. updateView.DeviceTypeIds.Select(x => new FirmwareFileToDeviceType { DeviceTypeId = x })];
        // With Models null or empty, the old model links are already deleted above, so the
        // firmware is left with none and passes any model filter in FindByDeviceTypeAsync.
        if (updateView.Models is { Count: > 0 })
        {
            firmware.FirmwareFileToModels = [.. updateView.Models.Select(x => new FirmwareFileToModel { Model = x })];
        }

        // A single save applies the link deletions, the new links and the scalar changes together.
        await context.SaveChangesAsync();
        return firmware;
    }

    /// <summary>
    /// Unlike the id-based update, this returns null rather than throwing when no record has the
    /// token. It changes only RemovalDate and Description and leaves the links alone.
    /// </summary>
    public async Task<FirmwareFile> UpdateFirmwareMetadataByTokenAsync(ApplicationDbContext context, FileMetadataUpdateRequest updateRequest)
    {
        var firmware = await context.FirmwareFiles.Include(x => x.FirmwareFileToDeviceTypes)
                                    .Include(x => x.FirmwareFileToModels)
                                    .FirstOrDefaultAsync(x => x.Token == updateRequest.Token);
        if (firmware == null)
        {
            Log.Debug($"Firmware not found. File store file token = {updateRequest.Token}");
            return null;
        }
        firmware.RemovalDate = updateRequest.RemovalDate;
        firmware.Description = updateRequest.Description;
        await context.SaveChangesAsync();
        return firmware;
    }

    /// <summary>
    /// Active here means the IsRemoved flag is unset, so a record whose RemovalDate has passed but
    /// was never flagged is still returned.
    /// </summary>
    public async Task<IEnumerable<FirmwareFile>> GetActiveFirmwareFilesAsync(ApplicationDbContext context)
    {
        return await context.FirmwareFiles.Include(x => x.FirmwareFileToDeviceTypes)
                            .Include(x => x.FirmwareFileToModels)
                            .Where(x => !x.IsRemoved)
                            .ToListAsync();
    }

    /// <summary>
    /// An empty id list returns before any query runs, and ids with no matching record are ignored.
    /// </summary>
    public async Task DeleteFirmwaresAsync(ApplicationDbContext context, IEnumerable<int> ids)
    {
        if (!ids.Any())
        {
            return;
        }

        var toDelete = await context.FirmwareFiles.Where(x => ids.Contains(x.Id)).ToListAsync();
        context.FirmwareFiles.RemoveRange(toDelete);

        await context.SaveChangesAsync();
    }

    /// <summary>
    /// Keys are firmware ids and values are the RemovalDate to store, which may be null. Ids with
    /// no record are skipped without error.
    /// </summary>
    public async Task SetFirmwaresAsRemovedAsync(ApplicationDbContext context, Dictionary<int, DateTimeOffset?> toBeRemoved)
    {
        if (toBeRemoved.Count <= 0)
        {
            return;
        }

        var firmwares = await context.FirmwareFiles.Where(x => toBeRemoved.Keys.Contains(x.Id)).ToListAsync();
        foreach (var firmware in firmwares)
        {
            firmware.IsRemoved = true;
            // The indexer cannot miss, because every loaded firmware was selected by its Id being
            // among the keys.
            firmware.RemovalDate = toBeRemoved[firmware.Id];
        }

        await context.SaveChangesAsync();
    }

    /// <summary>
    /// Throws rather than returning null when the id is unknown.
    /// </summary>
    public async Task<FirmwareFile> FindByIdAsync(ApplicationDbContext context, int id)
    {
        var firmware = await context.FirmwareFiles.Include(x => x.FirmwareFileToDeviceTypes)
                                    .Include(x => x.FirmwareFileToModels)
                                    .FirstOrDefaultAsync(x => x.Id == id);

        return firmware ?? throw new EntityNotFoundException(ErrorCode.FirmwareFileNotKnown, id);
    }

    /// <summary>
    /// Unknown ids are simply absent from the result, and an empty id list yields an empty list.
    /// </summary>
    public async Task<IEnumerable<FirmwareFile>> FindByIdsAsync(ApplicationDbContext context, IEnumerable<int> ids)
    {
        return await context.FirmwareFiles.Include(x => x.FirmwareFileToDeviceTypes)
                            .Include(x => x.FirmwareFileToModels)
                            .Where(x => ids.Contains(x.Id))
                            .ToListAsync();
    }

    /// <summary>
    /// A record must link to deviceTypeId. With onlyActive, its RemovalDate must also be unset or
    /// in the future. When a model is given, it is compared case-insensitively, so "ABC" matches a
    /// link "abc". A record with no model links passes the model filter. Results are ordered by the
    /// Version string.
    /// </summary>
    public async Task<IEnumerable<FirmwareFile>> FindByDeviceTypeAsync(ApplicationDbContext context,
                                                                       int deviceTypeId,
                                                                       string model = null,
                                                                       bool onlyActive = false)
    {
        return await context.FirmwareFiles.Include(x => x.FirmwareFileToDeviceTypes)
                            .Include(x => x.FirmwareFileToModels)
                            .ConditionalWhere(onlyActive, x => x.RemovalDate == null || x.RemovalDate > DateTimeOffset.UtcNow)
                            .Where(x => x.FirmwareFileToDeviceTypes != null && x.FirmwareFileToDeviceTypes.Any(fw2dt => fw2dt.DeviceTypeId == deviceTypeId))
                            .ConditionalWhere(!string.IsNullOrEmpty(model),
                r => r.FirmwareFileToDeviceTypes == null
                     || r.FirmwareFileToModels.Count == 0
                     || r.FirmwareFileToModels.Any(fw2m => fw2m.Model.ToLower() == model.ToLower()))
                            .OrderBy(z => z.Version)
                            .ToListAsync();
    }

    /// <summary>
    /// Returns only records whose token is in the list, and unmatched tokens are ignored.
    /// </summary>
    public async Task<IEnumerable<FirmwareFile>> FindByFileByTokenAsync(ApplicationDbContext context, IEnumerable<string> tokens)
    {
        return await context.FirmwareFiles.Include(x => x.FirmwareFileToDeviceTypes)
                                    .Include(x => x.FirmwareFileToModels)
                                    .Where(x => tokens.Contains(x.Token))
                                    .ToListAsync();
    }

    /// <summary>
    /// The sort property is checked before any query runs, so an unknown name fails fast. The
    /// expiry filter is applied first, then PaginateAsync skips, takes, searches and sorts.
    /// </summary>
    public async Task<PaginatedItems<FirmwareFile>> GetFirmwareFilesAsync(ApplicationDbContext context, FirmwareItemsQuery itemsQuery)
    {
        ValidateSortProperty(itemsQuery.SortProperty);

        // Under Expired, a record with a null RemovalDate fails the comparison and is excluded;
        // under Active, it is included. Any other filter value keeps every record.
        Expression<Func<FirmwareFile, bool>> expiryFilter = itemsQuery.ExpiryFilter switch
        {
            FileRemovalFilter.Active => x => x.RemovalDate == null || x.RemovalDate > DateTimeOffset.UtcNow,
            FileRemovalFilter.Expired => x => x.RemovalDate < DateTimeOffset.UtcNow,
            _ => _ => true
        };

        return await context.FirmwareFiles.Include(x => x.FirmwareFileToDeviceTypes)
                            .Include(x => x.FirmwareFileToModels)
                            .Where(expiryFilter)
                            .PaginateAsync(itemsQuery.Skip, itemsQuery.Take, GetQueryExpression(itemsQuery.Query), itemsQuery.SortProperty, itemsQuery.SortAsc);
    }

    /// <summary>
    /// Matches the name against FirmwareFile's public properties, ignoring case, so "name" is
    /// accepted for Name. A null or empty name is left for PaginateAsync to handle.
    /// </summary>
    private static void ValidateSortProperty(string sortProperty)
    {
        if (string.IsNullOrEmpty(sortProperty))
        {
            return;
        }

        var property = typeof(FirmwareFile).GetProperties().FirstOrDefault(x => string.Equals(x.Name, sortProperty, StringComparison.InvariantCultureIgnoreCase));
        if (property == null)
        {
            throw new InvalidArgumentException(ErrorCode.InvalidProperty, sortProperty);
        }
    }

    /// <summary>
    /// Returns null for empty search text. Otherwise a record matches when its name, version, any
    /// linked model or any linked device type name contains the value, so "ab" matches a name
    /// "LAB.bin".
    /// </summary>
    private static Expression<Func<FirmwareFile, bool>> GetQueryExpression(string query)
    {
        if (string.IsNullOrEmpty(query))
        {
            return null;
        }

        var queryValue = query.Truncate(256).ToLower();
        // The search value and the compared fields are lowercased first. Input longer than 256
        // characters is cut to 256 before matching.
        return (x =>
            x.Name.ToLower().Contains(queryValue) ||
            x.Version.ToLower().Contains(queryValue) ||
            x.FirmwareFileToModels.Any(f2m => f2m.Model.ToLower().Contains(queryValue)) ||
            x.FirmwareFileToDeviceTypes.Any(f2t => f2t.DeviceType.Name.ToLower().Contains(queryValue)));
    }
}
