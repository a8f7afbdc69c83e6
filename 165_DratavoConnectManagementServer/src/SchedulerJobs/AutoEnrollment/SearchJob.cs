/*
 * Runs one scheduled auto-enrollment search for an enrollment rule. It reads the rule and schedule
 * ids from the Quartz job data and stops early when the rule reports inactive; otherwise it
 * resolves the rule's device types to protocols and their adapters. Each adapter gets one or more
 * "SearchNewDevices" actions, in which devices are grouped by their API credentials when their
 * registry address is new or differs from the stored protocol instance address. Discovery jobs are
 * scheduled where the adapter's component type needs one, and stale instances are unregistered.
 * The address lookup maps are reloaded into instance fields at the start of each run, before the
 * per-adapter loop reads them.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Net;
using System.Text.Json;
using System.Threading.Tasks;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Extensions;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.RuleEntities;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.Services;
using Dratavo.Connect.ManagementServer.Services.Communication;
using Dratavo.Connect.ManagementServer.Services.Database;
using Dratavo.Connect.ManagementServer.Services.DeviceTypes;
using Dratavo.Connect.ManagementServer.Services.ProtocolDefinitions;
using Dratavo.Connect.ManagementServer.Services.Registry;
using Dratavo.Connect.ManagementServer.Services.Rules;
using Dratavo.Connect.ManagementServer.WebEntities;
using Quartz;
using Serilog;

namespace Dratavo.Connect.ManagementServer.SchedulerJobs.AutoEnrollment
{
    /// <summary>
    /// Initiates a job to search for new devices.
    /// </summary>
    public class SearchJob : IJob
    {
        //////////////////////////////////////////////////////////////////////////
        // CONSTS
        //
        private static readonly ILogger Log = Serilog.Log.ForContext(System.Reflection.MethodBase.GetCurrentMethod()!.DeclaringType);

        /// <summary>
        /// Job data map key that is read as an int to find the enrollment rule whose device types
        /// drive the search.
        /// </summary>
        public const string EnrollmentRuleIdKey = "EnrollmentRuleId";
        /// <summary>
        /// Adapter component types that receive the search message but get no follow-up discovery
        /// job.
        /// </summary>
        private readonly IList<ComponentType> DiscoveryJobNotRequired = new List<ComponentType>
        {
            ComponentType.DratavoConnectOnly,
            ComponentType.DratavoConnectOnlyAmson
        };

        /// <summary>
        /// Job data map key for the schedule id, used both to schedule discovery jobs and to write
        /// the schedule back once the run finishes.
        /// </summary>
        public const string AutoEnrollmentScheduleIdKey = "AutoEnrollmentScheduleId";
        /// <summary>
        /// Internal protocol id compared against the protocol map in
        /// UnregisterObsoleteProtocolInstances; only the protocol with this id ever has obsolete
        /// instances unregistered.
        /// </summary>
        private const string SATOProtocolId = "E8275217-F953-4635-87CB-6C941BB220AE";
        /// <summary>
        /// Search parameter keys for the API credentials. They are read from the schedule's saved
        /// parameters as defaults and written into each per-credential search message.
        /// </summary>
        private const string ApiKeyId = "Username";
        private const string ApiSecretId = "Password";
        /// <summary>
        /// Keys kept when a protocol's credential type is SnmpCommunityStrings.
        /// </summary>
        private const string PublicCommunityStringsId = "Public Community Strings";
        private const string PrivateCommunityStringsId = "Private Community Strings";
        /// <summary>
        /// Keys kept when a protocol's credential type is OnvifUsernamesAndPasswords.
        /// </summary>
        private const string UsernamesId = "Usernames";
        private const string PasswordsId = "Passwords";

        /// <summary>
        /// Numeric protocol id to internal id string. It is assigned in ExecuteInternalAsync before
        /// GetInternalProtocolId reads it, so it is null until a run has started.
        /// </summary>
        private Dictionary<int, string> protocolIdToInternalIdMap;

        //////////////////////////////////////////////////////////////////////////
        // PROPERTIES
        //
        private IMsDbContextFactory MsDbContextFactory { get; }
        private IRulesService RulesService { get; }
        private IRulesService2 RulesService2 { get; }
        private IProtocolsService ProtocolsService { get; }
        private IProtocolAdaptersService ProtocolAdaptersService { get; }
        private IAutoEnrollmentJobsSchedulerService AutoEnrollmentJobsSchedulerService { get; }
        private IAutoEnrollmentScheduleDatabaseService AutoEnrollmentScheduleDatabaseService { get; }
        private IProtocolDefinitionService ProtocolDefinitionService { get; }
        private IProtocolsDatabaseService ProtocolsDatabaseService { get; }
        private INewDevicesProcessorService NewDevicesProcessorService { get; }
        private IRegistryServiceClient RegistryServiceClient { get; }
        private IDeviceTypesInMemoryService DeviceTypesInMemoryService { get; }

        /// <summary>
        /// API device type id to protocol and device profile internal ids, filled by
        /// PrepareProtocolDefs in the constructor. When two profiles list the same API type id, the
        /// later one overwrites the earlier one.
        /// </summary>
        private readonly ConcurrentDictionary<string, ProtocolDefsInfo> protocolInfo = new ConcurrentDictionary<string, ProtocolDefsInfo>();

        /// <summary>
        /// Keyed by device internal id and numeric protocol id; gives the address currently stored
        /// for that device's protocol instance. It is replaced whole at the start of each run.
        /// </summary>
        private Dictionary<(string deviceInternalId, int protocolId), ProtocolLookup> DeviceInternalIdAndProtocolIdLookup = new Dictionary<(string, int), ProtocolLookup>();

        //////////////////////////////////////////////////////////////////////////
        // CONSTRUCTORS
        //
        public SearchJob(IMsDbContextFactory msDbContextFactory, IRulesService rulesService, IRulesService2 rulesService2,
                         IProtocolsService protocolsService, IProtocolAdaptersService protocolAdaptersService,
                         IAutoEnrollmentJobsSchedulerService autoEnrollmentJobsSchedulerService,
                         IAutoEnrollmentScheduleDatabaseService autoEnrollmentScheduleDatabaseService,
                         IProtocolDefinitionService protocolDefinitionService,
                         IProtocolsDatabaseService protocolsDatabaseService, INewDevicesProcessorService newDevicesProcessorService,
                         IRegistryServiceClient registryServiceClient,
                         IDeviceTypesInMemoryService deviceTypesInMemoryService)
        {
            MsDbContextFactory = msDbContextFactory;
            RulesService = rulesService;
            RulesService2 = rulesService2;
            ProtocolsService = protocolsService;
            ProtocolAdaptersService = protocolAdaptersService;
            AutoEnrollmentJobsSchedulerService = autoEnrollmentJobsSchedulerService;
            AutoEnrollmentScheduleDatabaseService = autoEnrollmentScheduleDatabaseService;
            ProtocolDefinitionService = protocolDefinitionService;
            ProtocolsDatabaseService = protocolsDatabaseService;
            NewDevicesProcessorService = newDevicesProcessorService;
            RegistryServiceClient = registryServiceClient;
            DeviceTypesInMemoryService = deviceTypesInMemoryService;

            // Protocol definitions are read once for each SearchJob instance, not on each run.
            PrepareProtocolDefs();
        }

        //////////////////////////////////////////////////////////////////////////
        // IMPLEMENTS : IJob
        //
        public async Task Execute(IJobExecutionContext jobExecutionContext)
        {
            // Exceptions are logged and not rethrown, so a failed run does not reach the
            // scheduler. Because HasRun is set only at the end of ExecuteInternalAsync, a failed
            // run leaves the schedule unmarked.
            try
            {
                await ExecuteInternalAsync(jobExecutionContext).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                Log.Error(e, "Exception executing search job");
            }
        }

        private async Task ExecuteInternalAsync(IJobExecutionContext jobExecutionContext)
        {
            var jobName = jobExecutionContext.JobDetail.Key.Name;
            // Both ids are read with GetIntValue, so the job must have been scheduled with both
            // keys in its data map.
            var autoEnrollmentScheduleId = jobExecutionContext.JobDetail.JobDataMap.GetIntValue(AutoEnrollmentScheduleIdKey);
            var enrollmentRuleId = jobExecutionContext.JobDetail.JobDataMap.GetIntValue(EnrollmentRuleIdKey);
            Log.Debug("Executing auto enrollment search job {JobName} with ruleId {EnrollmentRuleId} and scheduleId {AutoEnrollmentScheduleId}", jobName,
                      enrollmentRuleId, autoEnrollmentScheduleId);

            // Only an explicit false stops the run; any other result lets the search go ahead.
            var rule = RulesService2.GetRuleActive(enrollmentRuleId);

            if (rule is false)
            {
                Log.Debug("Skipping auto enrollment search job because rule {EnrollmentRuleId} is suspended", enrollmentRuleId);

                return;
            }

            // This single context is passed to every database and adapter call in the run.
            var context = MsDbContextFactory.CreateNewApplicationDbContext();

            // Get device types and filter protocols
            var deviceTypes = (await RulesService.GetRuleById(context, enrollmentRuleId)).InputEnrollmentRuleView.OverallDeviceTypeIds;
            // Device types are mapped to protocol ids and then to cached protocol definitions;
            // this protocols collection drives the outer loop below.
            var protocolIds = DeviceTypesInMemoryService.GetProtocolIdsByDeviceTypes(deviceTypes);
            var protocols = ProtocolAdaptersService.GetProtocolCachedCollection(protocolIds);
            Log.Debug("Found {ProtocolsCount} protocol(s) for device types in enrollment rule {EnrollmentRuleId}: {Join}", protocols.Count, enrollmentRuleId, string.Join(",", protocolIds));

            // Get associated auto-enrollment schedule
            var autoEnrollmentSchedule = AutoEnrollmentScheduleDatabaseService.GetAutoEnrollmentSchedule(context, enrollmentRuleId);

            // Get infos from registry
            var infos = await RegistryServiceClient.GetDeviceInfosFromRegistry(context, enrollmentRuleId);

            // prepare lookup info 
            DeviceInternalIdAndProtocolIdLookup = await ProtocolsDatabaseService.GetDeviceProtocolToInfoMap();
            // Both lookup maps must be loaded before the loop, because
            // GetNewOrChangedAddressInfos, UnregisterObsoleteProtocolInstances and
            // GetInternalProtocolId all read them.
            protocolIdToInternalIdMap = ProtocolsDatabaseService.GetProtocolIdToInternalIdMap(context);

            // A schedule with no saved parameters yields an empty map. Its default key and secret
            // are then empty strings, and protocols without a credential mapping get no inputs.
            var defaultSearchParamInputs = (autoEnrollmentSchedule.SearchParametersJson == null)
                                           ? new Dictionary<string, InputView>()
                                           : JsonSerializer.Deserialize<Dictionary<string, InputView>>(autoEnrollmentSchedule.SearchParametersJson);

            var (defaultApiKey, defaultSecret) = GetDefaultApiKeyAndSecret(defaultSearchParamInputs);

            // Devices whose certificate the registry reports as expired are passed on by internal
            // id before any search is sent.
            var expiredCertificateInfos = infos
                                          .Where(x => x.ThingInfo.IsCertExpired)
                                          .Select(x => x.ThingInfo.Id)
                                          .ToList();

            if (expiredCertificateInfos.Any())
            {
                NewDevicesProcessorService.AddExpiredCertificateInternalDeviceIds(expiredCertificateInfos);
            }

            // Search inputs are computed once per protocol and then looked up by protocol.Id for
            // each adapter.
            var protocol2SearchParams = GetSearchNewDevicesInputParam(protocols, defaultSearchParamInputs);
            foreach (var protocol in protocols)
            {
                var protocolId = protocol.Id;
                var protocolAdapters = ProtocolAdaptersService.GetProtocolAdaptersByProtocolId(protocolId, true, false);
                foreach (var protocolAdapter in protocolAdapters)
                {
                    // The grouping depends only on infos and protocolId, so every adapter of one
                    // protocol gets the same credential groups.
                    var addrDict = GetNewOrChangedAddressInfos(infos, protocolId, defaultApiKey, defaultSecret);
                    // An empty grouping sends one plain search with the protocol's default inputs;
                    // otherwise one message is sent per credential pair.
                    SendSearchNewDevicesMessage(context, protocolId, protocolAdapter.Id, protocol2SearchParams[protocolId], addrDict);
                    if (!DiscoveryJobNotRequired.Contains(protocolAdapter.ComponentType))
                    {
                        await AutoEnrollmentJobsSchedulerService.ScheduleDiscoveryJobAsync(autoEnrollmentScheduleId, protocolId, protocolAdapter.Id).ConfigureAwait(false);
                    }

                    // Runs after the search message for the same adapter. Both calls use the old
                    // stored address from DeviceInternalIdAndProtocolIdLookup.
                    UnregisterObsoleteProtocolInstances(context, protocolId, protocolAdapter.Id, infos);
                }
            }

            // Reached only when every protocol and adapter has been handled without an exception.
            autoEnrollmentSchedule.HasRun = true;
            AutoEnrollmentScheduleDatabaseService.UpdateAutoEnrollmentSchedule(context, autoEnrollmentScheduleId, autoEnrollmentSchedule);
        }

        /// <summary>
        /// Takes the first value of the "Username" and "Password" inputs, using an empty string for
        /// a missing key. Example: a map holding only Username with values ["k1","k2"] gives ("k1",
        /// "").
        /// </summary>
        private (string defaultApiKey, string defaultSecret) GetDefaultApiKeyAndSecret(Dictionary<string, InputView> defaultSearchParamInputs)
        {
            if (defaultSearchParamInputs == null)
            {
                // A null map gives empty strings, which GetNewOrChangedAddressInfos treats as
                // having no defaults.
                return (string.Empty, string.Empty);
            }

            defaultSearchParamInputs.TryGetValue(ApiKeyId, out var apiKeyInput);
            var defaultApiKey = apiKeyInput?.Values[0] ?? string.Empty;
            defaultSearchParamInputs.TryGetValue(ApiSecretId, out var apiSecretInput);
            var defaultSecret = apiSecretInput?.Values[0] ?? string.Empty;
            return (defaultApiKey, defaultSecret);
        }

        /// <summary>
        /// Each adapter call blocks on GetAwaiter().GetResult(), so messages go out one after
        /// another and an exception ends the whole run through Execute's catch.
        /// </summary>
        private void SendSearchNewDevicesMessage(ApplicationDbContext context, int protocolId, int protocolAdapterId,
                                                 IDictionary<string, InputView> defaultSearchParamInputs,
                                                 Dictionary<(string ApiKey, string ApiSecret), HashSet<string>> addressInfoDictionary = null)
        {
            Log.Debug("Sending {ActionIdSearchNewDevices} message to protocol adapter {ProtocolAdapterId} with protocol {ProtocolId}",
                      "SearchNewDevices", protocolAdapterId, protocolId);

            // With no grouped addresses, a single search is sent with the protocol's own inputs.
            if (addressInfoDictionary == null || !addressInfoDictionary.Any())
            {
                var searchModel = new BrowserInputActionView
                                  {
                                      Id = "SearchNewDevices",
                                      Inputs = new Dictionary<string, InputView>(defaultSearchParamInputs)
                                  };
                ProtocolAdaptersService.ExecuteProtocolActionForProtocolAdapterAsync(context, protocolAdapterId,
                                                                                     new ProtocolActionExecutionView {InputAction = searchModel}, null, protocolId)
                                       .GetAwaiter().GetResult();
                return;
            }

            foreach (var addressInfo in addressInfoDictionary)
            {
                // A grouped message carries only its key and secret, not the protocol's other
                // default search parameters.
                var searchInputs = new Dictionary<string, InputView>
                                   {
                                       {ApiKeyId, new InputView {Id = ApiKeyId, Values = new List<string> {addressInfo.Key.ApiKey}}},
                                       {ApiSecretId, new InputView {Id = ApiSecretId, Values = new List<string> {addressInfo.Key.ApiSecret}}}
                                   };
                var searchModel = new BrowserInputActionView
                                  {
                                      Id = "SearchNewDevices",
                                      Inputs = searchInputs
                                  };
                var values = string.Join(",", addressInfo.Value);
                if (searchModel.Inputs != null && !string.IsNullOrWhiteSpace(values))
                {
                    searchModel.Inputs["Auxiliary Addresses"] = new InputView {Id = "Auxiliary Addresses", Values = new List<string> {values}};
                }

                ProtocolAdaptersService.ExecuteProtocolActionForProtocolAdapterAsync(context, protocolAdapterId,
                                                                                     new ProtocolActionExecutionView {InputAction = searchModel}, null, protocolId)
                                       .GetAwaiter().GetResult();
            }
        }

        /// <summary>
        /// Sends an "Unregister" action with empty inputs, aimed at the instance given by
        /// ProtocolInstanceId. Callers pass the device's old stored address.
        /// </summary>
        private void SendUnregisterMessage(ApplicationDbContext context, int protocolId, int protocolAdapterId, string protocolInstanceId)
        {
            Log.Debug("Sending {ActionIdUnregister} message to protocol adapter {ProtocolAdapterId} with protocol {ProtocolId}",
                      "Unregister", protocolAdapterId, protocolId);

            var unregisterModel = new BrowserInputActionView
                                  {
                                      Id = "Unregister",
                                      Inputs = new Dictionary<string, InputView>()
                                  };
            ProtocolAdaptersService.ExecuteProtocolActionForProtocolAdapterAsync(context, protocolAdapterId, new ProtocolActionExecutionView {InputAction = unregisterModel, ProtocolInstanceId = protocolInstanceId}, null, protocolId)
                                   .GetAwaiter().GetResult();
        }

        private Dictionary<(string ApiKey, string ApiSecret), HashSet<string>> GetNewOrChangedAddressInfos(List<ThingNetworkInfo> thingNetworkInfos,
                                                                                                            int protocolId, string defaultKey, string defaultSecret)
        {
            var result = new Dictionary<(string ApiKey, string ApiSecret), HashSet<string>>();
            foreach (var info in thingNetworkInfos)
            {
                var addr = GetAddress(info);
                if (addr != null)
                {
                    var protocolInstanceAddr = GetProtocolInstanceAddrForDeviceAndProtocol(info.ThingInfo.Id, info.ThingInfo.Type, protocolId);
                    var apiKey = info.ThingInfo.ApiKey;
                    var secret = info.ThingInfo.ApiSecret;
                    // A blank stored address means the device has no instance yet for this
                    // protocol, so it counts as new.
                    if (string.IsNullOrWhiteSpace(protocolInstanceAddr) || addr != protocolInstanceAddr)
                    {
                        // The defaults replace the registry values only when both are blank; if
                        // just one is blank, the registry pair is used as it is.
                        if (string.IsNullOrWhiteSpace(apiKey) && string.IsNullOrWhiteSpace(secret))
                        {
                            if (string.IsNullOrWhiteSpace(defaultKey) && string.IsNullOrWhiteSpace(defaultSecret))
                            {
                                Log.Error("API Key or API Secret from registry has empty value. Will skip search for this addr: {Addr}", addr);
                                // The device is skipped only when both the registry credentials
                                // and the defaults are blank.
                                continue;
                            }
                            Log.Debug("API Key or API Secret from registry has empty value. Will use the info from search params for this addr: {Addr}", addr);
                            apiKey = defaultKey;
                            secret = defaultSecret;
                        }

                        // Devices that share a (key, secret) pair end up in one set, so they are
                        // covered by a single search message.
                        result.GetOrAdd((apiKey, secret), _ => new HashSet<string>()).Add(addr);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the stored instance address for the device and protocol pair, or null when no
        /// entry exists.
        /// </summary>
        private string GetProtocolInstanceAddrForDeviceAndProtocol(string deviceInternalId, string apiDeviceType, int protocolId)
        {
            var _ = GetProtocolInternalIdForApiDeviceType(apiDeviceType);

            if (DeviceInternalIdAndProtocolIdLookup.TryGetValue((deviceInternalId, protocolId), out var lookupInfo))
            {
                return lookupInfo.protocolInstanceAddress;
            }

            return null;
        }

        private void UnregisterObsoleteProtocolInstances(ApplicationDbContext context, int protocolId, int protocolAdapterId,
                                                         List<ThingNetworkInfo> thingNetworkInfos)
        {
            // An empty device list returns before the protocol check, so nothing is logged.
            if (!thingNetworkInfos.Any())
            {
                return;
            }

            var internalId = GetInternalProtocolId(protocolId);
            // An unknown protocol id yields a null internal id, which also takes this branch. The
            // error is logged once for each adapter on every run.
            if (SATOProtocolId != internalId)
            {
                Log.Error("current protocol {ProtocolInternalId} doesn't support direct device access", internalId);
                return;
            }

            var obsoleteAddresses = new List<string>();
            foreach (var info in thingNetworkInfos)
            {
                var addr = GetAddress(info);
                if (addr == null)
                {
                    continue;
                }

                if (DeviceInternalIdAndProtocolIdLookup.TryGetValue((info.ThingInfo.Id, protocolId), out var lookupInfo))
                {
                    // An address that matches the stored one means the instance is still current.
                    if (lookupInfo.protocolInstanceAddress != addr)
                    {
                        Log.Debug("need to un-register {LookupInfoProtocolInstanceAddress}, new addr {Addr}", lookupInfo.protocolInstanceAddress, addr);
                        obsoleteAddresses.Add(lookupInfo.protocolInstanceAddress);
                    }
                }
            }

            foreach (var addr in obsoleteAddresses)
            {
                SendUnregisterMessage(context, protocolId, protocolAdapterId, addr);
            }
        }

        /// <summary>
        /// Prefers the hostname. The IP address is used only when the hostname is blank, and only
        /// if it passes ValidateIPv4; a non-blank hostname is returned without any check. A null
        /// result makes both callers skip the device.
        /// </summary>
        private static string GetAddress(ThingNetworkInfo thingNetworkInfo)
        {
            Log.Debug("Obtain addr for thing {ThingInfoId}: {ThingInfoHostname}; {ThingInfoIpAddress} from {LastSetDataFromThing}",
                      thingNetworkInfo.ThingInfo.Id,
                      thingNetworkInfo.ThingInfo.Hostname,
                      thingNetworkInfo.ThingInfo.IpAddress,
                      thingNetworkInfo.LastSetDataFromThing);
            var address = thingNetworkInfo.ThingInfo.Hostname;

            if (string.IsNullOrWhiteSpace(address))
            {
                if (string.IsNullOrWhiteSpace(thingNetworkInfo.ThingInfo.IpAddress))
                {
                    Log.Warning("no network info for {ThingInfoId};{ThingInfoUuid}", thingNetworkInfo.ThingInfo.Id, thingNetworkInfo.ThingInfo.Uuid);
                    return null;
                }

                address = thingNetworkInfo.ThingInfo.IpAddress;

                if (!ValidateIPv4(address))
                {
                    Log.Warning("Invalid address {Addr}", address);
                    return null;
                }
            }
            else if (string.IsNullOrWhiteSpace(address))
            {
                Log.Warning("Invalid fqdn address {Addr}", address);
                return null;
            }

            return address;
        }

        /// <summary>
        /// Returns null for a protocol id missing from the map loaded at the start of the run.
        /// </summary>
        private string GetInternalProtocolId(int protocolId)
        {
            if (!protocolIdToInternalIdMap.TryGetValue(protocolId, out var protocolInternalId))
            {
                return null;
            }
            return protocolInternalId;
        }

        public static bool ValidateIPv4(string ipString)
        {
            if (string.IsNullOrWhiteSpace(ipString))
            {
                return false;
            }

            var ip = ipString.Split(':')[0];

            if (ip.Count(c => c == '.') != 3)
                return false;

            return IPAddress.TryParse(ip, out _);
        }

        //////////////////////////////////////////////////////////////////////////
        // INTERNALS
        //
        internal class ProtocolDefsInfo
        {
            /// <summary>
            /// Id of the protocol definition whose profile listed the API type id.
            /// </summary>
            internal string protocolInternalId { get; set; }
            /// <summary>
            /// Id of the device profile whose ApiTypeIds contained the key.
            /// </summary>
            internal string deviceTypeInternalId { get; set; }
        }
        /// <summary>
        /// Returns the stored entry for an API device type id, or null when none was built from the
        /// definitions.
        /// </summary>
        private ProtocolDefsInfo GetProtocolInternalIdForApiDeviceType(string type)
        {
            if (!protocolInfo.TryGetValue(type, out var info))
            {
                return null;
            }

            return info;
        }

        /// <summary>
        /// Flattens definitions into profiles and then API type ids. Example: definition "P" with
        /// profile "D" listing ["t1","t2"] adds t1→(P,D) and t2→(P,D).
        /// </summary>
        private void PrepareProtocolDefs()
        {
            foreach (var definition in ProtocolDefinitionService.GetProtocolDefinitionList())
            {
                foreach (var profile in definition.DeviceProfiles)
                {
                    foreach (var apiTypeId in profile.ApiTypeIds)
                    {
                        protocolInfo[apiTypeId] = new ProtocolDefsInfo {deviceTypeInternalId = profile.Id, protocolInternalId = definition.Id};
                    }
                }
            }
        }

        private string GetProtocolInternalIdForApiDeviceType2(string type)
        {
            return SATOProtocolId;
        }

        /// <summary>
        /// For each protocol, selects the part of the default search parameters that its credential
        /// type needs. Results are cached by credential type, so protocols with the same type share
        /// one dictionary instance. A protocol whose internal id has no credential type gets the
        /// full defaults.
        /// </summary>
        private Dictionary<int, IDictionary<string, InputView>> GetSearchNewDevicesInputParam(IEnumerable<ProtocolDefinition> protocols, Dictionary<string, InputView> defaultSearchParams)
        {
            var protocolInternalIdCredentialTypeMap = ProtocolDefinitionService.GetProtocolInternalIdToCredentialTypeMap(false);
            var credentialTypeToInputMap = new Dictionary<ProtocolCredentialType, IDictionary<string, InputView>>();
            var protocolSearchParamMap = new Dictionary<int, IDictionary<string, InputView>>();

            foreach (var protocol in protocols)
            {
                if (!protocolInternalIdCredentialTypeMap.TryGetValue(protocol.InternalId, out var credentialType))
                {
                    protocolSearchParamMap[protocol.Id] = defaultSearchParams;
                continue;
            }
                // Cache hit: reuses the subset already built for this credential type.
                if (credentialTypeToInputMap.TryGetValue(credentialType, out var inputParams))
            {
                    protocolSearchParamMap[protocol.Id] = inputParams;
            continue;
        }

            // SNMP, SATO and Onvif types keep only their two keys, None gives an empty immutable
            // map, and any other type gets all defaults. Example: defaults {Username, Password,
            // "Public Community Strings"} reduce to just the community string entry for
            // SnmpCommunityStrings.
            inputParams = credentialType switch
                          {
                              ProtocolCredentialType.SnmpCommunityStrings => defaultSearchParams.Where(x => x.Key == PublicCommunityStringsId || x.Key == PrivateCommunityStringsId)
                                                                                       .ToDictionary(x => x.Key, x => x.Value),
                              ProtocolCredentialType.SatoUsernameAndPassword => defaultSearchParams.Where(x => x.Key == ApiKeyId || x.Key == ApiSecretId).ToDictionary(x => x.Key, x => x.Value),
                              ProtocolCredentialType.OnvifUsernamesAndPasswords => defaultSearchParams.Where(x => x.Key == UsernamesId || x.Key == PasswordsId).ToDictionary(x => x.Key, x => x.Value),
                              ProtocolCredentialType.None => ImmutableDictionary<string, InputView>.Empty,
                              _ => defaultSearchParams
                          };
            // Caches the subset so later protocols with the same credential type skip the
            // filtering.
            credentialTypeToInputMap[credentialType] = inputParams;
                protocolSearchParamMap[protocol.Id] = inputParams;
            }

            return protocolSearchParamMap;
        }
    }
}
