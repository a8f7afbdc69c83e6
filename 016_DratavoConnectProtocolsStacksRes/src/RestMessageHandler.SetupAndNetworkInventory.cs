/*
 * Handles the REST protocol adapter's setup tasks: it applies new Webhook Receiver (WHR) settings,
 * extends protocol initialization and device registration, routes refreshed certificates, and
 * starts or stops network inventory scans. ProcessProtocolAdapterActionAsync sends three message
 * IDs to the local handlers and passes every other ID to the base class. Much of the state is
 * shared through the RestStateObject.Instance singleton: the WHR address, access token,
 * certificate storage and component ID. The running network scanner is held in
 * currentNetworkScannerProcessor, and each read or change of it happens under
 * currentNetworkScannerProcessLocker. Both registration validation paths end in
 * FinalizeValidatingRegistrationAsync, which subscribes to the WHR and stores the subscriber info
 * in the registration settings.
 */
using System.Collections.Concurrent;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using System.Text.Json.Nodes;
using System.Text.Json;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Definitions;
using Dratavo.Connect.Common.Encryption;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.Common.JsonXmlUtilities;
using Dratavo.Connect.Common.NetworkInventory;
using Dratavo.Connect.Protocols.Stacks.Base;
using Dratavo.Connect.Protocols.Stacks.Base.Communication;
using Dratavo.Connect.Protocols.Stacks.Rest.Utilities;
using Dratavo.Connect.Protocols.Stacks.Rest.Webhook;
using Dratavo.Connect.Protocols.Stacks.Base.ParserObjects;
using Dratavo.Connect.Protocols.Utilities.Messages;
using Dratavo.Connect.Protocols.Utilities.NetworkLocator;
using Dratavo.Connect.Protocols.Utilities.PACommon;
using Dratavo.Connect.Protocols.Utilities.PACommon.Connections;
using Dratavo.Connect.Protocols.Utilities.PACommon.PayloadParser;

namespace Dratavo.Connect.Protocols.Stacks.Rest;

/// <summary>
/// The message data controller parses messages from services
/// and associates it with configuration data
/// </summary>
public partial class RestMessageHandler : BaseMessageHandler<RestAPI, ReqRespDefinition>, IMessageHandler<WebhookAsyncResponseData>, IMessageHandler<PresenceRegistrationMsg>, IPicMessagesSender
{
    /// <summary>
    /// Turns the message's JSON resource into a new WHR address and server certificate, then
    /// applies them in order: configuration file, HTTP certificate, and the in-memory address
    /// references. Any exception is turned into an error reply, including a null input, bad Base64,
    /// a wrong password or a failure while writing. Steps that already finished are not undone, so
    /// a failing certificate write can leave whr_url already saved.
    /// </summary>
    private InputNG UpdateWebhookReceiverSettings(InputNG msg)
    {
        try
        {
            Log.Info("Updating Webhook Receiver settings for PA");
            // Deserialize and transform the Base64 encoded content to a X509 certificate
            var input = JsonSerializer.Deserialize<UpdateWebhookReceiverSettingsMessage>(msg.Resource, BaseMessageHandler<RestAPI, ReqRespDefinition>.JsonSerializerOptions);
            string whrUrl = input.WebhookReceiverAddress;
            // The certificate is built from the decoded bytes and password before any
            // configuration or state is touched, so unreadable certificate data stops the update
            // with nothing changed.
            byte[] whrCertificateData = input.WebhookReceiverServerCertificate.ContentFromBase64ToBytes();
            string webhookReceiverServerCertificatePassword = input.WebhookReceiverServerCertificatePassword;
            var cert = new X509Certificate2(whrCertificateData, webhookReceiverServerCertificatePassword, X509KeyStorageFlags.Exportable);

            // Update the configuration file
            GlobalConfigHelper.Instance.SetConfigValues(new Dictionary<string, string>
                    {
                        { "whr_url", whrUrl }
                    });

            // Update the Webhook Receiver's service certificate for its running HTTP service
            UpdateWebhookReceiverHttpCert(cert, webhookReceiverServerCertificatePassword);

            // Update the internal reference of the Webhook Receiver's address
            RestStateObject.Instance.WhrAddress = whrUrl;
            // The address is kept both in the shared state object and in the health record, and
            // both are set so they report the same value.
            WebhookReceiverHandler.Health.Address = whrUrl;

            Log.Info($"Successfully updated Webhook Receiver settings (new address: {whrUrl}, new certificate thumbprint: {cert.Thumbprint})");
        }
        catch (Exception e)
        {
            return Error($"Invalid Webhook Receiver certificate data: {e.Message}", true);
        }

        return Success("Successfully stored new Webhook Receiver settings");
    }

    #region Initializing Protocol
    /// <summary>
    /// Appends the current WHR address as a -whrUrl argument to the base installer arguments. If
    /// the address was never set, the flag is written with an empty value.
    /// </summary>
    protected override string CreatePortableInstallerArgs(string connectRootCertificatePath, string connectRootCertificatePassword, string serverAddress, int serverPort, string lsAddress, int lsPort, int timeDelaySeconds)
    {
        return base.CreatePortableInstallerArgs(connectRootCertificatePath, connectRootCertificatePassword, serverAddress, serverPort, lsAddress, lsPort, timeDelaySeconds) +
            $" -whrUrl={RestStateObject.Instance.WhrAddress}";
    }

    /// <summary>
    /// Returns null when there is no initialize message or no "RegisterAPISettings" list. Otherwise
    /// each deserialized entry is converted to RestSettings and the list is returned as the
    /// registration settings object.
    /// </summary>
    protected override object GetRegistrationSettingsFromInitializeMessage(InitializeProtocolMessage initializeMsg, InputNG msg)
    {
        if (initializeMsg == null) return null;
        var registerApiSettings = initializeMsg.GetAndDeserializeListOfSerializedItemsAs<RestRegisterAPISettings>("RegisterAPISettings");
        if (registerApiSettings == null) return null;
        return registerApiSettings.Select(r => r.ToRestSettings()).ToList();
    }

    /// <summary>
    /// Reads the "ClusterSettings" item of the initialize message as REST-specific cluster
    /// settings.
    /// </summary>
    protected override BaseClusterSettingsNG GetClusterSettingsFromInitializeMessage(InitializeProtocolMessage initializeMsg, InputNG msg)
    {
        return initializeMsg.GetItemAs<RestClusterSettings>("ClusterSettings");
    }

    /// <summary>
    /// Two checks run in order: first the access token, sent under the key "SessionId", and then
    /// the presence of a DiscoverDevices definition. The token is stored only after both pass, so a
    /// failed validation keeps any token stored earlier.
    /// </summary>
    protected override bool ValidateSpecificInitializationSettings(InitializeProtocolMessage initializeMsg, InputNG msg, RestAPI apiDefinitions, out string errorMessage)
    {
        const string WebhookReceiverAccessTokenParam = "SessionId";
        var whrAccessToken = initializeMsg.GetItemAs<string>(WebhookReceiverAccessTokenParam);
        if (String.IsNullOrWhiteSpace(whrAccessToken)) { errorMessage = "Session ID is missing"; return false; }

        if (!apiDefinitions.TryGetMessageDef(RequestProcessingFlag.DiscoverDevices, out var discoverDefinition))
        { errorMessage = "DiscoverDevices message definition is not present in the PA definitions"; return false; }

        RestStateObject.Instance.WebhookReceiverAccessToken = whrAccessToken;

        errorMessage = null;
        return true;
    }

    /// <summary>
    /// Only hands the API definitions to the periodic job. The registration and cluster settings
    /// are not used here, and nothing is awaited, so the method completes synchronously.
    /// </summary>
    protected override async Task FinalizeInitializingProtocolAsync(InputNG msg, RestAPI apiDefinitions, object registrationSettings, BaseClusterSettingsNG clusterSettings)
    {
        PicPeriodicJob.TryAddApiDefinitions(apiDefinitions);
    }
    #endregion // Initializing Protocol

    #region Processing
    /// <summary>
    /// Dispatches on the message ID to the network inventory and WHR settings handlers. Unknown IDs
    /// fall through to the base class.
    /// </summary>
    protected override async Task<InputNG> ProcessProtocolAdapterActionAsync(InputNG msg)
    {
        switch (msg.MessageId)
        {
            case "GetConnectNetworkInventory":
                return ProcessConnectNetworkInventory(msg);
            case "StopConnectNetworkInventory":
                return ProcessStopConnectNetworkInventory(msg);
            case "UpdateWebhookReceiverSettings":
                return UpdateWebhookReceiverSettings(msg);
            default:
                return await base.ProcessProtocolAdapterActionAsync(msg).ConfigureAwait(false);
        }
    }
    #endregion // Processing

    #region Certificate Refreshing
    /// <summary>
    /// Accepts certificate refreshes only for the REST protocol instance itself or for the Webhook
    /// Receiver.
    /// </summary>
    protected override bool IsValidCertificateDestinationComponent(ComponentType certComponent)
    {
        return certComponent == ComponentType.RestProtocolInstance || certComponent == ComponentType.WebhookReceiver;
    }

    /// <summary>
    /// A certificate coming from the Webhook Receiver only replaces the WHR HTTP certificate and
    /// returns early, skipping the base configuration update and the CA cache refresh. Any other
    /// certificate goes through the base handling first, and then the cached Connect CA public PEM
    /// is refreshed from the root certificate.
    /// </summary>
    protected override void FinalizeCertificateActivationAndUpdateAppSettings(X509Certificate2 cert, string certDestination, string certPassword, X509Certificate2 rootCert, string rootCertDestination, ComponentType componentConnectedTo, ComponentType componentConnectedFrom)
    {
        if (componentConnectedFrom == ComponentType.WebhookReceiver)
        {
            UpdateWebhookReceiverHttpCert(cert, certPassword);
            return;
        }

        // Update the ROOT CA and SERVICE certificate values being saved to the configuration file
        // Save the actual certificate files in their local folders and updating the configuration values for them being used
        base.FinalizeCertificateActivationAndUpdateAppSettings(cert, certDestination, certPassword, rootCert, rootCertDestination, componentConnectedTo, componentConnectedFrom);

        // Update in-memory cache and references to the Connect CA public cert
        RestStateObject.Instance.UpdateConnectCaCertPublicPem(rootCert);
    }

    /// <summary>
    /// Writes the certificate to a file, swaps it into the WHR in-memory certificate storage, and
    /// then records the file path and the encrypted password in the configuration. On failure it
    /// logs and rethrows, so each caller decides the outcome; steps that already ran are not
    /// reverted.
    /// </summary>
    private static void UpdateWebhookReceiverHttpCert(X509Certificate2 cert, string certPassword)
    {
        try
        {
            Log.Info("Updating Webhook Receiver HTTP certificate");

            WriteCertificateDataToFile(cert, certPassword, out var path);

            // Update the Webhook Receiver's HTTP service certificate storage in memory
            RestStateObject.Instance.WhrCertificateStorage.UpdateHttpServerCertificate(cert);

            // Update the configuration file
            var configMap = new Dictionary<string, string>
                {
                    { "whrCert",  path },
                    { "whrCertPasswordSecured", ConfigEncryptionUtility.Instance.EncryptConfigValue(certPassword) },
                };
            GlobalConfigHelper.Instance.SetConfigValues(configMap);

            Log.Debug("Successfully updated Webhook Receiver HTTP certificate");
        }
        catch (Exception ex)
        {
            Log.Error($"Updating Webhook Receiver HTTP certificate {cert?.Thumbprint} and failed", ex); throw;
        }
    }
    #endregion // Certificate Refreshing

    #region Registration
    /// <summary>
    /// Returns null when the message carries no "Settings" node. Otherwise it deserializes that
    /// node with the handler's shared serializer options.
    /// </summary>
    protected override RestSettings GetRegistrationSettingsFromRegistrationMessage(InputNG msg, RestAPI apiDefinitions)
    {
        var jsonNode = msg.GetValue<JsonNode>("Settings");
        if (jsonNode is null) return null;
        return jsonNode.Deserialize<RestSettings>(JsonSerializerOptions);
    }

    /// <summary>
    /// Sends the API's register request with the message and settings as the parsing context. It
    /// fails, with a log entry, on a missing response, an error response, or a parse error in the
    /// response. The WHR subscription runs only after all three checks pass.
    /// </summary>
    private async Task<bool> ValidateRegistrationWithRegisterDefinitionAsync(InputNG msg, RestAPI apiDefinitions, ReqRespDefinition registerDefinition, RestSettings registrationSettings)
    {
        // Call the API's register device message
        var registrationContext = new List<BaseParserObject> { msg, registrationSettings };

        var response = await HttpConnection.ExecuteRequestAsync(apiDefinitions, registrationSettings, registerDefinition, registrationContext, null) .ConfigureAwait(false);
        if (response is null)
        {
            Log.Error($"Registration failed: No response from the API");
            return false;
        }
        if (response.IsError)
        {
            Log.Error($"Registration failed: {response.Result}");
            return false;
        }
        var responseState = RestDataParser.Parse(response.Result, registerDefinition, registrationContext, out var discoveredDevices);
        if (responseState.IsError)
        {
            Log.Error($"Registration failed: {responseState.ErrorMsg}");
            return false;
        }

        await FinalizeValidatingRegistrationAsync(apiDefinitions, registerDefinition, registrationSettings).ConfigureAwait(false);
        return true;
    }

    /// <summary>
    /// Validates a registration by running device discovery instead of a register call. A false
    /// first tuple item means discovery failed. On success the connection status is set on the
    /// message before the WHR subscription runs, and the discovered devices are returned to the
    /// caller.
    /// </summary>
    private async Task<(bool Success, List<DiscoveredDevice> DiscoveredDevices)> ValidateRegistrationWithDiscoverDevicesDefinitionAsync(InputNG msg, RestAPI apiDefinitions, ReqRespDefinition discoverDefinition, RestSettings registrationSettings)
    {
        Log.Info($"Discovering devices at {registrationSettings.ApiIpAddress} for API instance registration");
        var discoveredDevices = await GetDiscoveredDevicesAsync(msg, apiDefinitions, discoverDefinition, registrationSettings).ConfigureAwait(false);
        if (!discoveredDevices.Item1)
        {
            Log.Error($"Failed to discover any devices at {registrationSettings.ApiIpAddress} during registration");
            return (false, null);
        }

        msg.SetConnectionStatus(ConnectionStatusEvent.ProtocolInstanceConnected);

        await FinalizeValidatingRegistrationAsync(apiDefinitions, discoverDefinition, registrationSettings).ConfigureAwait(false);

        return (true, discoveredDevices.Item2);
    }

    /// <summary>
    /// Subscribes using the ServiceMessageDefinitionName of whichever definition validated the
    /// registration. A null or empty result leaves the settings untouched. Otherwise the list is
    /// stored under the adapter's component ID, replacing any earlier entry, and a missing
    /// component ID throws only in that case.
    /// </summary>
    private async Task FinalizeValidatingRegistrationAsync(RestAPI apiDefinitions, ReqRespDefinition msgDefs, RestSettings registrationSettings)
    {
        // Process WHR Subscribe message calls
        var whrSubscriberInfo = await ProcessSubscribeServiceMessagesAsync(apiDefinitions, registrationSettings, msgDefs.ServiceMessageDefinitionName).ConfigureAwait(false);
        if (whrSubscriberInfo is not null && whrSubscriberInfo.Count > 0)
        {
            if (string.IsNullOrWhiteSpace(RestStateObject.Instance.ComponentId))
                throw new ArgumentNullException(nameof(BaseStateObject.ComponentId), "Unable to add WHR subscriber info: PA component ID is missing");
            registrationSettings.WhrSubscriberInfo[RestStateObject.Instance.ComponentId] = whrSubscriberInfo;
        }
    }

    /// <summary>
    /// Treats the names as a comma-separated list, trimming each entry and dropping blank ones; for
    /// example " SubA, ,SubB " becomes SubA and SubB. Each name is processed in turn and null
    /// results are skipped. Blank input returns null, while valid names that all yield null return
    /// an empty list.
    /// </summary>
    internal async Task<List<WhrSubscriberInfo>> ProcessSubscribeServiceMessagesAsync(RestAPI apidefs, RestSettings settings, string definitionNames)
    {
        if (string.IsNullOrWhiteSpace(definitionNames)) return null;

        var definitions = definitionNames.Split(',').Select(x => x.Trim()).Where(x => !string.IsNullOrWhiteSpace(x)).ToList();
        var subscriberInfo = new List<WhrSubscriberInfo>(definitions.Count);
        foreach (var defn in definitions)
        {
            var info = await ProcessSubscribeServiceMessageAsync(apidefs, settings, defn).ConfigureAwait(false);
            if (info is not null)
            {
                subscriberInfo.Add(info);
            }
        }
        return subscriberInfo;
    }
    #endregion // Registration 

    #region Connect Network Inventory
    private InputNG ProcessConnectNetworkInventory(InputNG msg)
    {
        // Attempt reading input parameters from the resource json content provided
        var inputSettings = JsonSerializer.Deserialize<NetworkInventoryStartSearchMessage>(msg.Resource, JsonSerializerOptions);
        // A missing range is normalized to an empty string before the range is passed to the
        // locator.
        inputSettings.InputRange = string.IsNullOrWhiteSpace(inputSettings.InputRange) ? string.Empty : inputSettings.InputRange;

        // If timeout value is absent, return error message
        if (inputSettings.TotalTimeout == null)
        {
            return Error("Missing total timeout parameter");
        }

        // If the timeout per ping is absent, return error message
        if (inputSettings.TimeoutPerPing == null)
        {
            return Error("Missing timeout per ping parameter");
        }

        // The three numeric parameters are checked in this order, and only the first one missing
        // is reported. The locator later reads them with .Value, which relies on these checks.
        if (inputSettings.NumberOfParallelPings == null)
        {
            return Error("Missing parallel ping count parameter");
        }

        return StartInventorySearch(msg.Connection, inputSettings);
    }

    private InputNG StartInventorySearch(IConnectionInfo connection, NetworkInventoryStartSearchMessage startMessage)
    {
        // This callback runs when the scan completes. It re-keys the results by each entry's IP,
        // wraps them with the search ID, and sends them as a SearchResult message over the
        // connection that started the search.
        Func<ConcurrentDictionary<string, NetworkScanResult>, Task> executeAction = async result =>
        {
            // Local function to execute and asynchronous command when network devices searching is completed.

            // Return the network search results 
            var networkResults = result.ToDictionary(info => info.Value.Ip, info => info.Value);

            var resultContainer = new NetworkScanResultContainer
            {
                SearchId = startMessage.SearchId,
                NetworkScanResults = networkResults
            };

            JsonNode resultContainerAsJsonNode = JsonSerializer.SerializeToNode(resultContainer, JsonSerializerOptions);
            var outputMsg = new InputNG(NetworkInventoryConstants.SearchResult, connection)
            {
                TransactionId = TransactionHelper.GetTransactionId(),
                Resource = resultContainerAsJsonNode
            };

            SendToServerConnectionHandler(outputMsg, this);

            Log.Debug("network inventory count " + networkResults.Count);
        };

        // The lock keeps start and stop from interleaving. A scan still in progress yields the
        // busy error, while a finished processor is stopped and cleared by StopInventorySearch.
        // That method takes the same lock again, which is allowed because C# locks are reentrant
        // on the same thread.
        lock (currentNetworkScannerProcessLocker)
        {
            if (currentNetworkScannerProcessor != null)
            {
                if (currentNetworkScannerProcessor.IsScanningInProgress())
                    return Error(NetworkInventoryConstants.PaIsBusyErrorMessage);
            }

            StopInventorySearch(null);

            currentNetworkScannerProcessor = Locator.StartLocateNetworkDevicesProcess(
                startMessage.SearchId,
                startMessage.InputRange,
                startMessage.TotalTimeout.Value,
                startMessage.TimeoutPerPing.Value,
                startMessage.NumberOfParallelPings.Value,
                executeAction,
                RestStateObject.Instance.UsePinvokeForArp
            );
            // Replies at once with the search ID; the results arrive later through the callback.
            return Success(startMessage.SearchId);
        }
    }

    /// <summary>
    /// Reuses the start-message type only to read the SearchId. A null resource or a missing ID
    /// gives null, which stops whatever scan is current.
    /// </summary>
    private InputNG ProcessStopConnectNetworkInventory(InputNG msg)
    {
        // The search ID is read from the resource content; if it is absent
        // the ID is null and any running scan is stopped.
        var searchId = JsonSerializer.Deserialize<NetworkInventoryStartSearchMessage>(msg.Resource, JsonSerializerOptions)?.SearchId;

        StopInventorySearch(searchId);

        return Success("Network Inventory search stopped");
    }

    /// <summary>
    /// Stops the current scanner when no ID is given or when the given ID matches the scanner's ID,
    /// then clears the field so a new scan can start. A non-matching ID is ignored silently, yet
    /// the caller still reports success.
    /// </summary>
    private void StopInventorySearch(string searchId)
    {
        lock (currentNetworkScannerProcessLocker)
        {
            if (currentNetworkScannerProcessor == null) return;
            if (searchId != null && searchId != currentNetworkScannerProcessor.SearchId) return;

            currentNetworkScannerProcessor.StopScanning();
            currentNetworkScannerProcessor = null;
        }
    }
    #endregion Connect Network Inventory
}
