/*
 * Serves the simulator's Bluetooth device HTTP API: a token endpoint open to anonymous callers, a
 * device list, and per-device actions under v3/printer/{deviceId}/aepdm routes. Every device
 * action passes the queue service's Enqueue an action id, the device id, a payload and an optional
 * queue value taken from the request body. The result is copied into a BluetoothResponse, and a
 * null result counts as failure: it is logged at error level and given an action-specific ErrorId
 * through FillErrorFields. Device listing and root-certificate upload go to the device service
 * instead. Every endpoint answers with HTTP 200, so callers must read the body's Success flag to
 * tell success from failure.
 */
using System.ComponentModel;
using System.Net;
using System.Net.Mime;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.Connect.Simulators.Common.BluetoothDevice;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using NSwag.Annotations;
using System.Reflection;
using Dratavo.Connect.Simulators.Common.BluetoothDevice.Requests;
using Dratavo.Connect.Simulators.Common.BluetoothDevice.Responses;
using Dratavo.Connect.Simulators.Common.GenericSim;
using Dratavo.Connect.Simulators.GenericThermal.Helpers;
using Dratavo.Connect.Simulators.GenericThermal.Services;
using Serilog;
using Dratavo.Connect.Simulators.GenericThermal.Controllers.Common;
using Dratavo.Connect.Simulators.GenericThermal.Models.Bodies;
using Dratavo.Connect.Simulators.GenericThermal.Models.Responses;
using Action = Dratavo.Connect.Simulators.GenericThermal.Models.Common.BluetoothMessageIdConstants;
using System;


namespace Dratavo.Connect.Simulators.GenericThermal.Controllers;

/// <summary>
/// The Bearer requirement applies to every action in the class; only actions marked AllowAnonymous,
/// here GetToken, can be called without a token.
/// </summary>
[ApiController]
[OpenApiTag("BluetoothDevices")]
[Authorize(AuthenticationSchemes = "Bearer")]
[Produces(MediaTypeNames.Application.Json)]
public class BluetoothDeviceController : ControllerBase
{
    /// <summary>
    /// Receives every per-device action through Enqueue; its result decides whether each response
    /// reports success.
    /// </summary>
    private readonly IBluetoothDeviceQueueService BluetoothDeviceQueueService;
    /// <summary>
    /// Used only for listing devices and for uploading the root or webhook certificate; it is not
    /// involved in the queued actions.
    /// </summary>
    private readonly IBluetoothDeviceService BluetoothDeviceService;

    /// <summary>
    /// Static, so one logger is shared by all controller instances. It is built from the declaring
    /// type found by reflection, which tags every event with this class as its source context.
    /// </summary>
    private static readonly ILogger Logger = Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType!);
    
    /// <summary>
    /// Both services are supplied by dependency injection; the constructor only stores them and
    /// does no checks.
    /// </summary>
    public BluetoothDeviceController(IBluetoothDeviceQueueService bluetoothDeviceQueueService,
        IBluetoothDeviceService bluetoothDeviceService)
    {
        BluetoothDeviceQueueService = bluetoothDeviceQueueService;
        BluetoothDeviceService = bluetoothDeviceService;
    }

    /// <summary>
    /// Returns an access token.
    /// </summary>
    [OpenApiOperation("Returns the list of the currently available devices.", "On success, Returns the list of the currently available devices")]
    [SwaggerResponse(HttpStatusCode.OK, typeof(BluetoothDiscoveryResponse),
        Description = "On success, Returns the list of the currently available devices")]
    [AllowAnonymous]
    [HttpPost("v3/oauth2/token", Name = "GetToken")]
    public async Task<IActionResult> GetToken(CancellationToken cancellationToken)
    {
        // The anonymous object is fixed and built without reading the request, so every call
        // returns the same token fields. Its member names become the JSON keys, and expires_in is
        // a constant 3600.
        var response = new
        {
            access_token = Guid.Empty.ToString(),
            token_type = "bearer",
            expires_in = 3600,
            refresh_token = Guid.Empty.ToString()
        };
        return Ok(response);
    }

    /// <summary>
    /// Returns the list of the currently available devices.
    /// </summary>
    [OpenApiOperation("Returns the list of the currently available devices.", "On success, Returns the list of the currently available devices")]
    [SwaggerResponse(HttpStatusCode.OK, typeof(DiscoverDevicesResponse),
        Description = "On success, Returns the list of the currently available devices")]
    [HttpGet("v3/list", Name = "BluetoothDevice_" + nameof(DiscoverDevices))]
    public async Task<IActionResult> DiscoverDevices(CancellationToken cancellationToken)
    {
        // The service's list is returned unchanged, with no filtering, paging or empty-list
        // handling in this method.
        var response = BluetoothDeviceService.GetDevices();
        return Ok(response);
    }

    /// <summary>
    /// Get device info
    /// </summary>
    [OpenApiOperation("Get device info", "On success, returns success message and sends info to webhook.")]
    [SwaggerResponse(HttpStatusCode.OK, typeof(BluetoothResponse),
        Description = "On success, returns success message and sends info to webhook.")]
    [HttpPost("v3/printer/{deviceId}/aepdm/complete", Name = "Device_" + nameof(DeviceController.GetDeviceState) + "_Bluetooth")]
    public async Task<IActionResult> GetDeviceInfo([BindRequired, Description("Id of the device")] string deviceId,
        [FromBody, Description("Timeout")]
        BluetoothTimeout timeout,
        CancellationToken cancellationToken)
    {
        BluetoothResponse response = new();
        // The payload is string.Empty here, where most other device endpoints pass the device id.
        // Only TimeoutBody is null-checked, so Queue is passed as null when TimeoutBody is absent
        // from the body.
        var operation = await BluetoothDeviceQueueService.Enqueue<string>(Action.CheckIn, deviceId, string.Empty,
            timeout.TimeoutBody?.Queue, cancellationToken);
        // Value is set before the null check, so a failure response still carries Value, as null.
        response.Value = operation;
        if (operation == null)
        {
            // The message names the action constant and the route's device id; the same text is
            // both logged and returned in ErrorText.
            string error = $"Couldn't enqueue action {Action.CheckIn} for {deviceId}";
            Logger.Error(error);
            response.Success = false;
            // Any null result from Enqueue is reported as ActionNotSupported, with error source 0.
            FillErrorFields(response, ErrorId.ActionNotSupported, 0, error);
        }
        else
        {
            response.Success = true;
        }

        // Ok is returned on both paths, so a failed enqueue still yields HTTP 200 with Success
        // false.
        return Ok(response);
    }

    /// <summary>
    /// Get device files
    /// </summary>
    [OpenApiOperation("Get device files", "On success, returns success message and sends info to webhook.")]
    [OpenApiOperationProcessor(typeof(DeviceStateSampleProcessor))]
    [SwaggerResponse(HttpStatusCode.OK, typeof(BluetoothResponse),
        Description = "On success, returns success message and sends info to webhook.")]
    [HttpGet("v3/printer/{deviceId}/aepdm/filesystem/list/queue", Name = "Device_GetDeviceFiles_Bluetooth")]
    public async Task<IActionResult> GetDeviceFolder([BindRequired, Description("Id of the device")] string deviceId,
        [FromBody, Description("Timeout")]
        BluetoothTimeout timeout,
        CancellationToken cancellationToken)
    {
        BluetoothResponse response = new();
        // Unlike the check-in call, the payload here is the device id itself. The timeout arrives
        // in the body even though the route is a GET.
        var operation = await BluetoothDeviceQueueService.Enqueue<string>(Action.GetDeviceFiles, deviceId, deviceId,
            timeout.TimeoutBody?.Queue, cancellationToken);
        response.Value = operation;
        if (operation == null)
        {
            string error = $"Couldn't enqueue action {Action.GetDeviceFiles} for {deviceId}";
            Logger.Error(error);
            response.Success = false;
            FillErrorFields(response, ErrorId.ActionNotSupported, 0, error);
        }
        else
        {
            response.Success = true;
        }

        return Ok(response);
    }

    /// <summary>
    /// Get device certificates
    /// </summary>
    [OpenApiOperation("Get device files", "On success, returns success message and sends info to webhook.")]
    [OpenApiOperationProcessor(typeof(DeviceStateSampleProcessor))]
    [SwaggerResponse(HttpStatusCode.OK, typeof(BluetoothResponse),
        Description = "On success, returns success message and sends info to webhook.")]
    [HttpGet("v3/printer/{deviceId}/aepdm/system/certificates/list/queue", Name = "Device_GetDeviceCertificates_Bluetooth")]
    public async Task<IActionResult> GetDeviceCertificates([BindRequired, Description("Id of the device")] string deviceId,
        [FromBody, Description("Timeout")]
        BluetoothTimeout timeout,
        CancellationToken cancellationToken)
    {
        BluetoothResponse response = new();
        // Follows the same enqueue-and-report steps as the file listing, and a null result is also
        // reported as ActionNotSupported.
        var operation = await BluetoothDeviceQueueService.Enqueue<string>(Action.GetDeviceCertificates, deviceId, deviceId,
            timeout.TimeoutBody?.Queue, cancellationToken);
        response.Value = operation;
        if (operation == null)
        {
            string error = $"Couldn't enqueue action {Action.GetDeviceCertificates} for {deviceId}";
            Logger.Error(error);
            response.Success = false;
            FillErrorFields(response, ErrorId.ActionNotSupported, 0, error);
        }
        else
        {
            response.Success = true;
        }

        return Ok(response);
    }

    /// <summary>
    /// Reboot device
    /// </summary>
    [OpenApiOperation("Reboot device", "On success, returns success message and sends info to webhook.")]
    [SwaggerResponse(HttpStatusCode.OK, typeof(BluetoothResponse),
        Description = "On success, returns success message and sends info to webhook.")]
    [HttpPost("v3/printer/{deviceId}/aepdm/action/restart/queue", Name = "Device_" + nameof(DeviceController.RebootDevice) + "_Bluetooth")]
    public async Task<IActionResult> RebootDevice(
        [BindRequired, FromBody, Description("deviceId required to identify the device")]
        BluetoothTimeout timeout, string deviceId,
        CancellationToken cancellationToken)
    {
        BluetoothResponse response = new();
        // deviceId has no binding attribute; in an ApiController a parameter named like a route
        // token binds from the route, while the timeout comes from the body.
        var operation = await BluetoothDeviceQueueService.Enqueue<string>(Action.Reboot, deviceId, deviceId,
            timeout.TimeoutBody?.Queue, cancellationToken);
        response.Value = operation;
        if (operation == null)
        {
            string error = $"Couldn't enqueue action {Action.Reboot} for {deviceId}";
            Logger.Error(error);
            response.Success = false;
            // A failed reboot enqueue is reported with RebootFailed instead of the generic
            // ActionNotSupported.
            FillErrorFields(response, ErrorId.RebootFailed, 0, error);
        }
        else
        {
            response.Success = true;
        }

        return Ok(response);
    }

    /// <summary>
    /// Factory reset device
    /// </summary>
    [OpenApiOperation("Factory reset device", "On success, returns success message and sends info to webhook.")]
    [SwaggerResponse(HttpStatusCode.OK, typeof(BluetoothResponse),
        Description = "On success, returns success message and sends info to webhook.")]
    [HttpPost("v3/printer/{deviceId}/aepdm/action/reset/queue", Name = "Device_" + nameof(DeviceController.FactoryReset) + "_Bluetooth")]
    public async Task<IActionResult> FactoryReset([FromBody]BluetoothFactoryResetBody body, 
        [BindRequired, Description("deviceId required to identify the device")] string deviceId,
        CancellationToken cancellationToken)
    {
        BluetoothResponse response = new();
        // The whole request body is the payload, so the generic type of Enqueue is inferred from
        // BluetoothFactoryResetBody. The null-conditional chain gives a null queue value when
        // either body or its Timeout is missing.
        var operation = await BluetoothDeviceQueueService.Enqueue(Action.FactoryReset, deviceId, body, body?.Timeout?.Queue, cancellationToken);
        response.Value = operation;
        if (operation == null)
        {
            string error = $"Couldn't enqueue action {Action.FactoryReset} for {deviceId}";
            Logger.Error(error);
            response.Success = false;
            FillErrorFields(response, ErrorId.FactoryResetFailed, 0, error);
        }
        else
        {
            response.Success = true;
            // The guard skips building the debug event when that level is off; the message is
            // written only after a non-null enqueue result.
            if (Logger.IsEnabled(Serilog.Events.LogEventLevel.Debug))
            {
                Logger.Debug("Device with id {DeviceId} found", deviceId);
            }
        }

        return Ok(response);
    }

    /// <summary>
    /// Install firmware update
    /// </summary>
    [OpenApiOperation("Install firmware update", "On success, returns success message and sends info to webhook.")]
    [SwaggerResponse(HttpStatusCode.OK, typeof(BluetoothResponse),
        Description = "On success, returns success message and sends info to webhook.")]
    [HttpPost("v3/printer/{deviceId}/aepdm/action/uploadandfirmwareinstall", Name = "Device_" + nameof(DeviceController.InstallFirmwareUpdate) + "_Bluetooth")]
    public async Task<IActionResult> InstallFirmwareUpdate([FromBody]BluetoothFirmwareUpdateRequest body, 
        [BindRequired, Description("deviceId required to identify the device")] string deviceId,
        CancellationToken cancellationToken)
    {
        BluetoothResponse response = new();
        // As with factory reset, the full firmware request, including its Timeout, is handed to
        // the queue as the payload.
        var operation = await BluetoothDeviceQueueService.Enqueue(Action.InstallFirmware, deviceId, body, body?.Timeout?.Queue, cancellationToken);
        response.Value = operation;
        if (operation == null)
        {
            string error = $"Couldn't enqueue action {Action.InstallFirmware} for {deviceId}";
            Logger.Error(error);
            response.Success = false;
            FillErrorFields(response, ErrorId.InstallFirmwareFailed, 0, error);
        }
        else
        {
            response.Success = true;
            if (Logger.IsEnabled(Serilog.Events.LogEventLevel.Debug))
            {
                Logger.Debug("Device with id {DeviceId} found", deviceId);
            }
        }

        return Ok(response);
    }

    /// <summary>
    /// Shutdown device
    /// </summary>
    [OpenApiOperation("Shutdown device", "On success, returns success message and sends info to webhook.")]
    [SwaggerResponse(HttpStatusCode.OK, typeof(BluetoothResponse),
        Description = "On success, returns success message and sends info to webhook.")]
    [HttpPost("v3/printer/{deviceId}/aepdm/action/shutdown/queue", Name = "Device_" + nameof(DeviceController.ShutdownDevice) + "_Bluetooth")]
    public async Task<IActionResult> ShutdownDevice([BindRequired, Description("deviceId required to identify the device")] string deviceId,
        [FromBody]BluetoothTimeout timeout,
        CancellationToken cancellationToken)
    {
        BluetoothResponse response = new();
        // No explicit type argument is given; it is inferred as string from the deviceId payload,
        // which matches the string calls above.
        var operation = await BluetoothDeviceQueueService.Enqueue(Action.Shutdown, deviceId, deviceId, timeout.TimeoutBody?.Queue, cancellationToken);
        response.Value = operation;
        if (operation == null)
        {
            string error = $"Couldn't enqueue action {Action.Shutdown} for {deviceId}";
            Logger.Error(error);
            response.Success = false;
            FillErrorFields(response, ErrorId.ShutdownFailed, 0, error);
        }
        else
        {
            response.Success = true;
            if (Logger.IsEnabled(Serilog.Events.LogEventLevel.Debug))
            {
                Logger.Debug("Device with id {DeviceId} found", deviceId);
            }
        }

        return Ok(response);
    }

    /// <summary>
    /// Print test page
    /// </summary>
    [OpenApiOperation("Print test page", "On success, returns success message and sends info to webhook.")]
    [SwaggerResponse(HttpStatusCode.OK, typeof(BluetoothResponse),
        Description = "On success, returns success message and sends info to webhook.")]
    [HttpPost("v3/printer/{deviceId}/aepdm/action/testprint/queue", Name = "Device_" + nameof(DeviceController.PrintTestPage) + "_Bluetooth")]
    public async Task<IActionResult> PrintTestPage(
        [BindRequired, Description("deviceId required to identify the device")] string deviceId,[FromBody]BluetoothTimeout timeout,
        CancellationToken cancellationToken)
    {
        BluetoothResponse response = new();
        // The print request carries only the device id as payload; the queue value comes from the
        // body's TimeoutBody.
        var operation = await BluetoothDeviceQueueService.Enqueue(Action.PrintTestPage, deviceId, deviceId,timeout.TimeoutBody?.Queue, cancellationToken);
        response.Value = operation;
        if (operation == null)
        {
            string error = $"Couldn't enqueue action {Action.PrintTestPage} for {deviceId}";
            Logger.Error(error);
            response.Success = false;
            FillErrorFields(response, ErrorId.PrintTestPageFailed, 0, error);
        }
        else
        {
            response.Success = true;
            if (Logger.IsEnabled(Serilog.Events.LogEventLevel.Debug))
            {
                Logger.Debug("Device with id {DeviceId} found", deviceId);
            }
        }

        return Ok(response);
    }

    /// <summary>
    /// Change device settings
    /// </summary>
    [OpenApiOperation("Change device settings", "On success, returns success message and sends info to webhook.")]
    [SwaggerResponse(HttpStatusCode.OK, typeof(BluetoothResponse),
        Description = "On success, returns success message and sends info to webhook.")]
    [HttpPut("v3/printer/{deviceId}/aepdm/set/queue", Name = "Device_" + nameof(DeviceController.ChangeSettings) + "_Bluetooth")]
    public async Task<IActionResult> ChangeSettings([FromBody, BindRequired, Description("changes to be updated")]ChangeSettingsRequest body, [BindRequired, Description("deviceId required to identify the device")] string deviceId,
        CancellationToken cancellationToken)
    {
        BluetoothResponse response = new();
        // Only the Update part of the body is queued, not the whole request, so the Timeout value
        // reaches Enqueue solely through the queue argument.
        var operation = await BluetoothDeviceQueueService.Enqueue(Action.ChangeSettings, deviceId, body.Update, body?.Timeout?.Queue, cancellationToken);
        response.Value = operation;
        if (operation == null)
        {
            string error = $"Couldn't enqueue action {Action.ChangeSettings} for {deviceId}";
            Logger.Error(error);
            response.Success = false;
            FillErrorFields(response, ErrorId.ChangeSettingsFailed, 0, error);
        }
        else
        {
            response.Success = true;
            if (Logger.IsEnabled(Serilog.Events.LogEventLevel.Debug))
            {
                Logger.Debug("Device with id {DeviceId} found", deviceId);
            }
        }

        return Ok(response);
    }

    /// <summary>
    /// Update certificates
    /// </summary>
    [OpenApiOperation("Update certificates", "On success, returns success message and sends info to webhook.")]
    [SwaggerResponse(HttpStatusCode.OK, typeof(BluetoothResponse),
        Description = "On success, returns success message and sends info to webhook.")]
    [HttpPost("v3/printer/{deviceId}/aepdm/system/certificates/install/queue", Name = "Device_" + nameof(DeviceController.UpdateCertificates) + "_Bluetooth")]
    public async Task<IActionResult> UpdateCertificates(
        [FromBody]BluetoothCertificateUpdateRequest body,
        [BindRequired, Description("deviceId required to identify the device")] string deviceId,
        CancellationToken cancellationToken)
    {
        BluetoothResponse response = new();
        // The certificate request body is queued whole, and a null result maps to
        // UpdateCertificatesFailed.
        var operation = await BluetoothDeviceQueueService.Enqueue(Action.UpdateCertificates, deviceId, body, body?.Timeout?.Queue, 
            cancellationToken);
        response.Value = operation;
        if (operation == null)
        {
            string error = $"Couldn't enqueue action {Action.UpdateCertificates} for {deviceId}";
            Logger.Error(error);
            response.Success = false;
            FillErrorFields(response, ErrorId.UpdateCertificatesFailed, 0, error);
        }
        else
        {
            response.Success = true;
            if (Logger.IsEnabled(Serilog.Events.LogEventLevel.Debug))
            {
                Logger.Debug("Device with id {DeviceId} found", deviceId);
            }
        }

        return Ok(response);
    }

    /// <summary>
    /// Update root certificate
    /// </summary>
    [OpenApiOperation("Update root certificate", "On success, returns success message and sends info to webhook.")]
    [SwaggerResponse(HttpStatusCode.OK, typeof(BluetoothResponse),
        Description = "On success, returns success message and sends info to webhook.")]
    [HttpPost("v3/aepdm/account/certificate/upload", Name = "Device_" + nameof(DeviceController.UpdateConnectRootCertificate) + "_Bluetooth")]
    public async Task<IActionResult> UpdateConnectRootCertificate([FromBody]BluetoothUpdateRootCertificateRequest body,
        CancellationToken cancellationToken)
    {
        // The comparison is exact and case-sensitive: "webhook" gives true, while "Webhook", any
        // other value or null gives false.
        var isWebhook = body.CertificateType == "webhook";
        // The certificate text is wrapped in the same body type whatever its kind; only the
        // isWebhook flag tells the service which certificate it is.
        var webhookRequest = new UpdateWebhookCertificateBody(){content = body.Certificate};
        // This call goes to the device service directly rather than through the queue, and its
        // boolean result decides the reply.
        var successUpload = await BluetoothDeviceService.UpdateRootCertificateAsync(webhookRequest, isWebhook);
        if (successUpload)
        {
            // The success reply is an anonymous object with Success and Message, not a
            // BluetoothResponse, so its JSON shape differs from the failure reply.
            return Ok(new { Success = true, Message = "Successfully Uploaded" });
        }

        // The failure reply sets only Success; ErrorCode, ErrorSource and ErrorText are left at
        // their defaults because FillErrorFields is not called.
        BluetoothResponse response = new() { Success = false };
        return Ok(response);
    }

    /// <summary>
    /// Sets the three error fields on the given response in place. Every caller in this class
    /// passes 0 as errorSource and reuses the logged message as errorText.
    /// </summary>
    private void FillErrorFields(BluetoothResponse response, ErrorId errorCode, int? errorSource, string errorText)
    {
        response.ErrorCode = errorCode;
        response.ErrorSource = errorSource;
        response.ErrorText = errorText;
    }
}
