using System.Collections.Concurrent;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using System.Xml.Serialization;
using BlushingPenguin.JsonPath;
using Newtonsoft.Json;
using Dratavo.Connect.Common.Definitions;
using Dratavo.Connect.Common.Definitions.DataTypes;
using Dratavo.Connect.Common.Extensions;
using Dratavo.Connect.Common.HealthCheck;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.Protocols.Stacks.Base;
using Dratavo.Connect.Protocols.Stacks.Base.Communication;
using Dratavo.Connect.Protocols.Stacks.Base.ParserObjects;
using Dratavo.Connect.Protocols.Stacks.Onvif.Utilities;
using Dratavo.Connect.Protocols.Stacks.Onvif.Utilities.Definitions;
using Dratavo.Connect.Protocols.Utilities.Messages;
using Dratavo.Connect.Protocols.Utilities.NetworkLocator.Bonjour;
using Dratavo.Connect.Protocols.Utilities.NetworkLocator.Onvif;
using Dratavo.Connect.Protocols.Utilities.NetworkLocator.Onvif.Models;
using Dratavo.Connect.Protocols.Utilities.NetworkLocator.Sunapi;
using Dratavo.Connect.Protocols.Utilities.PACommon;
using Dratavo.Connect.Protocols.Utilities.PACommon.Connections;

namespace Dratavo.Connect.Protocols.Stacks.Onvif;

/// <remarks>
/// Main handler class that processes incoming messages from TE.
/// </remarks>
internal class OnvifMessageHandler : BaseMessageHandler<OnvifApi, OnvifMessage>
{
    // Class Properties

    private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper(MethodBase.GetCurrentMethod()!.DeclaringType!);

    /// <summary>
    /// Message type of every alert sent to the server, covering both pulled device events and the
    /// firmware update results built by SendCustomOnvifAlertToTEAsync.
    /// </summary>
    private const string OnvifAlertId = "OnvifAlert";
    /// <summary>
    /// Alert ids placed in the alert body by OnFirmwareUpdateCompleted and
    /// OnFirmwareUpdateErroredAsync; a failure from either path uses FirmwareUpdateFailedId.
    /// </summary>
    private const string FirmwareUpdateSuccessId = "FirmwareUpdate_Success";
    private const string FirmwareUpdateFailedId = "FirmwareUpdate_Failed";

    /// <summary>
    /// Set and cleared only through AddConnection and RemoveConnection with ConnectionType.Onvif;
    /// PerformRequestAsync and the firmware upload dereference it, so it must be present before any
    /// device request.
    /// </summary>
    private OnvifConnection OnvifConnection { get; set; }
    /// <summary>
    /// Drives PushNewDevicesAlertInBatchAsync every 3000 ms; disposing it in Close or in a repeated
    /// Start ends the waiting loop.
    /// </summary>
    private PeriodicTimer PushNewDevicesAlertTimer { get; set; }
    /// <summary>
    /// Tracks devices with a firmware update in progress; created in Start with callbacks into this
    /// handler for version lookup and completion reporting.
    /// </summary>
    private BaseFirmwareUpdateChecker<OnvifMessage> OnvifFirmwareUpdateChecker { get; set; }
    /// <summary>
    /// Ticks every AlertIntervalInMs to run the alert pull cycle for all registered devices.
    /// </summary>
    private PeriodicTimer OnvifPeriodicLogicTimer { get; set; }
    /// <summary>
    /// Parses the bulk import CSV into settings; created in Start, so bulk import needs Start to
    /// have run.
    /// </summary>
    private OnvifBulkImportHandler BulkImportHandler { get; set; }

    /// <summary>
    /// Number of devices registered concurrently per bulk import step; 12 settings run as batches
    /// of 5, 5 and 2.
    /// </summary>
    private const int BulkImportBatchSize = 5;
    /// <summary>
    /// Pause used in search after sending ApiRegistered, and in bulk import before each batch
    /// starts.
    /// </summary>
    private const int NewDevicesMessageDelayMs = 100;
    /// <summary>
    /// Seconds each of the three discovery probes listens for replies during a device search.
    /// </summary>
    private const int SearchDeviceTimeoutSeconds = 5;

    /// <summary>
    /// Bonjour service types queried during device search; the results are merged with the
    /// WS-Discovery and SUNAPI results by IP address.
    /// </summary>
    private static readonly string[] BonjourServiceSearchTypes = ["_vapix-http._tcp.local.", "_vapix-https._tcp.local.", "_axis-video._tcp.local.", "_svnp._tcp.local."];

    /// <summary>
    /// Allows one bulk import at a time; it is taken with WaitAsync(0), so a second import is
    /// rejected instead of queued.
    /// </summary>
    private SemaphoreSlim BulkImportDevicesSemaphore { get; } = new(1, 1);
    /// <summary>
    /// Allows one connectivity check at a time, taken the same non-blocking way as the bulk import
    /// semaphore.
    /// </summary>
    private SemaphoreSlim CheckConnectivitySemaphore { get; } = new(1, 1);
    /// <summary>
    /// Devices waiting to be announced, keyed by API instance id (the device IP address in search
    /// and bulk import). Discovery, search and bulk import push into these stacks;
    /// PushNewDevicesAlertInBatchAsync removes whole entries and sends them.
    /// </summary>
    private ConcurrentDictionary<string, ConcurrentStack<DiscoveredDevice>> NewDeviceBatchesByApiInstanceId { get; } = new();
    /// <summary>
    /// Strips namespace prefixes from event topics: it matches a run that starts with any character
    /// other than | or / and ends at a colon within one path segment. For
    /// tns1:RuleEngine/tns1:Motion, both tns1: prefixes are removed, leaving RuleEngine/Motion.
    /// </summary>
    private Regex AlertIdReplacementRegex { get; } = new Regex($@"[^|\/][^\/]*:", RegexOptions.Compiled, matchTimeout: Dratavo.Connect.Common.RegularExpressions.RegexMatchTimeout.Default);

    // Class Methods

    public OnvifMessageHandler() : base(OnvifStateObject.Instance) { }

    public override void Start()
    {
        base.Start();

        // Each timer is disposed before being replaced, so a repeated Start makes the previous
        // loop's WaitForNextTickAsync return false and that loop ends before the new one runs.
        PushNewDevicesAlertTimer?.Dispose();
        PushNewDevicesAlertTimer = new PeriodicTimer(TimeSpan.FromMilliseconds(3000));
        // Both loops run on the thread pool and are not awaited; they end only when their timer is
        // disposed.
        _ = Task.Run(async () => await PushNewDevicesAlertInBatchAsync().ConfigureAwait(false));

        OnvifPeriodicLogicTimer?.Dispose();
        OnvifPeriodicLogicTimer = new PeriodicTimer(TimeSpan.FromMilliseconds(OnvifStateObject.Instance.AlertIntervalInMs));
        _ = Task.Run(async () => await RunPeriodicLogicAsync().ConfigureAwait(false));

        // The checker calls back into this handler: OnGetFwVersionStringAsync reads the firmware
        // with a GetDeviceInformation probe, and OnFwUpdateCompleted sends the success or failure
        // alert.
        OnvifFirmwareUpdateChecker = new BaseFirmwareUpdateChecker<OnvifMessage>
        {
            OnFwUpdateCompleted = OnFirmwareUpdateCompleted,
            OnGetFwVersionStringAsync = GetDeviceFwVersionStringAsync
        };
        // Polling interval and total timeout come from the state object, both in seconds.
        OnvifFirmwareUpdateChecker.Start(OnvifStateObject.Instance.FirmwareUpdateVersionCheckIntervalInSeconds, OnvifStateObject.Instance.FirmwareUpdateVersionCheckTimeoutInSeconds);

        BulkImportHandler = new OnvifBulkImportHandler();
    }

    public override void Close()
    {
        base.Close();

        // Disposing the timers makes both background loops' pending WaitForNextTickAsync return
        // false, so they stop after their current work.
        PushNewDevicesAlertTimer?.Dispose();
        PushNewDevicesAlertTimer = null;

        OnvifPeriodicLogicTimer?.Dispose();
        OnvifPeriodicLogicTimer = null;
    }

    #region Run Alert Logic

    /// <summary>
    /// Runs one alert cycle per tick. Each cycle is awaited before the next wait, so a slow cycle
    /// delays the next one instead of overlapping it.
    /// </summary>
    private async Task RunPeriodicLogicAsync()
    {
        while (await OnvifPeriodicLogicTimer!.WaitForNextTickAsync().ConfigureAwait(false))
        {
            await RunAlertLogicAsync().ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Starts one task per registered device across all APIs and waits for all of them. The task
    /// sequence is built lazily by SelectMany, so the tasks start only when Task.WhenAll enumerates
    /// it. Each device task catches its own exceptions, so the outer catch covers failures while
    /// listing APIs and settings.
    /// </summary>
    private async Task RunAlertLogicAsync()
    {
        try
        {
            // If there are no devices skip gathering alerts
            if (!OnvifStateObject.Instance.ApiDefinitionsDictionary.Any())
            {
                return;
            }

            // The below organizes the different instances by api so that we can make all our API calls first
            // and then only use them once all the APIs have completed
            var allAlertTasks = OnvifStateObject.Instance.GetAllApiDefinitions().SelectMany(apiDefinitions =>
                OnvifStateObject.Instance.GetAllSettingsForApi(apiDefinitions.Id)
                    .Select(settings => Task.Run(async () => await RunAlertLogicForDeviceAsync(apiDefinitions, settings).ConfigureAwait(false))));

            // Wait for all API requests to complete
            await Task.WhenAll(allAlertTasks).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            Log.Error("Exception when processing periodic logic", ex);
        }
    }

    /// <summary>
    /// Runs one device's alert cycle: refresh the clock delta, confirm the device answers
    /// GetDeviceInformation to learn its id and type, create a pull point subscription, drain its
    /// messages and send each new alert, oldest first, as an OnvifAlert message.
    /// </summary>
    private async Task RunAlertLogicForDeviceAsync(OnvifApi apiDefinitions, OnvifSettings settings)
    {
        try
        {
            // The delta is requested anew each cycle rather than taken from the cache, so device
            // clock drift is picked up before the authenticated requests below.
            var deviceTimeDelta = await UpdateCurrentDeviceSystemDateAndTimeDeltaAsync(apiDefinitions, settings).ConfigureAwait(false);
            if (deviceTimeDelta is null)
            {
                return;
            }

            var getDeviceResponse = await DiscoverDeviceInternalAsync(InputNG.Dummy, apiDefinitions, settings).ConfigureAwait(false);
            if (getDeviceResponse is null)
            {
                Log.Debug($"Failed to get device information during periodic alert logic for device {settings.ApiIpAddress}, skipping");
                return;
            }

            // Device id is the serial number and type is manufacturer@@model@@1, the same identity
            // discovery announces, so alerts attach to the same device.
            var deviceInfo = GetDiscoveredDeviceFromGetDeviceInformationResponse(apiDefinitions.Id, getDeviceResponse);

            // A null pull point (missing definition or failed request) makes the pull return null,
            // which ends the cycle for this device.
            var pullPointInfo = await CreatePullPointAsync(apiDefinitions, settings).ConfigureAwait(false);
            var alerts = await PullMessagesFromPullPointAsync(apiDefinitions, settings, pullPointInfo).ConfigureAwait(false);
            if (alerts is null)
            {
                return;
            }

            // Alerts are sorted by timestamp so the server receives them in event order, whatever
            // order the device returned them in.
            foreach (var alert in alerts.OrderBy(a => a.Timestamp))
            {
                // ApiInstanceId is the device IP address, the key the settings are stored under.
                var msg = new InputNG(OnvifAlertId, ConnectionInfo.Default)
                {
                    ApiId = apiDefinitions.Id,
                    ApiInstanceId = settings.ApiIpAddress,
                    TransactionId = TransactionHelper.GetTransactionId(),
                    DeviceId = deviceInfo.Id,
                    DeviceType = deviceInfo.Type,
                    Resource = System.Text.Json.JsonSerializer.SerializeToNode(alert, JsonSerializerOptions)
                };
                SendToServerConnectionHandler(msg, this);
            }
        }
        catch (Exception ex)
        {
            Log.Error($"Exception when processing periodic logic for device {settings?.ApiIpAddress}", ex);
        }
    }

    /// <summary>
    /// Sends the AlertInfo request to create a pull point subscription. It returns the subscription
    /// address and an optional numeric subscription id for PullMessagesFromPullPointAsync, or null
    /// when the definition, the clock delta or the request fails.
    /// </summary>
    private async Task<OnvifPullPointInfo> CreatePullPointAsync(OnvifApi apiDefinitions, OnvifSettings settings)
    {
        var msgDef = apiDefinitions.GetMessageDefinition(RequestProcessingFlag.AlertInfo);
        if (msgDef is null)
        {
            Log.Warn($"Failed to find message definition with flag {RequestProcessingFlag.AlertInfo}");
            return null;
        }

        // Only the first request of the AlertInfo definition is used.
        var requestResponseDefinition = msgDef.Requests.First();

        var deviceTimeDelta = await GetOrUpdateCurrentDeviceSystemDateAndTimeDeltaAsync(apiDefinitions, settings).ConfigureAwait(false);
        if (deviceTimeDelta is null)
        {
            return null;
        }

        // Initialize the pull point info, this gets passed along to the request so that its available for EPR data
        OnvifPullPointInfo pullPointInfo = new()
        {
            EndpointExpiryUtc = DateTime.UtcNow.Add(deviceTimeDelta.Value).AddMinutes(1)
        };

        // Expiry is the current time on the device's clock plus one minute; with a delta of +30 s
        // it lies 90 s past local UTC now.
        Log.Debug($"Creating pull point for device {settings.ApiIpAddress}");
        // pullPointInfo is passed so the envelope template can read EndpointExpiryUtc; Address and
        // SubscriptionId are still unset at this point.
        var response = await PerformRequestAsync(InputNG.Dummy, settings, requestResponseDefinition, deviceTimeDelta, pullPointInfo).ConfigureAwait(false);
        if (!response.Success)
        {
            Log.Warn($"Failed to create pull point for device {settings.ApiIpAddress}");
            return null;
        }

        // Reads SubscriptionReference/Address and ReferenceParameters/SubscriptionId; a missing
        // element just leaves that value null.
        var responseDict = response.ResponseBody.Element("CreatePullPointSubscriptionResponse");
        var address = responseDict?.Element("SubscriptionReference")?.Element("Address")?.Value;
        var subscriptionIdString = responseDict?.Element("SubscriptionReference")?.Element("ReferenceParameters")?.Element("SubscriptionId")?.Value;
        // An absent or non-integer id leaves SubscriptionId null, which makes SubscriptionIdHeader
        // an empty string in the pull requests.
        if (subscriptionIdString != null && int.TryParse(subscriptionIdString, out var subscriptionId))
        {
            pullPointInfo.SubscriptionId = subscriptionId;
        }

        pullPointInfo.Address = address;

        return pullPointInfo;
    }

    /// <summary>
    /// Repeats the AlertPull request against the pull point until a response has no
    /// NotificationMessage, a request fails or the handler is cancelled, and turns each message
    /// into an OnvifAlert. Messages whose parsed UtcTime is not newer than settings.LastAlertTime
    /// are dropped. LastAlertTime advances to the newest time seen once the loop ends, so the next
    /// cycle skips events already sent.
    /// </summary>
    private async Task<IList<OnvifAlert>> PullMessagesFromPullPointAsync(OnvifApi apiDefinitions, OnvifSettings settings, OnvifPullPointInfo pullPointInfo)
    {
        if (pullPointInfo is null)
        {
            return null;
        }

        var msgDef = apiDefinitions.GetMessageDefinition(RequestProcessingFlag.AlertPull);
        if (msgDef is null)
        {
            Log.Warn($"Failed to find message definition with flag {RequestProcessingFlag.AlertPull}");
            return null;
        }

        var requestResponseDefinition = msgDef.Requests.First();

        var deviceTimeDelta = await GetOrUpdateCurrentDeviceSystemDateAndTimeDeltaAsync(apiDefinitions, settings).ConfigureAwait(false);
        if (deviceTimeDelta is null)
        {
            return null;
        }

        var alerts = new List<OnvifAlert>();
        var cancellationToken = MainHandlerCts.Token;

        // Tracks the newest timestamp in this pull; it starts at the previous high-water mark, so
        // it can only move forward.
        var latestTimestampToDevice = settings.LastAlertTime;

        while (!cancellationToken.IsCancellationRequested)
        {
            Log.Debug($"Pulling alerts from device {settings.ApiIpAddress} until none are remaining");
            var response = await PerformRequestAsync(InputNG.Dummy, settings, requestResponseDefinition, deviceTimeDelta, pullPointInfo).ConfigureAwait(false);
            if (!response.Success)
            {
                Log.Warn($"Failed to pull messages from device {settings.ApiIpAddress}");
                // A failed pull ends the loop, but alerts gathered so far are still returned and
                // LastAlertTime still advances.
                break;
            }

            var messages = response.ResponseBody.Element("PullMessagesResponse")?.Elements("NotificationMessage")?.ToList();
            if (messages is not { Count: > 0 })
            {
                break;
            }

            foreach (var message in messages)
            {
                var innerMessage = message.Element("Message")?.Element("Message");

                // A missing or unparsable UtcTime gets the current local UTC time, and such a
                // message is neither filtered against LastAlertTime nor counted toward the
                // high-water mark.
                if (!DateTime.TryParse(innerMessage?.Attribute("UtcTime")?.Value, out var timestamp))
                {
                    timestamp = DateTime.UtcNow;
                }
                else
                {
                    // Equal timestamps count as already seen: with LastAlertTime 10:00:05, an
                    // event at 10:00:05 is skipped and one at 10:00:06 is kept.
                    if (settings.LastAlertTime >= timestamp)
                    {
                        continue;
                    }

                    if (timestamp > latestTimestampToDevice)
                    {
                        latestTimestampToDevice = timestamp;
                    }
                }

                var topic = message.Element("Topic")?.Value;

                // Only the first SimpleItem under Source and under Data is read; either may be
                // absent, which leaves empty values in the description.
                var source = innerMessage?.Element("Source")?.Element("SimpleItem");
                var data = innerMessage?.Element("Data")?.Element("SimpleItem");

                var sourceName = source?.Attribute("Name")?.Value;
                var sourceValue = source?.Attribute("Value")?.Value;
                var dataName = data?.Attribute("Name")?.Value;
                var dataValue = data?.Attribute("Value")?.Value;

                // Messages without a topic are skipped, because the alert id is derived from the
                // topic.
                if (string.IsNullOrWhiteSpace(topic))
                {
                    Log.Warn($"Missing or invalid alert topic for message from device {settings.ApiIpAddress}");
                    continue;
                }

                // For tns1:RuleEngine/tns1:Motion the prefixes are removed and slashes become
                // underscores, giving RuleEngine_Motion.
                var alertId = AlertIdReplacementRegex.Replace(topic, "").Replace('/', '_');
                var alertDescription = $"Source: {sourceName} = {sourceValue}\nData: {dataName} = {dataValue}";
                var alert = new OnvifAlert
                {
                    Id = alertId,
                    Description = alertDescription,
                    Timestamp = timestamp,
                };

                alerts.Add(alert);
            }
        }

        Log.Debug($"Finished pulling {alerts.Count} alerts from device {settings.ApiIpAddress}");
        // Written even when the loop ended on a failure, so events up to that time are filtered
        // out in the next cycle.
        settings.LastAlertTime = latestTimestampToDevice;
        return alerts;
    }

    /// <summary>
    /// Parser object exposing pull point data to request templates under the names Address,
    /// EndpointExpiryUtc and SubscriptionIdHeader; other keys fall through to the base class.
    /// </summary>
    public class OnvifPullPointInfo : BaseParserObject
    {
        public string Address { get; set; }
        public DateTime EndpointExpiryUtc { get; set; }

        public int? SubscriptionId { get; set; }

        /// <summary>
        /// Template for an extra SOAP header element that carries the subscription id; {0} is
        /// replaced by the id.
        /// </summary>
        public const string SubscriptionIdHeaderTemplate = "\n        <dom0:SubscriptionId xmlns:dom0=\"http://www.axis.com/2009/event\">{0}</dom0:SubscriptionId>";
        /// <summary>
        /// Empty when the device returned no numeric id, so the template slot adds nothing.
        /// </summary>
        public string SubscriptionIdHeader => SubscriptionId.HasValue ? string.Format(SubscriptionIdHeaderTemplate, SubscriptionId.Value) : string.Empty;

        public override string ParserObjectName => nameof(OnvifPullPointInfo);

        public override object GetObjectValue(string key)
        {
            // The expiry is rendered as yyyy-MM-ddTHH:mm:ssK; because it is built from
            // DateTime.UtcNow, K writes Z.
            return key switch
            {
                nameof(Address) => Address,
                nameof(EndpointExpiryUtc) => EndpointExpiryUtc.ToString("yyyy-MM-ddTHH:mm:ssK"),
                nameof(SubscriptionIdHeader) => SubscriptionIdHeader,
                _ => base.GetObjectValue(key)
            };
        }
    }

    /// <summary>
    /// Carries the digest, nonce and Created values from CreatePasswordDigest into the request
    /// templates by name.
    /// </summary>
    private class OnvifPasswordDigestInfo(string passwordDigest, string nonceBase64, string created) : BaseParserObject
    {
        public override string ParserObjectName => nameof(OnvifPasswordDigestInfo);
        public string PasswordDigest { get; } = passwordDigest;
        public string NonceBase64 { get; } = nonceBase64;
        public string Created { get; } = created;

        public override object GetObjectValue(string key)
        {
            return key switch
            {
                nameof(PasswordDigest) => PasswordDigest,
                nameof(NonceBase64) => NonceBase64,
                nameof(Created) => Created,
                _ => base.GetObjectValue(key)
            };
        }
    }

    /// <summary>
    /// Alert body serialized into the Resource of OnvifAlert messages; Timestamp defaults to the
    /// creation time in UTC.
    /// </summary>
    public class OnvifAlert
    {
        public string Id { get; set; }
        public string Description { get; set; }
        public DateTime Timestamp { get; set; } = DateTime.UtcNow;
    }

    #endregion Run Alert Logic

    #region Health Check

    /// <summary>
    /// No Onvif-specific entries are added; the collected state is returned unchanged.
    /// </summary>
    protected override async Task<ConcurrentDictionary<string, HealthCheckState>> FinalizeBuildingHealthCheckStateAsync(ConcurrentDictionary<string, HealthCheckState> state)
    {
        return state;
    }

    #endregion

    #region Protocol Instance Registration

    protected override BaseClusterSettingsNG GetClusterSettingsFromClusterRoleChangeMessage(InputNG msg)
    {
        throw new NotImplementedException();
    }

    protected override Task<bool> TryChangeClusterRoleAsync(BaseClusterSettingsNG newClusterSettings, ClusterPaRole previousRole)
    {
        throw new NotImplementedException();
    }

    protected override Task<InputNG> ProcessAssignedDeviceChangeAsync(ClusterAssignedDeviceInfoMessage assignedDeviceInfo)
    {
        throw new NotImplementedException();
    }

    protected override async Task<InputNG> UpdateFileStoreRootCertificateForProtocolInstanceAsync(InputNG msg, OnvifApi apiDefinitions)
    {
        throw new NotImplementedException();
    }

    protected override async Task<InputNG> UpdateConnectRootCertificateForProtocolInstanceAsync(InputNG msg, OnvifApi apiDefinitions)
    {
        throw new NotImplementedException();
    }

    /// <summary>
    /// Reads the RegisterAPISettings list from the initialize message as OnvifSettings;
    /// ValidateAndAddInstanceCredentialsDuringInitializationAsync checks the result's type.
    /// </summary>
    protected override object GetRegistrationSettingsFromInitializeMessage(InitializeProtocolMessage initializeMsg, InputNG msg)
    {
        return initializeMsg?.GetAndDeserializeListOfSerializedItemsAs<OnvifSettings>("RegisterAPISettings");
    }

    // ReSharper disable once RedundantOverriddenMember
    protected override BaseClusterSettingsNG GetClusterSettingsFromInitializeMessage(InitializeProtocolMessage initializeMsg, InputNG msg)
    {
        // Not Supported in Onvif for now
        return default;
    }

    /// <summary>
    /// Registers each settings entry under its IP address and with the rate limiter, without
    /// contacting the devices. Anything other than a List&lt;OnvifSettings&gt;, including null, is
    /// reported as having nothing to register.
    /// </summary>
    protected override async Task<AddInstanceCredentialsResult> ValidateAndAddInstanceCredentialsDuringInitializationAsync(InputNG msg, OnvifApi apiDefinitions, object registrationSettings)
    {
        var result = new AddInstanceCredentialsResult();

        if (registrationSettings is not List<OnvifSettings> onvifSettings)
        {
            result.NoInstancesToRegister = true;
            return result;
        }
        result.InstancesHaveValidFormat = true;

        // Initialize all instances on this API
        foreach (var instanceSettings in onvifSettings)
        {
            // Update settings
            OnvifStateObject.Instance.AddOrUpdateSettings(msg.ApiId, instanceSettings.ApiIpAddress, instanceSettings);

            // Invoke rate limiter API Register
            OnvifStateObject.Instance.RateLimitingModule.OnApiInstanceRegister(msg.ApiId, instanceSettings.ApiIpAddress, apiDefinitions.RateLimitingOptions);
        }

        return result;
    }

    protected override async Task FinalizeInitializingProtocolAsync(InputNG msg, OnvifApi apiDefinitions, object registrationSettings, BaseClusterSettingsNG clusterSettings)
    {
    }

    /// <summary>
    /// Returns null when the message has no Settings node; otherwise deserializes it with the
    /// handler's JSON options.
    /// </summary>
    protected override SettingsNG GetRegistrationSettingsFromRegistrationMessage(InputNG msg, OnvifApi apiDefinitions)
    {
        var settings = msg.GetValue<JsonNode>("Settings");
        return settings is null ? null : System.Text.Json.JsonSerializer.Deserialize<OnvifSettings>(settings, JsonSerializerOptions);
    }

    /// <summary>
    /// A registration is valid only if the device answers a GetDeviceInformation request made with
    /// these settings.
    /// </summary>
    protected override async Task<bool> ValidateRegistrationAsync(InputNG msg, OnvifApi apiDefinitions, SettingsNG registrationSettings)
    {
        var discoverDeviceResponse = await DiscoverDeviceInternalAsync(msg, apiDefinitions, registrationSettings).ConfigureAwait(false);
        if (discoverDeviceResponse is null || !discoverDeviceResponse.Success)
        {
            Log.Warn("Failed to validate protocol instance registration");
            return false;
        }

        return true;
    }

    /// <summary>
    /// The response resource echoes the registration settings back to the caller.
    /// </summary>
    protected override InputNG FinalizeCreatingRegistrationResponse(InputNG msg, OnvifApi apiDefinitions, SettingsNG registrationSettings, InputNG rmsg)
    {
        rmsg.Resource = System.Text.Json.JsonSerializer.SerializeToNode((OnvifSettings)registrationSettings, JsonSerializerOptions);
        return rmsg;
    }

    /// <summary>
    /// Shared probe used by registration, discovery, alerts, bulk import, connectivity checks and
    /// firmware version lookup. It makes sure a clock delta exists, then sends the first
    /// InitialInfo request (GetDeviceInformation). It returns null when the settings are not
    /// OnvifSettings, the delta cannot be obtained or the request reports failure.
    /// </summary>
    private async Task<OnvifRequestResult> DiscoverDeviceInternalAsync(InputNG msg, OnvifApi apiDefinitions, SettingsNG registrationSettings)
    {
        var onvifSettings = registrationSettings as OnvifSettings;
        if (onvifSettings is null)
        {
            Log.Warn("Registration settings are not of type OnvifSettings");
            return null;
        }

        var onvifMsg = apiDefinitions.GetMessageDefinition(RequestProcessingFlag.InitialInfo);
        // Expects an InitialInfo definition with at least one request.
        var getDeviceInformationRequest = onvifMsg.Requests.First();

        // First request required to calculate device timestamp delta
        var deviceServiceEndpoint = await GetOrUpdateCurrentDeviceSystemDateAndTimeDeltaAsync(apiDefinitions, onvifSettings).ConfigureAwait(false);
        // The value returned above is the clock delta, which PerformRequestAsync uses to timestamp
        // the password digest.
        if (deviceServiceEndpoint is null)
        {
            return null;
        }

        var response = await PerformRequestAsync(msg, onvifSettings, getDeviceInformationRequest, deviceServiceEndpoint).ConfigureAwait(false);
        if (!response.Success)
        {
            Log.Warn($"Failed to get device information for device {onvifSettings.ApiIpAddress}");
            return null;
        }

        Log.Info($"Successfully discovered device with IP address {onvifSettings.ApiIpAddress}");
        return response;
    }

    protected override async Task FinalizeUnregistrationAsync(InputNG msg, OnvifApi apiDefinitions, SettingsNG removedSettings)
    {
    }

    /// <summary>
    /// Probes an already registered instance and queues it for the next NewDevices message under
    /// the request's ApiInstanceId; an instance with no stored settings is an error.
    /// </summary>
    protected override async Task<InputNG> ProcessDiscoverDevicesAsync(InputNG msg, OnvifApi apiDefinitions)
    {
        var settings = OnvifStateObject.Instance.GetSettings(msg.ApiId, msg.ApiInstanceId);
        if (settings is null)
        {
            return Error($"Failed to get settings for API {msg.ApiId} and API instance {msg.ApiInstanceId}", logError: true);
        }

        var discoverDeviceResponse = await DiscoverDeviceInternalAsync(msg, apiDefinitions, settings).ConfigureAwait(false);
        if (discoverDeviceResponse is null || !discoverDeviceResponse.Success)
        {
            return Error("Failed to validate protocol instance registration", logError: true);
        }

        // The stack is created on first use and removed again by the push loop.
        var batch = NewDeviceBatchesByApiInstanceId.GetOrAdd(msg.ApiInstanceId, _ => []);
        var discoveredDevice = GetDiscoveredDeviceFromGetDeviceInformationResponse(msg.ApiId, discoverDeviceResponse);
        batch.Push(discoveredDevice);

        return Success("Successfully validated protocol instance registration");
    }

    private static DiscoveredDevice GetDiscoveredDeviceFromGetDeviceInformationResponse(string apiId, OnvifRequestResult response)
    {
        var getDeviceInformationResponse = response.ResponseBody.Element("GetDeviceInformationResponse");

        var serialNumberStr = getDeviceInformationResponse.Element("SerialNumber").Value;
        var manufacturerStr = getDeviceInformationResponse.Element("Manufacturer").Value;
        var modelStr = getDeviceInformationResponse.Element("Model").Value;

        var discoveredDevice = new DiscoveredDevice(serialNumberStr, $"{manufacturerStr}@@{modelStr}@@1")
        {
            ApiId = apiId
        };

        return discoveredDevice;
    }

    #endregion Protocol Instance Registration

    #region Search New Devices

    /// <summary>
    /// Validates the credential lists and starts the search in the background, answering right
    /// away; the outcome arrives later as ApiRegistered and NewDevices messages.
    /// </summary>
    protected override async Task<InputNG> ProcessSearchNewDevicesAsync(InputNG msg, OnvifApi apiDefinitions)
    {
        // Both fields are comma-separated, trimmed, stripped of empty entries and paired by
        // position: admin, root with pw1,pw2 gives (admin, pw1) and (root, pw2).
        string[] usernames = msg.GetValue<string>("OnvifUsernames").Split(",", StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        string[] passwords = msg.GetValue<string>("OnvifPasswords").Split(",", StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        // Counts are compared after empty entries are removed, so admin,,root with pw1,pw2 passes.
        if (usernames.Length != passwords.Length)
        {
            return Error("Number of usernames and passwords must match", logError: true);
        }

        Log.Debug("Getting message definition for SearchNewDevices");
        var messageDefinition = apiDefinitions.GetMessageDefinition(RequestProcessingFlag.InitialInfo);
        if (messageDefinition is null)
        {
            return Error($"Failed to find {RequestProcessingFlag.InitialInfo} message definition", logError: true);
        }

        // Runs in the background; exceptions inside the search are not reported back in this
        // response.
        _ = Task.Run(async () => await ProcessSearchNewDevicesInternalAsync(msg, apiDefinitions, messageDefinition, usernames, passwords).ConfigureAwait(false));

        return Success("Started search for new devices");
    }

    /// <summary>
    /// Runs the three discovery probes at once and merges the replies by IP address. It then works
    /// through the found devices in parallel, trying every credential pair in order until
    /// GetDeviceInformation succeeds. A success stores the settings, sends ApiRegistered and queues
    /// the device for NewDevices; devices that no pair unlocks are ignored.
    /// </summary>
    private async Task ProcessSearchNewDevicesInternalAsync(InputNG msg, OnvifApi apiDefinitions, OnvifMessage messageDefinition, string[] usernames, string[] passwords)
    {
        var getDeviceInformationRequest = messageDefinition.Requests.FirstOrDefault();
        var numberOfFoundDevices = 0;

        // Perform ONVIF WS, Bonjour, and SUNAPI discoveries in parallel
        var discoveryResults = await Task
            .WhenAll(
                PerformOnvifWsDiscoverySearchAsync(SearchDeviceTimeoutSeconds),
                PerformBonjourDiscoverySearchAsync(SearchDeviceTimeoutSeconds),
                PerformSunapiDiscoverySearchAsync(SearchDeviceTimeoutSeconds))
            .ConfigureAwait(false);

        // Merge results from all three protocols, combining devices with the same IP address
        var foundDevicesByAddress = new Dictionary<IPAddress, DiscoveryDevice>();

        // When the same IP answers several probes, the first entry seen absorbs the later ones
        // through MergeWith, so each address gets one registration attempt.
        foreach (var device in discoveryResults.SelectMany(x => x))
        {
            if (foundDevicesByAddress.TryGetValue(device.Address, out var existingDevice))
            {
                // Merge device from other protocol into existing device
                existingDevice.MergeWith(device);
            }
            else
            {
                foundDevicesByAddress.TryAdd(device.Address, device);
            }
        }

        var searchDeviceTasks = new List<Task>(foundDevicesByAddress.Count);
        foreach (var foundDevice in foundDevicesByAddress.Values)
        {
            var addNewDevicesTask = Task.Run(async () =>
            {
                var ipAddr = foundDevice.Address.ToString();
                // Looks up existing settings by MAC or IP. A match at the same IP means the device
                // is already registered and is skipped; a match at another IP is treated as the
                // device having moved, and it is registered again at the new address.
                var existingSetting = OnvifStateObject.Instance.FindSettingsByMacAddrOrIp(apiDefinitions.Id, foundDevice.MacAddress, ipAddr);
                if (existingSetting is not null)
                {
                    if (existingSetting.ApiIpAddress == ipAddr)
                    {
                        Log.Debug($"Device with MAC {foundDevice.MacAddress} already registered at {ipAddr}");
                        return;
                    }
                    else
                    {
                        Log.Debug($"Device with MAC {foundDevice.MacAddress} was registered at {existingSetting.ApiIpAddress} but will now be registered at {ipAddr}");
                    }
                }

                // Zip pairs the lists by index; the loop stops at the first pair that works.
                foreach (var (username, password) in usernames.Zip(passwords))
                {
                    // HTTPS is used when discovery reported it available, and the discovered MAC
                    // is stored so a later search can match this device if its IP changes.
                    var deviceSettings = new OnvifSettings
                    {
                        ApiIpAddress = ipAddr,
                        ApiKey = username,
                        ApiSecret = password,
                        UseHttps = foundDevice.HttpsAvailable,
                        MacAddr = foundDevice.MacAddress
                    };

                    // First request required to calculate device timestamp delta
                    var deviceServiceEndpoint = await GetOrUpdateCurrentDeviceSystemDateAndTimeDeltaAsync(apiDefinitions, deviceSettings).ConfigureAwait(false);
                    // Fresh settings have no cached delta, so each credential attempt first
                    // requests the device time.
                    if (deviceServiceEndpoint is not null)
                    {
                        var response = await PerformRequestAsync(InputNG.Dummy, deviceSettings, getDeviceInformationRequest, deviceServiceEndpoint).ConfigureAwait(false);
                        if (response.Success)
                        {
                            // Interlocked because the device tasks run concurrently and share this
                            // counter.
                            Interlocked.Increment(ref numberOfFoundDevices);

                            // Stored under the IP address before ApiRegistered is sent, so the
                            // instance's settings exist when that message is handled.
                            OnvifStateObject.Instance.AddOrUpdateSettings(apiDefinitions.Id, deviceSettings.ApiIpAddress, deviceSettings);

                            var apiRegisteredPaMsg = new InputNG("ApiRegistered", ConnectionInfo.Default)
                            {
                                TransactionId = TransactionHelper.GetTransactionId(),
                                ApiId = apiDefinitions.Id,
                                ApiInstanceId = foundDevice.Address.ToString(),
                                Resource = System.Text.Json.JsonSerializer.SerializeToNode(deviceSettings, JsonSerializerOptions),
                            };
                            SendToServerConnectionHandler(apiRegisteredPaMsg, this);

                            // There is a small delay between sending an NewDevicesDetected PA custom alert and the API registered event.
                            // The result is that TE ui would delete an item in the last received PA custom alert because it's not found
                            // yet in the cached discovery result.
                            await Task.Delay(NewDevicesMessageDelayMs).ConfigureAwait(false);

                            // Keyed by the device IP, the same value sent as ApiInstanceId in
                            // ApiRegistered.
                            var batch = NewDeviceBatchesByApiInstanceId.GetOrAdd(foundDevice.Address.ToString(), _ => []);
                            var discoveredDevice = GetDiscoveredDeviceFromGetDeviceInformationResponse(msg.ApiId, response);
                            batch.Push(discoveredDevice);
                            break; // Go to next device that was found
                        }
                    }
                }
            }, cancellationToken: MainHandlerCts.Token);

            searchDeviceTasks.Add(addNewDevicesTask);
        }

        // Waits for every device task before logging the total.
        await Task.WhenAll(searchDeviceTasks).ConfigureAwait(false);
        Log.Info($"Found {numberOfFoundDevices} ONVIF devices during search");
    }

    /// <summary>
    /// Each probe catches its own exceptions and returns an empty list, so one failing protocol
    /// does not stop Task.WhenAll from merging the others.
    /// </summary>
    private async Task<List<DiscoveryDevice>> PerformOnvifWsDiscoverySearchAsync(int timeoutSeconds)
    {
        try
        {
            Log.Debug("Running ONVIF search probe");
            var foundDevices = await OnvifSearchProber.SearchWithProbeAsync(timeoutSeconds, MainHandlerCts.Token).ConfigureAwait(false);
            Log.Info($"Found {foundDevices.Count} ONVIF devices");
            return foundDevices;
        }
        catch (Exception ex)
        {
            Log.Error("Failed to perform ONVIF WS discovery", ex);
            return new List<DiscoveryDevice>();
        }
    }

    private async Task<List<DiscoveryDevice>> PerformBonjourDiscoverySearchAsync(int timeoutSeconds)
    {
        try
        {
            Log.Debug("Running Bonjour search probe");
            // Searches only the service types listed in BonjourServiceSearchTypes.
            var foundDevices = await BonjourDiscoverer.DiscoverServicesAsync(timeoutSeconds, serviceTypes: BonjourServiceSearchTypes, MainHandlerCts.Token);
            Log.Info($"Found {foundDevices.Count} Bonjour devices");
            return foundDevices;
        }
        catch (Exception ex)
        {
            Log.Error($"Failed to perform Bonjour discovery for services: {string.Join(",", BonjourServiceSearchTypes)}", ex);
            return new List<DiscoveryDevice>();
        }
    }

    private async Task<List<DiscoveryDevice>> PerformSunapiDiscoverySearchAsync(int timeoutSeconds)
    {
        try
        {
            Log.Debug("Running SUNAPI search probe");
            var foundDevices = await SunapiDiscoverer.DiscoverAsync(timeoutSeconds, MainHandlerCts.Token);
            Log.Info($"Found {foundDevices.Count} SUNAPI devices");
            return foundDevices;
        }
        catch (Exception ex)
        {
            Log.Error("Failed to perform SUNAPI discovery", ex);
            return new List<DiscoveryDevice>();
        }
    }

    /// <summary>
    /// Every 3 s, takes each queued stack out of NewDeviceBatchesByApiInstanceId and sends its
    /// devices as NewDevices messages. NewDeviceHelper may split one stack into several messages
    /// built by BuildNewDevicesMessage. Errors are logged and the loop continues on the next tick.
    /// </summary>
    private async Task PushNewDevicesAlertInBatchAsync()
    {
        while (await PushNewDevicesAlertTimer.WaitForNextTickAsync().ConfigureAwait(false))
        {
            try
            {
                if (NewDeviceBatchesByApiInstanceId.IsEmpty)
                {
                    continue;
                }

                // Keys of a ConcurrentDictionary is a snapshot, so instances added during this
                // pass wait for the next tick.
                var apiInstanceIds = NewDeviceBatchesByApiInstanceId.Keys;
                foreach (var apiInstanceId in apiInstanceIds)
                {
                    // Early break if something went wrong and this API instance is not found
                    if (!NewDeviceBatchesByApiInstanceId.TryRemove(apiInstanceId, out var batch))
                    {
                        continue;
                    }

                    if (batch.IsEmpty)
                    {
                        continue;
                    }

                    // The value 600 is passed to the helper as given; a null result means there is
                    // nothing to send for this instance.
                    var inputsToSend = NewDeviceHelper.GetAndBatchNewDeviceMessages(batch, apiInstanceId, BuildNewDevicesMessage, 600);
                    if (inputsToSend is null)
                    {
                        continue;
                    }

                    foreach (var inputToSend in inputsToSend)
                    {
                        SendToServerConnectionHandler(inputToSend, this);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("Exception trying to send NewDevices messages", ex);
            }
        }
    }

    /// <summary>
    /// Serializes the devices into a NewDevices JSON array with a new transaction id;
    /// NewDeviceHelper uses it as the message factory.
    /// </summary>
    private static InputNG BuildNewDevicesMessage(string apiId, string apiInstanceId, IEnumerable<DiscoveredDevice> devices)
    {
        return new InputNG("NewDevices", ConnectionInfo.Default, ConnectionStatusEvent.ConnectedMessage)
        {
            NewDevices = System.Text.Json.JsonSerializer.SerializeToNode(devices, JsonSerializerOptions)?.AsArray(),
            TransactionId = TransactionHelper.GetTransactionId(),
            ApiInstanceId = apiInstanceId,
            ApiId = apiId,
        };
    }
    #endregion  Search New Devices

    #region Bulk Import New Devices
    /// <summary>
    /// Parses the InputFile CSV into settings and starts the import in the background, replying at
    /// once with the device count. A missing InitialInfo definition, an invalid file or an import
    /// already running is reported as an error.
    /// </summary>
    protected override async Task<InputNG> ProcessBulkImportDevicesAsync(InputNG msg, OnvifApi apiDefinitions)
    {
        IList<OnvifSettings> onvifSettings;
        try
        {
            var messageDefinition = apiDefinitions.GetMessageDefinition(RequestProcessingFlag.InitialInfo);
            if (messageDefinition is null)
            {
                return Error($"Failed to find {RequestProcessingFlag.InitialInfo} message definition for API {apiDefinitions.Id}", logError: true);
            }

            var resource = msg.Resource;
            var fileDef = resource?.SelectToken("InputFile")?.Deserialize<FileType>();
            if (!BulkImportHandler.TryGetSettingsFromCsvFile(fileDef, out onvifSettings, out var errorMsg))
            {
                return Error("Invalid input file: " + errorMsg, logError: true);
            }

            // Check if another import is running synchronously
            if (BulkImportDevicesSemaphore.CurrentCount == 0)
            {
                // CurrentCount 0 means a running import holds the semaphore; this test only lets
                // the request fail early, while the WaitAsync(0) in
                // RegisterAndDiscoverDevicesInBatchAsync keeps imports apart.
                return Error("Unable to start bulk import: an import is already in progress", logError: false);
            }

            _ = Task.Run(async () => await RegisterAndDiscoverDevicesInBatchAsync(msg, apiDefinitions, onvifSettings).ConfigureAwait(false));
            return Success($"Started bulk importing of {onvifSettings!.Count} device(s)");
        }
        catch (Exception ex)
        {
            return Error("Exception when bulk importing devices", ex);
        }
    }

    /// <summary>
    /// Registers the settings in batches of BulkImportBatchSize, each batch concurrently. It queues
    /// every discovered device for NewDevices under its IP address, records failed IPs and finally
    /// sends one summary with processed, success and failure figures. The semaphore is released in
    /// finally, also after an exception.
    /// </summary>
    private async Task RegisterAndDiscoverDevicesInBatchAsync(InputNG msg, OnvifApi apiDefinitions, IList<OnvifSettings> allOnvifSettings)
    {
        // Try to enter, skip if another import is already running
        if (!await BulkImportDevicesSemaphore.WaitAsync(0).ConfigureAwait(false))
        {
            Log.Warn("Another bulk import is already in progress");
            return;
        }

        try
        {
            Log.Info($"Bulk importing {allOnvifSettings.Count} device(s)");

            var successCount = 0;
            var processedCount = 0; // Between 0 and allOnvifSettings.Count
            // Chunk keeps input order; for 12 settings the batches hold 5, 5 and 2.
            var batches = allOnvifSettings.Chunk(BulkImportBatchSize);
            var failureApiInstanceIds = new List<string>();
            foreach (var batch in batches)
            {
                // Select is lazy, so no task starts until Task.WhenAll enumerates it below; the
                // delay therefore runs before the batch begins.
                var tasks = batch.Select(settings => Task.Run(async () => await RegisterAndDiscoverDeviceAsync(msg, apiDefinitions, settings).ConfigureAwait(false)));
                await Task.Delay(NewDevicesMessageDelayMs).ConfigureAwait(false);

                var results = await Task.WhenAll(tasks).ConfigureAwait(false);
                // A null device marks a failure; those entries go to the failure list instead.
                foreach (var (apiInstanceId, discoveredDevice) in results.Where(x => x.Item2 is not null))
                {
                    NewDeviceBatchesByApiInstanceId.GetOrAdd(apiInstanceId, _ => []).Push(discoveredDevice);
                    successCount++;
                }

                failureApiInstanceIds.AddRange(results.Where(x => x.Item2 is null).Select(x => x.Item1));

                // Counts every device in the batch, successful or not, so it reaches
                // allOnvifSettings.Count after the last batch.
                processedCount += batch.Length;
                Log.Info($"Bulk importing: progress of {processedCount}/{allOnvifSettings.Count} device(s). Number of devices discovered: {successCount}");
            }

            Log.Info($"Completed bulk importing {allOnvifSettings.Count} device(s). Number of devices discovered: {successCount}");

            var bulkImportFinishedMsg = BuildBulkImportDevicesFinishedMessage(apiDefinitions.Id, processedCount, successCount, failureApiInstanceIds);
            SendToServerConnectionHandler(bulkImportFinishedMsg, this, ConnectionType.None);
        }
        catch (Exception ex)
        {
            Log.Error($"Exception bulk importing of {allOnvifSettings.Count} devices", ex);
        }
        finally
        {
            BulkImportDevicesSemaphore.Release();
        }
    }

    /// <summary>
    /// Stores the settings and registers with the rate limiter only after the device answers
    /// GetDeviceInformation. A failed probe returns the IP with a null device before anything is
    /// stored; an exception also returns a null device.
    /// </summary>
    private async Task<(string ApiInstanceId, DiscoveredDevice)> RegisterAndDiscoverDeviceAsync(InputNG msg, OnvifApi apiDefinitions, OnvifSettings settings)
    {
        try
        {
            var discoverDeviceResponse = await DiscoverDeviceInternalAsync(msg, apiDefinitions, settings).ConfigureAwait(false);
            if (discoverDeviceResponse is null || !discoverDeviceResponse.Success)
            {
                Log.Error($"Fail to register and discover device at {settings.ApiIpAddress}");
                return (settings.ApiIpAddress, null);
            }

            var discoveredDevice = GetDiscoveredDeviceFromGetDeviceInformationResponse(msg.ApiId, discoverDeviceResponse);
            // ApiId is overwritten with apiDefinitions.Id after the device was built from
            // msg.ApiId, so it carries the id of the definitions used.
            discoveredDevice.ApiId = apiDefinitions.Id;

            // Add settings
            OnvifStateObject.Instance.AddOrUpdateSettings(apiDefinitions.Id, settings.ApiIpAddress, settings);

            // Invoke rate limiter API Register
            OnvifStateObject.Instance.RateLimitingModule.OnApiInstanceRegister(apiDefinitions.Id, settings.ApiIpAddress, apiDefinitions.RateLimitingOptions);

            var apiRegisteredPaMsg = new InputNG("ApiRegistered", ConnectionInfo.Default)
            {
                TransactionId = TransactionHelper.GetTransactionId(),
                ApiId = apiDefinitions.Id,
                ApiInstanceId = settings.ApiIpAddress,
                Resource = System.Text.Json.JsonSerializer.SerializeToNode(settings, JsonSerializerOptions),
            };
            SendToServerConnectionHandler(apiRegisteredPaMsg, this);

            return (settings.ApiIpAddress, discoveredDevice);
        }
        catch (Exception ex)
        {
            Log.Error($"Exception when registering device at {settings.ApiIpAddress}", ex);
        }

        return (settings.ApiIpAddress, null);
    }
    #endregion

    #region Device Connectivity
    /// <summary>
    /// Starts a connectivity check of every stored device in the background; the CurrentCount test
    /// only rejects a request early while a check holds the semaphore.
    /// </summary>
    protected override async Task<InputNG> ProcessCheckDevicesConnectivityAsync(InputNG msg, OnvifApi apiDef)
    {
        if (CheckConnectivitySemaphore.CurrentCount == 0)
        {
            return Error("Unable to check device connectivity: Another device connectivity check is already in progress");
        }

        _ = Task.Run(async () => await RunDeviceConnectivityCheckAsync(msg, apiDef).ConfigureAwait(false));

        return Success("Device connectivity check started");
    }

    /// <summary>
    /// Probes all stored settings concurrently with the GetDeviceInformation probe and sends one
    /// update listing the online and offline IP addresses.
    /// </summary>
    private async Task RunDeviceConnectivityCheckAsync(InputNG msg, OnvifApi apiDef)
    {
        if (!await CheckConnectivitySemaphore.WaitAsync(0).ConfigureAwait(false))
        {
            Log.Warn("Another device connectivity check is already in progress");
            return;
        }

        try
        {
            // GetAllSettings takes no API id, and the resulting lists are reported under
            // apiDef.Id.
            var settingsList = OnvifStateObject.Instance.GetAllSettings();

            if (settingsList.Count == 0)
            {
                Log.Info("There is no device to check connectivity.");
                return;
            }

            Log.Info($"Checking connectivity for {settingsList.Count} devices");
            var deviceConnectedResults = await Task.WhenAll(settingsList.Select(async settings => await CheckDeviceConnectivityInternalAsync(msg, apiDef, settings).ConfigureAwait(false)))
                .ConfigureAwait(false);
            var onlineDevices = deviceConnectedResults.Where(x => x.IsConnected).Select(x => x.Settings.ApiIpAddress).ToList();
            var offlineDevices = deviceConnectedResults.Where(x => !x.IsConnected).Select(x => x.Settings.ApiIpAddress).ToList();

            Log.Info($"Device connectivity check finished. Online: {onlineDevices.Count}, offline: {offlineDevices.Count}");

            var updateMsg = PACustomAlertHelper.BuildDeviceConnectivityUpdateMessage(apiDef.Id, onlineDevices, offlineDevices);
            SendToServerConnectionHandler(updateMsg, this, ConnectionType.None);
        }
        catch (Exception ex)
        {
            Log.Error("Exception when running device connectivity check", ex);
        }
        finally
        {
            CheckConnectivitySemaphore.Release();
        }
    }

    /// <summary>
    /// A device counts as connected only if the probe returns a successful response; a null result
    /// counts as offline.
    /// </summary>
    private async Task<(OnvifSettings Settings, bool IsConnected)> CheckDeviceConnectivityInternalAsync(InputNG msg, OnvifApi apiDef, OnvifSettings settings)
    {
        var discoverDeviceResponse = await DiscoverDeviceInternalAsync(msg, apiDef, settings).ConfigureAwait(false);
        return (settings, discoverDeviceResponse?.Success == true);
    }

    #endregion

    #region Device Actions

    /// <summary>
    /// Firmware updates answer at once with a started or error message. Every other action runs its
    /// requests in the background, returns null here and sends its result later through
    /// SendDeviceActionResponseAsync.
    /// </summary>
    protected override async Task<InputNG> ProcessDeviceActionAsync(InputNG msg, OnvifApi apiDefinitions, OnvifMessage messageDefinition)
    {
        var settings = OnvifStateObject.Instance.GetSettings(msg.ApiId, msg.ApiInstanceId);
        if (settings is null)
        {
            return Error($"Failed to get settings for API {msg.ApiId} and API instance {msg.ApiInstanceId}", logError: true);
        }

        if (messageDefinition.RequestProcessing == RequestProcessingFlag.UpdateFirmware)
        {
            return ProcessUpdateFirmware(msg, apiDefinitions, messageDefinition, settings);
        }
        else
        {
            _ = Task.Run(async () =>
            {
                var resultMsg = await ProcessDeviceActionInternalAsync(msg, apiDefinitions, messageDefinition, settings).ConfigureAwait(false);
                await SendDeviceActionResponseAsync(resultMsg, msg).ConfigureAwait(false);
            });

            return null;
        }
    }

    /// <summary>
    /// Sends every request of the definition in order with the cached clock delta and stores each
    /// successful response's first element under its SuccessResponseMessageKey. If none succeeded
    /// it returns an error; otherwise it returns the SuccessMessageResponseId message, with a JSON
    /// body built from the stored elements when the definition asks for one.
    /// </summary>
    private async Task<InputNG> ProcessDeviceActionInternalAsync(InputNG msg, OnvifApi apiDefinitions, OnvifMessage messageDefinition, OnvifSettings settings)
    {
        try
        {
            var deviceTimeDelta = await GetOrUpdateCurrentDeviceSystemDateAndTimeDeltaAsync(apiDefinitions, settings).ConfigureAwait(false);
            if (deviceTimeDelta is null)
            {
                return Error("Failed to get device system date and time", logError: false);
            }

            var numRequestsProcessed = 0;

            var resultElementDictByResponseId = new Dictionary<string, XObject>(messageDefinition.Requests.Count);

            var overallResult = new OnvifRequestResult { Success = true };

            foreach (var requestResponseDefinition in messageDefinition.Requests)
            {
                Log.Debug($"Processing device action to {settings.ApiIpAddress}, trid {msg.TransactionId} with request ID {requestResponseDefinition.Id} ({++numRequestsProcessed}/{messageDefinition.Requests.Count})");

                var result = await PerformRequestAsync(msg, settings, requestResponseDefinition, deviceTimeDelta).ConfigureAwait(false);

                // Timeout and protocol error flags are OR-ed across requests, and one failed
                // request marks the whole action failed even if later requests succeed.
                overallResult.Timeout |= result.Timeout;
                overallResult.ProtocolError |= result.ProtocolError;

                if (!result.Success)
                {
                    overallResult.Success = false;
                }
                else
                {
                    // When two requests share a key, only the later element is kept.
                    resultElementDictByResponseId[requestResponseDefinition.SuccessResponseMessageKey] = result.ResponseBody.FirstElement();
                }
            }

            // deviceConnectedFlag is null here, so the event is DeviceActionSuccess when all
            // requests succeeded, otherwise ProtocolLevelError, Timeout or None, checked in that
            // order.
            var connectionStatusEvent = CalculateConnectionStatusEvent(overallResult.Success, null, overallResult.Timeout, overallResult.ProtocolError);
            // With partial success the success message id is still used, while the status event
            // reflects the failed requests.
            if (resultElementDictByResponseId.Count == 0)
            {
                return Error("No requests completed successfully", connectionStatusEvent);
            }

            // Populate the response body (if requested)...
            JsonObject jsonObject = null;
            if (messageDefinition.PopulateResponseBody)
            {
                jsonObject = new JsonObject();
                foreach (var (responseId, element) in resultElementDictByResponseId)
                {
                    // omitRootObject drops the element's own name, so <R><A>1</A></R> becomes
                    // {"A":"1"}, which is stored under the response key.
                    var elementJson = JsonConvert.SerializeXNode(element, Newtonsoft.Json.Formatting.None, omitRootObject: true);
                    jsonObject.Add(responseId, JsonNode.Parse(elementJson));
                }
            }

            return new InputNG(messageDefinition.SuccessMessageResponseId, connectionStatusEvent)
            {
                Resource = jsonObject,
                TransactionId = msg.TransactionId,
                ApiId = msg.ApiId,
                ApiInstanceId = msg.ApiInstanceId,
            };
        }
        catch (Exception ex)
        {
            return Error("Exception when processing device action", ex);
        }
    }

    /// <summary>
    /// Returns the cached delta when present, so only the first call for a settings object contacts
    /// the device.
    /// </summary>
    private async Task<TimeSpan?> GetOrUpdateCurrentDeviceSystemDateAndTimeDeltaAsync(OnvifApi apiDefinitions, OnvifSettings settings)
    {
        return settings.DeviceTimeDelta ?? await UpdateCurrentDeviceSystemDateAndTimeDeltaAsync(apiDefinitions, settings).ConfigureAwait(false);
    }

    /// <summary>
    /// Always asks the device. The cache is overwritten only on success, so after a failed request
    /// the settings keep the old delta while this returns null.
    /// </summary>
    private async Task<TimeSpan?> UpdateCurrentDeviceSystemDateAndTimeDeltaAsync(OnvifApi apiDefinitions, OnvifSettings settings)
    {
        var deviceTimeDelta = await RequestDeviceSystemDateAndTimeDeltaAsync(apiDefinitions, settings).ConfigureAwait(false);
        if (deviceTimeDelta is null)
        {
            Log.Warn($"Failed to get device system date and time for device {settings.ApiIpAddress}");
        }
        else
        {
            settings.DeviceTimeDelta = deviceTimeDelta;
        }

        return deviceTimeDelta;
    }

    /// <summary>
    /// Computes the device clock minus local UTC, with local time sampled after the response
    /// arrives: device 10:00:30 and local 10:00:00 give +30 s. Seconds are the finest unit read
    /// from the device, and network delay is not subtracted.
    /// </summary>
    private async Task<TimeSpan?> RequestDeviceSystemDateAndTimeDeltaAsync(OnvifApi apiDefinitions, OnvifSettings settings)
    {
        var onvifMsg = apiDefinitions.GetMessageDefinition(RequestProcessingFlag.DeviceTime);
        if (onvifMsg is null)
        {
            Log.Error("Failed to find message definition to get device system date and time");
            return null;
        }

        Log.Debug($"Getting device system date and time from device {settings.ApiIpAddress}");
        var messageDefinition = onvifMsg.Requests.First();
        // Passes a null delta because this is the request that produces the delta.
        var systemDateResult = await PerformRequestAsync(InputNG.Dummy, settings, messageDefinition, null).ConfigureAwait(false);
        if (systemDateResult is null || !systemDateResult.Success)
        {
            return null;
        }

        var timeAfter = DateTime.UtcNow;
        // Takes the first child of the first body element, the device's date-time block.
        var systemDateTimeElement = systemDateResult.ResponseBody.FirstElement().FirstElement();
        // Renamed so the root element name matches the one XmlSerializer expects for
        // Client.SystemDateTime.
        systemDateTimeElement.Name = "SystemDateTime";
        var systemUtcDateTime = XmlDeserialize<Client.SystemDateTime>(systemDateTimeElement).UTCDateTime;
        // Rebuilt from the UTCDateTime date and time parts; the result has unspecified kind, which
        // the subtraction below ignores.
        var systemDateTime = new DateTime(systemUtcDateTime.Date.Year, systemUtcDateTime.Date.Month, systemUtcDateTime.Date.Day, systemUtcDateTime.Time.Hour,
            systemUtcDateTime.Time.Minute, systemUtcDateTime.Time.Second);
        var delta = systemDateTime - timeAfter;
        return delta;
    }

    /// <summary>
    /// Builds and sends one request. The message, settings, optional payload, pull point info and,
    /// when authentication is required, a fresh password digest become parser objects that
    /// OnvifDataParser uses to fill the URL and envelope templates. The transport timeout comes
    /// from the message's transaction expiry. On failure a warning with any fault reason is logged,
    /// and the connection's result is returned as is.
    /// </summary>
    private async Task<OnvifRequestResult> PerformRequestAsync(InputNG msg, OnvifSettings settings, OnvifRequestResponse requestResponseDefinition, TimeSpan? deviceTimeDelta, OnvifPullPointInfo pullPointInfo = null)
    {
        var payload = OnvifResourcePayload.Create(msg);

        var paramsList = new List<BaseParserObject>(4) { msg, settings };
        if (payload is not null)
        {
            paramsList.Add(payload);
        }

        if (pullPointInfo is not null)
        {
            paramsList.Add(pullPointInfo);
        }

        if (requestResponseDefinition.RequiresAuthentication)
        {
            // A new nonce and Created time are made for every request, shifted by the delta so the
            // device sees a time on its own clock.
            var onvifPasswordDigest = CreatePasswordDigest(settings.ApiSecret, deviceTimeDelta);
            paramsList.Add(onvifPasswordDigest);
        }

        var endpoint = OnvifDataParser.GetEndpoint(paramsList, requestResponseDefinition.UrlParams, requestResponseDefinition.UrlTemplate);
        var fullMessage = OnvifDataParser.GetFullMessageContents(paramsList, requestResponseDefinition.EnvelopeParams, requestResponseDefinition.EnvelopeTemplate);

        var expiryTimeSpan = OnvifStateObject.Instance.CalculateTransactionTransportTimeout(msg.UnixTransactionExpiryTime);

        var response = await OnvifConnection.PerformRequestAsync(endpoint, fullMessage, requestResponseDefinition.Id, expiryTimeSpan).ConfigureAwait(false);
        if (response is null || !response.Success)
        {
            var messageStr = "Request with ID " + requestResponseDefinition.Id + " " + (string.IsNullOrWhiteSpace(response?.FaultReason) ? "failed" : "faulted: " + response.FaultReason);
            Log.Warn(messageStr);
        }

        return response;
    }

    /// <summary>
    /// Reads file.url, file.sha256Hash and file.size from the resource; the size only appears in
    /// the reply text. One update per device id is allowed: if one is pending or the checker
    /// refuses the device, an error is returned. Otherwise the device is marked pending before the
    /// background upload starts, so a second request arriving meanwhile is rejected.
    /// </summary>
    private InputNG ProcessUpdateFirmware(InputNG msg, OnvifApi apiDef, OnvifMessage msgDef, OnvifSettings settings)
    {
        var fileUrl = (string)msg.Resource["file"]?["url"];
        var fileHash = (string)msg.Resource["file"]?["sha256Hash"];
        var fileSize = (int)msg.Resource["file"]?["size"];
        if (string.IsNullOrWhiteSpace(fileUrl))
        {
            return Error("File url is missing");
        }

        if (string.IsNullOrWhiteSpace(fileHash))
        {
            return Error("File hash is missing");
        }

        var isUpdateAlreadyInProgress = OnvifFirmwareUpdateChecker.UpdateIsPending(msg.DeviceId);
        if (isUpdateAlreadyInProgress || !OnvifFirmwareUpdateChecker.TryAddDeviceToPendingUpdate(msg.DeviceId, msg.DeviceType, msg.ApiId, msgDef, settings))
        {
            return Error("Another firmware update is executing on device");
        }

        _ = Task.Run(async () => await ExecuteUpdateFirmwareActionAsync(msg, apiDef, msgDef, settings, fileUrl, fileHash).ConfigureAwait(false));

        return Success($"Started update firmware action to {settings.ApiIpAddress}, file size: {fileSize}");
    }

    /// <summary>
    /// Runs the update steps in order and stops at the first failure: read the current firmware
    /// version, open the file from the file store, ask the device for an upload URI, upload the
    /// file, wait FirmwareUpdateTimeWaitBeforeCheckMs, then hand the device to the checker for
    /// version polling. Every failure, exceptions included, goes through
    /// OnFirmwareUpdateErroredAsync, which clears the pending entry and sends a failure alert.
    /// </summary>
    private async Task ExecuteUpdateFirmwareActionAsync(InputNG msg, OnvifApi apiDef, OnvifMessage msgDef, OnvifSettings settings, string fileUrl, string fileHash)
    {
        var apiId = msg.ApiId;
        var apiAddress = settings.ApiIpAddress;
        var deviceId = msg.DeviceId;
        var deviceType = msg.DeviceType;

        try
        {
            var currentFwVersion = await GetDeviceFwVersionStringAsync(apiId, msgDef, settings, deviceId).ConfigureAwait(false);
            if (string.IsNullOrEmpty(currentFwVersion))
            {
                await OnFirmwareUpdateErroredAsync(apiId, apiAddress, deviceId, deviceType, "Firmware update failed: Cannot start firmware update because fail to get current firmware version").ConfigureAwait(false);
                return;
            }

            Log.Info($"Updating fw for device {deviceId} @{apiAddress} from {currentFwVersion}.");
            // await using disposes the stream when the method returns, after the upload has
            // finished or failed.
            await using var dataStream = await OnvifStateObject.Instance.FileStoreModule.GetFileAsync(fileUrl, fileHash).ConfigureAwait(false);
            if (dataStream is null)
            {
                await OnFirmwareUpdateErroredAsync(apiId, apiAddress, deviceId, deviceType,
                    $"Firmware update failed: Cannot retrieve firmware from File Store Service to device").ConfigureAwait(false);
                return;
            }

            var filePathOrUri = await StartFirmwareUpdateOnDevice(msg, apiDef, msgDef, settings).ConfigureAwait(false);
            if (string.IsNullOrWhiteSpace(filePathOrUri))
            {
                await OnFirmwareUpdateErroredAsync(apiId, apiAddress, deviceId, deviceType,
                    "Firmware update failed: Request to start firmware update on device is unsuccessful").ConfigureAwait(false);
                return;
            }

            var uploadTransportTimeout = TimeSpan.FromSeconds(OnvifStateObject.Instance.FirmwareUploadTransportTimeoutSec);
            var uploadResult = await OnvifConnection.PerformFileUploadAsync(filePathOrUri, dataStream, uploadTransportTimeout, settings).ConfigureAwait(false);
            if (!uploadResult.Success)
            {
                await OnFirmwareUpdateErroredAsync(apiId, apiAddress, deviceId, deviceType, $"Firmware update failed: {uploadResult.FaultReason}").ConfigureAwait(false);
                return;
            }

            var waitBeforeCheckMs = OnvifStateObject.Instance.FirmwareUpdateTimeWaitBeforeCheckMs;
            Log.Debug($"Uploaded firmware to device {deviceId}. Waiting {waitBeforeCheckMs}ms before checking fw version...");
            await Task.Delay(waitBeforeCheckMs).ConfigureAwait(false);

            // From here the checker owns the outcome and reports it through
            // OnFirmwareUpdateCompleted.
            OnvifFirmwareUpdateChecker.StartPollingDeviceFwVersion(deviceId);
        }
        catch (Exception ex)
        {
            await OnFirmwareUpdateErroredAsync(apiId, apiAddress, deviceId, deviceType,
                "Firmware update failed: Exception when executing update firmware action", ex).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Sends the first request of the firmware definition and returns the UploadUri from
    /// StartFirmwareUpgradeResponse, or null when the delta, the request or the element is missing.
    /// </summary>
    private async Task<string> StartFirmwareUpdateOnDevice(InputNG msg, OnvifApi apiDef, OnvifMessage startFirmwareUpdateDef, OnvifSettings settings)
    {
        var startUpdateRequest = startFirmwareUpdateDef.Requests.First();

        var deviceTimeDelta = await GetOrUpdateCurrentDeviceSystemDateAndTimeDeltaAsync(apiDef, settings).ConfigureAwait(false);
        if (deviceTimeDelta is null)
        {
            Log.Warn("Failed to get device system date and time");
            return null;
        }

        var result = await PerformRequestAsync(msg, settings, startUpdateRequest, deviceTimeDelta).ConfigureAwait(false);
        if (result is null || !result.Success)
        {
            Log.Warn("Failed to start firmware upgrade on device");
            return null;
        }

        return result.ResponseBody.Element("StartFirmwareUpgradeResponse")?
            .Element("UploadUri")?.Value;
    }

    /// <summary>
    /// Removes the pending entry first so a new update can be requested for the device, then logs
    /// and sends the failure alert.
    /// </summary>
    private async Task OnFirmwareUpdateErroredAsync(string apiId, string apiAddress, string deviceId, string deviceType,
        string errMsg, Exception ex = null)
    {
        OnvifFirmwareUpdateChecker.RemoveDeviceFromPendingUpdate(deviceId);
        if (ex is not null)
        {
            Log.Error(errMsg, ex);
        }
        else
        {
            Log.Warn(errMsg);
        }

        await SendCustomOnvifAlertToTEAsync(
            apiId,
            apiAddress,
            deviceId,
            deviceType,
            FirmwareUpdateFailedId,
            errMsg).ConfigureAwait(false);
    }

    /// <summary>
    /// Chooses the alert: success wins, then timeout, else failure with the reported version. The
    /// timeout text converts the configured seconds to minutes, so 1800 s is reported as 30
    /// minutes. The alert is sent on a separate task, so the checker's callback returns at once.
    /// </summary>
    private void OnFirmwareUpdateCompleted(BaseFirmwareUpdateChecker<OnvifMessage>.PendingFirmwareUpdateInfo info, bool success,
        bool isTimeout, string actualFw)
    {
        string alertId;
        string alertMessage;
        if (success)
        {
            alertId = FirmwareUpdateSuccessId;
            alertMessage = $"Executed firmare update successfully. Current firmware is {actualFw}.";
        }
        else if (isTimeout)
        {
            alertId = FirmwareUpdateFailedId;
            var totalFwUpdateTime = TimeSpan.FromSeconds(OnvifStateObject.Instance.FirmwareUpdateVersionCheckTimeoutInSeconds);
            alertMessage = $"Executed firmare update but device has not responded after {totalFwUpdateTime.TotalMinutes} minutes.";
        }
        else
        {
            alertId = FirmwareUpdateFailedId;
            alertMessage = $"Executed firmware update failed. Current firmware is {actualFw}.";
        }

        _ = Task.Run(async () => await SendCustomOnvifAlertToTEAsync(
            info.ApiId,
            info.Settings.ApiIpAddress,
            info.DeviceId,
            info.DeviceType,
            alertId,
            alertMessage
        ).ConfigureAwait(false));
    }

    /// <summary>
    /// Used by the update flow and by the checker: probes the device with GetDeviceInformation and
    /// returns FirmwareVersion, or null when the probe fails or the element is absent. The settings
    /// are cast to OnvifSettings, so a settings object of another type throws InvalidCastException.
    /// </summary>
    private async Task<string> GetDeviceFwVersionStringAsync(string apiId, OnvifMessage msgDef, SettingsNG settings, string deviceId)
    {
        var apiDef = OnvifStateObject.Instance.GetApiDefinitions<OnvifApi>(apiId);
        var deviceFwResponse = await DiscoverDeviceInternalAsync(InputNG.Dummy, apiDef, (OnvifSettings)settings).ConfigureAwait(false);
        return deviceFwResponse is not null && deviceFwResponse.Success ? deviceFwResponse.ResponseBody.Element("GetDeviceInformationResponse")?.Element("FirmwareVersion")?.Value : null;
    }

    /// <summary>
    /// Wraps the id and message in an OnvifAlert and sends it directly on TEConnection as an
    /// OnvifAlert message; send errors are logged, not thrown.
    /// </summary>
    private async Task SendCustomOnvifAlertToTEAsync(string apiId,
        string apiInstance,
        string deviceId,
        string deviceType,
        string id,
        string message)
    {
        try
        {
            var onvifMsg = new OnvifAlert
            {
                Id = id,
                Description = message,
                Timestamp = DateTime.UtcNow,
            };

            var msg = new InputNG(OnvifAlertId, ConnectionInfo.Default)
            {
                TransactionId = TransactionHelper.GetTransactionId(),
                DeviceId = deviceId,
                DeviceType = deviceType,
                ApiId = apiId,
                ApiInstanceId = apiInstance,
                Resource = System.Text.Json.JsonSerializer.SerializeToNode(onvifMsg, JsonSerializerOptions)
            };

            TEConnection.Send(msg, this);
            Log.Debug($"Sent custom onvif alert to TE. {message}");
        }
        catch (Exception ex)
        {
            Log.Error("Fail to send custom onvif alert to TE", ex);
        }
    }
    #endregion

    #region Connection Management

    /// <summary>
    /// Keeps the Onvif connection here and passes every other type to the base handler; the cast
    /// throws InvalidCastException if the Onvif-typed connection is not an OnvifConnection.
    /// </summary>
    public override void AddConnection(IConnection connection, ConnectionType type = ConnectionType.None)
    {
        switch (type)
        {
            case ConnectionType.Onvif:
                OnvifConnection = (OnvifConnection)connection;
                break;

            default:
                base.AddConnection(connection, type);
                break;
        }
    }

    public override IConnection GetConnection(ConnectionType type = ConnectionType.None)
    {
        if (type == ConnectionType.Onvif)
        {
            return OnvifConnection;
        }
        return base.GetConnection(type);
    }

    public override void RemoveConnection(ConnectionType type = ConnectionType.None)
    {
        switch (type)
        {
            case ConnectionType.Onvif:
                OnvifConnection = null;
                break;

            default:
                base.RemoveConnection(type);
                break;
        }
    }
    #endregion

    /// <summary>
    /// Produces the WS-Security UsernameToken digest Base64(SHA-1(nonce + created + password)),
    /// together with the Base64 nonce and the Created string that the envelope template sends.
    /// </summary>
    private static OnvifPasswordDigestInfo CreatePasswordDigest(string password, TimeSpan? deviceTimeOffset = null)
    {
        // Create nonce (random 16 UTF-8 bytes)
        var nonceBytes = RandomNumberGenerator.GetBytes(16);

        // Force chars to ASCII
        for (var i = 0; i < nonceBytes.Length; ++i)
        {
            // Clearing values of 128 and above keeps every byte in ASCII, so the UTF-8 string made
            // from the nonce below encodes back to the same bytes that are sent in Base64; a byte
            // of 200 becomes 72.
            if (nonceBytes[i] >= 128)
            {
                nonceBytes[i] = (byte)(nonceBytes[i] - 128);
            }
        }

        var nonceBase64 = Convert.ToBase64String(nonceBytes);

        // Timestamp
        var nowUTC = DateTime.UtcNow;
        if (deviceTimeOffset.HasValue)
        {
            // With a delta of +30 s and a local time of 10:00:00, Created becomes 10:00:30Z on the
            // device's clock.
            nowUTC = nowUTC.AddTicks(deviceTimeOffset.Value.Ticks);
        }

        // Z is not a format specifier here, so it is written literally; the value is UTC because
        // it comes from DateTime.UtcNow.
        var created = nowUTC.ToString("yyyy-MM-ddTHH:mm:ssZ");

        // Create digest requires a base64 decoded nonce
        var buffer = Encoding.UTF8.GetString(nonceBytes) + created + password;
        var hash = SHA1.HashData(Encoding.UTF8.GetBytes(buffer));
        var digest = Convert.ToBase64String(hash);

        return new OnvifPasswordDigestInfo(digest, nonceBase64, created);
    }


    /// <summary>
    /// An explicit device-connected flag decides on its own; otherwise success comes first, then
    /// protocol error, then timeout. A failed request flagged as both timeout and protocol error
    /// yields ProtocolLevelError.
    /// </summary>
    public override ConnectionStatusEvent CalculateConnectionStatusEvent(bool isSuccess, bool? deviceConnectedFlag, bool isTimeout, bool isProtocolError)
    {
        if (deviceConnectedFlag.HasValue)
        {
            return deviceConnectedFlag.Value ? ConnectionStatusEvent.DevicePropertyConnected : ConnectionStatusEvent.DevicePropertyDisconnected;
        }
        if (isSuccess)
        {
            return ConnectionStatusEvent.DeviceActionSuccess;
        }
        if (isProtocolError)
        {
            return ConnectionStatusEvent.ProtocolLevelError;
        }
        if (isTimeout)
        {
            return ConnectionStatusEvent.Timeout;
        }

        return ConnectionStatusEvent.None;
    }

    /// <summary>
    /// Reads the node through an XmlReader; the serializer expects the root element name for T,
    /// which is why RequestDeviceSystemDateAndTimeDeltaAsync renames the element first.
    /// </summary>
    private static T XmlDeserialize<T>(XNode node)
    {
        var xmlSerializer = new XmlSerializer(typeof(T));
        using var reader = node.CreateReader();
        return (T)xmlSerializer.Deserialize(reader)!;
    }
}
