/*
 * Serves the simulated printer fleet over HTTP and hands all device work to the injected
 * IDeviceService. Each action first reads its own attribute-route name and passes it to the
 * service, which may add a delay and may decide that the action should fail. Only if it should not
 * fail is the matching service method called. Results go back as response bodies holding either a
 * success text, a payload or an Error with an ErrorId, nearly always with status 200, so callers
 * must read the body rather than the status. Many commands first look up the device to reject
 * unknown ids and to read its deviceType, and a few start background work and reply before it
 * ends.
 */
#nullable enable
using System.ComponentModel;
using System.Net;
using System.Reflection;
using System.Text;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.Extensions.Configuration;
using NSwag.Annotations;
using Serilog;
using Serilog.Events;
using Dratavo.Connect.Simulators.Common;
using Dratavo.Connect.Simulators.Common.GenericSim;
using Dratavo.Connect.Simulators.GenericThermal.Config;
using Dratavo.Connect.Simulators.GenericThermal.Helpers;
using Dratavo.Connect.Simulators.GenericThermal.Models.Bodies;
using Dratavo.Connect.Simulators.GenericThermal.Models.Responses;
using Dratavo.Connect.Simulators.GenericThermal.Services;

namespace Dratavo.Connect.Simulators.GenericThermal.Controllers;

#region Device Endpoints

/// <summary>
///     Controller class for handling Device API requests.
/// </summary>
/// <param name="implementation">IDeviceService needed to process API Requests for device plugin</param>
/// <param name="configuration">Configuration needed to access the AppSettings</param>
[ApiController]
[Produces("application/json")]
[Authorize(AuthenticationSchemes = "BasicAuthentication")]
[OpenApiTag("Devices")]
public class DeviceController(
    IDeviceService                    implementation,
    Microsoft.Extensions.Configuration.IConfiguration configuration
) : ControllerBase
{
    /// <summary>
    ///     Logger
    /// </summary>
    private static readonly ILogger Logger = Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType!);
    /// <summary>
    ///     Reference to IDeviceService to handle all Devices related requests
    /// </summary>
    private readonly IDeviceService DeviceServiceImpl = implementation;

    /// <summary>
    ///     Application settings
    /// </summary>
    private AppSettings Settings = configuration.GetSection(nameof(AppSettings)).Get<AppSettings>()!;


    #region Discover Devices

    /// <summary>
    ///     List all devices in the Simulator.
    /// </summary>
    /// <param name="cancellationToken">Cancellation token passed by kestrel into each request</param>
    /// <returns>On success, Returns the list of the currently available devices</returns>
    [OpenApiOperation(
        "Returns the list of the currently available devices.",
        "On success, Returns the list of the currently available devices"
    )]
    [SwaggerResponse(
        HttpStatusCode.OK,
        typeof(DiscoverDevicesResponse),
        IsNullable = false,
        Description = "On success, Returns the list of the currently available devices"
    )]
    [HttpGet]
    [Route("printers", Name = "Device_DiscoverDevices")]
    public async Task<IActionResult> DiscoverDevices(CancellationToken cancellationToken)
    {
        // The route Name, here Device_DiscoverDevices, is the key the service uses for its
        // per-action simulation settings. It is null only for an action without an attribute
        // route, and a null key is passed on as is.
        string? actionId = ControllerContext.ActionDescriptor.AttributeRouteInfo?.Name;
        // Awaited only for its delay, and the controller does not branch on it. Because it runs
        // before the failure check, a delayed action can still be failed afterwards.
        await DeviceServiceImpl.ShouldActionTimeOut(actionId);
        // When the service says this action should fail, discovery is skipped and an error body
        // with ErrorId.NoDeviceFound is returned, still with status 200.
        if (await DeviceServiceImpl.ShouldActionFail(actionId).ConfigureAwait(false))
        {
            var response = new Response();
            response = DeviceServiceImpl.BuildErrorResponse("Action Error simulation Enabled For this action", ErrorId.NoDeviceFound);
            return Ok(response);
        }

        // The request's cancellation token is passed on, so an aborted client can end discovery
        // early.
        var deviceNames = await DeviceServiceImpl.DiscoverDevicesAsync(cancellationToken).ConfigureAwait(false);
        var response2         = new DiscoverDevicesResponse();
        // Count() is called here and again for the log, and ToList walks the result once more, so
        // a lazily built sequence is enumerated up to three times.
        if (deviceNames.Count() > 0)
        {
            Logger.Debug("Found {Count} devices", deviceNames.Count());
            // Only reached with at least one entry. An empty result never gets here and becomes
            // the NoDeviceFound error instead.
            response2.generalInfo = deviceNames.ToList();
        }
        else
        {
            Logger.Warning("No device found");
            // An empty fleet is reported as an error body rather than as an empty list.
            response2.error = new Error
            {
                errorId      = ErrorId.NoDeviceFound,
                errorMessage = "No devices found",
            };
        }
        // Status is 200 in both branches, so the error field is the only sign that nothing was
        // found.
        return Ok(response2);
    }

    #endregion


    #region GetDeviceState

    /// <summary>
    ///     Returns the state of a device whose id is given.
    /// </summary>
    /// <param name="body">requestId for the webhook</param>
    /// <param name="cancellationToken">Cancellation token passed by kestrel into each request</param>
    /// <returns>On success, return Device</returns>
    [OpenApiOperation("Return the device state via webhook", "On success, return Device")]
    [OpenApiOperationProcessor(typeof(DeviceStateSampleProcessor))]
    [SwaggerResponse(HttpStatusCode.OK, typeof(HttpStatusCode), IsNullable = false, Description = "On success, return Device")]
    [HttpGet]
    [Route("printers/getState", Name = "Device_GetDeviceStateAsync")]
    public async Task<IActionResult> GetDeviceStateAsync([FromBody] [BindRequired] [Description("device Id and request Id")] GetAsyncDeviceStateRequestBody body, CancellationToken cancellationToken)
    {
        // The key is Device_GetDeviceStateAsync. Only the timeout simulation applies on this
        // route, because it has no failure check.
        string? actionId = ControllerContext.ActionDescriptor.AttributeRouteInfo?.Name;
        await DeviceServiceImpl.ShouldActionTimeOut(actionId);
        // Each entry of RequestIdsAndDeviceIds is pushed concurrently by PushDeviceStateAsync. The
        // task returned by ForEachAsync is discarded, so the reply below goes out as soon as the
        // loop starts, and push errors never reach this request. The request token is not passed
        // in, so a client disconnect does not stop the pushes.
        _ = Parallel.ForEachAsync(body.RequestIdsAndDeviceIds,
            async (request, token) => { await DeviceServiceImpl.PushDeviceStateAsync(request, token).ConfigureAwait(false); });

        // The empty 200 only acknowledges receipt. It says nothing about whether any push
        // succeeded, because results travel through the pushes themselves.
        return Ok();
    }
    /// <summary>
    ///     Returns the state of a device whose id is given.
    /// </summary>
    /// <param name="deviceId">Device Id of the printer you want to fetch the state of</param>
    /// <param name="cancellationToken">Cancellation token passed by kestrel into each request</param>
    /// <returns>On success, return Device</returns>
    [OpenApiOperation("Return the device state", "On success, return Device")]
    [OpenApiOperationProcessor(typeof(DeviceStateSampleProcessor))]
    [SwaggerResponse(HttpStatusCode.OK, typeof(DeviceStateResponse), IsNullable = false, Description = "On success, return Device")]
    [HttpGet]
    [Route("printers/{deviceId}", Name = "Device_GetDeviceState")]
    public async Task<IActionResult> GetDeviceState([BindRequired] [Description("Id of the device")] string deviceId, CancellationToken cancellationToken)
    {
        // Filled below with either device or error, never both.
        var      response = new DeviceStateResponse();
        string? actionId = ControllerContext.ActionDescriptor.AttributeRouteInfo?.Name;
        await DeviceServiceImpl.ShouldActionTimeOut(actionId);
        // A simulated failure returns a plain Response built by BuildErrorResponse with
        // ErrorId.GetDeviceFailure, not a DeviceStateResponse, so the body shape differs from the
        // normal reply.
        if (await DeviceServiceImpl.ShouldActionFail(actionId).ConfigureAwait(false))
        {
            var response2 = new Simulators.Common.GenericSim.Response();
            response2 = DeviceServiceImpl.BuildErrorResponse("Action Error simulation Enabled For this action", ErrorId.GetDeviceFailure);
            return Ok(response2);
        }

        // This action treats only a null result as an unknown deviceId.
        var device = await DeviceServiceImpl.GetDeviceStateAsync(deviceId, cancellationToken).ConfigureAwait(false);
        if (device != null)
        {
            // The guard keeps ToJson, which serializes the whole state, from running on every
            // request when Debug logging is off.
            if (Logger.IsEnabled(LogEventLevel.Debug))
            {
                // The size is the ASCII byte count of the JSON divided by 1024 using integer
                // division. For example, 3000 bytes logs as 2 and anything under 1024 bytes logs
                // as 0.
                Logger.Debug("Device with id {DeviceId} found, state size: ~{GetByteCount} kb", deviceId, Encoding.ASCII.GetByteCount(device.ToJson()) / 1024);
            }
            // The state object from the service is put in the body as is. The info, files and
            // light_info routes instead return what CloneSettings or CloneFolder give back.
            response.device = device;
        }
        else
        {
            // The same text is logged and sent back as errorMessage, so the deviceId from the URL
            // is echoed to the client.
            string message = "Device with id " + deviceId + " not found";
            Logger.Warning(message);
            response.error = new Error
            {
                errorId      = ErrorId.GetDeviceFailure,
                errorMessage = message,
            };
        }
        return Ok(response);
    }

    /// <summary>
    /// Uses the same lookup, simulation check and not-found handling as GetDeviceState, with
    /// Device_GetDeviceInfo as its key. On success the body carries what device.CloneSettings
    /// returns instead of the state itself.
    /// </summary>
    [OpenApiOperation("Return the device info", "On success, return Device")]
    [OpenApiOperationProcessor(typeof(DeviceStateSampleProcessor))]
    [SwaggerResponse(HttpStatusCode.OK, typeof(DeviceStateResponse), IsNullable = false, Description = "On success, return Device")]
    [HttpGet]
    [Route("printers/{deviceId}/info", Name = "Device_GetDeviceInfo")]
    public async Task<IActionResult> GetDeviceInfo([BindRequired] [Description("Id of the device")] string deviceId, CancellationToken cancellationToken)
    {
        var      response = new DeviceStateResponse();
        string? actionId = ControllerContext.ActionDescriptor.AttributeRouteInfo?.Name;
        await DeviceServiceImpl.ShouldActionTimeOut(actionId);
        if (await DeviceServiceImpl.ShouldActionFail(actionId).ConfigureAwait(false))
        {
            var response2 = new Simulators.Common.GenericSim.Response();
            response2 = DeviceServiceImpl.BuildErrorResponse("Action Error simulation Enabled For this action", ErrorId.GetDeviceFailure);
            return Ok(response2);
        }

        var device = await DeviceServiceImpl.GetDeviceStateAsync(deviceId, cancellationToken).ConfigureAwait(false);
        // The not-found branch comes first here. Its message and ErrorId are the same as in
        // GetDeviceState.
        if (device == null)
        {
            string message = "Device with id " + deviceId + " not found";
            Logger.Warning(message);
            response.error = new Error
            {
                errorId      = ErrorId.GetDeviceFailure,
                errorMessage = message,
            };
        }
        else
        {
            // The debug size below is measured on this returned object, so it reflects what
            // CloneSettings kept rather than the full state.
            response.device = device.CloneSettings();
            if (Logger.IsEnabled(LogEventLevel.Debug))
            {
                Logger.Debug("Device with id {DeviceId} found, state size: ~{GetByteCount} kb", deviceId, Encoding.ASCII.GetByteCount(response.device.ToJson()) / 1024);
            }
        }
        return Ok(response);
    }

    /// <summary>
    /// Serves printers/{deviceId}/files, and the route name Device_GetDeviceFiles is its simulation
    /// key. On success the body's device property holds what device.CloneFolder returns.
    /// </summary>
    [OpenApiOperation("Return the device files", "On success, return Device Files")]
    [OpenApiOperationProcessor(typeof(DeviceStateSampleProcessor))]
    [SwaggerResponse(HttpStatusCode.OK, typeof(DeviceStateResponse), IsNullable = false, Description = "On success, return Device Files")]
    [HttpGet]
    [Route("printers/{deviceId}/files", Name = "Device_GetDeviceFiles")]
    public async Task<IActionResult> GetDeviceFolder(
        [BindRequired] [Description("Id of the device")] string deviceId,
        CancellationToken                                      cancellationToken
    )
    {
        var      response = new DeviceStateResponse();
        string? actionId = ControllerContext.ActionDescriptor.AttributeRouteInfo?.Name;
        await DeviceServiceImpl.ShouldActionTimeOut(actionId);
        if (await DeviceServiceImpl.ShouldActionFail(actionId))
        {
            var response2 = new Simulators.Common.GenericSim.Response();
            response2 = DeviceServiceImpl.BuildErrorResponse("Action Error simulation Enabled For this action", ErrorId.GetDeviceFailure);
            return Ok(response2);
        }

        var device = await DeviceServiceImpl.GetDeviceStateAsync(deviceId, cancellationToken).ConfigureAwait(false);
        if (device == null)
        {
            string message = "Device with id " + deviceId + " not found";
            Logger.Warning(message);
            response.error = new Error
            {
                errorId      = ErrorId.GetDeviceFailure,
                errorMessage = message,
            };
        }
        else
        {
            // The folder view is returned in the device property of a DeviceStateResponse, so its
            // JSON carries only what CloneFolder filled in.
            response.device = device.CloneFolder();
            if (Logger.IsEnabled(LogEventLevel.Debug))
            {
                Logger.Debug("Device with id {DeviceId} found, state size: ~{GetByteCount} kb", deviceId, Encoding.ASCII.GetByteCount(response.device.ToJson()) / 1024);
            }
        }
        return Ok(response);
    }

    /// <summary>
    /// Returns the smallest device view, with Device_GetDeviceLightInfo as its key. Its OpenApi
    /// text is the same as GetDeviceInfo's, so only the route and name tell the two apart.
    /// </summary>
    [OpenApiOperation("Return the device info", "On success, return Device")]
    [OpenApiOperationProcessor(typeof(DeviceStateSampleProcessor))]
    [SwaggerResponse(HttpStatusCode.OK, typeof(DeviceStateResponse), IsNullable = false, Description = "On success, return Device")]
    [HttpGet]
    [Route("printers/{deviceId}/light_info", Name = "Device_GetDeviceLightInfo")]
    public async Task<IActionResult> GetDeviceLightInfo([BindRequired] [Description("Id of the device")] string deviceId, CancellationToken cancellationToken)
    {
        var      response = new DeviceStateResponse();
        string? actionId = ControllerContext.ActionDescriptor.AttributeRouteInfo?.Name;
        await DeviceServiceImpl.ShouldActionTimeOut(actionId);
        if (await DeviceServiceImpl.ShouldActionFail(actionId).ConfigureAwait(false))
        {
            var response2 = new Simulators.Common.GenericSim.Response();
            response2 = DeviceServiceImpl.BuildErrorResponse("Action Error simulation Enabled For this action", ErrorId.GetDeviceFailure);
            return Ok(response2);
        }

        var device = await DeviceServiceImpl.GetDeviceStateAsync(deviceId, cancellationToken).ConfigureAwait(false);
        if (device == null)
        {
            string message = "Device with id " + deviceId + " not found";
            Logger.Warning(message);
            response.error = new Error
            {
                errorId      = ErrorId.GetDeviceFailure,
                errorMessage = message,
            };
        }
        else
        {
            response.device = device.CloneSettings();
            // Get only necessary static information for default printers.
            response.device.status     = null;
            // These fields are cleared on the object that CloneSettings returned and assigned to
            // response.device. The local device variable is not touched.
            response.device.networking = null;
            response.device.warning    = null;
            response.device.settings   = null;
            response.device.battery    = null;
            // The size is logged after the clearing, so it shows the reduced payload.
            if (Logger.IsEnabled(LogEventLevel.Debug))
            {
                Logger.Debug("Device with id {DeviceId} found, state size: ~{GetByteCount} kb", deviceId, Encoding.ASCII.GetByteCount(response.device.ToJson()) / 1024);
            }
        }
        return Ok(response);
    }

    #endregion

    #region RebootDevice

    /// <summary>
    ///     Simulates a device reboot.
    /// </summary>
    /// <param name="deviceId">Device Id of the printer whose state you wish to alter</param>
    /// <param name="cancellationToken">Cancellation token passed by kestrel into each request</param>
    /// <returns>On success, return confirmation of reboot success</returns>
    [OpenApiOperation("Reboots device.", "On success, return confirmation of reboot success")]
    [SwaggerResponse(HttpStatusCode.OK, typeof(Simulators.Common.GenericSim.Response), IsNullable = false, Description = "On success, return confirmation of reboot success")]
    [HttpPost]
    [Route("printers/{deviceId}/cmd/reboot", Name = "Device_RebootDevice")]
    public async Task<IActionResult> RebootDevice([BindRequired] [Description("deviceId required to identify the device")] string deviceId, CancellationToken cancellationToken)
    {
        string? actionId = ControllerContext.ActionDescriptor.AttributeRouteInfo?.Name;
        await DeviceServiceImpl.ShouldActionTimeOut(actionId);
        // A simulated failure uses ErrorId.RebootDeviceFailure, the same id as a real failed
        // reboot. Only errorMessage tells the two apart.
        if (await DeviceServiceImpl.ShouldActionFail(actionId).ConfigureAwait(false))
        {
            var response2 = new Simulators.Common.GenericSim.Response();
            response2 = DeviceServiceImpl.BuildErrorResponse("Action Error simulation Enabled For this action", ErrorId.RebootDeviceFailure);
            return Ok(response2);
        }

        // The service gives back only a bool. Every false result, whatever its cause, gets the
        // same failure message below.
        bool   success = await DeviceServiceImpl.RebootDeviceAsync(deviceId, cancellationToken).ConfigureAwait(false);
        var    resp    = new Simulators.Common.GenericSim.Response();
        string message = string.Empty;

        if (success)
        {
            message = "Rebooted device with id " + deviceId + ".";
            Logger.Debug(message);
            // The body carries either the success text or an error, never both.
            resp.success = message;
        }
        else
        {
            message = "Failed to reboot device with id " + deviceId + ".";
            Logger.Warning(message);
            // Logged at Warning before being returned, so client-visible failures also appear in
            // the server log.
            resp.error = new Error
            {
                errorId      = ErrorId.RebootDeviceFailure,
                errorMessage = message,
            };
        }
        return Ok(resp);
    }

    #endregion

    #region FactoryReset

    /// <summary>
    ///     Simulates a factory reset.
    /// </summary>
    /// <param name="body">wipeCerts optional parameter determines if certificates shall be deleted from the simulator instance.</param>
    /// <param name="deviceId">Device Id of the printer whose state you wish to alter</param>
    /// <param name="cancellationToken">Cancellation token passed by kestrel into each request</param>
    /// <returns>On success, return confirmation of factory reset</returns>
    [OpenApiOperation("Restore device to factory settings", "On success, return confirmation of factory reset")]
    [SwaggerResponse(HttpStatusCode.OK, typeof(Simulators.Common.GenericSim.Response), IsNullable = false, Description = "On success, return confirmation of factory reset")]
    [HttpPost]
    [Route("printers/{deviceId}/cmd/factoryReset", Name = "Device_FactoryReset")]
    public async Task<IActionResult> FactoryReset([FromBody] FactoryResetBody body, [BindRequired] [Description("deviceId required to identify the device")] string deviceId, CancellationToken cancellationToken)
    {
        string? actionId = ControllerContext.ActionDescriptor.AttributeRouteInfo?.Name;
        await DeviceServiceImpl.ShouldActionTimeOut(actionId);
        // A simulated failure and a real failure share ErrorId.FactoryResetFailure.
        if (await DeviceServiceImpl.ShouldActionFail(actionId).ConfigureAwait(false))
        {
            var response2 = new Simulators.Common.GenericSim.Response();
            response2 = DeviceServiceImpl.BuildErrorResponse("Action Error simulation Enabled For this action", ErrorId.FactoryResetFailure);
            return Ok(response2);
        }

        // The controller reads nothing from body. It is passed unchanged, together with deviceId,
        // to FactoryResetAsync, which decides what the reset does.
        bool   success = await DeviceServiceImpl.FactoryResetAsync(body, deviceId, cancellationToken).ConfigureAwait(false);
        var    resp    = new Simulators.Common.GenericSim.Response();
        string message = string.Empty;

        if (success)
        {
            message = "Factory reset for device " + deviceId + ".";
            Logger.Debug(message);
            resp.success = message;
        }
        else
        {
            message = "Failed factory reset for device " + deviceId + ".";
            Logger.Warning(message);
            resp.error = new Error
            {
                errorId      = ErrorId.FactoryResetFailure,
                errorMessage = message,
            };
        }
        return Ok(resp);
    }

    #endregion

    #region InstallFirmwareUpdate

    /// <summary>
    /// Starts a firmware update through InstallFirmwareUpdateAsync with false as the last argument.
    /// The partial-download route below differs only in passing true. The request token is used for
    /// the device lookup but is not passed to the install call.
    /// </summary>
    [OpenApiOperation("Update device firmware", "On success, return confirmation of firmware update start download")]
    [SwaggerResponse(HttpStatusCode.OK, typeof(Simulators.Common.GenericSim.Response), IsNullable = false, Description = "On success, return confirmation of firmware update start download")]
    [HttpPost]
    [Route("printers/{deviceId}/cmd/installFirmwareUpdate", Name = "Device_InstallFirmwareUpdate")]
    public async Task<IActionResult> InstallFirmwareUpdate([FromBody] DownloadFileBody body, [BindRequired] [Description("deviceId required to identify the device")] string deviceId, CancellationToken cancellationToken)
    {
        string? actionId = ControllerContext.ActionDescriptor.AttributeRouteInfo?.Name;
        await DeviceServiceImpl.ShouldActionTimeOut(actionId);
        if (await DeviceServiceImpl.ShouldActionFail(actionId).ConfigureAwait(false))
        {
            var response2 = new Simulators.Common.GenericSim.Response();
            response2 = DeviceServiceImpl.BuildErrorResponse("Action Error simulation Enabled For this action", ErrorId.DownloadFirmwareFailure);
            return Ok(response2);
        }

        // An unknown deviceId gets an error body, so InstallFirmwareUpdateAsync is only reached
        // for an existing device.
        var device = await DeviceServiceImpl.GetDeviceStateAsync(deviceId, cancellationToken).ConfigureAwait(false);
        if (device == null)
        {
            return Ok(DeviceServiceImpl.BuildErrorResponse($"Device with id {deviceId} not found.", ErrorId.DownloadFirmwareFailure));
        }
        string deviceType = device.generalInfo.deviceType;
        // deviceType comes from the state just looked up, so it always matches the stored device
        // rather than anything the client sent.
        bool   success    = await DeviceServiceImpl.InstallFirmwareUpdateAsync(body, deviceId, deviceType, false).ConfigureAwait(true);
        var    resp       = new Simulators.Common.GenericSim.Response();
        string message    = string.Empty;

        if (success)
        {
            message = "Install firmware update start success.";
            Logger.Debug(message);
            resp.success = message;
        }
        else
        {
            // The failure text includes body.url, so the requested firmware location appears in
            // both the log and the response.
            message = $"Failed to start firmware update deviceId: {deviceId} url: {body.url}";
            Logger.Warning(message);
            resp.error = new Error
            {
                errorId      = ErrorId.DownloadFirmwareFailure,
                errorMessage = message,
            };
        }
        return Ok(resp);
    }

    /// <summary>
    /// Mirrors InstallFirmwareUpdate, with the same ErrorId and messages. It differs only in its
    /// route, its simulation key Device_InstallFirmwareUpdatePartialDownload, and in passing true
    /// as the last argument of InstallFirmwareUpdateAsync.
    /// </summary>
    [OpenApiOperation("Update device firmware", "On success, return confirmation of firmware update start download")]
    [SwaggerResponse(HttpStatusCode.OK, typeof(Simulators.Common.GenericSim.Response), IsNullable = false, Description = "On success, return confirmation of firmware update start download")]
    [HttpPost]
    [Route("printers/{deviceId}/cmd/installFirmwareUpdatePartialDownload", Name = "Device_InstallFirmwareUpdatePartialDownload")]
    public async Task<IActionResult> InstallFirmwareUpdatePartialDownload([FromBody] DownloadFileBody body, [BindRequired] [Description("deviceId required to identify the device")] string deviceId, CancellationToken cancellationToken)
    {
        string? actionId = ControllerContext.ActionDescriptor.AttributeRouteInfo?.Name;
        await DeviceServiceImpl.ShouldActionTimeOut(actionId);
        if (await DeviceServiceImpl.ShouldActionFail(actionId).ConfigureAwait(false))
        {
            var response2 = new Simulators.Common.GenericSim.Response();
            response2 = DeviceServiceImpl.BuildErrorResponse("Action Error simulation Enabled For this action", ErrorId.DownloadFirmwareFailure);
            return Ok(response2);
        }

        // Unknown ids get an error body before any install call, as in the full-download route.
        var device = await DeviceServiceImpl.GetDeviceStateAsync(deviceId, cancellationToken).ConfigureAwait(false);
        if (device == null)
        {
            return Ok(DeviceServiceImpl.BuildErrorResponse($"Device with id {deviceId} not found.", ErrorId.DownloadFirmwareFailure));
        }
        string deviceType = device.generalInfo.deviceType;
        // As in the full route, the request token is not passed to the install call.
        bool   success    = await DeviceServiceImpl.InstallFirmwareUpdateAsync(body, deviceId, deviceType, true).ConfigureAwait(true);
        var    resp       = new Simulators.Common.GenericSim.Response();
        string message    = string.Empty;

        if (success)
        {
            message = "Install firmware update start success.";
            Logger.Debug(message);
            resp.success = message;
        }
        else
        {
            message = $"Failed to start firmware update deviceId: {deviceId} url: {body.url}";
            Logger.Warning(message);
            resp.error = new Error
            {
                errorId      = ErrorId.DownloadFirmwareFailure,
                errorMessage = message,
            };
        }
        return Ok(resp);
    }

    #endregion

    #region SearchDevices

    /// <summary>
    ///     Starts a search that adds new devices.
    /// </summary>
    /// <param name="cancellationToken">Cancellation token passed by kestrel into each request</param>
    /// <returns>On success, confirm device search started. Confirmation of newly devices being added will come as a notification</returns>
    [OpenApiOperation(
        "Add a random number of new devices. Device type and maximum number of newly added devices is configurable.",
        "On success, confirm device search started. Confirmation of newly devices being added will come as a notification"
    )]
    [SwaggerResponse(
        HttpStatusCode.OK,
        typeof(Simulators.Common.GenericSim.Response),
        IsNullable = false,
        Description = "On success, confirm device search started. Confirmation of newly devices being added will come as a notification"
    )]
    [HttpPost]
    [Route("printers/search", Name = "Device_SearchDevices")]
    public async Task<IActionResult> SearchDevices(CancellationToken cancellationToken)
    {
        // It consults neither the timeout nor the failure simulation, unlike every other action
        // here, so it cannot be delayed or failed through them. The limit on new devices and the
        // server address come from Settings, not from the request.
        bool   success = await DeviceServiceImpl.SearchDevicesAsync(Settings.MaxNumberNewDevices, Settings.ServerAddress, cancellationToken).ConfigureAwait(false);
        var    resp    = new Simulators.Common.GenericSim.Response();
        string message = string.Empty;

        // The reply never lists devices. A false result maps to ErrorId.SearchDevicesFailure, with
        // no deviceId in the message because none is involved.
        if (success)
        {
            message = "New device search start success.";
            Logger.Debug(message);
            resp.success = message;
        }
        else
        {
            message = "Failed new device search.";
            Logger.Warning(message);
            resp.error = new Error
            {
                errorId      = ErrorId.SearchDevicesFailure,
                errorMessage = message,
            };
        }
        return Ok(resp);
    }

    #endregion

    #region ShutdownDevice

    /// <summary>
    ///     Simulates a device shutdown.
    /// </summary>
    /// <param name="deviceId">Device Id of the printer whose state you wish to alter</param>
    /// <param name="cancellationToken">Cancellation token passed by kestrel into each request</param>
    /// <returns>On success, return confirmation of shutdown success</returns>
    [OpenApiOperation("Shutsdown device.", "On success, return confirmation of shutdown success")]
    [SwaggerResponse(HttpStatusCode.OK, typeof(Simulators.Common.GenericSim.Response), IsNullable = false, Description = "On success, return confirmation of shutdown success")]
    [HttpPost]
    [Route("printers/{deviceId}/cmd/shutdown", Name = "Device_ShutdownDevice")]
    public async Task<IActionResult> ShutdownDevice([BindRequired] [Description("deviceId required to identify the device")] string deviceId, CancellationToken cancellationToken)
    {
        string? actionId = ControllerContext.ActionDescriptor.AttributeRouteInfo?.Name;
        await DeviceServiceImpl.ShouldActionTimeOut(actionId);
        // Same pattern as RebootDevice, with ErrorId.ShutdownDeviceFailure used for both the
        // simulated and the real failure.
        if (await DeviceServiceImpl.ShouldActionFail(actionId).ConfigureAwait(false))
        {
            var response2 = new Simulators.Common.GenericSim.Response();
            response2 = DeviceServiceImpl.BuildErrorResponse("Action Error simulation Enabled For this action", ErrorId.ShutdownDeviceFailure);
            return Ok(response2);
        }

        // Every false result gets the same failure message, whatever made the service refuse.
        bool   success = await DeviceServiceImpl.ShutdownDeviceAsync(deviceId, cancellationToken).ConfigureAwait(false);
        var    resp    = new Simulators.Common.GenericSim.Response();
        string message = string.Empty;

        if (success)
        {
            message = "Shutdown device " + deviceId + ".";
            Logger.Debug(message);
            resp.success = message;
        }
        else
        {
            message = "Shutdown device " + deviceId + " failed.";
            Logger.Warning(message);
            resp.error = new Error
            {
                errorId      = ErrorId.ShutdownDeviceFailure,
                errorMessage = message,
            };
        }
        return Ok(resp);
    }

    #endregion

    #region PrintTestPage

    /// <summary>
    ///     Simulates a device Print Test Page.
    /// </summary>
    /// <param name="deviceId">Device Id of the printer whose state you wish to print the Test Page</param>
    /// <param name="cancellationToken">Cancellation token passed by kestrel into each request</param>
    /// <returns>On success, return confirmation of printing success</returns>
    [OpenApiOperation("Prints a test page on the device.", "On success, return confirmation of printing success")]
    [SwaggerResponse(HttpStatusCode.OK, typeof(Simulators.Common.GenericSim.Response), IsNullable = false, Description = "On success, return confirmation of printing success")]
    [HttpPost]
    [Route("printers/{deviceId}/cmd/printTestPage", Name = "Device_PrintTestPage")]
    public async Task<IActionResult> PrintTestPage([BindRequired] [Description("deviceId required to identify the device")] string deviceId, CancellationToken cancellationToken)
    {
        string? actionId = ControllerContext.ActionDescriptor.AttributeRouteInfo?.Name;
        await DeviceServiceImpl.ShouldActionTimeOut(actionId);
        // Same pattern as RebootDevice, with ErrorId.PrintTestPageFailure used for both the
        // simulated and the real failure.
        if (await DeviceServiceImpl.ShouldActionFail(actionId).ConfigureAwait(false))
        {
            var response2 = new Simulators.Common.GenericSim.Response();
            response2 = DeviceServiceImpl.BuildErrorResponse("Action Error simulation Enabled For this action", ErrorId.PrintTestPageFailure);
            return Ok(response2);
        }

        // Only the bool is returned, so the reply cannot say why printing failed.
        bool   success = await DeviceServiceImpl.PrintTestPageAsync(deviceId, cancellationToken).ConfigureAwait(false);
        var    resp    = new Simulators.Common.GenericSim.Response();
        string message = string.Empty;

        if (success)
        {
            message = "Print Test Page for device " + deviceId + ".";
            Logger.Debug(message);
            resp.success = message;
        }
        else
        {
            message = "Print Test Page for device " + deviceId + " failed.";
            Logger.Warning(message);
            resp.error = new Error
            {
                errorId      = ErrorId.PrintTestPageFailure,
                errorMessage = message,
            };
        }
        return Ok(resp);
    }

    #endregion

    #region ChangeSettings

    /// <summary>
    ///     Changes a devices settings based on the keys and values in body.
    /// </summary>
    /// <param name="body">Settings you would like to change on device</param>
    /// <param name="deviceId">Device Id of the printer whose state you wish to alter</param>
    /// <param name="cancellationToken">Cancellation token passed by kestrel into each request</param>
    /// <returns>On success, return updated settings</returns>
    [OpenApiOperation("Change device settings", "On success, return updated settings")]
    [SwaggerResponse(HttpStatusCode.OK, typeof(ChangeSettingsResponse), IsNullable = false, Description = "On success, return updated settings")]
    [HttpPost]
    [Route("printers/{deviceId}/changeSettings", Name = "Device_ChangeSettings")]
    public async Task<IActionResult> ChangeSettings(
        [FromBody] [BindRequired] [Description("changes to be updated")] SettingsRequestBody body,
        [BindRequired]
        [Description("deviceId required to identify the device")]
        string                                                                               deviceId,
        CancellationToken                                                                    cancellationToken
    )
    {
        string? actionId = ControllerContext.ActionDescriptor.AttributeRouteInfo?.Name;
        await DeviceServiceImpl.ShouldActionTimeOut(actionId);
        // A simulated failure uses ErrorId.SetSettingsFailure, the same id as an unknown device
        // below.
        if (await DeviceServiceImpl.ShouldActionFail(actionId).ConfigureAwait(false))
        {
            var response2 = new Simulators.Common.GenericSim.Response();
            response2 = DeviceServiceImpl.BuildErrorResponse("Action Error simulation Enabled For this action", ErrorId.SetSettingsFailure);
            return Ok(response2);
        }

        // ChangeSettingsAsync receives body and deviceId and returns either a settings object or
        // null. Despite its name, device holds that settings object, and it is placed in
        // response.settings.
        var      device   = await DeviceServiceImpl.ChangeSettingsAsync(body, deviceId, cancellationToken).ConfigureAwait(false);
        var      response = new ChangeSettingsResponse();

        if (device != null)
        {
            // Logged only after ChangeSettingsAsync has already returned.
            Logger.Debug("Settings found for device with id {DeviceId}. Attempting to update them.", deviceId);
            response.settings = device;
        }
        else
        {
            // Every null result is reported as not found, even if the service returned null for
            // another reason.
            string message = $"Device with id {deviceId} not found.";
            Logger.Warning(message);
            response.error = new Error
            {
                errorId      = ErrorId.SetSettingsFailure,
                errorMessage = message,
            };
        }
        return Ok(response);
    }
    /// <summary>
    /// Sets only folder.allowedTypes on the device that GetDeviceStateAsync returns, and ignores
    /// every other field of the posted Folder. Its simulation key is the route name
    /// Device_ChangeFiles, and failures reuse ErrorId.SetSettingsFailure.
    /// </summary>
    [OpenApiOperation("Change Files Data", "On success, return Device Files")]
    [SwaggerResponse(HttpStatusCode.OK, typeof(DeviceStateResponse), IsNullable = false, Description = "On success, return Device Files")]
    [HttpPost]
    [Route("printers/{deviceId}/changeAllowedTypes", Name = "Device_ChangeFiles")]
    public async Task<IActionResult> ChangeAllowedTypes(
        [FromBody] [BindRequired] [Description("New Files Data")] Folder body,
        [BindRequired]
        [Description("deviceId required to identify the device")]
        string                                                                               deviceId,
        CancellationToken                                                                    cancellationToken
    )
    {
        string? actionId = ControllerContext.ActionDescriptor.AttributeRouteInfo?.Name;
        await DeviceServiceImpl.ShouldActionTimeOut(actionId);
        if (await DeviceServiceImpl.ShouldActionFail(actionId).ConfigureAwait(false))
        {
            var response2 = new Simulators.Common.GenericSim.Response();
            response2 = DeviceServiceImpl.BuildErrorResponse("Action Error simulation Enabled For this action", ErrorId.SetSettingsFailure);
            return Ok(response2);
        }

        // default is passed instead of the request token, so client cancellation does not affect
        // this lookup.
        var device = await DeviceServiceImpl.GetDeviceStateAsync(deviceId, default).ConfigureAwait(false);
        var response = new DeviceStateResponse();

        if (device != null)
        {
            Logger.Debug("Device found with id {DeviceId}. Attempting to update allowed file types.", deviceId);
            // The assignment is made directly on the returned object with no service call. The
            // change therefore outlives the request only if GetDeviceStateAsync hands out the
            // instance that the service keeps.
            device.folder.allowedTypes = body.allowedTypes;
            // The whole device state, not just its folder, is returned after the change.
            response.device = device;
        }
        else
        {
            string message = $"Device with id {deviceId} not found.";
            Logger.Warning(message);
            response.error = new Error
            {
                errorId      = ErrorId.SetSettingsFailure,
                errorMessage = message,
            };
        }
        return Ok(response);
    }

    #endregion
    #region Certificates

    /// <summary>
    /// Has the service fetch the CA, client key and client certificate named by body's URLs through
    /// UpdateCertificatesAsync with CertificateFormat.Default. The device must exist so that its
    /// deviceType can be passed along. The request token is not passed to the update call.
    /// </summary>
    [OpenApiOperation("Update certificates", "On success, return confirmation of staring download of certificate files")]
    [SwaggerResponse(
        HttpStatusCode.OK,
        typeof(Simulators.Common.GenericSim.Response),
        IsNullable  = false,
        Description = "On success, return confirmation of staring download of certificate files"
    )]
    [HttpPost]
    [Route("printers/{deviceId}/cmd/updateCertificates", Name = "Device_UpdateCertificates")]
    public async Task<IActionResult> UpdateCertificates([FromBody] UpdateCertificatesBody body, [BindRequired] [Description("deviceId required to identify the device")] string deviceId, CancellationToken cancellationToken)
    {
        string? actionId = ControllerContext.ActionDescriptor.AttributeRouteInfo?.Name;
        await DeviceServiceImpl.ShouldActionTimeOut(actionId);
        if (await DeviceServiceImpl.ShouldActionFail(actionId).ConfigureAwait(false))
        {
            var response2 = new Simulators.Common.GenericSim.Response();
            response2 = DeviceServiceImpl.BuildErrorResponse("Action Error simulation Enabled For this action", ErrorId.UpdateCertificateFailure);
            return Ok(response2);
        }

        var device = await DeviceServiceImpl.GetDeviceStateAsync(deviceId, cancellationToken).ConfigureAwait(false);
        if (device == null)
        {
            return Ok(DeviceServiceImpl.BuildErrorResponse($"Device with id {deviceId} not found.", ErrorId.UpdateCertificateFailure));
        }
        string deviceType = device.generalInfo.deviceType;
        bool   success    = await DeviceServiceImpl.UpdateCertificatesAsync(body, deviceId, deviceType, CertificateFormat.Default).ConfigureAwait(false);
        var    resp       = new Simulators.Common.GenericSim.Response();
        string message    = string.Empty;

        if (success)
        {
            message = "Download certificate update files start success.";
            Logger.Debug(message);
            resp.success = message;
        }
        else
        {
            // All three URLs from body appear in both the log and the returned errorMessage.
            message = $"Failed to start file download deviceId: {deviceId} caUrl: {body.caUrl}, clientKeyUrl: {body.clientKeyUrl}, clientUrl: {body.clientUrl}.";
            Logger.Warning(message);
            resp.error = new Error
            {
                errorId      = ErrorId.UpdateCertificateFailure,
                errorMessage = message,
            };
        }
        return Ok(resp);
    }

    /// <summary>
    /// Makes the same UpdateCertificatesAsync call as UpdateCertificates, including
    /// CertificateFormat.Default. Only the route, the simulation key
    /// Device_UpdateCertificates_Ethernet and the success text differ.
    /// </summary>
    [OpenApiOperation("Update certificates", "On success, return confirmation of staring download of certificate files")]
    [SwaggerResponse(
        HttpStatusCode.OK,
        typeof(Simulators.Common.GenericSim.Response),
        IsNullable  = false,
        Description = "On success, return confirmation of starting download of certificate files"
    )]
    [HttpPost]
    [Route("printers/{deviceId}/cmd/updateCertificatesEthernet", Name = "Device_UpdateCertificates_Ethernet")]
    public async Task<IActionResult> UpdateEthernetCertificates([FromBody] UpdateCertificatesBody body, [BindRequired] [Description("deviceId required to identify the device")] string deviceId, CancellationToken cancellationToken)
    {
        string? actionId = ControllerContext.ActionDescriptor.AttributeRouteInfo?.Name;
        await DeviceServiceImpl.ShouldActionTimeOut(actionId);
        if (await DeviceServiceImpl.ShouldActionFail(actionId).ConfigureAwait(false))
        {
            var response2 = new Simulators.Common.GenericSim.Response();
            response2 = DeviceServiceImpl.BuildErrorResponse("Action Error simulation Enabled For this action", ErrorId.UpdateCertificateFailure);
            return Ok(response2);
        }

        var device = await DeviceServiceImpl.GetDeviceStateAsync(deviceId, cancellationToken).ConfigureAwait(false);
        if (device == null)
        {
            return Ok(DeviceServiceImpl.BuildErrorResponse($"Device with id {deviceId} not found.", ErrorId.UpdateCertificateFailure));
        }
        string deviceType = device.generalInfo.deviceType;
        bool   success    = await DeviceServiceImpl.UpdateCertificatesAsync(body, deviceId, deviceType, CertificateFormat.Default).ConfigureAwait(false);
        var    resp       = new Simulators.Common.GenericSim.Response();
        string message    = string.Empty;

        if (success)
        {
            message = "Download ethernet certificate update files start success.";
            Logger.Debug(message);
            resp.success = message;
        }
        else
        {
            message = $"Failed to start file download deviceId: {deviceId} caUrl: {body.caUrl}, clientKeyUrl: {body.clientKeyUrl}, clientUrl: {body.clientUrl}.";
            Logger.Warning(message);
            resp.error = new Error
            {
                errorId      = ErrorId.UpdateCertificateFailure,
                errorMessage = message,
            };
        }
        return Ok(resp);
    }

    /// <summary>
    /// Follows the same flow as UpdateCertificates, but asks UpdateCertificatesAsync for
    /// CertificateFormat.Pfx. Its simulation key is Device_UpdateCertificates_Pfx.
    /// </summary>
    [OpenApiOperation("Update certificates", "On success, return confirmation of staring download of certificate files")]
    [SwaggerResponse(
        HttpStatusCode.OK,
        typeof(Simulators.Common.GenericSim.Response),
        IsNullable  = false,
        Description = "On success, return confirmation of staring download of certificate files"
    )]
    [HttpPost]
    [Route("printers/{deviceId}/cmd/updateCertificatesPkcs12", Name = "Device_UpdateCertificates_Pfx")]
    public async Task<IActionResult> UpdateCertificatesFromPkcs12([FromBody] UpdateCertificatesBody body, [BindRequired] [Description("deviceId required to identify the device")] string deviceId, CancellationToken cancellationToken)
    {
        string? actionId = ControllerContext.ActionDescriptor.AttributeRouteInfo?.Name;
        await DeviceServiceImpl.ShouldActionTimeOut(actionId);
        if (await DeviceServiceImpl.ShouldActionFail(actionId).ConfigureAwait(false))
        {
            var response2 = new Simulators.Common.GenericSim.Response();
            response2 = DeviceServiceImpl.BuildErrorResponse("Action Error simulation Enabled For this action", ErrorId.UpdateCertificateFailure);
            return Ok(response2);
        }

        var device = await DeviceServiceImpl.GetDeviceStateAsync(deviceId, cancellationToken).ConfigureAwait(false);
        if (device == null)
        {
            return Ok(DeviceServiceImpl.BuildErrorResponse($"Device with id {deviceId} not found.", ErrorId.UpdateCertificateFailure));
        }
        string deviceType = device.generalInfo.deviceType;
        bool   success    = await DeviceServiceImpl.UpdateCertificatesAsync(body, deviceId, deviceType, CertificateFormat.Pfx).ConfigureAwait(false);
        var    resp       = new Simulators.Common.GenericSim.Response();
        string message    = string.Empty;

        if (success)
        {
            message = "Download certificate update files start success.";
            Logger.Debug(message);
            resp.success = message;
        }
        else
        {
            message = $"Failed to start file download deviceId: {deviceId} caUrl: {body.caUrl}, clientKeyUrl: {body.clientKeyUrl}, clientUrl: {body.clientUrl}.";
            Logger.Warning(message);
            resp.error = new Error
            {
                errorId      = ErrorId.UpdateCertificateFailure,
                errorMessage = message,
            };
        }
        return Ok(resp);
    }

    /// <summary>
    /// Validates a certificate carried inside the body rather than downloaded, and awaits the
    /// outcome before replying. There is no device lookup and no token is passed, so how an unknown
    /// deviceId is handled is left to ValidateCertificateBase64.
    /// </summary>
    [OpenApiOperation(
        "Update certificates as Base64 encoded",
        "On success, return confirmation if passed encoded string and password are valid certificate and credentials"
    )]
    [SwaggerResponse(
        HttpStatusCode.OK,
        typeof(Simulators.Common.GenericSim.Response),
        IsNullable  = false,
        Description = "On success, return confirmation if passed encoded string and password are valid certificate and credentials"
    )]
    [HttpPost]
    [Route("printers/{deviceId}/cmd/updateCertificatesPkcs12Base64", Name = "Device_UpdateCertificates_Pfx_Base64")]
    public async Task<IActionResult> UpdateCertificatesFromPkcs12Base64([FromBody] UpdateCertificatesInBase64Body body, [BindRequired] [Description("deviceId required to identify the device")] string deviceId, CancellationToken cancellationToken)
    {
        string? actionId = ControllerContext.ActionDescriptor.AttributeRouteInfo?.Name;
        await DeviceServiceImpl.ShouldActionTimeOut(actionId);
        if (await DeviceServiceImpl.ShouldActionFail(actionId).ConfigureAwait(false))
        {
            var response = DeviceServiceImpl.BuildErrorResponse("Action Error simulation Enabled For this action", ErrorId.UpdateCertificateFailure);
            return Ok(response);
        }

        // The result is only a bool, so a bad encoding, a wrong password and an invalid
        // certificate all produce the same reply.
        bool   success = await DeviceServiceImpl.ValidateCertificateBase64(body, deviceId);
        var    resp    = new Simulators.Common.GenericSim.Response();
        string message = string.Empty;

        if (success)
        {
            message = $"Successfully received and validated certificate.";
            Logger.Debug(message);
            resp.success = message;
        }
        else
        {
            // The failure message is fixed and carries no reason or deviceId.
            message = "Failed to receive and validate certificate.";
            Logger.Warning(message);
            resp.error = new Error
            {
                errorId      = ErrorId.UpdateCertificateFailure,
                errorMessage = message,
            };
        }
        return Ok(resp);
    }

    /// <summary>
    /// Only the device lookup is awaited. UpdateConnectRootCertificateAsync is started with
    /// Task.Run and not awaited, so once the device exists the reply always reports success,
    /// meaning only that the work was started.
    /// </summary>
    [OpenApiOperation("Update connect root certificate", "On success, return confirmation of staring download of certificate")]
    [SwaggerResponse(
        HttpStatusCode.OK,
        typeof(Simulators.Common.GenericSim.Response),
        IsNullable  = false,
        Description = "On success, return confirmation of staring download of certificate"
    )]
    [HttpPost]
    [Route("printers/{deviceId}/cmd/updateConnectRootCertificate", Name = "Device_UpdateConnectRootCertificate")]
    public async Task<IActionResult> UpdateConnectRootCertificate([FromBody] UpdateConnectRootCertificateBody body, [BindRequired] [Description("deviceId required to identify the device")] string deviceId, CancellationToken cancellationToken)
    {
        string? actionId = ControllerContext.ActionDescriptor.AttributeRouteInfo?.Name;
        await DeviceServiceImpl.ShouldActionTimeOut(actionId);
        if (await DeviceServiceImpl.ShouldActionFail(actionId).ConfigureAwait(false))
        {
            var response2 = new Simulators.Common.GenericSim.Response();
            response2 = DeviceServiceImpl.BuildErrorResponse("Action Error simulation Enabled For this action", ErrorId.UpdateCertificateFailure);
            return Ok(response2);
        }

        var    device     = await DeviceServiceImpl.GetDeviceStateAsync(deviceId, cancellationToken).ConfigureAwait(false);
        if (device == null)
        {
            return Ok(DeviceServiceImpl.BuildErrorResponse($"Device with id {deviceId} not found.", ErrorId.UpdateCertificateFailure));
        }
        string deviceType = device.generalInfo.deviceType;
        // Both the Task.Run task and the lambda's result are dropped, so neither the outcome nor
        // any exception reaches this response. The request's cancellationToken is passed into the
        // background call.
        Task.Run(async () => { return await DeviceServiceImpl.UpdateConnectRootCertificateAsync(body, deviceId, deviceType, cancellationToken).ConfigureAwait(false); });
        var response = new Simulators.Common.GenericSim.Response();
        var message  = "Download root certificate update started.";
        Logger.Debug(message);
        response.success = message;
        return Ok(response);
    }

    /// <summary>
    /// Unlike the root-certificate route, this one awaits UpdateWebhookCertificateAsync and reports
    /// its bool. The not-found reply is built by hand here instead of through BuildErrorResponse.
    /// </summary>
    [OpenApiOperation("Update webhook certificate", "On success, return confirmation of staring download of certificate")]
    [SwaggerResponse(
        HttpStatusCode.OK,
        typeof(Simulators.Common.GenericSim.Response),
        IsNullable  = false,
        Description = "On success, return confirmation of staring download of certificate"
    )]
    [HttpPost]
    [Route("printers/{deviceId}/cmd/updateWebhookCertificate", Name = "Device_UpdateWebhookCertificate")]
    public async Task<IActionResult> UpdateWebhookCertificate([FromBody] UpdateWebhookCertificateBody body, [BindRequired] [Description("deviceId required to identify the device")] string deviceId, CancellationToken cancellationToken)
    {
        string? actionId = ControllerContext.ActionDescriptor.AttributeRouteInfo?.Name;
        await DeviceServiceImpl.ShouldActionTimeOut(actionId);
        if (await DeviceServiceImpl.ShouldActionFail(actionId).ConfigureAwait(false))
        {
            var response2 = new Simulators.Common.GenericSim.Response();
            response2 = DeviceServiceImpl.BuildErrorResponse("Action Error simulation Enabled For this action", ErrorId.UpdateCertificateFailure);
            return Ok(response2);
        }

        var device = await DeviceServiceImpl.GetDeviceStateAsync(deviceId, cancellationToken).ConfigureAwait(false);

        var response = new Simulators.Common.GenericSim.Response();

        if (device == null)
        {
            string message2 = $"Device with id {deviceId} not found.";
            Logger.Warning(message2);
            // An unknown device is answered with ErrorId.SetSettingsFailure, whereas the other
            // not-found checks in this region use UpdateCertificateFailure.
            response.error = new Error
            {
                errorId      = ErrorId.SetSettingsFailure,
                errorMessage = message2,
            };
            return Ok(response);
        }

        string deviceType = device.generalInfo.deviceType;

        bool operation = await DeviceServiceImpl.UpdateWebhookCertificateAsync(body, deviceId, deviceType, cancellationToken).ConfigureAwait(false);
        if (operation)
        {
            // The success text is worded the same as the root-certificate route's.
            var message = "Download root certificate update started.";
            Logger.Debug(message);
            response.success = message;
        }
        else
        {
            // The failure carries a fixed message with no deviceId, and it is not logged here.
            response.error = new Error
            {
                errorId      = ErrorId.UpdateCertificateFailure,
                errorMessage = "Failed to update webhook certificate"
            };
        }
        return Ok(response);
    }

    #endregion

    #region File Handling

    /// <summary>
    /// Checks that the device exists, then starts DownloadFileAsync on the thread pool with
    /// FileDownloadType.Default and false as the last argument, and replies without waiting.
    /// Simulated failures and unknown devices both use ErrorId.DownloadFirmwareFailure, the same id
    /// as the firmware routes.
    /// </summary>
    [OpenApiOperation("Download file", "On success, return confirmation of staring download of file.")]
    [SwaggerResponse(HttpStatusCode.OK, typeof(Simulators.Common.GenericSim.Response), IsNullable = false, Description = "On success, return confirmation of staring download of file.")]
    [HttpPost]
    [Route("printers/{deviceId}/cmd/downloadFile", Name = "Device_DownloadFile")]
    public async Task<IActionResult> DownloadFile([FromBody] DownloadFileBody body, [BindRequired] [Description("deviceId required to identify the device")] string deviceId, CancellationToken cancellationToken)
    {
        string? actionId = ControllerContext.ActionDescriptor.AttributeRouteInfo?.Name;
        await DeviceServiceImpl.ShouldActionTimeOut(actionId);
        if (await DeviceServiceImpl.ShouldActionFail(actionId).ConfigureAwait(false))
        {
            var response2 = new Simulators.Common.GenericSim.Response();
            response2 = DeviceServiceImpl.BuildErrorResponse("Action Error simulation Enabled For this action", ErrorId.DownloadFirmwareFailure);
            return Ok(response2);
        }

        var device = await DeviceServiceImpl.GetDeviceStateAsync(deviceId, cancellationToken).ConfigureAwait(false);
        if (device == null)
        {
            return Ok(DeviceServiceImpl.BuildErrorResponse($"Device with id {deviceId} not found.", ErrorId.DownloadFirmwareFailure));
        }
        string deviceType = device.generalInfo.deviceType;

        // No cancellation token reaches the download, so it keeps running after the request ends,
        // and its failures never change this reply.
        Task.Run(async () => { await DeviceServiceImpl.DownloadFileAsync(body, deviceId, deviceType, FileDownloadType.Default, false).ConfigureAwait(false); });
        var response = new Simulators.Common.GenericSim.Response();
        var message  = "Download file start success.";
        Logger.Debug(message);
        response.success = message;
        return Ok(response);
    }

    /// <summary>
    /// Awaits InstallCertificateAsync, so unlike DownloadFile its reply reflects the actual
    /// outcome. Simulated failures, unknown devices and real failures all share
    /// ErrorId.InstallCertificateFailure.
    /// </summary>
    [OpenApiOperation("Install Certificate", "On success, return result of installation.")]
    [SwaggerResponse(HttpStatusCode.OK, typeof(Simulators.Common.GenericSim.Response), IsNullable = false, Description = "On success, return result of installation.")]
    [HttpPost]
    [Route("printers/{deviceId}/cmd/pushCertificate", Name = "Device_InstallCert")]
    public async Task<IActionResult> PushCertificate([FromBody] PushCertificateBody body, [BindRequired] [Description("deviceId required to identify the device")] string deviceId, CancellationToken cancellationToken)
    {
        string? actionId = ControllerContext.ActionDescriptor.AttributeRouteInfo?.Name;
        await DeviceServiceImpl.ShouldActionTimeOut(actionId);
        if (await DeviceServiceImpl.ShouldActionFail(actionId).ConfigureAwait(false))
        {
            var response2 = new Simulators.Common.GenericSim.Response();
            response2 = DeviceServiceImpl.BuildErrorResponse("Action Error simulation Enabled For this action", ErrorId.InstallCertificateFailure);
            return Ok(response2);
        }

        // deviceType is only read to force the lookup. An unknown device gets an error body before
        // the certificate install is attempted.
        var device = await DeviceServiceImpl.GetDeviceStateAsync(deviceId, cancellationToken).ConfigureAwait(false);
        if (device == null)
        {
            return Ok(DeviceServiceImpl.BuildErrorResponse($"Device with id {deviceId} not found.", ErrorId.InstallCertificateFailure));
        }
        string deviceType = device.generalInfo.deviceType;
        // Only body, deviceId and the request token go to the install call.
        bool   success    = await DeviceServiceImpl.InstallCertificateAsync(body, deviceId, cancellationToken).ConfigureAwait(false);
        var    response   = new Simulators.Common.GenericSim.Response();
        if (success)
        {
            var message = "Install certificate success";
            Logger.Debug(message);
            response.success = message;
        }
        else
        {
            // The failure is sent with a fixed message and is not logged, while success is logged
            // at Debug.
            response.error = new Error
            {
                errorId      = ErrorId.InstallCertificateFailure,
                errorMessage = "Failed to install certificate"
            };
        }
        return Ok(response);
    }

    /// <summary>
    /// Streams device logs straight into the HTTP response instead of returning a JSON body. The
    /// query flags are all off by default. They choose binary content, whether Content-Length is
    /// sent and whether a download file name is sent, and an optional size is passed to GetLogs.
    /// This is the only action that uses non-200 statuses for errors.
    /// </summary>
    [OpenApiOperation("Get logs as file", "On success, return file containing logs.")]
    [SwaggerResponse(HttpStatusCode.OK, typeof(void), IsNullable = false, Description = "On success, return file containing logs.")]
    [HttpGet]
    [Route("printers/{deviceId}/logsDirect", Name = "Device_LogsDirect")]
    public async Task<IActionResult> GetLogsDirectAsync(
        [BindRequired] [Description("deviceId required to identify the device")] string deviceId,
        CancellationToken                                                               cancellationToken,
        [FromQuery(Name   = "isBinary")]             bool                                            isBinary             = false,
        [FromQuery(Name   = "includeContentLength")] bool                                            includeContentLength = false,
        [FromQuery(Name   = "includeFileName")]      bool                                            includeFileName      = false,
        [FromQuery(Name   = "size")]                 long?                                          size                 = null
    )
    {
        string? actionId = ControllerContext.ActionDescriptor.AttributeRouteInfo?.Name;
        await DeviceServiceImpl.ShouldActionTimeOut(actionId);
        if (await DeviceServiceImpl.ShouldActionFail(actionId).ConfigureAwait(false))
        {
            var errorResponse = DeviceServiceImpl.BuildErrorResponse("Action Error simulation Enabled For this action", ErrorId.DownloadLogsFailure);
            // A simulated failure answers with status 500 and the error body, not with the 200 the
            // other actions use.
            return StatusCode(500, errorResponse);
        }

        DeviceLogsResult response;

        try
        {
            // The returned state is not kept. The call sits inside the try, so any exception it
            // throws is turned into the 404 below.
            await DeviceServiceImpl.GetDeviceStateAsync(deviceId, cancellationToken).ConfigureAwait(false);
            // GetLogs is called synchronously. size, isBinary and the token pass through as
            // received, and size is null when the query leaves it out.
            response = DeviceServiceImpl.GetLogs(deviceId, size, isBinary, cancellationToken);
        }
        catch (Exception ex)
        {
            // Logged through the static Log rather than Logger, so this event lacks the
            // controller's source context. The exception's Message is sent back in a 404 body
            // whatever the cause.
            Log.Error(ex, "Error while serving file to {DeviceId}", deviceId);
            var errResp = DeviceServiceImpl.BuildErrorResponse(ex.Message, ErrorId.DownloadLogsFailure);
            return NotFound(errResp);
        }

        // Status and headers are set before WriteBodyAsync because they go out once the body
        // starts and cannot be changed after that.
        Response.StatusCode  = 200;
        Response.ContentType = response.ContentType;
        // Both conditions must hold. A blank FileName suppresses the header even when
        // includeFileName is true. For a FileName of report.txt the header becomes attachment;
        // filename="report.txt".
        if (!string.IsNullOrWhiteSpace(response.FileName) & includeFileName)
        {
            Response.Headers.ContentDisposition = "attachment; filename=\"" + response.FileName + "\"";
        }

        // Content-Length is sent only on request and only when GetLogs supplied a length.
        // Otherwise the body goes out without a declared length.
        if (response.ContentLength.HasValue & includeContentLength)
        {
            Response.ContentLength = response.ContentLength;
        }
        // The body is written through the response's PipeWriter, and the writer receives the
        // request token so that a client disconnect can end it midway.
        await response.WriteBodyAsync(Response.BodyWriter, cancellationToken);
        // EmptyResult tells MVC that the response is already written, so nothing is added after
        // the streamed content.
        return new EmptyResult();
    }

    #endregion
}

#endregion
