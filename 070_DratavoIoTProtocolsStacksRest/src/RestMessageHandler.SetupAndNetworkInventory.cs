/*
 * Handles the REST adapter's initialization, API-instance registration, certificate activation and
 * network inventory scans as overrides of the base message handler. Initialization reads the
 * registration settings from the initialize message and validates them. It then stores each
 * instance in the shared RestStateObject singleton and sets up its rate limiting. In a cluster it
 * resubscribes service messages; otherwise it hands the stored webhook subscribers to WhrHandler,
 * and in cluster or validation mode it runs device discovery to flag unreachable instances.
 * Registration prefers a Register definition over DiscoverDevices, and either success path
 * subscribes the definition's service messages and records the results under the component ID.
 * Network scans share one current scanner processor guarded by a lock, and its results callback
 * pushes each batch back over the originating connection.
 */
using Dratavo.IoT.Common;
using Dratavo.IoT.Common.Definitions;
using Dratavo.IoT.Common.Encryption;
using Dratavo.IoT.Common.Interface;
using Dratavo.IoT.Common.Logging;
using Dratavo.IoT.Common.NetworkInventory;
using Dratavo.IoT.Protocols.Stacks.Base;
using Dratavo.IoT.Protocols.Stacks.Base.Communication;
using Dratavo.IoT.Protocols.Stacks.Base.ParserObjects;
using Dratavo.IoT.Protocols.Stacks.Rest.Message.Definitions;
using Dratavo.IoT.Protocols.Stacks.Rest.Utilities;
using Dratavo.IoT.Protocols.Stacks.Rest.Webhook;
using Dratavo.IoT.Protocols.Utilities.Messages;
using Dratavo.IoT.Protocols.Utilities.NetworkLocator;
using Dratavo.IoT.Protocols.Utilities.PACommon;
using Dratavo.IoT.Protocols.Utilities.PACommon.Connections;
using Dratavo.IoT.Protocols.Utilities.PACommon.PayloadParser;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace Dratavo.IoT.Protocols.Stacks.Rest
{
    /// <summary>
    /// Use this class if you have some specific code that need to be executed when handler receives a message
    /// </summary>
    public partial class RestMessageHandler : BaseMessageHandler<RestAPI, ReqRespDefinition>,
        IMessageHandler<WebhookAsyncResponseData>, IMessageHandler, IMessageHandler<PresenceRegistrationMsg>, IPicMessagesSender
    {
        protected override object GetRegistrationSettingsFromInitializeMessage(InitializeProtocolMessage initializeMsg, InputNG msg)
        {
            if (initializeMsg == null)
            {
                return null;
            }

            // The settings are stored as a list of serialized items under the RegisterAPISettings
            // name, and each is deserialized to RestRegisterAPISettings.
            var registerApiSettings = initializeMsg.GetAndDeserializeListOfSerializedItemsAs<RestRegisterAPISettings>(nameof(RegisterAPISettings));
            if (registerApiSettings == null)
            {
                return null;
            }

            // The result is a List<RestSettings>, which is the exact type
            // ValidateAndAddInstanceCredentialsDuringInitializationAsync pattern-matches on.
            return registerApiSettings.Select(s => s.ToRestSettings()).ToList();
        }

        protected override BaseClusterSettingsNG GetClusterSettingsFromInitializeMessage(InitializeProtocolMessage initializeMsg, InputNG msg)
        {
            return initializeMsg.GetItemAs<RestClusterSettings>(nameof(ClusterSettings));
        }

        protected override bool ValidateSpecificInitializationSettings(InitializeProtocolMessage initializeMsg, InputNG msg, RestAPI apiDefinitions, out string errorMessage)
        {
            // The session ID must be present before anything else is checked, because it is later
            // reused as the webhook receiver access token.
            var srSessionId = initializeMsg.GetItemAs<string>(nameof(SrSessionInfo.SessionId));
            if (string.IsNullOrWhiteSpace(srSessionId))
            {
                errorMessage = "Session ID is missing";
                return false;
            }

            // DiscoverDevices is required here because initialization later relies on it, both as
            // the fallback service-message definition and for reachability discovery.
            if (!apiDefinitions.TryGetMessageDef(RequestProcessingFlag.DiscoverDevices, out _))
            {
                errorMessage = $"{nameof(RequestProcessingFlag.DiscoverDevices)} message definition is not present in the PA definitions";
                return false;
            }

            // The shared access token is only written once both checks have passed, so a failed
            // validation leaves the previous token in place.
            RestStateObject.Instance.WebhookReceiverAccessToken = srSessionId;
            errorMessage = null;
            return true;
        }

        protected override async Task<AddInstanceCredentialsResult> ValidateAndAddInstanceCredentialsDuringInitializationAsync(InputNG msg, RestAPI apiDefinitions, object registrationSettings)
        {
            AddInstanceCredentialsResult result = new AddInstanceCredentialsResult();
            // A null value or any type other than List<RestSettings> is treated as having no
            // instances to register rather than as an error.
            if (!(registrationSettings is List<RestSettings> settingsList))
            {
                result.NoInstancesToRegister = true;
                return result;
            }

            apiDefinitions.TryGetMessageDef(RequestProcessingFlag.DiscoverDevices, out var discoverDefinition);
            // The format is marked valid up front, and problems found in the loop are reported
            // only through UnreachableApiInstanceAddresses.
            result.InstancesHaveValidFormat = true;
            foreach (var setting in settingsList)
            {
                // The settings and rate-limiting state are keyed by API ID plus instance address,
                // so a repeated address updates the existing entry.
                RestStateObject.Instance.AddOrUpdateSettings(msg.ApiId, setting.ApiIpAddress, setting);
                RestStateObject.Instance.RateLimitingModule.OnApiInstanceRegister(msg.ApiId, setting.ApiIpAddress, apiDefinitions.RateLimitingOptions);

                if (RestStateObject.Instance.IsPartOfCluster) //This means that it's from cluster so there will be resync request
                {
                    // A Register definition is preferred for naming the service messages to
                    // resubscribe, and DiscoverDevices is used when it is absent.
                    if (!apiDefinitions.TryGetMessageDef(RequestProcessingFlag.Register, out var msgDefs))
                    {
                        apiDefinitions.TryGetMessageDef(RequestProcessingFlag.DiscoverDevices, out msgDefs);
                    }
                    await ProcessSubscribeServiceMessagesAsync(apiDefinitions, setting, msgDefs.ServiceMessageDefinitionName)
                        .ConfigureAwait(false);
                }
                else
                {
                    // TryGetValue leaves whrSubscriberInfos null when this component has no entry,
                    // which leads to the log branch below unless the validation-mode fallback
                    // applies.
                    if (!setting.WhrSubscriberInfo.TryGetValue(RestStateObject.Instance.ComponentId, out List<WhrSubscriberInfo> whrSubscriberInfos))
                    {
                        // In validation mode, the subscribers of whichever component the
                        // collection enumerates first are borrowed when this component's ID is
                        // absent.
                        if(RestStateObject.Instance.IsRunningInValidationMode && setting.WhrSubscriberInfo.Count > 0)
                        {
                            whrSubscriberInfos = setting.WhrSubscriberInfo.First().Value;
                        }
                    }
                    if (whrSubscriberInfos == null)
                    {
                        Log.Info($"No webhook subscribers found for PA {RestStateObject.Instance.ComponentId} for registered API instance at {setting.ApiIpAddress}");
                    }
                    else
                    {
                        // Add processor to handle webhooks from the welcome request
                        foreach (var whrSubscriberInfo in whrSubscriberInfos)
                        {
                            WhrHandler.TryAddSubscriberInfo(whrSubscriberInfo);
                        }
                    }
                }

                // Discovery here only checks reachability: a failure records the address and the
                // loop continues with the next instance.
                if (RestStateObject.Instance.IsPartOfCluster || RestStateObject.Instance.IsRunningInValidationMode)
                {
                    var (successDiscovery, _) =
                        await GetDiscoveredDevicesAsync(msg, apiDefinitions, discoverDefinition, setting)
                            .ConfigureAwait(false);
                    if (!successDiscovery)
                    {
                        result.UnreachableApiInstanceAddresses.Add(setting.ApiIpAddress);
                    }
                }
            }
            return result;
        }

        protected override async Task FinalizeInitializingProtocolAsync(InputNG msg, RestAPI apiDefinitions, object registrationSettings, BaseClusterSettingsNG clusterSettings)
        {
            // The API definitions are handed to the periodic job only after every instance has
            // been added.
            PicPeriodicJob.TryAddApiDefinitions(apiDefinitions);
        }

        protected override async Task<InputNG> ProcessProtocolAdapterActionAsync(InputNG msg)
        {
            // Only these three action IDs are handled here, and any other MessageId is passed on
            // to the base handler.
            return msg.MessageId switch
            {
                "GetConnectNetworkInventory" => ProcessConnectNetworkInventory(msg),
                "StopConnectNetworkInventory" => ProcessStopConnectNetworkInventory(msg),
                "UpdateWebhookReceiverSettings" => UpdateWebhookReceiverSettings(msg),
                _ => await base.ProcessProtocolAdapterActionAsync(msg).ConfigureAwait(false),
            };
        }

        protected override bool IsValidCertificateDestinationComponent(ComponentType certComponent)
        {
            // Only Connection and WebhookReceiver are accepted as certificate destinations for
            // this adapter.
            return certComponent == ComponentType.Connection || certComponent == ComponentType.WebhookReceiver;
        }

        protected override void FinalizeCertificateActivationAndUpdateAppSettings(X509Certificate2 cert,
            string certDestination, string certPassword,
            X509Certificate2 rootCert, string rootCertDestination, ComponentType componentConnectedTo,
            ComponentType componentConnectedFrom)
        {
            // A webhook receiver certificate replaces only the HTTP server certificate. It skips
            // the base activation and the connect CA PEM update that the other branch performs.
            if (componentConnectedFrom == ComponentType.WebhookReceiver)
            {
                UpdateWebhookReceiverHttpCert(cert, certPassword);
            }
            else
            {
                base.FinalizeCertificateActivationAndUpdateAppSettings(cert, certDestination, certPassword, rootCert, rootCertDestination, componentConnectedTo, componentConnectedFrom);
                RestStateObject.Instance.UpdateConnectCaCertPublicPem(rootCert);
            }
        }

        private static void UpdateWebhookReceiverHttpCert(X509Certificate2 cert, string certPassword)
        {
            try
            {
                Log.Info("Updating Webhook Receiver HTTP certificate");
                // The certificate is written out first, and its base64 form is then reused as the
                // persisted config value.
                WriteCertificateDataToFile(cert, certPassword, out var certBase64);
                RestStateObject.Instance.WhrCertificateStorage.UpdateHttpServerCertificate(cert);
                // The password is persisted only in encrypted form alongside the base64
                // certificate.
                GlobalConfigHelper.Instance.SetConfigValues(new Dictionary<string, string>
                {
                    { "whrCert", certBase64 },
                    { "whrCertPasswordSecured", ConfigEncryptionUtility.Instance.EncryptConfigValue(certPassword) }
                });
                Log.Debug("Successfully updated Webhook Receiver HTTP certificate");
            }
            catch (Exception ex)
            {
                Log.Error($"Updating Webhook Receiver HTTP certificate {cert?.Thumbprint} and failed", ex);
                // The exception is logged and then rethrown so that the caller still sees the
                // activation fail.
                throw;
            }
        }

        private InputNG ProcessConnectNetworkInventory(InputNG msg)
        {
            var start = msg.Resource.Deserialize<NetworkInventoryStartSearchMessage>(JsonSerializerOptions);
            // A blank or whitespace range is normalized to an empty string before it is passed to
            // the locator.
            start.InputRange = string.IsNullOrWhiteSpace(start.InputRange) ? string.Empty : start.InputRange;
            if (!start.TotalTimeout.HasValue)
            {
                // The three numeric parameters are checked in order, and the first one missing
                // decides the error text returned.
                return Error("Missing total timeout parameter");
            }

            if (!start.TimeoutPerPing.HasValue)
            {
                return Error("Missing timeout per ping parameter");
            }

            if (!start.NumberOfParallelPings.HasValue)
            {
                return Error("Missing parallel ping count parameter");
            }
            return StartInventorySearch(msg.Connection, start);
        }

        private InputNG StartInventorySearch(IConnectionInfo connection, NetworkInventoryStartSearchMessage startMessage)
        {
            // This callback runs whenever the locator reports results. The captured connection and
            // SearchId tie each batch to the request that started the scan.
            var resultsCallback = async (ConcurrentDictionary<string, NetworkScanResult> result) =>
            {
                // The results are re-keyed by each entry's Ip so that the payload maps IP
                // addresses to scan results.
                Dictionary<string, NetworkScanResult> resultPerIp = result.ToDictionary(info => info.Value.Ip, info => info.Value);
                var containerForPayloadDev = new NetworkScanResultContainer
                {
                    SearchId = startMessage.SearchId,
                    NetworkScanResults = resultPerIp
                };
                var res = new InputNG(NetworkInventoryConstants.SearchResult, connection)
                {
                    TransactionId = TransactionHelper.GetTransactionId(),
                    Resource = JsonSerializer.SerializeToNode(containerForPayloadDev, JsonSerializerOptions)
                };
                // Each batch is sent as a separate SearchResult message with a fresh transaction
                // ID, not as a reply to the start request.
                SendToTEConnectionHandler(res, this);
                Log.Debug($"network inventory count {resultPerIp.Count}");
            };

            lock (currentNetworkScannerProcessLocker)
            {
                // Only one scan may run at a time. A processor that exists but is no longer
                // scanning does not block a new start.
                if (currentNetworkScannerProcessor != null && currentNetworkScannerProcessor.IsScanningInProgress())
                {
                    return Error(NetworkInventoryConstants.PaIsBusyErrorMessage);
                }

                // This clears a finished processor before the new one is created. The nested lock
                // in StopInventorySearch is re-entered on the same thread, because C# Monitor
                // locks are reentrant.
                StopInventorySearch(null);
                // The processor is assigned inside the lock, so a concurrent start or stop sees
                // either the old processor or the new one, never a gap between them.
                currentNetworkScannerProcessor = Locator.StartLocateNetworkDevicesProcess(startMessage.SearchId,
                    startMessage.InputRange, startMessage.TotalTimeout.Value, startMessage.TimeoutPerPing.Value, startMessage.NumberOfParallelPings.Value, resultsCallback, RestStateObject.Instance.UsePinvokeForArp);

                // The success payload is the search ID, which the caller can pass back later to
                // stop this specific scan.
                return Success(startMessage.SearchId);
            }
        }

        private InputNG ProcessStopConnectNetworkInventory(InputNG msg)
        {
            // The value is looked up under the key named by NetworkInventoryConstants.StopSearchId;
            // if that key is absent the search ID is null, and StopInventorySearch then stops
            // whatever scan is current.
            var searchId = msg.Resource[NetworkInventoryConstants.StopSearchId]?.ToString();
            StopInventorySearch(searchId);
            return Success("Network Inventory search stopped");
        }

        private void StopInventorySearch(string searchId)
        {
            lock (currentNetworkScannerProcessLocker)
            {
                if (currentNetworkScannerProcessor != null)
                {
                    // A stop request naming a different search is ignored, so stopping an old
                    // search cannot cancel a newer scan.
                    if (searchId != null && searchId != currentNetworkScannerProcessor.SearchId)
                    {
                        return;
                    }
                    currentNetworkScannerProcessor.StopScanning();
                    // The field is cleared after stopping so that the next start does not treat
                    // this processor as current.
                    currentNetworkScannerProcessor = null;
                }
            }
        }

        protected override RestSettings GetRegistrationSettingsFromRegistrationMessage(InputNG msg, RestAPI apiDefinitions)
        {
            // The settings are read from the message value named Settings as raw JSON, and a
            // missing value yields null.
            JsonNode registrationSettings = msg.GetValue<JsonNode>(nameof(RegisterAPISettings.Settings));

            if (registrationSettings is null)
            {
                return null;
            }

            var restSettings = registrationSettings.Deserialize<RestSettings>(JsonSerializerOptions);
            return restSettings;
        }

        protected override async Task<bool> ValidateRegistrationAsync(InputNG msg, RestAPI apiDefinitions, SettingsNG registrationSettings)
        {
            // Check webhook api to welcome payload
            RestSettings restRegistrationSettings = (RestSettings)registrationSettings;
            // Register takes precedence. For example, if an API defines both Register and
            // DiscoverDevices, only the register request is sent.
            if (apiDefinitions.TryGetMessageDef(RequestProcessingFlag.Register, out var registerDefinition))
            {
                return await ValidateRegistrationWithRegisterDefinitionAsync(msg, apiDefinitions, registerDefinition, restRegistrationSettings);
            }
            else if (apiDefinitions.TryGetMessageDef(RequestProcessingFlag.DiscoverDevices, out var discoverDefinition))
            {
                var (discoverSuccess, _) = await ValidateRegistrationWithDiscoverDevicesDefinitionAsync(msg, apiDefinitions,
                    discoverDefinition, restRegistrationSettings);
                return discoverSuccess;
            }

            Log.Error($"Unable to process registration at {registrationSettings.ApiIpAddress}: {nameof(RequestProcessingFlag.Register)} and {nameof(RequestProcessingFlag.DiscoverDevices)} definitions were both not found");
            return false;
        }

        private async Task<bool> ValidateRegistrationWithRegisterDefinitionAsync(InputNG msg,
            RestAPI apiDefinitions, ReqRespDefinition registerDefinition, RestSettings registrationSettings)
        {
            // The same message and settings objects feed both the request transform and the
            // response parsing.
            var objectsForTransform = new List<BaseParserObject> { msg, registrationSettings };
            var response = await HttpConnection.ExecuteRequestAsync(apiDefinitions, registrationSettings, registerDefinition, objectsForTransform)
                .ConfigureAwait(false);

            if (response == null)
            {
                Log.Error($"Registration failed: No response from the API");
                return false;
            }

            if (response.IsError)
            {
                Log.Error($"Registration failed: {response.Result}");
                return false;
            }

            // A transport-level success can still fail here if the parsed response content is
            // flagged as an error.
            ResponseState responseState = RestDataParser.Parse(response.Result, registerDefinition,
                objectsForTransform, out _);
            if (responseState.IsError)
            {
                Log.Error($"Registration failed: {responseState.ErrorMsg}");
                return false;
            }

            // Service messages are only subscribed after the register response has been parsed
            // without error.
            await FinalizeValidatingRegistrationAsync(apiDefinitions, registerDefinition, registrationSettings)
                .ConfigureAwait(false);

            return true;
        }

        private async Task<(bool, List<DiscoveredDevice>)> ValidateRegistrationWithDiscoverDevicesDefinitionAsync(
            InputNG msg, RestAPI apiDefinitions, ReqRespDefinition discoverDefinition, RestSettings registrationSettings)
        {
            Log.Info($"Discovering devices at {registrationSettings.ApiIpAddress} for API instance registration");
            var (success, devices) = await GetDiscoveredDevicesAsync(msg, apiDefinitions, discoverDefinition, registrationSettings)
                .ConfigureAwait(false);

            if (!success)
            {
                Log.Error($"Failed to discover any devices at {registrationSettings.ApiIpAddress} during registration");
                return (false, null);
            }

            // This path marks the connection Active, which the Register path does not do.
            msg.SetConnectionStatus(ConnectionStatusEvent.Active);

            await FinalizeValidatingRegistrationAsync(apiDefinitions, discoverDefinition, registrationSettings)
                .ConfigureAwait(false);
            return (true, devices);
        }

        private async Task FinalizeValidatingRegistrationAsync(RestAPI apiDefinitions,
            ReqRespDefinition msgDefs, RestSettings registrationSettings)
        {
            var whrSubscriberInfo = await ProcessSubscribeServiceMessagesAsync(apiDefinitions, registrationSettings, msgDefs.ServiceMessageDefinitionName).ConfigureAwait(false);
            // A null or empty subscriber list leaves WhrSubscriberInfo untouched, so the component
            // ID is only required when there is something to store.
            if (whrSubscriberInfo != null && whrSubscriberInfo.Count > 0)
            {
                if (string.IsNullOrWhiteSpace(RestStateObject.Instance.ComponentId))
                {
                    throw new ArgumentNullException(nameof(RestStateObject.Instance.ComponentId), $"Unable to add WHR subscriber info: PA component ID is missing");
                }

                // The indexer replaces any earlier subscriber list for this component rather than
                // appending to it.
                registrationSettings.WhrSubscriberInfo[RestStateObject.Instance.ComponentId] = whrSubscriberInfo;
            }
        }

        internal async Task<List<WhrSubscriberInfo>> ProcessSubscribeServiceMessagesAsync(RestAPI apidefs, RestSettings settings, string definitionNames)
        {
            // A null or blank name string means no service messages are subscribed, and the result
            // is then null rather than an empty list.
            if (string.IsNullOrWhiteSpace(definitionNames))
            {
                return null;
            }

            // The names are comma-separated. For example, "A, ,B " yields ["A", "B"], because each
            // part is trimmed and blank parts are dropped.
            var definitionNameList = definitionNames
                .Split(',')
                .Select(x => x.Trim())
                .Where(x => !string.IsNullOrWhiteSpace(x))
                .ToList();

            var whrSubscriberInfoList = new List<WhrSubscriberInfo>(definitionNameList.Count);
            // Subscriptions are awaited one after another in list order, and names whose
            // subscription returns null are left out of the result.
            foreach (var definitionName in definitionNameList)
            {
                var whrSubscriberInfo =
                    await ProcessSubscribeServiceMessageAsync(apidefs, settings, definitionName).ConfigureAwait(false);
                if (whrSubscriberInfo != null)
                {
                    whrSubscriberInfoList.Add(whrSubscriberInfo);
                }
            }

            return whrSubscriberInfoList;
        }
    }
}
