/*
 * Handles batches of newly reported devices: after Run registers ProcessNewDevicesAsync with the
 * communication service, each batch is resolved to one protocol adapter, protocol and protocol
 * instance, all taken from the batch's first device. Each device is then matched against the
 * device cache by internal id and type, or else by fingerprint, or else turned into a
 * DeviceTemplate with a generated "<type name> <counter>" name. Matched devices get
 * connection-status updates, cluster assignment and check-ins, while new templates are added to
 * the cache, synced to the database and sent fingerprinting or check-in actions. Two pieces of
 * state are shared across batches: per-type naming counters seeded from the database at
 * construction, and a lock-guarded set of internal ids with expired registry certificates. That
 * set is filled through AddExpiredCertificateInternalDeviceIds and drained as devices get flagged,
 * and browser notifications report added and unidentified devices.
 */
using Serilog;
using Dratavo.Connect.Common.Definitions;
using Dratavo.Connect.Common.Encryption;
using Dratavo.Connect.Common.ProcessingPriorities;
using Dratavo.Connect.ManagementServer.Cache;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.Services.Actions;
using Dratavo.Connect.ManagementServer.Services.ActionWorkflow;
using Dratavo.Connect.ManagementServer.Services.DeviceConnectionStatus;
using Dratavo.Connect.ManagementServer.Services.Database;
using Dratavo.Connect.ManagementServer.Services.DeviceTypes;
using Dratavo.Connect.ManagementServer.Services.Profiles;
using Dratavo.Connect.ManagementServer.Services.Rules;
using Dratavo.Connect.ManagementServer.Utilities;
using Dratavo.Connect.ProtocolDefinitions.Models.Profile;
using Dratavo.Connect.TransactionEngine.Communication;
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Text.RegularExpressions;
using ProtocolDefinition = Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities.ProtocolDefinition;

namespace Dratavo.Connect.ManagementServer.Services.Communication
{
    /// <summary>
    /// Construction seeds the naming counters from the database, so the first batch's generated
    /// names continue after any names that already exist.
    /// </summary>
    public class NewDevicesProcessorService : INewDevicesProcessorService, IDisposable
    {
        /// <summary>
        /// Translated text stored as the comment of each CertificateExpired status-flag history
        /// entry. It holds whatever TryGetTranslatedValue put in the out parameter.
        /// </summary>
        private readonly string CertificateExpiredCommentString;
        /// <summary>
        /// Keyed by device type name, each value is the last number used in a default "&lt;type
        /// name&gt; &lt;number&gt;" name. AddOrUpdate on this concurrent dictionary is atomic per
        /// key, so two updates of the same type cannot produce the same number.
        /// </summary>
        private ConcurrentDictionary<string, ulong> DefaultNamingSchemaCountersByDeviceTypeName { get; }
            = new ConcurrentDictionary<string, ulong>();
        /// <summary>
        /// Contains a hash set of device internal ids which have expired certificate.
        /// </summary>
        private HashSet<string> ExpiredCertificateDeviceInternalIds { get; } = new HashSet<string>();
        /// <summary>
        /// Guards the add and remove operations on ExpiredCertificateDeviceInternalIds.
        /// </summary>
        private readonly object expiredCertDeviceIdHashLock = new object();

        /// <summary>
        /// Besides storing the dependencies, the constructor runs a database query to seed the
        /// naming counters and loads the certificate-expired comment text.
        /// </summary>
        public NewDevicesProcessorService(
            IProtocolAdaptersService protocolAdaptersService,
            IProtocolsDatabaseService protocolsDatabaseService,
            IDevicesDatabaseService devicesDatabaseService,
            IBrowserNotificationService browserNotificationService,
            IProfileAndStateParserService profileAndStateParserService,
            ICommunicationService communicationService,
            IRuleEngineStateManagementService ruleEngineStateManagementService,
            IMessageParser messageParser,
            ICheckinUtilityService checkinUtilityService,
            IMsDbContextFactory msDbContextFactory,
            IDeviceTypesInMemoryService deviceTypesInMemoryService,
            IDevicesService devicesService,
            ITranslationService translationService,
            IDeviceActionFiringService deviceActionFiringService,
            ICacheManager cacheManager,
            IProtocolAdapterAssignedDevicesManagerService protocolAdapterAssignedDevicesManagerService,
            IProtocolInstanceCleanupService protocolInstanceCleanupService,
            IDeviceProtocolConnectionService deviceProtocolConnectionService)
        {
            this.ProtocolAdaptersService = protocolAdaptersService;
            this.ProtocolsDatabaseService = protocolsDatabaseService;
            DevicesDatabaseService = devicesDatabaseService;
            this.BrowserNotificationService = browserNotificationService;
            ProfileAndStateParserService = profileAndStateParserService;
            this.CommunicationService = communicationService;
            RuleEngineStateManagementService = ruleEngineStateManagementService;
            this.MessageParser = messageParser;
            this.CheckinUtilityService = checkinUtilityService;
            this.MsDbContextFactory = msDbContextFactory;
            this.DeviceTypesInMemoryService = deviceTypesInMemoryService;
            DevicesService = devicesService;
            TranslationService = translationService;
            this.DeviceActionFiringService = deviceActionFiringService;
            ProtocolAdapterAssignedDevicesManagerService = protocolAdapterAssignedDevicesManagerService;
            this.CacheManager = cacheManager;
            this.ProtocolInstanceCleanupService = protocolInstanceCleanupService;
            this.DeviceProtocolConnectionService = deviceProtocolConnectionService;
            // Must run after MsDbContextFactory and DeviceTypesInMemoryService are assigned above,
            // because the seeding uses both.
            InitializeDefaultNamingSchemaCounters();
            TranslationService.TryGetTranslatedValue(
                "RegistryCertificateExpired",
                out CertificateExpiredCommentString);
        }

        public void Run()
        {
            // Two delegates built from the same instance method on the same object compare equal,
            // so the delegate built in Dispose matches this one when it is unregistered.
            NewDevicesHandler handlerInstance = this.ProcessNewDevicesAsync;
            this.CommunicationService.RegisterNewDevicesEventListener(handlerInstance);
        }

        public void Dispose()
        {
            NewDevicesHandler handlerInstance = this.ProcessNewDevicesAsync;
            // The null-conditional call lets Dispose run even when no communication service was
            // supplied.
            this.CommunicationService?.UnRegisterNewDevicesEventListener(handlerInstance);
        }

        private IProtocolAdaptersService ProtocolAdaptersService { get; }
        private ICheckinUtilityService CheckinUtilityService { get; }
        private IDeviceTypesService DeviceTypesService { get; }
        private IProtocolsDatabaseService ProtocolsDatabaseService { get; }
        private IDevicesDatabaseService DevicesDatabaseService { get; }
        private IBrowserNotificationService BrowserNotificationService { get; }
        private IProfileAndStateParserService ProfileAndStateParserService { get; }
        private ICommunicationService CommunicationService { get; }
        private IRuleEngineStateManagementService RuleEngineStateManagementService { get; }
        private IMessageParser MessageParser { get; }
        private IMsDbContextFactory  MsDbContextFactory { get; }
        private IDeviceTypesInMemoryService DeviceTypesInMemoryService { get; }
        private IDevicesService DevicesService { get; }
        private ITranslationService TranslationService { get; }
        private IDeviceActionFiringService DeviceActionFiringService { get; }
        private IProtocolAdapterAssignedDevicesManagerService ProtocolAdapterAssignedDevicesManagerService { get; }
        private IProtocolInstanceCleanupService ProtocolInstanceCleanupService { get; }
        private IDeviceProtocolConnectionService DeviceProtocolConnectionService { get; }
        private ICacheManager CacheManager { get; }
        /// <summary>
        /// Fetched from CacheManager on every access rather than stored.
        /// </summary>
        private ICacheManagerDevice CacheManagerDevice => CacheManager.GetCacheManagerDevice();
        /// <summary>
        /// Loads the type id and name of every device that has a type, groups the names by type,
        /// and stores the highest default-name number found for each type. A null device name
        /// becomes empty and never matches the pattern. Type ids unknown to
        /// DeviceTypesInMemoryService are skipped, so that type's counter starts at 1. Example:
        /// type "Sensor" with devices "Sensor 3", "Sensor 12" and "Sensor x" seeds 12, so the next
        /// new device is "Sensor 13".
        /// </summary>
        private void InitializeDefaultNamingSchemaCounters()
        {
            var devices = MsDbContextFactory.CreateNewApplicationDbContext().Devices
                .Where(c => c.DeviceTypeId.HasValue).Select(c => new
                {
                    DeviceTypeId = c.DeviceTypeId.Value,
                    DeviceName = c.Name ?? string.Empty
                })
                .ToList();

            var deviceTypeIds = devices.Select(a => a.DeviceTypeId).Distinct();
            var deviceTypeDictionary = DeviceTypesInMemoryService.FindByIds(deviceTypeIds, false).ToDictionary(dt => dt.Id, dt => dt);

            // Grouping by type id turns each entry into one type id mapped to all of its device
            // names.
            foreach (var device in devices.GroupBy(a => a.DeviceTypeId).ToDictionary(g => g.Key, g => g.Select(a => a.DeviceName)))
            {
                if (deviceTypeDictionary.TryGetValue(device.Key, out DeviceType? deviceType))
                {
                    ulong largestCounter = GetLargestCounterMatchingDefaultNamingSchema(deviceType.Name, device.Value);
                    // TryAdd keeps the first value when two type ids share a name, so a later type
                    // with the same name does not overwrite the earlier counter.
                    DefaultNamingSchemaCountersByDeviceTypeName.TryAdd(deviceType.Name, largestCounter);
                }
            }
        }

        /// <summary>
        /// Returns the largest N among names that are exactly the type name, one space, then
        /// digits, or 0 when none match. For type "Hub 1.0", the name "Hub 1.0 07" gives 7, while
        /// "Hub 1.0 7 b" and "hub 1.0 7" give nothing.
        /// </summary>
        private ulong GetLargestCounterMatchingDefaultNamingSchema(string deviceTypeName, IEnumerable<string> deviceNames)
        {
            ulong largestCounter = 0;

            foreach (var deviceName in deviceNames)
            {
                // Regex.Escape makes characters such as "." or "(" in the type name match
                // literally, and the anchors stop a longer name from matching. If the match
                // exceeds the timeout, a RegexMatchTimeoutException propagates out of the seeding.
                Match match = Regex.Match(deviceName, "^" + Regex.Escape(deviceTypeName) + " (?'counter'\\d+)$", RegexOptions.None,
                    TimeSpan.FromMilliseconds(MSParameterInfo.RegexMatchTimeoutInMs));
                // TryParse fails for digit runs larger than ulong.MaxValue, so such names are
                // ignored instead of throwing.
                if (match.Success && ulong.TryParse(match.Groups["counter"].Value, out ulong counter)
                                  && counter > largestCounter)
                {
                    largestCounter = counter;
                }
            }

            return largestCounter;
        }

        /// <summary>
        /// Entry point for a batch. It returns early, after only a notification, when the adapter,
        /// protocol or instance cannot be resolved. Otherwise it sorts devices into existing
        /// matches, fingerprint matches, new templates and unidentified ones, then acts on each
        /// group and flags expired certificates last.
        /// </summary>
        public async Task ProcessNewDevicesAsync(NewDevices newDevices)
        {
            // These three collections feed SendNotificationToBrowser; newlyAddedDeviceTypes is a
            // set, so each type name is reported once.
            List<string> newlyAddedDevices = new List<string>();
            List<string> unidentifiedDevices = new List<string>();
            HashSet<string> newlyAddedDeviceTypes = new HashSet<string>();

            Log.Debug("Starting initial processing of {DevicesCount} new device(s)",
                     newDevices.Devices.Count);
            ProtocolAdapter? protocolAdapter = null;
            ProtocolDefinition? protocol = null;
            ProtocolInstance? protocolInstance = null;

            // Maps each device's internal id to the external id recorded per protocol instance. If
            // an internal id appears twice in the batch, the later device's id wins.
            var deviceInternalIdToApiDeviceId = new Dictionary<string, string>();
            // For an empty batch this block is skipped, protocolAdapter stays null, and the method
            // exits through the first error branch with nothing to notify.
            if (newDevices.Devices.Count > 0)
            {
                foreach (var nd in newDevices.Devices)
                {
                    // ApiDeviceId is optional and may be null/empty for protocols that don't provide it.
                    // Fall back to DeviceInternalId as the external identifier in that case.
                    string effectiveApiDeviceId = !string.IsNullOrEmpty(nd.ApiDeviceId)
                        ? nd.ApiDeviceId
                        : nd.DeviceInternalId;
                    deviceInternalIdToApiDeviceId[nd.DeviceInternalId] = effectiveApiDeviceId;
                }

                // The cleanup timer is reset at the start and again at the end of processing.
                this.ProtocolInstanceCleanupService.ResetTimer();
                protocolAdapter = this.ProtocolAdaptersService.GetProtocolAdapterByInternalId(
                    newDevices.Devices[0].ProtocolAdapterInternalId);

                // A cluster member is replaced by its cluster's adapter, so naming keys, cluster
                // assignment and notifications below all use the cluster adapter. The cast assumes
                // a member always has ClusterProtocolAdapterId set.
                if (protocolAdapter != null && protocolAdapter.IsClusterMember())
                {
                    protocolAdapter = this.ProtocolAdaptersService.GetProtocolAdapterById((int)protocolAdapter.ClusterProtocolAdapterId!);
                }

                // Protocol and instance come only from the first device; later devices are assumed
                // to share them.
                protocol = this.ProtocolAdaptersService.GetProtocolByInternalId(newDevices.Devices[0].ProtocolInternalId);
                protocolInstance = this.ProtocolAdaptersService.GetProtocolInstanceByAllInternalInfo(
                    newDevices.Devices[0].ProtocolInstanceAddress,
                    protocolAdapter?.InternalId,
                    protocol?.InternalId,
                    true);
                // Called even when protocol or instance lookup failed, in which case null ids are
                // passed.
                this.ProtocolInstanceCleanupService.SetProtocolInstanceNotOrphaned(protocol?.InternalId, protocolInstance?.Id);
            }

            // Each failure branch marks every device in the batch as unidentified and sends only
            // the unidentified notification, because newlyAddedDevices is still empty.
            if (protocolAdapter == null)
            {
                Log.Error("Failed to identify protocol adapter for new devices.");
                unidentifiedDevices.AddRange(newDevices.Devices.Select(x => x.DeviceInternalId));
                SendNotificationToBrowser(newlyAddedDevices, newlyAddedDeviceTypes, protocolAdapter, protocol, protocolInstance, unidentifiedDevices);
                return;
            }

            if (protocol == null)
            {
                Log.Error("Failed to identify protocol for new devices and protocol adapter:\"{ProtocolAdapterName}\".",
                          protocolAdapter.Name);
                unidentifiedDevices.AddRange(newDevices.Devices.Select(x => x.DeviceInternalId));
                SendNotificationToBrowser(newlyAddedDevices, newlyAddedDeviceTypes, protocolAdapter, protocol, protocolInstance, unidentifiedDevices);
                return;
            }

            if (protocolInstance == null)
            {
                Log.Error("Failed to identify protocol instance for new devices and protocol adapter:\"{ProtocolAdapterName}\".",
                protocolAdapter.Name);
                unidentifiedDevices.AddRange(newDevices.Devices.Select(x => x.DeviceInternalId));
                SendNotificationToBrowser(newlyAddedDevices, newlyAddedDeviceTypes, protocolAdapter, protocol, protocolInstance, unidentifiedDevices);
                return;
            }

            // Do the lookup tasks for each new device, determine if new or existing
            List<DeviceTemplate> deviceTemplateList = new List<DeviceTemplate>();
            // Counts new devices per type, protocol and adapter combination, used only for the
            // debug summary logged later.
            Dictionary<string, int> summaryDeviceInfoToCount = new Dictionary<string, int>();
            // A single lookup for all distinct profile ids. Only non-abstract, active types are
            // returned, so any device whose profile maps to another kind of type ends up
            // unidentified.
            var deviceTypeProfileKeys = newDevices.Devices.Select(d => d.DeviceProfileInternalId).Distinct().ToList();
            var nonAbstractTypesByInternalTypeIds = 
                DeviceTypesInMemoryService.FindNonAbstractActiveTypesByInternalIds(deviceTypeProfileKeys)
                    .ToDictionary(k => k.InternalId, k => k);
            List<ExistingDeviceInfo> existingDevices = new List<ExistingDeviceInfo>();

            // Snapshot taken once before the loop and used to decide whether a matched device
            // skips automatic check-in.
            var deviceIdsWithProperties = CacheManager.GetCacheManagerDevice().GetDeviceIdsHavingAnyProperty();

            // For each device the order is: type lookup, then match by internal id plus type, then
            // match by fingerprint, and only then creation of a new template.
            foreach (var d in newDevices.Devices)
            {
                // identify the device type, these are already loaded in memory
                if (!nonAbstractTypesByInternalTypeIds.ContainsKey(d.DeviceProfileInternalId))
                {
                    Log.Error("Failed to identify device type for new device:\"{NewDeviceDeviceInternalId}\", protocol:\"{ProtocolName}\", and protocol adapter:\"{ProtocolAdapterName}\".",
                        d.DeviceInternalId, protocol.Name, protocolAdapter.Name);
                    unidentifiedDevices.Add(d.DeviceInternalId);
                    continue;
                }
                var deviceType = nonAbstractTypesByInternalTypeIds[d.DeviceProfileInternalId];

                // see if there is an existing matching device
                var matchingDeviceIds = CacheManagerDevice.GetDeviceIdsByInternalId(d.DeviceInternalId);
                // A device matches only if both its internal id and its type id agree.
                // FirstOrDefault on ints yields 0 when nothing matches, which is why 0 means no
                // match.
                int matchingDeviceId = CacheManagerDevice.FilterDeviceIdsWhere(matchingDeviceIds,
                    c => c.DeviceTypeId == deviceType.Id).FirstOrDefault();
                if (matchingDeviceId != 0)
                {
                    var device = CacheManagerDevice.GetDeviceById(matchingDeviceId);
                    Log.Information("Found device with matching internal information: internal id:\"{NewDeviceDeviceInternalId}\", type id:\"{DeviceTypeInternalId}\", protocol:\"{ProtocolName}\", on protocol adapter:\"{ProtocolAdapterName}\". id:{DeviceId}",
                                      d.DeviceInternalId, deviceType.InternalId, protocol.Name, protocolAdapter.Name, device.Id);

                    
                    // Collects the flags that drive the batch-level steps after the loop:
                    // certificate flagging, cluster assignment and check-in.
                    var existingDeviceInfo = new ExistingDeviceInfo(device);
                    // Note that this checks for certificates that are expired.
                    if (IsDeviceRegistryCertExpired(device.InternalId))
                    {
                        existingDeviceInfo.IsDeviceRegistryCertExpired = true;
                    }

                    // When the adapter uses assigned devices, existing devices are assigned to the cluster as well.
                    if (protocolAdapter.UsesAssignedDevices())
                    {
                        existingDeviceInfo.ShouldAssignToPaCluster = true;
                    }

                    // Devices that already have stored properties are not checked in again, but
                    // they still reach the pending-approval rule call further down.
                    if (deviceIdsWithProperties.Contains(device.Id))
                    {
                        Log.Debug("Device with matching internal information has a device state, automatic check-in will be skipped, but enrollment rules will be triggered");
                    }
                    else
                    {
                        existingDeviceInfo.ShouldPerformCheckIn = true;
                    }

                    // Awaited inside the loop, so connection updates run one device at a time.
                    await DeviceProtocolConnectionService.UpdateDeviceConnectionStatusOnInternalInfoMatchAsync(device, protocol.Id, protocolInstance, protocolAdapter, d.ConnectionStatusEvent, deviceType);

                    existingDevices.Add(existingDeviceInfo);
                }
                else
                {
                    // An empty result skips fingerprint matching. A null result also skips it,
                    // because the fingerprint will only be computed in the adapter. Only a hash of
                    // the internal id leads to a lookup.
                    string? fingerprint = GetFingerprint(deviceType, d.DeviceInternalId);

                    // fingerprint may be null in ManagementServer, will be calculated inside PA and sent back afterwards.
                    if (!string.IsNullOrEmpty(fingerprint))
                    {
                        int? matchingDeviceByFingerPrint = CacheManagerDevice.GetDeviceIdByFingerprint(fingerprint, -1);
                        if (matchingDeviceByFingerPrint.HasValue)
                        {
                            // Works on a copy of the cached device. Changing DeviceTypeId on the
                            // copy alone does not reach the cache, which is why UpdateDeviceState
                            // follows.
                            var matchedDevice = CacheManagerDevice.GetDeviceByIdCopy(matchingDeviceByFingerPrint.Value);

                            Log.Information("Found device with matching fingerprint: id:\"{CachedDeviceId}\", protocol:\"{ProtocolName}\", and protocol adapter:\"{ProtocolAdapterName}\". id:{Id}",
                                matchedDevice.Id, protocol.Name, protocolAdapter.Name, matchedDevice.Id);

                            // Both profiles' API type ids go to DeviceVersionHelper, which decides
                            // whether the matched device moves to the newly reported type.
                            var cachedDeviceTypeProfile = DeviceTypesInMemoryService.GetDeviceTypeProfile((int)matchedDevice.DeviceTypeId!, false).ApiTypeIds;
                            var newDeviceTypeProfile = DeviceTypesInMemoryService.GetDeviceTypeProfile(deviceType.Id, false).ApiTypeIds;
                            if (DeviceVersionHelper.ShouldUpdateDeviceTypeId(cachedDeviceTypeProfile, newDeviceTypeProfile))
                            {
                                Log.Information("Device \"{CachedDeviceId}\" was updated with new device type: id: \"{DeviceTypeId}\"", matchedDevice.Id, deviceType.Id);
                                matchedDevice.DeviceTypeId = deviceType.Id;
                                CacheManagerDevice.UpdateDeviceState(matchedDevice.Id, null, new SyntheticDTO()
                                {
                                    DeviceTypeId = matchedDevice.DeviceTypeId.Value
                                });
                            }

                            // Only ConnectedMessage maps to Connected; every other event value is
                            // treated as Disconnected.
                            ConnectionStatus status =
                                d.ConnectionStatusEvent == ConnectionStatusEvent.ConnectedMessage ?
                                ConnectionStatus.Connected :
                                ConnectionStatus.Disconnected;
                            await DeviceProtocolConnectionService.ProcessDeviceConnectionStatusUpdateAsync(matchedDevice.Id, protocol.Id, protocolInstance.Id, status);

                            // A fingerprint match is always checked in. Unlike an internal-id
                            // match, it is not tested for an expired certificate, is not marked
                            // for cluster assignment, and is not given a template or a new name.
                            var deviceWithProps = new ExistingDeviceInfo(matchedDevice)
                            {
                                ShouldPerformCheckIn = true
                            };
                            existingDevices.Add(deviceWithProps);

                            // Skips the naming and template steps, so a fingerprint match consumes
                            // no counter value.
                            continue;
                        }
                    }

                    // create the name for the new device
                    string deviceNamingSchemaCounterKey = deviceType.Name;
                    // The first device of a type with no counter gets 1; otherwise the counter
                    // goes up by one, and at ulong.MaxValue it wraps back to 1. Example: a counter
                    // of 12 for "Sensor" returns 13 and produces the name "Sensor 13".
                    ulong nextDeviceNamingSchemaCounter = DefaultNamingSchemaCountersByDeviceTypeName.AddOrUpdate(
                        deviceNamingSchemaCounterKey, 1,
                        (_, currentCounter) => currentCounter == ulong.MaxValue ? 1 : currentCounter + 1);
                    string name = $"{deviceNamingSchemaCounterKey} {nextDeviceNamingSchemaCounter}";

                    // to track statistics
                    string keyForDictionary = $"type: {deviceNamingSchemaCounterKey}, protocol: {protocol.Name}, pa: {protocolAdapter.Name}";
                    // A missing key leaves the out value at 0, so the first device of a
                    // combination stores a count of 1.
                    summaryDeviceInfoToCount.TryGetValue(keyForDictionary, out int deviceNamingSchemaCounter);
                    summaryDeviceInfoToCount[keyForDictionary] = deviceNamingSchemaCounter + 1;

                    // Checked by the incoming internal id, because a new device has no cache id
                    // yet.
                    bool isDeviceRegistryCertExpired = IsDeviceRegistryCertExpired(d.DeviceInternalId);
                    
                    // add it to the list with the name and fingerprint
                    DeviceTemplate newDeviceTemplate = new DeviceTemplate(
                        d.DeviceInternalId, 
                        deviceType, 
                        protocolAdapter, 
                        protocol,
                        protocolInstance, 
                        fingerprint, 
                        name,
                        isDeviceRegistryCertExpired,
                        d.ConnectionStatusEvent);

                    // The template is stored here, while the internal id and type name go to the
                    // browser notification lists.
                    deviceTemplateList.Add(newDeviceTemplate);
                    newlyAddedDevices.Add(d.DeviceInternalId);
                    newlyAddedDeviceTypes.Add(deviceNamingSchemaCounterKey);
                }
            }

            // Gather ids of the devices so we can send fingerprinting operations or checkin triggers
            List<int> devicesToUpdateStatusFlag = new List<int>();

            // The steps for existing devices run before any new device is added to the cache.
            if (existingDevices.Count > 0)
            {
                Log.Information("Performing consistency operations on {ExistingDevicesCount} existing devices", existingDevices.Count);
                // Existing devices with expired certificates are only collected here; their status
                // is set at the end of the method.
                devicesToUpdateStatusFlag.AddRange(
                                    existingDevices
                                    .Where(d => d.IsDeviceRegistryCertExpired)
                                    .Select(d => d.DeviceId)
                                    );

                var deviceInternalIds = existingDevices
                    .Where(d => d.ShouldAssignToPaCluster)
                    .Select(d => d.DeviceInternalId)
                    .ToList();

                // Called whenever there are existing devices, even when none of them is marked for
                // cluster assignment and the list is empty.
                await this.ProtocolAdapterAssignedDevicesManagerService.AssignDevicesToClusterAsync(protocolAdapter.Id, protocolAdapter.ComponentType, protocol.InternalId, protocolInstance.Address, deviceInternalIds).ConfigureAwait(false);

                var checkinDeviceIds = existingDevices
                    .Where(d => d.ShouldPerformCheckIn)
                    .Select(d => d.DeviceId);
                // Fingerprint matches and internal-id matches without stored properties are
                // checked in with one call.
                await this.CheckinUtilityService.CreateCheckinActionAndTriggerAsync(checkinDeviceIds, null, false, false).ConfigureAwait(false);
            }

            Log.Debug("Finished initial processing of {DevicesCount} new device(s)",
                      newDevices.Devices.Count);

            // New devices are processed in this order: added to the cache, external ids stored,
            // statuses set, synced to the database, and only then notified, assigned and sent
            // fingerprint actions.
            if (deviceTemplateList.Any())
            {
                foreach (var kvp in summaryDeviceInfoToCount)
                {
                    Log.Debug("{KvpKey}, #devices: {KvpValue}", kvp.Key, kvp.Value);
                }

                Log.Debug($"adding {deviceTemplateList.Count} devices to cache");
                // After this call each template carries the DeviceId that the loop below and the
                // fingerprinting step read.
                CacheManager.AddDevicesByTemplates(deviceTemplateList);

                foreach (var deviceTemplate in deviceTemplateList)
                {
                    // The external id is looked up by the template's internal id, which is a key
                    // of the batch map built at the start.
                    CacheManager.GetCacheManagerDevice().SetApiDeviceIdForProtocolInstance(
                        deviceTemplate.DeviceId, protocolInstance.Id, deviceInternalIdToApiDeviceId[deviceTemplate.InternalId]);
                }

                DeviceProtocolConnectionService.SetDeviceConnectionStatusesOnDeviceCreation(deviceTemplateList);

                // Awaited, so notifications and device actions go out only after the new devices
                // have been written to the database.
                await CacheManager.SyncToDBNowBlockingAsync();
                Log.Information("{Count} new devices created", deviceTemplateList.Count);

                // this hashset is needed since multiple devices might have the same fingerprint
                var expiredCertInternalDeviceIds = deviceTemplateList.Where(x => x.IsCertExpired)
                                                                     .Select(d => d.InternalId)
                                                                     .ToHashSet();
                // Selects every cached device whose internal id is in the set, which can include
                // other cached devices sharing that internal id, and queues them all for the
                // expired-certificate flag.
                if (expiredCertInternalDeviceIds.Any())
                {
                    var addedCachedTemplateIds = CacheManagerDevice.GetDeviceIdsWhere(
                        d => expiredCertInternalDeviceIds.Contains(d.InternalId));
                    devicesToUpdateStatusFlag.AddRange(addedCachedTemplateIds);
                }

                SendNotificationToBrowser(newlyAddedDevices, newlyAddedDeviceTypes, protocolAdapter, protocol, protocolInstance, unidentifiedDevices);

                // New devices are assigned to the cluster only when the adapter uses assigned
                // devices; existing devices use the per-device flag set in the loop.
                if (protocolAdapter.UsesAssignedDevices())
                {
                    var deviceInternalIds = deviceTemplateList.Select(dt => dt.InternalId)
                        .ToList();
                    await this.ProtocolAdapterAssignedDevicesManagerService.AssignDevicesToClusterAsync(protocolAdapter.Id, protocolAdapter.ComponentType, protocol.InternalId, protocolInstance.Address, deviceInternalIds).ConfigureAwait(false);
                }

                // Using a set means each device id gets at most one fingerprinting or check-in
                // action.
                var deviceIdsToSend = deviceTemplateList.Select(x => x.DeviceId).ToHashSet();
                await SendDeviceFingerprintingActionsAsync(deviceIdsToSend);
            }
            else
            {
                // With no new devices this still reports any unidentified devices from the loop.
                SendNotificationToBrowser(newlyAddedDevices, newlyAddedDeviceTypes, protocolAdapter, protocol, protocolInstance, unidentifiedDevices);
            }

            // Records the external id per protocol instance for every matched device, looked up by
            // the matched device's internal id.
            foreach (var ed in existingDevices)
            {
                CacheManager.GetCacheManagerDevice().SetApiDeviceIdForProtocolInstance(
                    ed.DeviceId, protocolInstance.Id, deviceInternalIdToApiDeviceId[ed.DeviceInternalId]);
            }

            if (existingDevices.Count > 0)
            {
                // Only unapproved devices that have a type and a LastUpdate value are passed on as
                // (id, type id) pairs.
                var devicesToShowPendingApproval = existingDevices
                    .Select(ed => ed.Device)
                    .Where(d => d.Approved == false && d.DeviceTypeId != null && d.LastUpdate != null)
                    .Select(d => (d.Id, (int)d.DeviceTypeId!));
                await RuleEngineStateManagementService.NewDevicesFoundAsync(devicesToShowPendingApproval, null);
            }

            // Report existing devices with expired certificates, concern is that same device is not handled
            // in both collections (devicesFound and devicesToUpdateStatusFlag), but this shouldn't happen
            AddRedStatusFlagHistoryForExpiredCertificateDevices(devicesToUpdateStatusFlag);

            // Second reset of the cleanup timer, covering the time spent processing the batch.
            this.ProtocolInstanceCleanupService.ResetTimer();
        }

        /// <summary>
        /// Records internal ids whose registry certificate has expired, so that their devices are
        /// flagged when they next appear in a batch. Ids already present are ignored by UnionWith.
        /// </summary>
        public void AddExpiredCertificateInternalDeviceIds(IEnumerable<string> expiredCertInternalDeviceIds)
        {
            lock (expiredCertDeviceIdHashLock)
            {
                ExpiredCertificateDeviceInternalIds.UnionWith(expiredCertInternalDeviceIds);
            }
        }

        /// <summary>
        /// Checks the shared set by internal id; the only writers are the add and remove methods,
        /// which take the lock.
        /// </summary>
        private bool IsDeviceRegistryCertExpired(string internalId)
        {
            return ExpiredCertificateDeviceInternalIds.Contains(internalId);
        }

        /// <summary>
        /// Removing the id stops the same device from being flagged again in later batches.
        /// </summary>
        private void RemoveExpiredCertificateInternalDeviceId(string internalDeviceId)
        {
            lock (expiredCertDeviceIdHashLock)
            {
                ExpiredCertificateDeviceInternalIds.Remove(internalDeviceId);
            }
        }

        /// <summary>
        /// Sends at most two notifications, one for added devices and one for unidentified devices,
        /// and sends nothing when both lists are empty. Null adapter, protocol or instance are
        /// reported as null names.
        /// </summary>
        private void SendNotificationToBrowser(
            List<string> newlyAddedDevices,
            HashSet<string> newlyAddedDeviceTypes,
            ProtocolAdapter? protocolAdapter, ProtocolDefinition? protocol, ProtocolInstance? protocolInstance,
            List<string> unidentifiedDevices
        )
        {
            if (newlyAddedDevices.Count > 0)
            {
                this.BrowserNotificationService.SendNewDevicesNotification(newlyAddedDevices, newlyAddedDeviceTypes.ToList(),
                    protocolAdapter?.Name, protocol?.Name, protocolInstance?.Name);
            }

            if (unidentifiedDevices.Count > 0)
            {
                this.BrowserNotificationService.SendUnidentifiedDevicesNotification(unidentifiedDevices, protocolAdapter?.Name,
                    protocol?.Name, protocolInstance?.Name);
            }
        }

        /// <summary>
        /// For each id, sets the cached status to CertificateExpired, saves a history entry
        /// carrying the translated comment, and clears the internal id from the expired set. An id
        /// listed twice is processed twice.
        /// </summary>
        private void AddRedStatusFlagHistoryForExpiredCertificateDevices(IEnumerable<int> deviceIds)
        {
            foreach (var deviceId in deviceIds)
            {
                CacheManagerDevice.UpdateDeviceState(deviceId, null, new SyntheticDTO() { Status = DeviceStatus.CertificateExpired });
                DevicesService.SaveStatusFlagHistory(new[] { deviceId }, DeviceStatus.CertificateExpired, ruleId: null, userId: null, comment: CertificateExpiredCommentString);
                // The internal id is read back from the cache because only the numeric device id
                // is passed in.
                RemoveExpiredCertificateInternalDeviceId(CacheManagerDevice.GetInternalId(deviceId));
            }
        }

        /// <summary>
        /// Groups devices by type and sends each group that type's fingerprinting action, or a
        /// check-in when the profile defines none. Example: devices a and b of type 5 and c of type
        /// 9 give {5: [a, b], 9: [c]}, so two sends are made.
        /// </summary>
        private async Task SendDeviceFingerprintingActionsAsync(HashSet<int> devicesToSend)
        {
            Dictionary<int, List<int>> devicesToTypeMap = new Dictionary<int, List<int>>();
            foreach (var deviceId in devicesToSend)
            {
                int typeId = CacheManagerDevice.GetDeviceTypeId(deviceId);
                // Builds the type-to-devices lists on the fly, creating a list the first time a
                // type id is seen.
                if (!devicesToTypeMap.ContainsKey(typeId)) devicesToTypeMap[typeId] = new List<int>();
                devicesToTypeMap[typeId].Add(deviceId);
            }

            foreach (var typeToDevices in devicesToTypeMap)
            {
                DeviceType deviceType = DeviceTypesInMemoryService.FindById(typeToDevices.Key);
                List<int> devicesIdsToProcess = typeToDevices.Value;

                ProfileRepresentation? profile = ProfileAndStateParserService.GetProfile(deviceType);
                // The fingerprint section names an operation, and that name must also exist as a
                // key in the profile's actions. If the section is missing, has no operation, or
                // the operation is not among the actions, the group falls back to a check-in.
                if (profile.Actions != null && profile.Fingerprint?.Operation != null &&
                    profile.Actions.TryGetValue(profile.Fingerprint.Operation, out var fingerprintingOperation))
                {
                    Log.Information("send fingerprint action for {DeviceCount} devices", devicesIdsToProcess.Count);
                    // Service priority is set on the action object taken from the profile before
                    // it is sent.
                    fingerprintingOperation.Priority = Priorities.Service;

                    await DeviceActionFiringService.SendDeviceActionToPAAsync(
                        fingerprintingOperation,
                        null,
                        devicesIdsToProcess,
                        RuleRunCtxOptional.Empty,
                        collectData: false,
                        sendBrowserNotification: false,
                        isFingerprintAction: true);
                }
                else
                {
                    // The last argument is true here but false in the two check-in calls in
                    // ProcessNewDevicesAsync.
                    await this.CheckinUtilityService.CreateCheckinActionAndTriggerAsync(devicesIdsToProcess, null,
                        false, true);
                }
            }
        }

        /// <summary>
        /// Returns one of three kinds of value. It returns an empty string when the profile has no
        /// fingerprint section, or when it has no elements and does not use the internal id. It
        /// returns a SHA-256 hash of the internal id when it has no elements but uses the internal
        /// id. It returns null when fingerprint elements exist.
        /// </summary>
        private string? GetFingerprint(DeviceType deviceType, string internalDeviceId)
        {
            ProfileRepresentation? profile = ProfileAndStateParserService.GetProfile(deviceType);
            if (profile.Fingerprint == null)
            {
                return string.Empty;
            }

            // no fingerprint elements, so does this profile use the internal device id
            if (profile.Fingerprint.FingerprintElements == null || profile.Fingerprint.FingerprintElements.Count == 0)
            {
                // With no elements configured, the internal device id is the only possible
                // fingerprint source.
                if (profile.Fingerprint.UseInternalDeviceId)
                {
                    return HashHelper.ComputeSha256Hash(internalDeviceId);
                }

                return string.Empty;
            }

            // null will indicate that it must be calculated in the PA
            return null;
        }

        /// <summary>
        /// A static logger tagged with this class as its source context, shared by all instances.
        /// </summary>
        private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType!);

        /// <summary>
        /// Wraps a matched cached device with the flags that the steps after the device loop act
        /// on. Id and internal id are read through from the wrapped device.
        /// </summary>
        private class ExistingDeviceInfo
        {
            public ExistingDeviceInfo(IDevice device)
            {
                Device = device;
            }

            public IDevice Device { get; }
            public int DeviceId => Device.Id;
            public string DeviceInternalId => Device.InternalId;
            /// <summary>
            /// All three flags start false and are set only when a match in the device loop meets
            /// the condition for that step.
            /// </summary>
            public bool ShouldPerformCheckIn { get; set; } = false;
            public bool IsDeviceRegistryCertExpired { get; set; } = false;
            public bool ShouldAssignToPaCluster { get; set; } = false;
        }

    }
}
