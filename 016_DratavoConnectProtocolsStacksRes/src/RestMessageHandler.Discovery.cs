/*
 * Handles webhook-receiver subscription, registration-response finalizing, device discovery and
 * new-device search for the REST handler. Subscription builds a parser data object from shared
 * state (RestStateObject.Instance and WhrHandler), sends the service request, parses the reply,
 * and registers with WhrHandler only when the definition's payload references both AccessToken and
 * CallbackUrl. Discovery runs each definition flagged DiscoverDevices against either one settings
 * instance or every instance of the API. It drops devices with blank IDs and forwards batched
 * NewDevices messages through SendResponseToServerConnectionHandler. Search sends its request to
 * the targeted instances concurrently, or starts PerformApiSearchAsync in the background when no
 * definition exists.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;

using Microsoft.Extensions.Logging;

using Dratavo.Connect.Common.Definitions;
using Dratavo.Connect.Common.Extensions;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.Protocols.Stacks.Base;
using Dratavo.Connect.Protocols.Stacks.Base.Communication;
using Dratavo.Connect.Protocols.Stacks.Base.ParserObjects;
using Dratavo.Connect.Protocols.Stacks.Rest.Utilities;
using Dratavo.Connect.Protocols.Stacks.Rest.Webhook;
using Dratavo.Connect.Protocols.Utilities.Messages;
using Dratavo.Connect.Protocols.Utilities.PACommon;
using Dratavo.Connect.Protocols.Utilities.PACommon.Connections;
using Dratavo.Connect.Protocols.Utilities.PACommon.PayloadParser;

namespace Dratavo.Connect.Protocols.Stacks.Rest;

/// <summary>
/// This defines the REST implementation of the Protocols.Stacks.Base.BaseMessageHandler. This instance is initialized by Hub as its Message Handler.
/// All the API Inputs are processed by this handler.
/// </summary>
public partial class RestMessageHandler : BaseMessageHandler<RestAPI, ReqRespDefinition>, IMessageHandler<WebhookAsyncResponseData>, IMessageHandler<PresenceRegistrationMsg>, IPicMessagesSender
{
    /// <summary>
    /// Webhook Receiver Protocol Subscriber Specific Message Processing
    /// </summary>
    /// <param name="apidefs"></param>
    /// <param name="settings"></param>
    /// <param name="definitionName"></param>
    /// <returns></returns>
    protected async Task<WhrSubscriberInfo?> ProcessSubscribeServiceMessageAsync(RestAPI apidefs, RestSettings settings, string definitionName)
    {
        // Every failure path in this method returns null, so a caller cannot tell a missing
        // definition from a failed request except through the log.
        ReqRespDefinition msgDefs = apidefs.GetMessageDefinition(definitionName);

        if (msgDefs == null)
        {
            Log.Debug($"No service definition found, but service def name {definitionName} is specified.");
            return null;
        }

        // The callback URL is copied into the data object that the request payload is built from,
        // so the request is not attempted without it.
        if (string.IsNullOrEmpty(WhrHandler.CallbackUrl))
        {
            Log.Debug("Callback URL is null or empty.");
            return null;
        }

        // Gathers the token, callback URL and certificate material from shared state into one
        // object. That object goes into objList, which is used for both building the request and
        // parsing the response.
        ServiceMessageParserDataObject subscriptionDataSource = new ServiceMessageParserDataObject
        {
            AccessToken = RestStateObject.Instance.WebhookReceiverAccessToken,
            CallbackUrl = WhrHandler.CallbackUrl,
            ConnectCaCertPublicPem = RestStateObject.Instance.ConnectCaCertPublicPem,
            ConnectCaCertPublicPemHashSha256 = RestStateObject.Instance.ConnectCaCertPublicPemHashSha256,
            ConnectFilestoreCertPublicPem = RestStateObject.Instance.FileStoreModule.FsRootCertificateForSendingToDevice,
            ConnectFilestoreCertPublicPemHashSha256 = RestStateObject.Instance.FileStoreModule.FsRootCertificateHashSha256
        };

        // Missing root cert awareness
        if (string.IsNullOrWhiteSpace(subscriptionDataSource.ConnectCaCertPublicPem) && msgDefs.PayloadParams != null && msgDefs.PayloadParams
                .Any(kvp => kvp.Value.Contains("ConnectCaCertPublicPem")))
        {
            // Aborts before sending when any payload param value contains the text
            // ConnectCaCertPublicPem but the certificate is blank or whitespace. The check is a
            // substring match on the param values.
            Log.Error($"Unable to send service message {msgDefs.Name}: Connect root cert public data is unavailable");
            return null;
        }


        // The same list instance is passed to ExecuteRequestAsync and then to
        // RestDataParser.Parse, so both see these three objects.
        List<BaseParserObject> objList =
        [
            subscriptionDataSource,
            settings,
            RestStateObject.Instance
        ];

        try
        {
            // Exceptions from the request, parsing or subscription are caught below and end in a
            // null result.
            RestMessageHandler.TResult tdata = await HttpConnection.ExecuteRequestAsync(apidefs, settings, msgDefs, objList).ConfigureAwait(false);

            // The null-conditional access means a null tdata also counts as an empty result and
            // returns null.
            if (string.IsNullOrEmpty(tdata?.Result) || tdata.IsError)
            {
                Log.Error($"Error response {tdata} for a service message {msgDefs.Name}");
                return null;
            }

            // The parsed output is discarded; only the error state of the response matters here.
            ResponseState responseState = RestDataParser.Parse(tdata.Result, msgDefs, objList, out _);
            if (responseState.IsError)
            {
                Log.Error($"Error response {responseState.ErrorMsg} for a service message {msgDefs.Name}");
                return null;
            }

            // A definition counts as a WHR subscription only if its payload references both
            // AccessToken and CallbackUrl. Otherwise the request has already succeeded, but null
            // is still returned, so null does not imply a failed HTTP call.
            if (msgDefs.PayloadParams == null || !msgDefs.PayloadParams
                    .Any(kvp => kvp.Value.Contains("AccessToken"))
                || !msgDefs.PayloadParams
                    .Any(kvp => kvp.Value.Contains("CallbackUrl")))
            {
                Log.Debug($"Service message {msgDefs.Name} is not a WHR subscription message with an access token, no subscriber info to add from response");
                return null;
            }

            // Registration is keyed by subscriber ID, API ID, IP address and token, with the
            // definition's event filter. The returned info repeats those values but not the
            // filter.
            if (WhrHandler.Subscribe(settings.SubscriberId, apidefs.Id, settings.ApiIpAddress, subscriptionDataSource.AccessToken,
                msgDefs.EventIdFilter))
            {
                Log.Info($"Subscription into WHR success for subscriber {settings.SubscriberId}");
                return new WhrSubscriberInfo(settings.SubscriberId, subscriptionDataSource.AccessToken, apidefs.Id, settings.ApiIpAddress);
            }
            else
            {
                Log.Error($"Subscription info WHR failed for subscriber {settings.SubscriberId}");
                return null;
            }
        }
        catch (Exception ex)
        {
            // After logging, control falls through to the final return null.
            Log.Error($"Service Message Processing of {msgDefs.Name} for IP address {settings.ApiIpAddress} failed.", ex);
        }

        return null;
    }

    /// <summary>
    /// If provided, finalize the creation of the registration response (to complete any additional/special handling that is later required)
    /// </summary>
    /// <param name="apiDefinitions"></param>
    /// <param name="registrationSettings"></param>
    /// <param name="msg"></param>
    /// <param name="rmsg"></param>
    /// <returns></returns>
    protected override InputNG FinalizeCreatingRegistrationResponse(InputNG msg, RestAPI apiDefinitions, SettingsNG registrationSettings, InputNG rmsg)
    {
        //rest we set a new class in a res field, we modify creation message a bit here without changing the base functionality
        var set = (RestSettings)registrationSettings;
        // Replaces whatever Resource held with RestRegisterAPISettings built from the settings and
        // their WhrSubscriberInfo. The cast above throws if the settings object is not a
        // RestSettings.
        rmsg.Resource = JsonSerializer.SerializeToNode(new RestRegisterAPISettings(set, set.WhrSubscriberInfo), JsonSerializerOptions);
        return rmsg;
    }

    protected override async Task<InputNG> ProcessDiscoverDevicesAsync(InputNG msg, RestAPI apiDefinitions)
    {
        // Messages this handler cannot take are passed to HandleChainedRequestAsync and no
        // discovery runs.
        if (!CanHandleRequest(msg))
        {
            return await HandleChainedRequestAsync(msg);
        }

        bool atLeastOneDeviceDiscovered = false;
        // Uses an equality test, so a definition whose flag combines DiscoverDevices with other
        // bits is not selected.
        var scheduleMessages =
            apiDefinitions.MessageDefinitionsById.Values.Where(d => d.RequestProcessing == RequestProcessingFlag.DiscoverDevices);
        foreach (ReqRespDefinition messageDefinition in scheduleMessages)
        {
            // The non-short-circuit | still awaits every definition after one has succeeded. With
            // || the later definitions would be skipped.
            atLeastOneDeviceDiscovered = atLeastOneDeviceDiscovered |
                                         await ProcessDiscoverDevicesMsgAsync(msg, messageDefinition, apiDefinitions).ConfigureAwait(false);
        }

        if (atLeastOneDeviceDiscovered)
        {
            return Success("Successfully discovered new devices");
        }

        // Also reached when no definition carries the DiscoverDevices flag.
        return Error("No devices found for the API " + apiDefinitions.Description);
    }

    private async Task<bool> ProcessDiscoverDevicesMsgAsync(InputNG msg, ReqRespDefinition messageDefinition, RestAPI apiDefinitions)
    {
        // Returns false when the API has no registered settings, regardless of the instance ID.
        var allSettings = RestStateObject.Instance.GetAllSettingsForApi(msg.ApiId);
        if (allSettings == null || !allSettings.Any())
        {
            Log.Error($"No settings found for API {msg.ApiId}");
            return false;
        }

        // A matching instance narrows the work to that one setting. Otherwise every instance is
        // queried, and the message is marked so that its payload and headers are not cached.
        var settings = RestStateObject.Instance.GetSettings(msg.ApiId, msg.ApiInstanceId);
        if (settings == null)
        {
            Log.Warn($"No API instance ID found for action {msg.MessageId}; discovering on all instances...");
            // Invariant: Sanitization of sensitive data should take place before a message is cached.
            msg.PreventPayloadAndHeaderCaching();
        }
        else
        {
            allSettings = new List<RestSettings>(1) { settings };
        }

        bool atLeastOneDeviceDiscovered = false;
        foreach (RestSettings setting in allSettings)
        {
            (bool requestSucceeded, List<DiscoveredDevice>? discoveredDevices) = await GetDiscoveredDevicesAsync(msg, apiDefinitions, messageDefinition, setting).ConfigureAwait(false);

            // Null covers a failed request, a parse error, and a successful parse with no device
            // list. All of these skip the instance without counting as discovery.
            if (discoveredDevices is null)
            {
                Log.Warn($"Can't obtain devices for settings object targeted at {setting.ApiIpAddress}");
                continue;
            }

            // The Stack reverses the order and the ConcurrentStack reverses it again. For devices
            // A, B, C, the Stack enumerates C, B, A, and the ConcurrentStack built from that
            // enumerates or pops A, B, C.
            var cleansedDevices = new Stack<DiscoveredDevice>();
            foreach (var dev in discoveredDevices)
            {
                if (string.IsNullOrWhiteSpace(dev.Id))
                {
                    Log.Error($"Device of type {dev.Type} has an invalid device ID");
                }
                else
                {
                    cleansedDevices.Push(dev);
                }
            }

            // Set as soon as a device list came back, even if it was empty or every device was
            // dropped for a blank ID.
            atLeastOneDeviceDiscovered = true;

            // Batches are built through BuildNewDevicesMessage, with this instance's IP address
            // passed as the instance address.
            var newDevMessages = NewDeviceHelper.GetAndBatchNewDeviceMessages<InputNG>(new ConcurrentStack<DiscoveredDevice>(cleansedDevices), setting.ApiIpAddress,BuildNewDevicesMessage);

            if (newDevMessages is not null && newDevMessages.Count > 0)
            {
                foreach (var newDevMsg in newDevMessages)
                {
                    // Each batch is sent separately, paired with the original request message.
                    SendResponseToServerConnectionHandler(newDevMsg, msg, this);
                }
            }
        }

        if (!atLeastOneDeviceDiscovered)
        {
            return false;
        }

        return true;
    }

    public static InputNG BuildNewDevicesMessage(string apiId, string apiInstanceAddress, IEnumerable<DiscoveredDevice> devices)
    {
        // Each message gets a fresh transaction ID, and the address argument becomes
        // ApiInstanceId. NewDevices stays null if serialization yields null.
        InputNG rmsg = new InputNG("NewDevices", ConnectionInfo.Default)
        {
            NewDevices = JsonSerializer.SerializeToNode(devices, JsonSerializerOptions)?.AsArray(),
            TransactionId = TransactionHelper.GetTransactionId(),
            ApiId = apiId,
            ApiInstanceId = apiInstanceAddress
        };

        return rmsg;
    }

    private async Task<(bool requestSucceeded, List<DiscoveredDevice>? discoveredDevices)> GetDiscoveredDevicesAsync(InputNG msg, RestAPI apidefs, ReqRespDefinition msgDefs, RestSettings settings)
    {
        // Only the incoming message and the instance settings are available to the request builder
        // and the parser here.
        List<BaseParserObject> objList =
        [
            msg,
            settings
        ];

        try
        {

            var tdata = await HttpConnection.ExecuteRequestAsync(apidefs, settings, msgDefs, objList).ConfigureAwait(false);
            // Uses the same failure test as the subscription path: a null or empty result, or an
            // error flag, yields (false, null).
            if (string.IsNullOrEmpty(tdata?.Result) || tdata.IsError)
            {
                return (false, null);
            }

            // The raw response is logged up to 2000 characters.
            Log.Debug($"Discovered {tdata.Result.TruncateTo(2000)}");
            var responseState = RestDataParser.Parse(tdata.Result, msgDefs, objList, out var devices);
            if (!responseState.IsError)
            {
                // Devices with no ApiId take the request's ApiId; devices that already carry one
                // keep it.
                if (devices != null)
                {
                    //ApiId is needed for comm notification
                    foreach (var device in devices.Where(x => string.IsNullOrEmpty(x.ApiId)))
                    {
                        device.ApiId = msg.ApiId;
                    }

                    return (true, devices);
                }
                else
                {
                    // The caller reads only the list, so this success with a null list is handled
                    // the same way as a failure.
                    return (true, null);
                }
            }
            // A parse error falls through to the final (false, null).
            Log.Error($"Discover device error {responseState.ErrorMsg}");
        }
        catch (Exception ex)
        {
            // Exceptions are logged at Info level with only their message, and the method returns
            // (false, null).
            Log.Info($"Discover device in API {msg.ApiId} for IP address {settings.ApiIpAddress} failed. {ex.Message}");
        }

        return (false, null);
    }

    protected override async Task<InputNG> ProcessSearchNewDevicesAsync(InputNG msg, RestAPI apiDefinitions)
    {
        // this action will not have an API Instance ID; we have no way of identifying the instance that actually received the request;
        // so the best we can do is search using all instances
        return await ProcessSearchNewDevicesInternalAsync(msg, apiDefinitions, RequestProcessingFlag.SearchNewDevices | RequestProcessingFlag.SearchNewDevices);
    }

    protected async Task<InputNG> ProcessSearchNewDevicesInternalAsync(InputNG msg, RestAPI apiDefinitions, RequestProcessingFlag messageFlag)
    {
        // The definition is chosen by its processing flag rather than by name.
        var messageDefinition = apiDefinitions.GetMessageDef(messageFlag);
        if (messageDefinition is null)
        {
            // no message definition found, return early with success and run a new device detection routine in the background
            _ = Task.Run(() => PerformApiSearchAsync(msg, apiDefinitions).ConfigureAwait(false));
            // The background task is discarded, so this success reply is returned before the
            // search finishes, and the search's outcome never reaches this caller.
            return Success("Search for new devices started...");
        }

        return await ProcessSearchNewDevicesMsgAsync(msg, messageDefinition, apiDefinitions).ConfigureAwait(false);
    }

    private async Task<InputNG> ProcessSearchNewDevicesMsgAsync(InputNG msg, ReqRespDefinition msgDefs, RestAPI apiDefs)
    {

        var allSettings = RestStateObject.Instance.GetAllSettingsForApi(msg.ApiId);
        if (allSettings is null || !allSettings.Any())
        {
            // Without any registered instance there is nothing to search, so this returns an error
            // without starting a request.
            return Error("No registered protocol instances found for the API " + apiDefs.Description);
        }

        // Narrows to one instance exactly as discovery does, falling back to all instances and
        // disabling payload and header caching when none matches.
        var settings = RestStateObject.Instance.GetSettings(msg.ApiId, msg.ApiInstanceId);
        if (settings == null)
        {
            Log.Warn($"No API instance ID found for action {msgDefs.Name}; searching on all instances...");
            // Invariant: Sanitization of sensitive data should take place before a message is cached.
            msg.PreventPayloadAndHeaderCaching();
        }
        else
        {
            allSettings = new List<RestSettings>(1) { settings };
        }

        var tasks = new List<Task<TResult>>();
        foreach (RestSettings setting in allSettings)
        {
            List<BaseParserObject> objList =
            [
                msg,
                setting
            ];

            // need to capture the apidefs that correspond to this target settings
            var task = HttpConnection.ExecuteRequestAsync(apiDefs, setting, msgDefs, objList);
            // The requests are started without awaiting, so all targeted instances are queried
            // concurrently.
            tasks.Add(task);
        }

        // If any request throws, the await rethrows and the exception leaves this method, since
        // there is no catch here.
        var responses = await Task.WhenAll(tasks.ToArray()).ConfigureAwait(false);
        // One non-error result is enough: with three instances where two fail and one succeeds,
        // the search reports success.
        var successful = responses.FirstOrDefault(result => !result.IsError);

        if (successful is not null)
        {
            return Success("Search for new devices completed successfully");
        }

        return Error("Search for new devices failed for all registered protocol instances");
    }
}
