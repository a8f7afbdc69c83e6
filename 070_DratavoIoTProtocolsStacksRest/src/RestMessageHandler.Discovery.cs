/*
 * Handles REST device discovery, device search, registration responses and webhook-receiver
 * subscription for a message handler. Each operation looks up the message definition it needs from
 * the API definitions. It then picks the registered settings for one API instance, or for all of
 * them, and runs the HTTP request through HttpConnection with a list of parser objects. Responses
 * are parsed by RestDataParser. Discovered devices are batched into "NewDevices" messages and sent
 * on through SendToTEConnectionHandler, while new API instances found by a search are registered
 * concurrently, one settings copy per address. Shared state comes from the RestStateObject
 * singleton and the WhrHandler callback URL.
 */
using Dratavo.IoT.Common.Definitions;
using Dratavo.IoT.Common.Extensions;
using Dratavo.IoT.Common.Logging;
using Dratavo.IoT.Protocols.Stacks.Base;
using Dratavo.IoT.Protocols.Stacks.Base.Communication;
using Dratavo.IoT.Protocols.Stacks.Base.ParserObjects;
using Dratavo.IoT.Protocols.Stacks.Base.TransactionHandling;
using Dratavo.IoT.Protocols.Stacks.Rest.Webhook;
using Dratavo.IoT.Protocols.Stacks.Rest.Utilities;
using Dratavo.IoT.Protocols.Utilities.Messages;
using Dratavo.IoT.Protocols.Utilities.PACommon;
using Dratavo.IoT.Protocols.Utilities.PACommon.Connections;
using System.Collections.Concurrent;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Dratavo.IoT.Protocols.Stacks.Rest;

/// <summary>
/// Message handler which checkPresence validations, registration and subscription for Rest messages.
/// </summary>
public partial class RestMessageHandler : BaseMessageHandler<RestAPI, ReqRespDefinition>, IMessageHandler<WebhookAsyncResponseData>, IMessageHandler<PresenceRegistrationMsg>, IPicMessagesSender
{
    /// <summary>
    /// Processes a service event message indicating that some connection info change has occurred on the API server.
    /// </summary>
    /// <param name="apidefs">API defs</param>
    /// <param name="settings">Settings.</param>
    /// <param name="definitionName">Message definition name defining the details of the callback URL specification</param>
    /// <returns><see cref="WhrSubscriberInfo"/> if subscription is successful, or else <c>null</c> if not.</returns>
    protected async Task<WhrSubscriberInfo?> ProcessSubscribeServiceMessageAsync(RestAPI apidefs, RestSettings settings, string definitionName)
    {
        // A missing definition or an empty callback URL ends the subscription attempt with null
        // before any request is sent.
        var msgDefs = apidefs.GetMessageDefinition(definitionName);
        if (msgDefs == null)
        {
            Log.Debug($"No service definition found, but service def name {definitionName} is specified.");
            return null;
        }

        if (string.IsNullOrEmpty(WhrHandler.CallbackUrl))
        {
            Log.Debug("Callback URL is null or empty.");
            return null;
        }

        //create the params that set the access token and the callback url in the WHR service message
        var subscriptionDataSource = new ServiceMessageParserDataObject
        {
            AccessToken = RestStateObject.Instance.WebhookReceiverAccessToken,
            CallbackUrl = WhrHandler.CallbackUrl,
            ConnectCaCertPublicPem = RestStateObject.Instance.ConnectCaCertPublicPem,
            ConnectCaCertPublicPemHashSha256 = RestStateObject.Instance.ConnectCaCertPublicPemHashSha256,
            ConnectFilestoreCertPublicPem = RestStateObject.Instance.FileStoreModule.FsRootCertificateForSendingToDevice,
            ConnectFilestoreCertPublicPemHashSha256 = RestStateObject.Instance.FileStoreModule.FsRootCertificateHashSha256
        };
        // If no CA certificate is loaded, the request is aborted only when a payload parameter
        // value refers to ConnectCaCertPublicPem. Definitions that never use the certificate are
        // still sent without it.
        if (string.IsNullOrWhiteSpace(subscriptionDataSource.ConnectCaCertPublicPem))
        {
            if (msgDefs.PayloadParams != null)
            {
                if (msgDefs.PayloadParams.Any(kvp => kvp.Value.Contains("ConnectCaCertPublicPem")))
                {
                    Log.Error($"Unable to send service message {msgDefs.Name}: Connect root cert public data is unavailable");
                    return null;
                }
            }
        }

        // The same list serves two purposes: it supplies the values substituted into the outgoing
        // request, and it is passed again to the parser that reads the response.
        var objList = new List<BaseParserObject> { subscriptionDataSource, settings, RestStateObject.Instance };

        try
        {
            var response = await HttpConnection.
                ExecuteRequestAsync(apidefs, settings, msgDefs,
                objList)
                .ConfigureAwait(false);

            // Both an empty body and an error flag count as failure. The null-conditional check
            // also covers a null response before IsError is read.
            if (string.IsNullOrEmpty(response?.Result) || response.IsError)
            {
                Log.Error($"Error response {response} for a service message {msgDefs.Name}");
                return null;
            }

            var parseErrorOrWarning = RestDataParser.
                Parse(response.Result, msgDefs, objList, out _);

            if (parseErrorOrWarning.IsError)
            {
                Log.Error($"Error response {parseErrorOrWarning.ErrorMsg} for a service message {msgDefs.Name}");
                return null;
            }

            //specific scenario to identify if we have WHR "Subscribe" message and that token and callback url are included in the response
            if (msgDefs.PayloadParams != null
                && msgDefs.PayloadParams.Any(kvp => kvp.Value.Contains("AccessToken"))
                && msgDefs.PayloadParams.Any(kvp => kvp.Value.Contains("CallbackUrl")))
            {
                //importantly, the subscription element in the settings json has to match the element in the .msgdef file
                if (WhrHandler.Subscribe(settings.SubscriberId, apidefs.Id, settings.ApiIpAddress, subscriptionDataSource.AccessToken, msgDefs.EventIdFilter))
                {
                    Log.Info($"Subscription into WHR success for subscriber {settings.SubscriberId}");
                    return new WhrSubscriberInfo(settings.SubscriberId, subscriptionDataSource.AccessToken, apidefs.Id, settings.ApiIpAddress);
                }
                // A failed Subscribe call does not return here; it falls through to the final
                // null.
                Log.Error($"Subscription info WHR failed for subscriber {settings.SubscriberId}");
            }
            else
            {
                Log.Debug($"Service message {msgDefs.Name} is not a WHR subscription message with an access token, no subscriber info to add from response");
            }
        }
        catch (Exception ex)
        {
            // Exceptions from the request or the parser are logged and turned into a null result,
            // so callers only see success or null.
            Log.Error($"Service Message Processing of {msgDefs.Name} for IP address {settings.ApiIpAddress} failed.", ex);
        }
        return null;
    }

    /// <summary>
    /// Create a JSON node with the payload that will be inserted in the registration response with the settings required to register.
    ///
    /// This method includes the webhook receiver subscription info (the access token and callback URL, if they exist).
    /// </summary>
    /// <param name="msg">Current message</param>
    /// <param name="apiDefinitions">API definitions</param>
    /// <param name="registrationSettings">Settings specified in the request</param>
    /// <param name="rmsg">Registration message</param>
    /// <returns>Resulting message definition with payload.</returns>
    protected override InputNG FinalizeCreatingRegistrationResponse(InputNG msg, RestAPI apiDefinitions, SettingsNG registrationSettings, InputNG rmsg)
    {
        // The direct cast throws an InvalidCastException if the settings passed in are not
        // RestSettings.
        var cast = (RestSettings)registrationSettings;
        //We need to serialize the settings here, not set the settings object itself as the resulting value of the payload.
        //If we inject the settings object directly, it could mutate before the payload is serialized (e.g. by the request processing).
        rmsg.Resource = JsonSerializer.SerializeToNode(new RestRegisterAPISettings(cast, cast.WhrSubscriberInfo), JsonSerializerOptions);
        return rmsg;
    }

    /// <inheritdoc cref="BaseMessageHandler{TApi,TDefinition}.ProcessDiscoverDevicesAsync"/>
    protected override async Task<InputNG> ProcessDiscoverDevicesAsync(InputNG msg, RestAPI apiDefinitions)
    {
        // The flag stays false unless at least one discovery definition reports that a device list
        // was obtained.
        var atLeastOneSuccess = false;

        // Every message definition marked with the Discovery flag is run, one after another, in
        // dictionary value order.
        var discoveryRequestMessages = apiDefinitions.
            MessageDefinitionsById.Values.
            Where(d => d.RequestProcessing == RequestProcessingFlag.Discovery);

        foreach (var discoveryRequestMessage in discoveryRequestMessages)
        {
            var result = await ProcessDiscoverDevicesMsgAsync(msg, discoveryRequestMessage, apiDefinitions).
                ConfigureAwait(false);
            // The await happens before the OR, so each definition is still processed after an
            // earlier success. The OR only keeps the flag true once it has been set.
            atLeastOneSuccess = atLeastOneSuccess || result;
        }

        if (atLeastOneSuccess)
        {
            return Success("Successfully discovered new devices");
        }

        return Error("No devices found for the API " + apiDefinitions.Description);
    }

    private async Task<bool> ProcessDiscoverDevicesMsgAsync(InputNG msg, ReqRespDefinition messageDefinition, RestAPI apiDefinitions)
    {
        // Without any registered settings for the API there is nothing to query, so this
        // definition counts as unsuccessful.
        List<RestSettings> settingsList = RestStateObject.Instance.GetAllSettingsForApi(msg.ApiId);

        if (settingsList == null || !settingsList.Any())
        {
            Log.Error($"No settings found for API {msg.ApiId}");
            return false;
        }

        // When the message names a known instance, only that instance is queried. Otherwise every
        // instance is queried and a PreventPayloadAndHeaderCaching entry is added, but only if
        // that key is not already present.
        var targeted_settings = RestStateObject.Instance.GetSettings(msg.ApiId, msg.ApiInstanceId);
        if (targeted_settings == null)
        {
            Log.Warn($"No API instance ID found for action {msg.MessageId}; discovering on all instances...");
            msg.AdditionalBatchItems.TryAdd("PreventPayloadAndHeaderCaching", true);
        }
        else
        {
            settingsList = [targeted_settings];
        }

        bool atLeastOneDeviceDiscovered = false;

        foreach (var settings in settingsList)
        {
            var getDevicesResult = await GetDiscoveredDevicesAsync(msg, apiDefinitions, messageDefinition, settings).
                ConfigureAwait(false);

            // A null list means the request, the parsing or the device extraction gave nothing.
            // That instance is skipped and does not count toward success.
            if (getDevicesResult.devices == null)
            {
                Log.Warn($"Can't obtain devices for settings object targeted at {settings.ApiIpAddress}");
                continue;
            }

            Stack<DiscoveredDevice> validDevicesFound = new();
            foreach (var device in getDevicesResult.devices)
            {
                // Devices with a blank Id are dropped one at a time. The rest of the batch still
                // goes ahead.
                if (string.IsNullOrWhiteSpace(device.Id))
                {
                    Log.Error($"Device of type {device.Type} has an invalid device ID");
                    continue;
                }

                validDevicesFound.Push(device);
            }

            // This is set once any instance returns a device list, even if the list is empty or
            // every Id in it was blank.
            atLeastOneDeviceDiscovered = true;
            // The helper groups the valid devices into messages built by BuildNewDevicesMessage,
            // keyed by the instance's IP address as the API instance ID.
            List<InputNG>? newDevices = NewDeviceHelper.GetAndBatchNewDeviceMessages<InputNG>(new ConcurrentStack<DiscoveredDevice>(validDevicesFound), settings.ApiIpAddress, BuildNewDevicesMessage);

            if (newDevices != null && newDevices.Count != 0)
            {
                foreach (var m in newDevices)
                {
                    //TE knows how to handle newdevices inputng so no need to add a new message def (just the newdevices message def)
                    SendToTEConnectionHandler(m, this);
                }
            }
        }

        if (!atLeastOneDeviceDiscovered)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Each batch becomes a "NewDevices" message with its own transaction ID. The devices are
    /// serialized to a JSON array using the handler's serializer options.
    /// </summary>
    private static InputNG BuildNewDevicesMessage(string apiId, string apiInstanceAddress, IEnumerable<DiscoveredDevice> devices) =>
        new("NewDevices", ConnectionInfo.Default, ConnectionStatusEvent.Available)
        {
            NewDevices = JsonSerializer.SerializeToNode(devices, JsonSerializerOptions)?.AsArray(),
            TransactionId = TransactionHelper.GetTransactionId(),
            ApiId = apiId,
            ApiInstanceId = apiInstanceAddress
        };

    /// <summary>
    /// Returns a success flag along with the device list. The discovery caller only looks at the
    /// list, so success with no devices is treated the same as a failure.
    /// </summary>
    private async Task<(bool success, List<DiscoveredDevice>? devices)> GetDiscoveredDevicesAsync(InputNG msg, RestAPI apidefs, ReqRespDefinition msgDefs, RestSettings settings)
    {
        var objList = new List<BaseParserObject> { msg, settings };

        try
        {
            var response = await HttpConnection.
                ExecuteRequestAsync(apidefs, settings, msgDefs, objList).
                ConfigureAwait(false);

            if (string.IsNullOrEmpty(response?.Result) || response.IsError)
            {
                return (false, null);
            }

            // Only the first 2000 characters of the response body are logged, so large discovery
            // payloads do not flood the debug log.
            Log.Debug($"Discovered {response.Result.TruncateTo(2000)}");

            var result = RestDataParser.Parse(response.Result, msgDefs, objList, out var devices);
            if (!result.IsError)
            {
                if (devices != null)
                {
                    // Devices that the parser left without an ApiId inherit the API ID of the
                    // triggering message. For example, a device parsed with an empty ApiId from a
                    // message with ApiId "A" ends up with "A".
                    foreach (var d in devices.Where(x => string.IsNullOrEmpty(x.ApiId)))
                    {
                        d.ApiId = msg.ApiId;
                    }

                    return (true, devices);
                }

                return (true, null);
            }

            Log.Error($"Discover device error {result.ErrorMsg}");
        }
        catch (Exception ex)
        {
            // Request failures are logged at Info level with just the exception message, and the
            // method returns (false, null).
            Log.Info($"Discover device in API {msg.ApiId} for IP address {settings.ApiIpAddress} failed. {ex.Message}");
        }

        return (false, null);
    }

    protected override async Task<InputNG> ProcessSearchNewDevicesAsync(InputNG msg, RestAPI apiDefinitions)
    {
        return await ProcessSearchNewDevicesInternalAsync(msg, apiDefinitions, RequestProcessingFlag.SearchNewDevices);
    }

    protected async Task<InputNG> ProcessSearchNewDevicesInternalAsync(InputNG msg, RestAPI apiDefinitions, RequestProcessingFlag messageFlag)
    {
        // When the API has no definition for the given flag, the search runs in the background
        // through TryFindAndRegisterNewDeviceApiInstancesForSearchAsync. Success is reported at
        // once, without waiting for the outcome.
        var searchNewDevicesMessage = apiDefinitions.GetMessageDef(messageFlag);
        if (searchNewDevicesMessage == null)
        {
            Task.Run(() => TryFindAndRegisterNewDeviceApiInstancesForSearchAsync(msg, apiDefinitions).ConfigureAwait(false));
            return Success("Search for new devices started...");
        }
        else
        {
            return await ProcessSearchNewDevicesMsgAsync(msg, searchNewDevicesMessage, apiDefinitions).ConfigureAwait(false);
        }
    }

    private async Task<InputNG> ProcessSearchNewDevicesMsgAsync(InputNG msg, ReqRespDefinition msgDefs, RestAPI apiDefs)
    {
        // Searching needs at least one registered instance. Instance selection and the
        // PreventPayloadAndHeaderCaching entry follow the same rules as discovery.
        List<RestSettings> settingsList = RestStateObject.Instance.GetAllSettingsForApi(msg.ApiId);

        if (settingsList == null || !settingsList.Any())
        {
            return Error("No registered protocol instances found for the API " + apiDefs.Description);
        }

        var targeted_settings = RestStateObject.Instance.GetSettings(msg.ApiId, msg.ApiInstanceId);
        if (targeted_settings == null)
        {
            Log.Warn($"No API instance ID found for action {msgDefs.Name}; searching on all instances...");
            msg.AdditionalBatchItems.TryAdd("PreventPayloadAndHeaderCaching", true);
        }
        else
        {
            settingsList = [targeted_settings];
        }

        // One request is started per selected instance, and they run concurrently. ToList starts
        // them all before WhenAll awaits the set.
        var dumpAttempts = settingsList.Select(settings =>
        {
            var objList = new List<BaseParserObject>
            {
                msg,
                settings
            };

            return HttpConnection.ExecuteRequestAsync(apiDefs, settings, msgDefs, objList);
        }).ToList();

        var allTasksCompleted = await Task.WhenAll(dumpAttempts.ToArray()).ConfigureAwait(false);
        // Responses are not parsed here. The search succeeds if any single response lacks the
        // error flag; for example, with three instances where two fail, the result is still
        // success.
        var atLeastOneSuccess = allTasksCompleted.FirstOrDefault(result => !result.IsError);
        if (atLeastOneSuccess != null)
        {
            return Success("Search for new devices completed successfully");
        }

        return Error("Search for new devices failed for all registered protocol instances");
    }

    private async Task PerformApiRegistrationForSearchAsync(List<string> addresses, InputNG msg, RestAPI apiDefs)
    {
        //get the Settings token to send the new device credentials info to the new API driver instances registering.
        RestSettings? settings = msg.GetValue<JsonNode>("Settings")?.Deserialize<RestSettings>(JsonSerializerOptions);
        if (settings is null)
        {
            Log.Error($"Warning: no credentials information is found, new API instances registration will not be performed for protocol {msg.ApiId}");
            return;
        }

        // The indexer is used here, unlike the TryAdd calls above, so an existing value for this
        // key is overwritten with true.
        msg.AdditionalBatchItems["PreventPayloadAndHeaderCaching"] = true;
        var registrationTasks = new List<Task>();

        foreach (var ipAddress in addresses)
        {
            // Whitespace is trimmed from each address before it is used as the ApiIpAddress of the
            // new instance.
            var distinctIpAddress = ipAddress.Trim();

            //we'll replace the ip address below in cases where there are multiple IPs in the payload
            RestSettings newSettings = settings.CreateShallowCopy();
            // Each address gets its own shallow copy, so setting the IP address does not change
            // the shared settings or the other copies. Reference-typed members are still shared
            // between the copies.
            newSettings.ApiIpAddress = distinctIpAddress;

            //register on the device
            registrationTasks.Add(PerformApiRegistration(msg, apiDefs, newSettings));
        }

        // The registrations run concurrently, and the method completes only when all of them have
        // finished.
        await Task.WhenAll(registrationTasks).
            ConfigureAwait(false);
    }
}
