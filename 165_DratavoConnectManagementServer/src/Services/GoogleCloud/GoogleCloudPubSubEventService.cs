/*
 * Builds JSON event payloads for devices and publishes them through the Google Cloud pub/sub
 * service, reporting one result per device through the action result tracker. An action's inputs
 * are flattened into a string map, and its "EventType" input selects either the print-event or the
 * health-event field list. Each field's value comes from a cached device data point, a
 * macro-resolved action argument or a custom evaluator, and fields are written in list order.
 * Per-field rules decide whether a missing value is skipped, written as null or abandons the
 * payload. A tracker records which devices still lack a result so that failures or early exits
 * still send a callback for every device.
 */
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Json;
using Dratavo.Connect.ManagementServer.Cache;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.Services.Actions;
using Dratavo.Connect.ManagementServer.Services.Actions.ActionTracking;
using Dratavo.Connect.ManagementServer.Services.Logging;
using Dratavo.Connect.ManagementServer.Services.Macros;
using Dratavo.Connect.ProtocolDefinitions.Models.Actions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Threading.Tasks;
using Action = Dratavo.Connect.ProtocolDefinitions.Models.Actions.Action;

namespace Dratavo.Connect.ManagementServer.Services.GoogleCloud;

public class GoogleCloudPubSubEventService: IGoogleCloudPubSubEventService
{
    /// <summary>
    /// Fallback logger with the declaring type as its context, used when the external integration
    /// logger yields null.
    /// </summary>
    private static readonly Serilog.ILogger StaticLogger = Serilog.Log.ForContext(System.Reflection.MethodBase.GetCurrentMethod()!.DeclaringType!);
    public GoogleCloudPubSubEventService(
        IGoogleCloudPubSubService googleCloudPubSubService,
        IGoogleCloudPubSubEventCustomPropertyService googleCloudPubSubEventCustomPropertyService,
        ICacheManager cacheManager,
        IMacrosService macrosService,
        IActionResultTracker actionResultTracker,
        IExternalIntegrationLoggerService externalIntegrationLoggerService)
    {
        GoogleCloudPubSubService = googleCloudPubSubService;
        GoogleCloudPubSubEventCustomPropertyService = googleCloudPubSubEventCustomPropertyService;
        CacheManager = cacheManager;
        MacrosService = macrosService;
        ActionResultTracker = actionResultTracker;
        ExternalIntegrationLoggerService = externalIntegrationLoggerService;
        // The external logger is created on first use, so building the service does not call the
        // logger service.
        ExternalLogger = new Lazy<Serilog.ILogger>(()=>
            ExternalIntegrationLoggerService
                .CreateLoggerWithContext<GoogleCloudPubSubEventService>(ExternalIntegrationLoggerType.GoogleCloud));
    }
    private IGoogleCloudPubSubService GoogleCloudPubSubService { get; }
    private IGoogleCloudPubSubEventCustomPropertyService GoogleCloudPubSubEventCustomPropertyService { get; }
    private ICacheManager CacheManager { get; }
    /// <summary>
    /// Read from the cache manager on every access rather than stored.
    /// </summary>
    private ICacheManagerDevice CacheManagerDevice => CacheManager.GetCacheManagerDevice();
    private IMacrosService MacrosService { get; }
    private IActionResultTracker ActionResultTracker { get; }
    private IExternalIntegrationLoggerService ExternalIntegrationLoggerService { get; }
    private Lazy<Serilog.ILogger> ExternalLogger { get; }
    private Serilog.ILogger Log => ExternalLogger.Value ?? StaticLogger;

    /// <summary>
    /// Describes one JSON field: where its value comes from, and what to do when none is found.
    /// IsOptional omits the key, UseNullDefaultValue writes JSON null, and otherwise the whole
    /// payload is abandoned. Only IsLoggable fields are copied into the log summary.
    /// </summary>
    private record struct EventPropertyInfo(
        string JsonKey,
        string? PropertyReference,
        PropertySource PropertySource = PropertySource.DataPoint,
        GoogleCloudPubSubPropertyEvaluatorCode? PropertyEvaluator = default,
        bool IsOptional = false,
        bool IsLoggable = false,
        bool UseNullDefaultValue = false)
    {
        /// <summary>
        /// Encoded once per entry and reused for every payload write instead of escaping the key
        /// each time.
        /// </summary>
        public readonly JsonEncodedText JsonKeyEncoded = JsonEncodedText.Encode(JsonKey);
    }

    /// <summary>
    /// Print-event fields, serialized in this order. Every DataPoint entry here has a non-null
    /// reference, which the null-forgiving use in TryGetPropertyValueAsync relies on; Custom
    /// entries pass a null reference and name an evaluator instead.
    /// </summary>
    private List<EventPropertyInfo> PrintEventProperties { get; } =
    [
        // DRATAVO provided:
        new EventPropertyInfo(
            JsonKey: "UniqueDeviceIdentifier",
            PropertyReference: "GenericDeviceState#serial-number",
            IsLoggable: true, IsOptional: false),
        new EventPropertyInfo(
            JsonKey: "PrintEventTimestamp",
            PropertyReference: "PrintEventData#PrintEventTimestamp",
            IsLoggable: true, IsOptional: false),
        new EventPropertyInfo(
            JsonKey: "RawPrintStringData",
            PropertyReference: "PrintEventData#RawPrintStringData",
            IsLoggable: false, UseNullDefaultValue: true),
        new EventPropertyInfo(
            JsonKey: "TagIdentifier",
            PropertyReference: "PrintEventData#TagIdentifier"),
        new EventPropertyInfo(
            JsonKey: "OriginalEpc",
            PropertyReference: "PrintEventData#OriginalEpc"),
        new EventPropertyInfo(
            JsonKey: "TargetEpc",
            PropertyReference: "PrintEventData#TargetEpc"),
        new EventPropertyInfo(
            JsonKey: "ActualEpc",
            PropertyReference: "PrintEventData#ActualEpc"),
        new EventPropertyInfo(
            JsonKey: "Status",
            PropertyReference: "PrintEventData#Status"),
        new EventPropertyInfo(
            JsonKey: "Disposition",
            PropertyReference: "PrintEventData#Disposition"),
        new EventPropertyInfo(
            JsonKey: "Step",
            PropertyReference: "PrintEventData#Step"),
        new EventPropertyInfo(
            JsonKey: "TrackingNumber",
            PropertyReference: "PrintEventData#TrackingNumber"),
        new EventPropertyInfo(
            JsonKey: "ZipCode",
            PropertyReference: "PrintEventData#ZipCode"),
        new EventPropertyInfo(
            JsonKey: "Maxicode",
            PropertyReference: "PrintEventData#Maxicode"),
        new EventPropertyInfo(
            JsonKey: "RetryAttempts",
            PropertyReference: "PrintEventData#RetryAttempts"),        
        new EventPropertyInfo(
            JsonKey: "PremierIndicator",
            PropertyReference: "PrintEventData#PremierIndicator",
            IsLoggable: false, IsOptional: true),
        // Platform provided/derived:
        new EventPropertyInfo(
            JsonKey: "CurrentTime",
            PropertyReference: null,
            PropertySource: PropertySource.Custom,
            PropertyEvaluator: GoogleCloudPubSubPropertyEvaluatorCode.GetDateTimeUtc),
        // Action Args:
        new(JsonKey: "ServiceName", PropertyReference: "ServiceName", PropertySource: PropertySource.ActionArg, IsLoggable: false, IsOptional: true),
        new(JsonKey: "CustomerName", PropertyReference: "CustomerName", PropertySource: PropertySource.ActionArg, IsLoggable: false, IsOptional: true),
        new(JsonKey: "Location", PropertyReference: "Location", PropertySource: PropertySource.ActionArg, IsLoggable: false, IsOptional: true),
    ];

    /// <summary>
    /// Health-event fields, also serialized in order. The event timestamp and connectivity status
    /// come from custom evaluators, not from device data points.
    /// </summary>
    private List<EventPropertyInfo> HealthEventProperties { get; } =
    [
        // DRATAVO provided:
        new EventPropertyInfo(
            JsonKey: "UniqueDeviceIdentifier",
            PropertyReference: "GenericDeviceState#serial-number",
            IsLoggable: true, IsOptional: false),
        new EventPropertyInfo(
            JsonKey: "EventTimestamp",
            PropertyReference: null,
            PropertySource: PropertySource.Custom,
            PropertyEvaluator: GoogleCloudPubSubPropertyEvaluatorCode.GetDateTimeUtc,
            IsLoggable: true, IsOptional: false),
        new EventPropertyInfo(
            JsonKey: "LastHeartbeat",
            PropertyReference: "synthetic#last_seen_time"),
        new EventPropertyInfo(
            JsonKey: "ConnectivityStatus",
            PropertyReference: null,
            PropertySource: PropertySource.Custom,
            PropertyEvaluator: GoogleCloudPubSubPropertyEvaluatorCode.GetDeviceConnectionStatusSimplified),
        new EventPropertyInfo(
            JsonKey: "ConnectivityStrength",
            PropertyReference: "GenericNetworkConnectivity#connectivity_strength",
            IsLoggable: false, UseNullDefaultValue: true),
        new EventPropertyInfo(
            JsonKey: "ErrorCode",
            PropertyReference: "PrintEventData#ErrorCode",
            IsLoggable: false, UseNullDefaultValue: true),
        new EventPropertyInfo(
            JsonKey: "ErrorStatus",
            PropertyReference: "PrintEventData#ErrorStatus",
            IsLoggable: false, UseNullDefaultValue: true),
        // Action Arg provided/derived:
        new(JsonKey: "ServiceName", PropertyReference: "ServiceName", PropertySource: PropertySource.ActionArg, IsLoggable: false, IsOptional: true),
        new(JsonKey: "CustomerName", PropertyReference: "CustomerName", PropertySource: PropertySource.ActionArg, IsLoggable: false, IsOptional: true),
        new(JsonKey: "Location", PropertyReference: "Location", PropertySource: PropertySource.ActionArg, IsLoggable: false, IsOptional: true),
    ];

    /// <summary>
    /// Wraps the single device in a one-element collection so that it goes through the same
    /// tracking and finally-block reporting as the multi-device path.
    /// </summary>
    public async Task AssembleAndPublishEventAsync(IDevice device, Action action, ActionResultCallback? callback)
        => await AssembleAndPublishEventAsync([device], action, callback).ConfigureAwait(false);

    public async Task AssembleAndPublishEventAsync(IEnumerable<IDevice>? devices, Action? action, ActionResultCallback? callback)
    {
        // Registers every device id as pending. A device is removed only after its own result is
        // produced, so the finally block can report failure for whichever devices were never
        // reached.
        var idTracker = ActionResultTracker.GetTracker(devices?.Select(d => d.Id));

        var commonFailure = false;
        string? processingErrorMessage = null;
        try
        {
            // Returns before any id is forgotten, so the finally block still reports every pending
            // device as failed with the default message.
            if (devices == null || action == null)
                return;

            if (!GoogleCloudPubSubService.IsEnabled())
            {
                Log.Error("Unable to publish event: Google Cloud pub/sub configuration is disabled");
                processingErrorMessage = "Unable to publish event: Google Cloud pub/sub configuration is disabled";
                commonFailure = true;
                return;
            }

            // Keeps only the first value of each input, or null when it has none. An "EventType"
            // key whose value is null still passes the lookup below. It then matches no event
            // type, and each device fails with an "Unable to create event payload" result.
            Dictionary<string, string?> args
                = action.Inputs.ToDictionary(kvp => kvp.Key, kvp => kvp.Value.Values
                    ?.Value?.FirstOrDefault());

            // Get event type
            if (!args.TryGetValue("EventType", out var eventType))
            {
                Log.Error("Unable to publish event: Could not retrieve event type from action arguments");
                processingErrorMessage = "Unable to publish event: Could not retrieve event type from action arguments";
                commonFailure = true;
                return;
            }

            // Devices are handled one after another, so a slow publish delays the ones after it.
            foreach (var device in devices)
            {
                var resultEntity = await AssembleAndPublishEventInternalAsync(device, eventType, args).ConfigureAwait(false);
                // Forgetting the id before the callback means that, if the callback throws, the
                // finally block will not send a second result for this device.
                idTracker.ForgetAsProcessed(device.Id);
                await TriggerCallbackForDeviceAsync(resultEntity.IsSuccess, resultEntity?.Exception?.Message, device.Id, callback);
            }
        }
        finally
        {
            // When every device was processed, NotProcessedIds no longer holds them, so this sends
            // nothing more. The message applies only to devices left pending by an early return or
            // an exception.
            string defaultMessage = "Device Google Cloud pub/sub action was not properly processed";
            string finalErrorMessage = commonFailure ? processingErrorMessage : defaultMessage;

            await TriggerCallbackForDevicesAsync(false, finalErrorMessage, idTracker.NotProcessedIds, callback);
        }
    }

    /// <summary>
    /// Variant for callers that already have the event type and arguments. It uses no tracker, and
    /// any exception becomes a single generic failure callback for the device.
    /// </summary>
    public async Task AssembleAndPublishEventAsync(IDevice device, string eventType, Dictionary<string, string?> actionArgs, ActionResultCallback callback)
    {
        try
        {
            var resultEntity = await AssembleAndPublishEventInternalAsync(device, eventType, actionArgs);
            await TriggerCallbackForDeviceAsync(resultEntity.IsSuccess, resultEntity?.Exception?.Message, device.Id, callback);
        }
        catch (Exception)
        {
            await TriggerCallbackForDeviceAsync(false, "Device Google Cloud pub/sub action was not properly processed", device.Id, callback);
        }
    }

    /// <summary>
    /// Turns every outcome into a Result instead of throwing: an unknown event type, an abandoned
    /// payload, a rejected publish or an exception. The caller can therefore always send a
    /// callback.
    /// </summary>
    private async Task<Result> AssembleAndPublishEventInternalAsync(IDevice device, string eventType, Dictionary<string, string?> actionArgs)
    {
        try
        {
            var eventPayload = await AssembleEventPayloadAsync(device, eventType, actionArgs).ConfigureAwait(false);
            if (eventPayload?.Payload == null || eventPayload.Value.Payload.Length == 0)
            {
                var loggable = eventPayload.HasValue ? eventPayload.Value.LoggableProperties : "<none>";
                Log.Error("Unable to create event payload for device with ID {0}, event type: {1}, event details (possibly incomplete): [{2}]", device.Id, eventType, loggable);
                return Result.Failure($"Unable to create event payload for device with ID {device.Id}, event type: {eventType}, event details (possibly incomplete): [{loggable}]");
            }

            // The event type string is passed along with the payload, and a false return is
            // treated as a failed publish.
            if (!await GoogleCloudPubSubService.PublishAsync(eventType, eventPayload.Value.Payload).ConfigureAwait(false))
            {
                Log.Error("Failed to publish event for device with ID {0}, event type: {1}, event details: [{2}]", device.Id, eventType, eventPayload.Value.LoggableProperties);
                return Result.Failure($"Failed to publish event for device with ID {device.Id}, event type: {eventType}, event details: [{eventPayload.Value.LoggableProperties}]");
            }

            Log.Information("Successfully published event for device with ID {0}, event type: {1}, event details: [{2}]", device.Id, eventType, eventPayload.Value.LoggableProperties);
            return Result.Success();
        }        
        catch(Exception e)
        {
            Log.Error(e, "Exception when attempting to publish event for device with ID {0}", device.Id);
            return Result.Failure($"Exception when attempting to publish event for device with ID {device.Id}: {e.Message}");
        }
    }

    private async Task<PayloadInfo?> AssembleEventPayloadAsync(IDevice device, string eventType, Dictionary<string, string?> actionArgs)
    {
        // Only "print-event" and "health-event" are recognized; any other value, null included,
        // gives a null payload.
        PayloadInfo? result = eventType switch
        {
            "print-event" => await AssembleEventPayloadAsync(device, actionArgs, PrintEventProperties).ConfigureAwait(false),
            "health-event" => await AssembleEventPayloadAsync(device, actionArgs, HealthEventProperties).ConfigureAwait(false),
            _ => null
        };
        return result;
    }

    private async Task<PayloadInfo> AssembleEventPayloadAsync(IDevice device, Dictionary<string, string?> actionArgs, List<EventPropertyInfo> eventPropertyInfoList)
    {
        var loggablePropertiesSb = new StringBuilder();
        // The writer delegate returns false to stop as soon as a required field has no value,
        // leaving the remaining fields unwritten.
        var payload = await JsonSerializerUtilities.SerializeWithUtf8JsonWriterAsync(async writer =>
        {
            writer.WriteStartObject();
            foreach (var eventPropertyInfo in eventPropertyInfoList)
            {
                string? value;

                var result = await TryGetPropertyValueAsync(device, actionArgs, eventPropertyInfo).ConfigureAwait(false);
                // Example for print-event. A missing PremierIndicator leaves its key out of the
                // JSON. A missing RawPrintStringData writes "RawPrintStringData": null. A missing
                // TagIdentifier, which has neither flag, logs an error and abandons the payload.
                if (!result.IsSuccess)
                {
                    if (eventPropertyInfo.IsOptional)
                        continue;
                    if (eventPropertyInfo.UseNullDefaultValue)
                        value = null;
                    else
                    {
                        Log.Error("Missing required property value for key {0} when creating payload for device with ID {1}", eventPropertyInfo.JsonKey, device.Id);
                        return false;
                    }
                }
                else value = result.Value;

                writer.WriteString(eventPropertyInfo.JsonKeyEncoded, value);
                if (eventPropertyInfo.IsLoggable) AppendPropertyKeyValuePair(loggablePropertiesSb, eventPropertyInfo.JsonKey, value);
            }
            writer.WriteEndObject();
            return true;
        }).ConfigureAwait(false);

        // The summary is returned even when the payload is abandoned, so the caller can log what
        // was gathered before the failure.
        var loggable = loggablePropertiesSb.Length > 0 ? loggablePropertiesSb.ToString() : "<none>";
        return new PayloadInfo(payload, loggable);
    }

    private async Task<Result<string>> TryGetPropertyValueAsync(IDevice device, Dictionary<string, string?> actionArgs, EventPropertyInfo eventPropertyInfo)
    {
        try
        {
            // A source value outside the three known cases yields null, which is treated as a
            // missing value.
            var resultValue = eventPropertyInfo.PropertySource switch
            {
                PropertySource.DataPoint => GetDeviceDataPointValueOrNull(device, eventPropertyInfo.PropertyReference!),
                PropertySource.ActionArg => await EvaluateActionArgumentOrNullAsync(device, actionArgs, eventPropertyInfo).ConfigureAwait(false),
                PropertySource.Custom => await EvaluateCustomPropertyOrNullAsync(device, eventPropertyInfo).ConfigureAwait(false),
                _ => null,
            };

            // Null becomes a failure with an empty message, and exceptions become failures as
            // well. The caller therefore sees a lookup that threw the same way as a value that was
            // not found, and applies the field's optional or null-default rule.
            return resultValue is null
                ? Result<string>.Failure("")
                : Result<string>.Success(resultValue);
        }
        catch(Exception e)
        {
            return Result<string>.Failure(e);
        }
    }

    private string? GetDeviceDataPointValueOrNull(IDevice device, string propertyReference)
    {
        // A property that is found but holds null is reported as missing, the same as one absent
        // from the cache.
        if (CacheManagerDevice.TryGetDeviceProp(device, propertyReference, out string? value) && value != null) return value;
        return null;
    }

    private async Task<string?> EvaluateActionArgumentOrNullAsync(IDevice device, Dictionary<string, string?> actionArgs, EventPropertyInfo eventPropertyInfo)
    {
        // An absent key and a null value count alike. Since every ActionArg entry in both lists is
        // optional, this error is logged only if a required action-argument field is added.
        if (!actionArgs.TryGetValue(eventPropertyInfo.PropertyReference!, out var actionArgValue) || actionArgValue == null)
        {
            if(!eventPropertyInfo.IsOptional)
                Log.Error("Failed to retrieve required action argument with ID {0} for device with ID {1}", eventPropertyInfo.PropertyReference!, device.Id);
            return null;
        }
        // The argument text is macro-resolved for this device's id, so one action argument can
        // give different values for different devices.
        return await MacrosService.AnalyzeString(actionArgValue).ResolveMacrosForDeviceAsync(device.Id).ConfigureAwait(false);
    }

    /// <summary>
    /// Passes the entry's evaluator code to the custom property service. A Custom entry needs a
    /// non-null evaluator to mean anything, because its property reference is null.
    /// </summary>
    private async Task<string?> EvaluateCustomPropertyOrNullAsync(IDevice device, EventPropertyInfo eventPropertyInfo)
    {
        return await GoogleCloudPubSubEventCustomPropertyService
            .EvaluateCustomPropertyOrNullAsync(device, eventPropertyInfo.PropertyEvaluator).ConfigureAwait(false);
    }

    /// <summary>
    /// Builds a summary such as "(UniqueDeviceIdentifier: A1), (PrintEventTimestamp: T)", with a
    /// comma separator added only after the first pair.
    /// </summary>
    private static void AppendPropertyKeyValuePair(StringBuilder sb, string key, string? value)
    {
        if (sb.Length > 0)
            sb.Append(", ");
        sb.Append('(');
        sb.AppendJoin(": ", key, value);
        sb.Append(')');
    }

    /// <summary>
    /// Carries the serialized bytes together with the log summary for the fields marked loggable.
    /// </summary>
    private record struct PayloadInfo(byte[] Payload, string LoggableProperties);

    // Properties can be populated from either:
    // 1. Device data points - by property reference, through the device cache
    // 2. Custom property evaluators - take inputs from entire IDevice (device id),
    // 3. Action args - already provided (i.e. device)
    private enum PropertySource { DataPoint, ActionArg, Custom }

    private async Task TriggerCallbackForDevicesAsync(bool isSuccess, string? description, IEnumerable<int>? deviceIds, ActionResultCallback? callback)
    {
        // Without a callback or ids nothing is delivered, so a null callback means the pending
        // devices get no failure result.
        if (callback == null || deviceIds == null) return;

        foreach (var deviceId in deviceIds)
        {
            await TriggerCallbackForDeviceAsync(isSuccess, description, deviceId, callback);
        }
    }

    private async Task TriggerCallbackForDeviceAsync(bool isSuccess, string? description, int deviceId, ActionResultCallback? callback)
    {
        // Delivery goes through the tracker rather than calling the callback directly. The second
        // constructor argument is always true here, and no further data is attached.
        var contextResult = new ActionResultContext(isSuccess, true, deviceId, description, null);
        await ActionResultTracker.TryDeliverActionResultAsync(callback, contextResult);
    }
}
