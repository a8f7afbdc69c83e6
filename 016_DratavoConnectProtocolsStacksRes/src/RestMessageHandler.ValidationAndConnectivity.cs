using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.FeatureManagement;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.Protocols.Stacks.Base;
using Dratavo.Connect.Protocols.Stacks.Base.Communication;
using Dratavo.Connect.Protocols.Stacks.Base.ParserObjects;
using Dratavo.Connect.Protocols.Stacks.Rest.Utilities;
using Dratavo.Connect.Protocols.Stacks.Rest.Webhook;
using Dratavo.Connect.Protocols.Utilities.PACommon;
using Dratavo.Connect.Protocols.Utilities.PACommon.Connections;
using WebhookReceiverSubscriberInfo = Dratavo.Connect.Protocols.Stacks.Rest.Webhook.WhrSubscriberInfo;

namespace Dratavo.Connect.Protocols.Stacks.Rest
{
    /// <summary>
    /// Handler for Rest Message Handling
    /// </summary>
    public partial class RestMessageHandler : BaseMessageHandler<RestAPI, ReqRespDefinition>, IMessageHandler<Utilities.WebhookAsyncResponseData>, IMessageHandler<Webhook.PresenceRegistrationMsg>, IPicMessagesSender
    {
        /// <inheritdoc />
        protected override async Task<AddInstanceCredentialsResult> ValidateAndAddInstanceCredentialsDuringInitializationAsync(InputNG msg, RestAPI apiDefinitions, object registrationSettings)
        {
            // Starts with every flag false and an empty unreachable list; each flag is set only by
            // the branches below.
            var result = new AddInstanceCredentialsResult();
            // Only a concrete List<RestSettings> is accepted. Any other list type, including one
            // that holds RestSettings, is treated as having nothing to register, and the instance
            // loop is skipped.
            if (!(registrationSettings is List<RestSettings> restSettingsLst))
            {
                result.NoInstancesToRegister = true;
                return result;
            }

            // DiscoverAll is preferred; without it the DiscoverDevices definition, which every API
            // must have (ValidateSpecificInitializationSettings), lists the instance's devices.
            _ = apiDefinitions.TryGetMessageDef(RequestProcessingFlag.DiscoverAll, out var discoverDef)
                || apiDefinitions.TryGetMessageDef(RequestProcessingFlag.DiscoverDevices, out discoverDef);
            result.InstancesHaveValidFormat = true; //Currently there is no validation, 

            foreach (var restRegistrationSettings in restSettingsLst)
            {
                // Register the REST api - add class / Json objects here as required.
                RestStateObject.Instance.AddOrUpdateSettings(msg.ApiId, restRegistrationSettings.ApiIpAddress, restRegistrationSettings);
                // Rate limiting is keyed by API id and address, the same key the settings were
                // stored under, so re-registering an address updates it rather than adding a
                // second entry.
                RestStateObject.Instance.RateLimitingModule.OnApiInstanceRegister(msg.ApiId, restRegistrationSettings.ApiIpAddress, apiDefinitions.RateLimitingOptions);

                if (RestStateObject.Instance.IsPartOfCluster)
                {
                    // Discover is preferred and DiscoverAll is the fallback. The bool is not
                    // checked, so if neither exists subDef is its default and reading
                    // ServiceMessageDefinitionName depends on that value.
                    var preferredRequestProcessingFlag = apiDefinitions.TryGetMessageDef(RequestProcessingFlag.DiscoverDevices, out var subDef)
                                                        || apiDefinitions.TryGetMessageDef(RequestProcessingFlag.DiscoverAll, out subDef);

                    //Update webhook subscription to match with new API instance
                    await ProcessSubscribeServiceMessagesAsync(apiDefinitions, restRegistrationSettings, subDef.ServiceMessageDefinitionName)
                        .ConfigureAwait(false);
                }
                else
                {
                    // Outside a cluster, each adapter picks only the subscribers stored under its
                    // own component id.
                    if (!restRegistrationSettings.WhrSubscriberInfo.TryGetValue(RestStateObject.Instance.ComponentId, out var subscriberInfoForThisPa))
                    {
                        // In validation mode the key can differ from ComponentId, so the first
                        // entry is taken. With more than one entry, which one is "first" depends
                        // on dictionary enumeration order.
                        if (RestStateObject.Instance.IsRunningInValidationMode && restRegistrationSettings.WhrSubscriberInfo.Count > 0)
                        {
                            //For validation, subscriber info would be available against the faked componentId assigned by PAMS during registration response in MsgHandler.BaseMsgHandler.HandleAddCredentialsRespReg
                            //Since after the response is pushed, the widget will not know the actual faked componentId, we'll simply consume the first entry available assuming it's correct
                            var keyValuePair = restRegistrationSettings.WhrSubscriberInfo.First();
                            subscriberInfoForThisPa = keyValuePair.Value;
                        }
                    }
                    // It is still null when no matching key exists and the validation fallback did
                    // not apply, for example when the dictionary is empty.
                    if (subscriberInfoForThisPa != null)
                    {
                        //Update webhook subscribers for current PA
                        foreach (var subscriberInfo in subscriberInfoForThisPa)
                        {
                            WhrHandler.TryAddSubscriberInfo(subscriberInfo);
                        }
                    }

                    else
                    {
                        Log.Info($"No webhook subscribers found for PA {RestStateObject.Instance.ComponentId} for registered API instance at {restRegistrationSettings.ApiIpAddress}");
                    }
                }

                // In case of SMP, either Validation behaviour or pre-registration device enquiry (if feature is turned ON).
                if (RestStateObject.Instance.IsPartOfCluster || RestStateObject.Instance.IsRunningInValidationMode)
                {
                    // The chained path is used whenever the message cannot be handled directly;
                    // the else branch runs discovery through apiDefinitions.
                    if (!CanHandleRequest(msg))
                    {
                        //Discover all : Ability to see (and possibly validate) list of all discovered devices, i.e getallitems or getallusers & getallgroups
                        //Discover by id : Ability to check if a target device is being managed by a given API instance or not.
                        //Currently both check happens via Get methods. 
                        var msgOut = await HandleChainedRequestAsync(msg, restRegistrationSettings);

                        // A missing reply or any nonzero PAToMSMessageType marks the address
                        // unreachable, and registration carries on with the next instance.
                        if (msgOut == null || msgOut.PAtoMSMessageMetrics.PAToMSMessageType != 0)
                        {
                            result.UnreachableApiInstanceAddresses.Add(restRegistrationSettings.ApiIpAddress);
                        }
                    }
                    else
                    {
                        // Only Item1, the success flag, is used here; whatever else the tuple
                        // holds is dropped.
                        var isRegistrationSuccessful = (await GetDiscoveredDevicesAsync(msg, apiDefinitions, discoverDef, restRegistrationSettings).ConfigureAwait(false))
                                                       .Item1;
                        if (isRegistrationSuccessful == false)
                        {
                            // Failures are collected rather than thrown, so one bad address does
                            // not stop the other instances from registering.
                            result.UnreachableApiInstanceAddresses.Add(restRegistrationSettings.ApiIpAddress);
                        }
                    }
                }
            }

            return result;
        }
        
        /// <inheritdoc />
        protected override async Task<bool> ValidateRegistrationAsync(InputNG msg, RestAPI apiDefinitions, SettingsNG registrationSettings)
        {
            var result = false;
            // Same split as in HandleRegisterInputAsync: the chained request when the message
            // cannot be handled directly, otherwise the definition-based checks.
            if (!CanHandleRequest(msg))
            {
                //Discover all : Ability to see (and possibly validate) list of all discovered devices. This is getallitems or getallusers & getallgroups
                //Discover by id : Ability to check if a target device is being managed by a given API instance or not.
                //Currently both check happens via Get methods. 
                var msgOut = await HandleChainedRequestAsync(msg, registrationSettings);
                // Valid only when a reply came back and its message type is 0.
                result = msgOut != null && msgOut.PAtoMSMessageMetrics.PAToMSMessageType == 0;
            }
            else
            {
                // A direct cast, so anything that is not a RestSettings throws
                // InvalidCastException here.
                var restRegistrationSettings = (RestSettings)registrationSettings;
                // Discover by id is tried first, then DiscoverAll; if neither exists the result
                // stays false.
                if (apiDefinitions.TryGetMessageDef(RequestProcessingFlag.DiscoverDevices, out var discoverByIdDef))
                {
                    result = await ValidateRegistrationWithRegisterDefinitionAsync(msg, apiDefinitions, discoverByIdDef, restRegistrationSettings);
                }
                else if (apiDefinitions.TryGetMessageDef(RequestProcessingFlag.DiscoverAll, out var discoverDef))
                {
                    result = (await ValidateRegistrationWithDiscoverDevicesDefinitionAsync(msg, apiDefinitions, discoverDef, restRegistrationSettings))
                            .Item1;
                }
                else
                {
                    Log.Error(
                        $"Unable to process registration at {registrationSettings.ApiIpAddress}: " +
                        $"{RequestProcessingFlag.DiscoverDevices} and {RequestProcessingFlag.DiscoverAll} definitions were both not found");
                }
            }

            return result;
        }
            protected override BaseClusterSettingsNG GetClusterSettingsFromClusterRoleChangeMessage(InputNG msg)
        {
            return SettingsParsingUtilities.ParseClusterSettings<RestClusterSettings>(msg);
        }

        /// <summary>
        /// Every REST adapter of a cluster serves the same API instances and webhooks whatever its role, and the base
        /// has already stored the new role, so there is nothing to switch over.
        /// </summary>
        protected override Task<bool> TryChangeClusterRoleAsync(BaseClusterSettingsNG newClusterSettings, ClusterPaRole previousRole)
        {
            Log.Info($"Cluster role changed from {previousRole} to {newClusterSettings?.ClusterRole}");
            return Task.FromResult(true);
        }

        /// <summary>
        /// Opens a TCP connection to each registered API instance of the API (its port, else 443 with TLS and 80
        /// without) and reports the reachable and unreachable addresses to the server.
        /// </summary>
        protected override async Task<InputNG> ProcessCheckDevicesConnectivityAsync(InputNG msg, RestAPI apiDefinitions)
        {
            var settingsList = RestStateObject.Instance.GetAllSettingsForApi(apiDefinitions.Id);
            var results = await Task.WhenAll(settingsList.Select(async settings =>
            {
                try
                {
                    var uri = new Uri(settings.ApiIpAddress.Contains("://") ? settings.ApiIpAddress : (settings.UseTls ? "https://" : "http://") + settings.ApiIpAddress);
                    using var client = new System.Net.Sockets.TcpClient();
                    using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(5));
                    await client.ConnectAsync(uri.Host, uri.Port, timeout.Token).ConfigureAwait(false);
                    return (settings.ApiIpAddress, IsConnected: true);
                }
                catch (Exception e)
                {
                    Log.Debug($"API instance {settings.ApiIpAddress} is not reachable: {e.Message}");
                    return (settings.ApiIpAddress, IsConnected: false);
                }
            })).ConfigureAwait(false);

            var updateMsg = PACustomAlertHelper.BuildDeviceConnectivityUpdateMessage(apiDefinitions.Id,
                results.Where(r => r.IsConnected).Select(r => r.ApiIpAddress).ToList(), results.Where(r => !r.IsConnected).Select(r => r.ApiIpAddress).ToList());
            SendToServerConnectionHandler(updateMsg, this, ConnectionType.TransactionEngine);
            return Success("Device connectivity check finished");
        }
    }
}
