/*
 * Manages firmware files for device types. An upload goes to the file store, the semantic engine
 * reads metadata from the uploaded bytes, and the result is saved in the database. An in-memory
 * dictionary keyed by firmware id holds copies of firmware records: InitAsync loads it, and
 * upload, update and delete write to it or remove from it. After those changes,
 * CheckNewFirmwareForDeviceTypes finds the affected cached devices and sets their
 * NewFirmwareAvailable state flag. A device counts as having newer firmware when its reported
 * model and version compare lower than a cached entry, using a model-specific interpreter when one
 * exists.
 */
using System.Reflection;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Definitions.FileStoreModels;
using Dratavo.Connect.Common.Definitions.ParsingUtilities;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.ManagementServer.Cache;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.FirmwareFiles;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.Connect.ManagementServer.Services.CertifiedDevices;
using Dratavo.Connect.ManagementServer.Services.Database;
using Dratavo.Connect.ManagementServer.Services.DeviceTypes;
using Dratavo.Connect.ManagementServer.Services.FileStore;
using Dratavo.Connect.ManagementServer.Services.SemanticEngine;
using Dratavo.Connect.ManagementServer.Utilities.Pagination;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Connect.ManagementServer.WebEntities.DeviceFirmware;
using Dratavo.Connect.ProtocolDefinitions.Models.Profile;
using Dratavo.Connect.SemanticEngine.Conversions;
using Dratavo.Connect.SemanticEngine.Models.Data;
using Dratavo.Connect.SemanticEngine.Parser;
using System.Collections.Concurrent;
using System.Collections.Immutable;

namespace Dratavo.Connect.ManagementServer.Services.DeviceFirmware;

public class DeviceFirmwareService : IDeviceFirmwareService
{
    public DeviceFirmwareService(
        IFileStoreClient fileStoreClient,
        IDeviceTypesInMemoryService deviceTypesInMemoryService,
        IDeviceFirmwareDatabaseService deviceFirmwareDatabaseService,
        ISemanticEngineService semanticEngineService,
        IAuditLoggingService auditLoggingService,
        ICacheManager cacheManager,
        ICertifiedDevicesService certifiedDevicesService,
        IMsDbContextFactory msDbContextFactory
    )
    {
        FileStoreClient = fileStoreClient;
        DeviceTypesInMemoryService = deviceTypesInMemoryService;
        DeviceFirmwareDatabaseService = deviceFirmwareDatabaseService;
        SemanticEngineService = semanticEngineService;
        AuditLoggingService = auditLoggingService;
        CacheManager = cacheManager;
        CertifiedDevicesService = certifiedDevicesService;
        MsDbContextFactory = msDbContextFactory;
        // Starts empty and is read by GetNewerFirmwareIdsForDevice without going to the database,
        // so InitAsync has to run before newer-firmware checks can see stored firmware.
        CachedFirmwareMetadata = new ConcurrentDictionary<int, CachedFirmwareMetadata>();
    }

    private IFileStoreClient FileStoreClient { get; }
    private IDeviceTypesInMemoryService DeviceTypesInMemoryService { get; }
    private IDeviceFirmwareDatabaseService DeviceFirmwareDatabaseService { get; }
    private ISemanticEngineService SemanticEngineService { get; }
    private IAuditLoggingService AuditLoggingService { get; }
    private ICacheManager CacheManager { get; }
    private ICertifiedDevicesService CertifiedDevicesService { get; }
    private IMsDbContextFactory MsDbContextFactory { get; }
    /// <summary>
    /// Keyed by the firmware database id; entries supply DeviceTypes, Models, Version and
    /// RemovalDate to the newer-firmware filters.
    /// </summary>
    private ConcurrentDictionary<int, CachedFirmwareMetadata> CachedFirmwareMetadata { get; }

    /// <summary>
    /// One slot, used only by DeleteFirmwaresByFileTokensAsync, so deletes run one at a time while
    /// uploads and updates are not held back by it.
    /// </summary>
    private readonly SemaphoreSlim deleteSync = new(1, 1);
    private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper(MethodBase.GetCurrentMethod().DeclaringType);

    public async Task InitAsync()
    {
        // Unlike the other public methods, this one creates and disposes its own database context
        // instead of taking the caller's.
        await using var context = MsDbContextFactory.CreateNewApplicationDbContext();
        var firmwareMetadatas = await DeviceFirmwareDatabaseService.GetActiveFirmwareFilesAsync(context);
        foreach (var firmware in firmwareMetadatas)
        {
            // TryAdd leaves any entry already stored under the same id, so an entry written by an
            // upload or update before this loop reaches it is not replaced.
            CachedFirmwareMetadata.TryAdd(firmware.Id, new CachedFirmwareMetadata(firmware));
        }
        Log.Debug($"Loading {CachedFirmwareMetadata.Count} firmware metadata into memory");
    }

    public async Task<FirmwareFileView> UploadFirmwareAsync(ApplicationDbContext context, FirmwareFileUploadView uploadView, CancellationToken ct = default)
    {
        if (uploadView?.File == null)
        {
            throw new InvalidArgumentException(ErrorCode.DeviceFirmwareNullRequest, nameof(uploadView));
        }

        using var metadataStream =  new MemoryStream();
        // The file store reads the upload through CopierStream, which is given metadataStream and
        // the FirmwareInterpretMaxBytes limit; metadataStream is read only after the upload call
        // returns.
        using var uploadStream = new CopierStream(uploadView.File.OpenReadStream(), metadataStream, MSParameterInfo.FirmwareInterpretMaxBytes);
        var fsResult = await FileStoreClient.UploadStreamContentAsync(
            ct, uploadStream, uploadView.File.FileName, FileStoreFilePurpose.Firmware,
            uploadView.Description, true, uploadView.RemovalDate, false);
        // A null result is treated as a failed upload, and nothing has been stored yet, so this
        // throws before the rollback block is entered.
        if (fsResult == null)
        {
            throw new FailedServiceCallException(ErrorCode.FailedToProcessRequest, "Failed to upload firmware file to FileStore");
        }

        // Anything failing after the upload and before the database record is stored removes the
        // stored file again and rethrows, so no file is left without a database record.
        var metadataStored = false;
        try
        {
            // A null result is allowed: the record is then saved with null firmware metadata and
            // an empty device type set, and no devices are re-evaluated.
            var firmwareMetadata = SemanticEngineService.InterpretFirmware(uploadView.File.FileName, metadataStream.ToArray());
            ISet<int> deviceTypeIds = ImmutableHashSet<int>.Empty;
            if (firmwareMetadata != null)
            {
                // Maps the extracted model names to every device type whose firmware tracker has
                // an interpreter for at least one of them.
                deviceTypeIds = ResolveDeviceTypeIds(firmwareMetadata.Models);
                Log.Debug($"Extracted metadata from firmware: version={firmwareMetadata.Version} " +
                          $"models=[{string.Join(',', firmwareMetadata.Models)}] dt=[{string.Join(',', deviceTypeIds)}]");
            }
            // Only the second element of the parsed URL, the relative path, is saved;
            // CreateFirmwareFileView adds the file-store base back when building views.
            var relativePath = FileStoreUrlParser.ToRelativePath(fsResult.Url).Item2;
            var deviceFirmwareMetadata = await DeviceFirmwareDatabaseService
                .AddFirmwareFileAsync(context, fsResult.Name, fsResult.Size, relativePath, fsResult.LastModified, uploadView.RemovalDate, uploadView.Description, firmwareMetadata, deviceTypeIds)
                .ConfigureAwait(false);
            // Set right after the insert, so a failure in the cache update, device re-evaluation,
            // view creation or audit logging rethrows without deleting the file, because its
            // record now exists.
            metadataStored = true;
            CachedFirmwareMetadata[deviceFirmwareMetadata.Id] = new CachedFirmwareMetadata(deviceFirmwareMetadata);
            // Re-evaluates devices of the resolved types so their NewFirmwareAvailable flag takes
            // the new file into account.
            CheckNewFirmwareForDeviceTypes(deviceTypeIds);
            var createdFirmwareView = CreateFirmwareFileView(deviceFirmwareMetadata);
            AuditLoggingService.FirmwareMetadataUploaded(createdFirmwareView);
            return createdFirmwareView;
        }
        catch
        {
            if (metadataStored)
            {
                throw;
            }
            // Best-effort rollback: remove the uploaded file if creating its metadata failed
            try
            {
                // Uses the caller's token, so a cancelled request can make this cleanup throw;
                // that error is only logged.
                await FileStoreClient.DeleteFileAsync(ct, fsResult.Token);
            }
            catch (Exception cleanupEx)
            {
                Log.Error($"Failed to create firmware metadata but also failed to clean up the file '{fsResult.Name}' in file store", cleanupEx);
            }
            // A bare throw rethrows the original failure, not the cleanup error.
            throw;
        }
    }

    public async Task<FirmwareFileView> UpdateFirmwareMetadataAsync(ApplicationDbContext context, int firmwareId, FirmwareMetadataUpdateView updateView)
    {
        // Runs before any write and can fill updateView.Models when the request gave none.
        ValidateFirmwareMetadataUpdate(updateView);
        var currentItem = await DeviceFirmwareDatabaseService.FindByIdAsync(context, firmwareId);
        // The view is built before anything changes, so the audit entry can show both the old and
        // the new state.
        var originalFwView = CreateFirmwareFileView(currentItem);
        // The file store's description and removal date are changed first, without cancellation;
        // this change is not undone here if a later database step throws.
        await FileStoreClient.UpdateFileInfoAsync(CancellationToken.None, new FileMetadataUpdateRequest
        {
            Token = currentItem.Token,
            RemovalDate = updateView.RemovalDate,
            Description = updateView.Description
        });

        // Joins the requested and previously cached device types, so devices of a type removed
        // from the firmware are also re-evaluated and can have their flag cleared. Example: cached
        // {3, 5} with requested {5, 7} checks {3, 5, 7}.
        HashSet<int> deviceTypeIdsToCheckFirmware = [.. updateView.DeviceTypeIds];
        if (CachedFirmwareMetadata.TryGetValue(firmwareId, out var cachedMetadata) && cachedMetadata.DeviceTypes != null)
        {
            deviceTypeIdsToCheckFirmware.UnionWith(cachedMetadata.DeviceTypes);
        }
        var firmwareFile = await DeviceFirmwareDatabaseService.UpdateFirmwareMetadataAsync(context, firmwareId, updateView);
        // The whole cache entry is rebuilt from the updated database record.
        CachedFirmwareMetadata[firmwareFile.Id] = new CachedFirmwareMetadata(firmwareFile);
        CheckNewFirmwareForDeviceTypes(deviceTypeIdsToCheckFirmware);
        var updatedFirmwareView = CreateFirmwareFileView(firmwareFile);
        AuditLoggingService.FirmwareMetadataUpdated(firmwareId, updatedFirmwareView, originalFwView);
        return updatedFirmwareView;
    }

    private void ValidateFirmwareMetadataUpdate(FirmwareMetadataUpdateView updateView)
    {
        if (updateView == null)
        {
            throw new InvalidArgumentException(ErrorCode.DeviceFirmwareNullRequest, nameof(updateView));
        }
        if (updateView.DeviceTypeIds == null || updateView.DeviceTypeIds.Count == 0)
        {
            throw new InvalidArgumentException(ErrorCode.DeviceFirmwareNullDeviceTypes, nameof(updateView.DeviceTypeIds));
        }
        // Compares against the original count, not the distinct one. If FindByIds returns one
        // entry per distinct id, a request of [4, 4] gives one type against a count of two and is
        // rejected like an unknown id.
        var deviceTypes = DeviceTypesInMemoryService.FindByIds(updateView.DeviceTypeIds.Distinct(), true);
        if (deviceTypes.Count != updateView.DeviceTypeIds.Count)
        {
            throw new InvalidArgumentException(ErrorCode.NotFoundDeviceType, nameof(updateView.DeviceTypeIds));
        }
        if (string.IsNullOrEmpty(updateView.Version))
        {
            throw new InvalidArgumentException(ErrorCode.DeviceFirmwareNullVersion, nameof(updateView.Version));
        }
        // A null or empty description is accepted; otherwise it may be at most 450 characters.
        if (!string.IsNullOrEmpty(updateView.Description) && updateView.Description.Length > 450)
        {
            throw new InvalidArgumentException(ErrorCode.DeviceFirmwareTooLongDescription, nameof(updateView.Description));
        }
        ValidateDeviceTypesAndModels(updateView, deviceTypes);
        // Checked after ValidateDeviceTypesAndModels because that method may fill Models from
        // certified models. An empty result here means neither the input nor the certified models
        // supplied any.
        if (updateView.Models == null || updateView.Models.Count == 0)
        {
            Log.Error("No models provided from input nor from CDL");
            throw new InvalidArgumentException(ErrorCode.DeviceFirmwareNullModels, nameof(updateView.Models));
        }
    }

    public async Task<FirmwareFileView> UpdateFirmwareMetadataByTokenAsync(ApplicationDbContext context, FileMetadataUpdateRequest updateRequest)
    {
        // Returns null, with no cache change or audit entry, when no firmware matches the token.
        var firmware = await DeviceFirmwareDatabaseService.UpdateFirmwareMetadataByTokenAsync(context, updateRequest);
        if(firmware == null)
        {
            return null;
        }
        // A missing entry is built from the database record. An existing entry gets only
        // Description and RemovalDate changed in place, keeping its version, models and device
        // types.
        CachedFirmwareMetadata.AddOrUpdate(firmware.Id, _ => new CachedFirmwareMetadata(firmware), (_, existing) =>
        {
            existing.Description = updateRequest.Description;
            existing.RemovalDate = updateRequest.RemovalDate;
            return existing;
        });
        // A removal-date change can make a firmware count or stop counting as valid, so devices of
        // its cached types are re-evaluated. Null device types end the check early.
        CheckNewFirmwareForDeviceTypes(CachedFirmwareMetadata[firmware.Id].DeviceTypes);
        var newFirmwareView = CreateFirmwareFileView(firmware);
        // No prior view is captured on this path, so the audit entry has no original.
        AuditLoggingService.FirmwareMetadataUpdated(newFirmwareView.Id, newFirmwareView, null);
        return newFirmwareView;
    }

    public async Task<PaginatedItems<FirmwareFileView>> GetFirmwareViewsAsync(ApplicationDbContext context, FirmwareItemsQuery itemsQuery)
    {
        var paginatedItems = await DeviceFirmwareDatabaseService.GetFirmwareFilesAsync(context, itemsQuery);
        return new PaginatedItems<FirmwareFileView>
        {
            Items = paginatedItems.Items.Select(CreateFirmwareFileView).ToList(),
            TotalCount = paginatedItems.TotalCount
        };
    }

    public async Task<FirmwareFileView> FindFirmwareViewByTokenAsync(ApplicationDbContext context, string token)
    {
        if (string.IsNullOrEmpty(token))
        {
            throw new InvalidArgumentException(ErrorCode.InvalidParameter, nameof(token));
        }
        // Wraps the single token in a collection for the batch lookup and uses its first match.
        var firmware = (await DeviceFirmwareDatabaseService.FindByFileByTokenAsync(context, [token]))
            .FirstOrDefault();
        if (firmware == null)
        {
            throw new EntityNotFoundException(ErrorCode.NotFoundDeviceFirmware);
        }
        return CreateFirmwareFileView(firmware);
    }

    /// <summary>
    /// Firmware already marked removed is hard-deleted. Firmware not yet marked is soft-deleted
    /// only when the file store reports its file as removed, and is left untouched otherwise.
    /// Example: one removed record and one live record whose file the store still holds gives one
    /// hard delete and no soft delete.
    /// </summary>
    public async Task DeleteFirmwaresByFileTokensAsync(ApplicationDbContext context, IEnumerable<string> fileTokens)
    {
        await this.deleteSync.WaitAsync();
        try
        {
            var items = await DeviceFirmwareDatabaseService.FindByFileByTokenAsync(context, fileTokens);
            var hardDeleteIds = new List<int>();
            var softDeletes = new Dictionary<int, DateTimeOffset?>(); // Id - Removal Date

            foreach (var item in items)
            {
                if (!item.IsRemoved)
                {
                    // One file-store lookup per live record, made one after another while the lock
                    // is held.
                    var fsResult = await FileStoreClient.GetFileInfoByTokenAsync(item.Token);
                    if (fsResult != null && fsResult.IsRemoved)
                    {
                        // The file store's removal date is carried into the database record.
                        softDeletes.Add(item.Id, fsResult.RemovalDate);
                    }
                }
                else
                {
                    hardDeleteIds.Add(item.Id);
                }
            }

            // Both calls are made even when their collections are empty.
            await DeviceFirmwareDatabaseService.SetFirmwaresAsRemovedAsync(context, softDeletes);
            await DeviceFirmwareDatabaseService.DeleteFirmwaresAsync(context, hardDeleteIds);
            HashSet<int> affectedDeviceTypeIds = [];
            // Only soft-deleted ids are taken out of the cache and add device types to
            // re-evaluation; hard-deleted ids are not looked up in it.
            foreach (var firmwareId in softDeletes.Keys)
            {
                if (CachedFirmwareMetadata.TryRemove(firmwareId, out var cachedFirmware) && cachedFirmware.DeviceTypes != null)
                {
                    affectedDeviceTypeIds.UnionWith(cachedFirmware.DeviceTypes);
                }
            }
            CheckNewFirmwareForDeviceTypes(affectedDeviceTypeIds);
            // Logs every found id together with the requested tokens, including records this call
            // left unchanged.
            AuditLoggingService.FirmwareMetadataDeleted(items.Select(x => x.Id), fileTokens);
        }
        finally
        {
            // Released in finally so that a failed delete does not block later ones.
            this.deleteSync.Release();
        }
    }

    public async Task<IEnumerable<FirmwareFileView>> GetFirmwareViewsByDeviceTypeAsync(ApplicationDbContext context, int deviceTypeId)
    {
        // Checks the device type in memory first, so an unknown id gives a not-found error instead
        // of an empty list.
        var dt = DeviceTypesInMemoryService.FindById(deviceTypeId, true);
        if (dt == null)
        {
            throw new EntityNotFoundException(ErrorCode.NotFoundDeviceType, deviceTypeId);
        }
        var firmwares = await DeviceFirmwareDatabaseService.FindByDeviceTypeAsync(context, deviceTypeId);
        return firmwares.Select(CreateFirmwareFileView);
    }

    public async Task<IEnumerable<FirmwareFileView>> GetNewerFirmwaresForDeviceAsync(ApplicationDbContext context, int deviceId)
    {
        var device = CacheManager.GetCacheManagerDevice().GetDeviceById(deviceId);
        if (device == null)
        {
            throw new EntityNotFoundException(ErrorCode.NotFoundDevice, deviceId);
        }
        if (device.DeviceTypeId == null)
        {
            throw new EntityNotFoundException(ErrorCode.NotFoundDeviceType);
        }
        var deviceType = DeviceTypesInMemoryService.GetDeviceTypeProfile(device.DeviceTypeId.Value);
        if (string.IsNullOrEmpty(deviceType?.Id))
        {
            throw new EntityNotFoundException(ErrorCode.NotFoundDeviceType);
        }
        // The ids come only from the in-memory cache; the database lookup then loads the full
        // records for the views.
        var firmwareIds = GetNewerFirmwareIdsForDevice(device, deviceType.Id);
        var firmwares = await DeviceFirmwareDatabaseService.FindByIdsAsync(context, firmwareIds);
        return firmwares.Select(CreateFirmwareFileView).OrderBy(x => x.Version);
    }

    private IEnumerable<int> GetNewerFirmwareIdsForDevice(IDevice device, string deviceProfileId)
    {
        // Stays true when the device has an interpreter, and the semantic engine then compares
        // versions. It becomes false when tracking is not supported but a model and version were
        // read, and DefaultFirmwareVersionComparer is then used.
        var fallback = true;
        if (!IsDeviceSupportFirmwareTracking(device, deviceProfileId, out var model, out var deviceStateFirmwareVersion, out var interpreter))
        {
            // No interpreter: fall back to the default version comparison
            if (string.IsNullOrEmpty(model) || string.IsNullOrEmpty(deviceStateFirmwareVersion))
            {
                // A device with no readable model or firmware version gets no results at all.
                return [];
            }
            fallback = false;
        }

        // Keeps entries that list the device's type and reported model and have no removal date or
        // one still in the future. DeviceTypeId is non-null because both callers check it first.
        var firmwaresForDevice = this.CachedFirmwareMetadata.Values
            .Where(x => x.DeviceTypes != null && x.DeviceTypes.Contains(device.DeviceTypeId!.Value))
            .Where(x => x.Models != null && x.Models.Contains(model))
            .Where(x => x.RemovalDate == null || x.RemovalDate > DateTime.UtcNow); // still valid
        return fallback
            ? SemanticEngineService.GetFirmwaresNewerThanVersion(deviceStateFirmwareVersion, interpreter, firmwaresForDevice)
            : firmwaresForDevice
                .Where(x => DefaultFirmwareVersionComparer.TryCompare(x.Version, deviceStateFirmwareVersion, out int result) && result > 0)
                .Select(x => x.Id);
    }

    public void CheckNewFirmwareForDevice(int deviceId, int? deviceTypeId, HashSet<string> updatedProperties)
    {
        // Nothing is checked without changed properties or a device type.
        if (updatedProperties == null || updatedProperties.Count == 0 || !deviceTypeId.HasValue)
        {
            return;
        }
        var firmwareVersionPropertyId = DeviceTypesInMemoryService.GetPropertyIdBySemanticType(deviceTypeId.Value, DataPointSemanticType.FirmwareVersion);
        // Only a change to the type's firmware-version property triggers a check; changes to other
        // properties, the hardware model included, do not.
        if (firmwareVersionPropertyId == null || !updatedProperties.Contains(firmwareVersionPropertyId))
        {
            return;
        }
        CheckNewFirmwareForDevices(new[] { deviceId });
    }

    // Triggers a re-evaluation of device state property against available firmwares
    private void CheckNewFirmwareForDevices(IReadOnlyList<int> deviceIds)
    {
        if (deviceIds.Count == 0)
        {
            return;
        }
        var devices = CacheManager.GetCacheManagerDevice().GetDeviceByIds(deviceIds);
        // Profiles are looked up once per device type within a call, and null profiles are stored
        // too, so a type without a profile is not looked up again.
        var deviceTypeProfiles = new Dictionary<int, ProfileRepresentation>();
        foreach (var device in devices)
        {
            if (device.DeviceTypeId == null)
            {
                continue;
            }
            if (!deviceTypeProfiles.TryGetValue(device.DeviceTypeId.Value, out var deviceTypeProfile))
            {
                deviceTypeProfile = DeviceTypesInMemoryService.GetDeviceTypeProfile(device.DeviceTypeId.Value);
                deviceTypeProfiles.Add(device.DeviceTypeId.Value, deviceTypeProfile); // Potential null for profileless device types
            }
            // Devices whose type has no profile id are skipped, and their current flag is left as
            // it is.
            if (! string.IsNullOrEmpty(deviceTypeProfile?.Id))
            {
                var hasNewerFirmwares = GetNewerFirmwareIdsForDevice(device, deviceTypeProfile.Id).Any();
                if (!hasNewerFirmwares)
                {
                    // Mark device as up-to-date to clear any previous "new firmware" indication
                    CacheManager.GetCacheManagerDevice().UpdateDeviceState(device.Id, null, new SyntheticDTO
                    {
                        NewFirmwareAvailable = false,
                    });
                }
                else
                {
                    Log.Debug($"New Firmware available for device {device.Id}");
                    // The flag is written for every evaluated device, whether it is true or false,
                    // so a device that is now current loses an earlier true value.
                    CacheManager.GetCacheManagerDevice().UpdateDeviceState(device.Id, null, new SyntheticDTO
                    {
                        NewFirmwareAvailable = true,
                    });
                }
            }
        }
    }

    private void CheckNewFirmwareForDeviceTypes(IEnumerable<int> deviceTypeIds)
    {
        if (deviceTypeIds == null || !deviceTypeIds.Any())
        {
            return;
        }
        // Selects every cached device whose type is in the set; these ids then go through the
        // per-device evaluation.
        var deviceIds = CacheManager.GetCacheManagerDevice().GetDeviceIdsWhere(
            x => x.DeviceTypeId.HasValue && deviceTypeIds.Contains(x.DeviceTypeId.Value));
        CheckNewFirmwareForDevices(deviceIds);
    }

    #region Private Functions

    private FirmwareFileView CreateFirmwareFileView(FirmwareFile firmware)
    {
        // Firmware without loaded device-type links gets an empty name list but still has its URL
        // made absolute.
        if (firmware.FirmwareFileToDeviceTypes == null)
        {
            var viewWithoutDeviceTypes = new FirmwareFileView(firmware, []);
            viewWithoutDeviceTypes.Url = FileStoreClient.PrependBaseToRelativeUrl(viewWithoutDeviceTypes.Url);
            return viewWithoutDeviceTypes;
        }

        var deviceTypeIds = firmware.FirmwareFileToDeviceTypes.Select(x => x.DeviceTypeId);
        // Device-type ids that FindByIds does not return are left out of the view's names.
        var deviceTypes = DeviceTypesInMemoryService.FindByIds(deviceTypeIds, false)
            .Select(x => x.Name);
        var firmwareFileView = new FirmwareFileView(firmware, deviceTypes);
        firmwareFileView.Url = FileStoreClient.PrependBaseToRelativeUrl(firmwareFileView.Url);
        return firmwareFileView;
    }

    /// <summary>
    /// For each type, takes its certified models, narrowed to the requested ones if any were given.
    /// A type without a firmware tracker accepts them all; otherwise only models with an
    /// interpreter are kept, and each one's version is checked unless SaveWithoutVersionValidation
    /// is set. Example: requested {A, B}, type supports {A, B, C}, tracker maps only A; A passes
    /// validation, B is not kept, and the request fails with model "B".
    /// </summary>
    private void ValidateDeviceTypesAndModels(FirmwareMetadataUpdateView updateView, IEnumerable<DeviceType> deviceTypes)
    {
        HashSet<string> selectedModels = [];
        foreach (var deviceType in deviceTypes)
        {
            var supportedModels = CertifiedDevicesService.GetSupportedModels(deviceType.Id, false);
            if (updateView.Models != null && updateView.Models.Count > 0)
            {
                supportedModels = supportedModels.Intersect(updateView.Models);
            }
            var semanticEntity = SemanticEngineService.GetSemanticEntity(deviceType.InternalId);
            if (semanticEntity.FirmwareTracker == null)
            {
                Log.Debug($"No firmware interpreters for {deviceType.InternalId}, accepting version input");
                selectedModels.UnionWith(supportedModels); // No interpreters, accept any models/version
                continue;
            }
            // Models that the tracker does not map are skipped without error; if they were
            // requested, the final Except check reports them.
            foreach (var model in supportedModels)
            {
                if (semanticEntity.FirmwareTracker.ModelToInterpreterMap.TryGetValue(model, out var interpreter))
                {
                    if (updateView.SaveWithoutVersionValidation)
                    {
                        Log.Warn($"Skipping firmware version validation for firmware file version {updateView.Version} for model {model}");
                        selectedModels.Add(model);
                        continue;
                    }
                    if (SemanticEngineService.ValidateFirmwareVersion(updateView.Version, interpreter.Name))
                    {
                        selectedModels.Add(model);
                        continue;
                    }
                    Log.Warn($"Invalid version for {deviceType.Name}");
                    // The first model whose interpreter rejects the version ends validation for
                    // the whole request.
                    throw new InvalidArgumentException(ErrorCode.DeviceFirmwareInvalidVersion, updateView.Version);
                }
            }
        }
        if (updateView.Models != null && updateView.Models.Count > 0)
        {
            var invalidModels = updateView.Models.Except(selectedModels).ToList();
            if (invalidModels.Count > 0)
            {
                throw new InvalidArgumentException(ErrorCode.DeviceFirmwareInvalidDeviceModel, String.Join(',', invalidModels));
            }
        }
        else
        {
            // With no models requested, the accepted models from all device types become the
            // request's model list.
            updateView.Models = selectedModels;
        }
    }

    private bool IsDeviceSupportFirmwareTracking(IDevice device, string deviceTypeId, out string deviceStateModel, out string deviceStateFirmwareVersion, out IFirmwareInterpreter? interpreter)
    {
        // Checks run in order: model, version, tracker, interpreter. The out values read before a
        // failed step are kept, and GetNewerFirmwareIdsForDevice uses the model and version even
        // when this returns false.
        deviceStateFirmwareVersion = null;
        interpreter = null;
        if (!TryGetDevicePropertyForSemanticType(device, DataPointSemanticType.HardwareModel, out deviceStateModel))
        {
            return false;
        }
        if (!TryGetDevicePropertyForSemanticType(device, DataPointSemanticType.FirmwareVersion, out deviceStateFirmwareVersion))
        {
            return false;
        }
        if (!SemanticEngineService.TryGetFirmwareTracker(deviceTypeId, out IFirmwareTracker firmwareTracker))
        {
            return false;
        }
        if (!firmwareTracker.ModelToInterpreterMap.TryGetValue(deviceStateModel, out interpreter))
        {
            return false;
        }
        return true;
    }

    /// <summary> Finds the first known property for the semantic type, not the latest </summary>
    private bool TryGetDevicePropertyForSemanticType(IDevice device, DataPointSemanticType semanticType, out string prop)
    {
        prop = null;
        var cacheManagerDevice = CacheManager.GetCacheManagerDevice();
        // DeviceTypeId must be non-null; both paths that reach here skip or reject devices without
        // one.
        foreach (var propertyIds in DeviceTypesInMemoryService.GetPropertyIdsBySemanticType(device.DeviceTypeId!.Value, semanticType))
        {
            if (cacheManagerDevice.TryGetDeviceProp_Legacy(device.Id, propertyIds, out prop))
            {
                return true;
            }
        }
        return false;
    }

    private ISet<int> ResolveDeviceTypeIds(ICollection<string> models)
    {
        // Null or empty model lists give an empty set, so no device type is linked.
        if (models == null || models.Count == 0)
        {
            return ImmutableHashSet<int>.Empty;
        }
        HashSet<int> deviceTypeIds = [];
        var deviceTypes = DeviceTypesInMemoryService.GetAllDeviceTypeIds();
        foreach (var deviceTypeId in deviceTypes)
        {
            var deviceTypeProfile = DeviceTypesInMemoryService.GetDeviceTypeProfile(deviceTypeId);
            if (deviceTypeProfile?.Id != null &&
                SemanticEngineService.TryGetFirmwareTracker(deviceTypeProfile.Id, out var tracker))
            {
                foreach (var model in models)
                {
                    // One matching model is enough: the type is added, and the break moves on to
                    // the next type. Example: models ["X", "Y"] with a tracker that maps only "Y"
                    // still adds that type.
                    if (tracker.ModelToInterpreterMap.TryGetValue(model, out _))
                    {
                        deviceTypeIds.Add(deviceTypeId);
                        break;
                    }
                }
            }
        }
        return deviceTypeIds;
    }

    #endregion
}
