/*
 * Exposes a device simulator's HTTP endpoints under Basic authentication and hands the work to an
 * injected IDeviceService. Most actions follow the same order: read the route's Name as an action
 * id, await ShouldActionTimeOut, then ask ShouldActionFail whether to return a simulated error,
 * and only then call the service. The service's result is wrapped in a Response,
 * DeviceStateResponse, ChangeSettingsResponse or DiscoverDevicesResponse that holds either the
 * data or a success text, or else an error object with an ErrorId. Every return path goes through
 * Ok, so outcomes show up in the JSON body rather than in the HTTP status. A few actions start
 * background work and answer before it ends. SearchDevices skips both simulation checks and uses
 * the bound AppSettings.
 */
namespace Dratavo.IoT.Simulators.GenericThermal.Controllers
{
	using System;
	using System.Net.Mime;
	using System.Threading;
	using System.Threading.Tasks;

	using Microsoft.AspNetCore.Authorization;
	using Microsoft.AspNetCore.Mvc;
	using Dratavo.IoT.Simulators.GenericThermal.Config;
	using Dratavo.IoT.Simulators.GenericThermal.Helpers;
	using Dratavo.IoT.Simulators.GenericThermal.Models.Bodies;
	using Serilog;

	using System.ComponentModel;
	using System.Linq;
	using System.Net;
	using Dratavo.IoT.Simulators.GenericThermal.Models.Responses;
	using Dratavo.IoT.Simulators.GenericThermal.Services;
	using Dratavo.IoT.Common;

	using NSwag.Annotations;
	using AppSettings = Config.AppSettings;
	using Microsoft.Extensions.Configuration;
	using Dratavo.IoT.Simulators.Common.GenericSim;
	using System.Text;
	using Dratavo.IoT.Simulators.Common;

	/// <summary>
	/// Controller for device related requests
	/// </summary>
	[ApiController]
	[Produces(MediaTypeNames.Application.Json)]
	[OpenApiTagAttribute("Devices")]
	[Authorize(AuthenticationSchemes = "BasicAuthentication")]
	public class DeviceController : ControllerBase
	{
		/// <summary>
		/// The only collaborator that holds devices and the timeout and failure simulation
		/// switches; the controller keeps no device state of its own between calls.
		/// </summary>
		private readonly IDeviceService DeviceServiceImpl;

		/// <summary>
		/// Bound from the "AppSettings" configuration section in the constructor. It is read only
		/// by SearchDevices, for the new-device limit and the server address.
		/// </summary>
		private AppSettings Settings;
		/// <summary>
		/// Static, so one logger is shared by all controller instances. GetCurrentMethod runs
		/// inside the static initializer, so DeclaringType resolves to this controller and becomes
		/// the Serilog source context.
		/// </summary>
		private static readonly ILogger Logger = Serilog.Log.ForContext(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// DeviceController service constructor
		/// </summary>
		public DeviceController(IDeviceService implementation, IConfiguration configuration)
		{
			DeviceServiceImpl = implementation;
			// This binding runs each time a controller instance is constructed. Later changes to
			// that configuration section therefore reach new instances.
			Settings = configuration.GetSection("AppSettings").Get<AppSettings>();
		}

		/// <summary>
		/// Returns the list of the currently available devices
		/// </summary>
		/// <param name="cancellationToken"></param>
		/// <returns>On success, Returns the list of the currently available devices</returns>
		[HttpGet]
		[OpenApiOperationAttribute("Returns the list of the currently available devices.",
			"On success, Returns the list of the currently available devices")]
		[SwaggerResponseAttribute(HttpStatusCode.OK, typeof(DiscoverDevicesResponse), Description = "On success, Returns the list of the currently available devices", IsNullable = false)]
		[Route("printers", Name = "Device_DiscoverDevices")]
		public async Task<IActionResult> DiscoverDevices(CancellationToken cancellationToken)
		{
			// The route Name, for example "Device_DiscoverDevices", serves as the key the service
			// uses for its per-action timeout and failure simulation. Renaming a route's Name
			// changes which simulation settings apply to it.
			var actionId = ControllerContext.ActionDescriptor.AttributeRouteInfo?.Name;
			// Awaited before the failure check, so any configured delay happens first. This holds
			// even when the action then returns a simulated error.
			await DeviceServiceImpl.ShouldActionTimeOut(actionId);
			// When failure simulation is on for this action, the device service's real operation
			// is never called. The caller gets a 200 whose body is the error Response built by the
			// service.
			if (await DeviceServiceImpl.ShouldActionFail(actionId).ConfigureAwait(false))
			{
				Response response = new Response();
				response = DeviceServiceImpl.BuildErrorResponse("Action Error simulation Enabled For this action", ErrorId.DiscoverDevices_Error);
				return Ok(response);
			}
			// The sequence returned here is counted below and then copied with ToList.
			var devices = await DeviceServiceImpl.DiscoverDevicesAsync(cancellationToken).ConfigureAwait(false);
			var response1 = new DiscoverDevicesResponse();
			// An empty result takes the else branch. It is not an exception: generalInfo stays
			// unset and the body carries DiscoverDevices_Error with status 200.
			if (devices.Count() > 0)
			{
				Logger.Debug("Found {Count} devices", devices.Count());
				// ToList materializes the devices into the list that the response serializes.
				response1.generalInfo = devices.ToList();
			}
			else
			{
				Logger.Warning("No device found");
				// The fully qualified Common.GenericSim.Error selects that namespace's Error type
				// for the response's error field.
				response1.error = new Common.GenericSim.Error { errorId = ErrorId.DiscoverDevices_Error, errorMessage = "No devices found" };
			}

			return Ok(response1);
		}

		/// <summary>
		/// Return the device state via webhook
		/// </summary>
		/// <param name="body"> Device ids <see cref="GetAsyncDeviceStateRequestBody"/></param>
		/// <param name="cancellationToken"></param>
		/// <returns>On success, return Device</returns>
		[HttpGet]
		[OpenApiOperationAttribute("Return the device state via webhook", "On success, return Device")]
		[OpenApiOperationProcessor(typeof(DeviceStateSampleProcessor))]
		[SwaggerResponseAttribute(HttpStatusCode.OK, typeof(HttpStatusCode), Description = "On success, return Device", IsNullable = false)]
		[Route("printers/getState", Name = "Device_GetDeviceStateAsync")]
		public async Task<IActionResult> GetDeviceStateAsync([FromBody, BindRequired, Description("device Id and request Id")] GetAsyncDeviceStateRequestBody body, CancellationToken cancellationToken)
		{
			// This webhook variant checks only the timeout simulation; ShouldActionFail is never
			// consulted here.
			var actionId = ControllerContext.ActionDescriptor.AttributeRouteInfo?.Name;
			// The delay is awaited before the pushes start, so it holds back both the pushes and
			// the immediate 200 below.
			await DeviceServiceImpl.ShouldActionTimeOut(actionId);
			// The task from Parallel.ForEachAsync is discarded, so the method returns right after
			// starting the loop. Each request/device pair is pushed by the service, not returned
			// in this response, and any exception thrown by a push ends up only in that discarded
			// task.
			_ = Parallel.ForEachAsync(body.RequestIdsAndDeviceIds, async (request, token) => 
			{ 
				// The token here comes from ForEachAsync's own default options, not from the
				// request's cancellationToken. Aborting the HTTP request therefore does not stop
				// the pushes.
				await DeviceServiceImpl.PushDeviceStateAsync(request, token).ConfigureAwait(false);
			});
			// Always returns an empty 200 as soon as the pushes are scheduled, whether or not any
			// device id exists.
			return Ok();
		}

		/// <summary>
		/// Return the device state
		/// </summary>
		/// <param name="deviceId">Id of the device</param>
		/// <param name="cancellationToken"></param>
		/// <returns>On success, return Device</returns>
		[HttpGet]
		[OpenApiOperationAttribute("Return the device state", "On success, return Device")]
		[OpenApiOperationProcessor(typeof(DeviceStateSampleProcessor))]
		[SwaggerResponseAttribute(HttpStatusCode.OK, typeof(DeviceStateResponse), Description = "On success, return Device", IsNullable = false)]
		[Route("printers/{deviceId}", Name = "Device_GetDeviceState")]
		public async Task<IActionResult> GetDeviceState([BindRequired, Description("Id of the device")] string deviceId, CancellationToken cancellationToken)
		{
			var actionId = ControllerContext.ActionDescriptor.AttributeRouteInfo?.Name;
			await DeviceServiceImpl.ShouldActionTimeOut(actionId);
			// Created before the failure check; on the simulated-failure path it is unused and a
			// plain Response is returned instead.
			var response = new DeviceStateResponse();
			if (await DeviceServiceImpl.ShouldActionFail(actionId).ConfigureAwait(false))
			{
				Response errResp = new Response();
				errResp = DeviceServiceImpl.BuildErrorResponse("Action Error simulation Enabled For this action", ErrorId.DeviceState_Error);
				return Ok(errResp);
			}
			// A null result means the service has no device for this id and leads to the error
			// branch below.
			var device = await DeviceServiceImpl.GetDeviceStateAsync(deviceId, cancellationToken).ConfigureAwait(false);
			if (device is not null)
			{
				// The guard keeps the full ToJson serialization, done only to measure size, from
				// running unless Debug logging is on.
				if (Logger.IsEnabled(Serilog.Events.LogEventLevel.Debug))
				{
					// The size uses integer division by 1024 over the ASCII byte count, which is
					// one byte per character. For example, 3000 characters log as 2 kb and
					// anything under 1024 characters logs as 0.
					Logger.Debug("Device with id {DeviceId} found, state size: ~{GetByteCount} kb", deviceId, Encoding.ASCII.GetByteCount(device.ToJson()) / 1024);
				}
				// The device object from the service is placed in the response as it is. The info,
				// files and light_info routes instead return the result of CloneSettings or
				// CloneFolder.
				response.device = device;
			}
			else
			{
				var errorMsg = $"Device with id {deviceId} not found";
				Logger.Warning(errorMsg);
				// An unknown id still returns status 200; device stays null and error carries
				// DeviceState_Error with the id in the message.
				response.error = new Common.GenericSim.Error { errorId = ErrorId.DeviceState_Error, errorMessage = errorMsg };
			}

			return Ok(response);
		}

		/// <summary>
		/// Return the device info
		/// </summary>
		/// <param name="deviceId">Id of the device</param>
		/// <param name="cancellationToken"></param>
		/// <returns>On success, return Device</returns>
		[HttpGet]
		[OpenApiOperationAttribute("Return the device info", "On success, return Device")]
		[OpenApiOperationProcessor(typeof(DeviceStateSampleProcessor))]
		[SwaggerResponseAttribute(HttpStatusCode.OK, typeof(DeviceStateResponse), Description = "On success, return Device", IsNullable = false)]
		[Route("printers/{deviceId}/info", Name = "Device_GetDeviceInfo")]
		public async Task<IActionResult> GetDeviceInfo([BindRequired, Description("Id of the device")] string deviceId, CancellationToken cancellationToken)
		{
			// The response object is built before the simulation checks; the order has no effect
			// because nothing reads it until a device is found.
			var response = new DeviceStateResponse();
			var actionId = ControllerContext.ActionDescriptor.AttributeRouteInfo?.Name;
			await DeviceServiceImpl.ShouldActionTimeOut(actionId);
			if (await DeviceServiceImpl.ShouldActionFail(actionId).ConfigureAwait(false))
			{
				Response errResp = new Response();
				// The info, files and light_info routes all reuse DeviceState_Error for their
				// simulated failures, the same code as the state route.
				errResp = DeviceServiceImpl.BuildErrorResponse("Action Error simulation Enabled For this action", ErrorId.DeviceState_Error);
				return Ok(errResp);
			}
			var device = await DeviceServiceImpl.GetDeviceStateAsync(deviceId, cancellationToken).ConfigureAwait(false);
			if (device is null)
			{
				var errorMsg = $"Device with id {deviceId} not found";
				Logger.Warning(errorMsg);
				response.error = new Common.GenericSim.Error { errorId = ErrorId.DeviceState_Error, errorMessage = errorMsg };
			}
			else
			{
				// The response carries what CloneSettings returns, not the object from
				// GetDeviceStateAsync. This is the only difference from the plain state route
				// apart from the route itself.
				response.device = device.CloneSettings();
				if (Logger.IsEnabled(Serilog.Events.LogEventLevel.Debug))
				{
					// The logged size is measured on the cloned result, so it can differ from the
					// figure logged by the state route for the same device.
					Logger.Debug("Device with id {DeviceId} found, state size: ~{GetByteCount} kb", deviceId, Encoding.ASCII.GetByteCount(response.device.ToJson()) / 1024);
				}
			}
			return Ok(response);
		}

		/// <summary>
		/// Return the device files
		/// </summary>
		/// <param name="deviceId">Id of the device</param>
		/// <param name="cancellationToken"></param>
		/// <returns>On success, return Device Files</returns>
		[HttpGet]
		[OpenApiOperationAttribute("Return the device files", "On success, return Device Files")]
		[OpenApiOperationProcessor(typeof(DeviceStateSampleProcessor))]
		[SwaggerResponseAttribute(HttpStatusCode.OK, typeof(DeviceStateResponse), Description = "On success, return Device Files", IsNullable = false)]
		[Route("printers/{deviceId}/files", Name = "Device_GetDeviceFiles")]
		public async Task<IActionResult> GetDeviceFolder([BindRequired, Description("Id of the device")] string deviceId, CancellationToken cancellationToken)
		{
			var response = new DeviceStateResponse();
			var actionId = ControllerContext.ActionDescriptor.AttributeRouteInfo?.Name;
			await DeviceServiceImpl.ShouldActionTimeOut(actionId);
			// This await has no ConfigureAwait(false), unlike the other actions' failure checks;
			// the outcome of the check is handled the same way.
			if (await DeviceServiceImpl.ShouldActionFail(actionId))
			{
				Response errResp = new Response();
				errResp = DeviceServiceImpl.BuildErrorResponse("Action Error simulation Enabled For this action", ErrorId.DeviceState_Error);
				return Ok(errResp);
			}
			var device = await DeviceServiceImpl.GetDeviceStateAsync(deviceId, cancellationToken).ConfigureAwait(false);
			if (device is null)
			{
				var errorMsg = $"Device with id {deviceId} not found";
				Logger.Warning(errorMsg);
				response.error = new Common.GenericSim.Error { errorId = ErrorId.DeviceState_Error, errorMessage = errorMsg };
			}
			else
			{
				// The files route returns what CloneFolder produces from the stored device, in the
				// same DeviceStateResponse shape as the other state routes.
				response.device = device.CloneFolder();
				if (Logger.IsEnabled(Serilog.Events.LogEventLevel.Debug))
				{
					Logger.Debug("Device with id {DeviceId} found, state size: ~{GetByteCount} kb", deviceId, Encoding.ASCII.GetByteCount(response.device.ToJson()) / 1024);
				}
			}
			return Ok(response);
		}
		/// <summary>
		/// Return the device info
		/// </summary>
		/// <param name="deviceId">Id of the device</param>
		/// <param name="cancellationToken"></param>
		/// <returns>On success, return Device</returns>
		[HttpGet]
		[OpenApiOperationAttribute("Return the device info", "On success, return Device")]
		[OpenApiOperationProcessor(typeof(DeviceStateSampleProcessor))]
		[SwaggerResponseAttribute(HttpStatusCode.OK, typeof(DeviceStateResponse), Description = "On success, return Device", IsNullable = false)]
		[Route("printers/{deviceId}/light_info", Name = "Device_GetDeviceLightInfo")]
		public async Task<IActionResult> GetDeviceLightInfo([BindRequired, Description("Id of the device")] string deviceId, CancellationToken cancellationToken)
		{
			var response = new DeviceStateResponse();
			var actionId = ControllerContext.ActionDescriptor.AttributeRouteInfo?.Name;
			await DeviceServiceImpl.ShouldActionTimeOut(actionId);
			if (await DeviceServiceImpl.ShouldActionFail(actionId).ConfigureAwait(false))
			{
				Response errResp =new Response();
				errResp=DeviceServiceImpl.BuildErrorResponse("Action Error simulation Enabled For this action", ErrorId.DeviceState_Error);
				return Ok(errResp);
			}
			var device = await DeviceServiceImpl.GetDeviceStateAsync(deviceId, cancellationToken).ConfigureAwait(false);
			if (device is null)
			{
				var errorMsg = $"Device with id {deviceId} not found";
				Logger.Warning(errorMsg);
				response.error = new Common.GenericSim.Error { errorId = ErrorId.DeviceState_Error, errorMessage = errorMsg };
			}
			else
			{
				// The light view starts from the same CloneSettings result as the info route and
				// then trims it.
				response.device = device.CloneSettings();
				// Setting status, networking, warning, settings and battery to null on the
				// returned object leaves only its remaining fields in the serialized light
				// response.
				response.device.status = null;
				response.device.networking = null;
				response.device.warning = null;
				response.device.settings = null;
				response.device.battery = null;
				// The size is measured after the five sections are cleared, so it reflects the
				// trimmed payload.
				if (Logger.IsEnabled(Serilog.Events.LogEventLevel.Debug))
				{
					Logger.Debug("Device with id {DeviceId} found, state size: ~{GetByteCount} kb", deviceId, Encoding.ASCII.GetByteCount(response.device.ToJson()) / 1024);
				}
			}
			return Ok(response);
		}

		/// <summary>
		/// Reboots device.
		/// </summary>
		/// <param name="deviceId">deviceId required to identify the device</param>
		/// <param name="cancellationToken"></param>
		/// <returns>On success, return confirmation of reboot success</returns>
		[HttpPost]
		[OpenApiOperationAttribute("Reboots device.", "On success, return confirmation of reboot success")]
		[SwaggerResponseAttribute(HttpStatusCode.OK, typeof(Response), Description = "On success, return confirmation of reboot success", IsNullable = false)]
		[Route("printers/{deviceId}/cmd/reboot", Name = "Device_RebootDevice")]
		public async Task<IActionResult> RebootDevice([BindRequired, Description("deviceId required to identify the device")] string deviceId, CancellationToken cancellationToken)
		{
			var actionId = ControllerContext.ActionDescriptor.AttributeRouteInfo?.Name;
			await DeviceServiceImpl.ShouldActionTimeOut(actionId);
			if (await DeviceServiceImpl.ShouldActionFail(actionId).ConfigureAwait(false))
			{
				Response errResp = new Response();
				errResp = DeviceServiceImpl.BuildErrorResponse("Action Error simulation Enabled For this action", ErrorId.RebootDevice_Error);
				return Ok(errResp);
			}
			// The service reports only a bool. Any false, whatever the cause inside the service,
			// becomes RebootDevice_Error in a 200 response.
			var success = await DeviceServiceImpl.RebootDeviceAsync(deviceId, cancellationToken).ConfigureAwait(false);
			var response = new Response();
			// Starts empty; both branches overwrite it before it is logged or stored.
			var msg = string.Empty;
			if (success)
			{
				msg = $"Rebooted device with id {deviceId}.";
				Logger.Debug(msg);
				// On success the message goes into the response's success field and error stays
				// unset.
				response.success = msg;
			}
			else
			{
				msg = $"Failed to reboot device with id {deviceId}.";
				Logger.Warning(msg);
				response.error = new Common.GenericSim.Error { errorId = ErrorId.RebootDevice_Error, errorMessage = msg };
			}
			return Ok(response);
		}

		/// <summary>
		/// Restore device to factory settings
		/// </summary>
		/// <param name="body">the device message to send</param>
		/// <param name="deviceId">deviceId required to identify the device</param>
		/// <param name="cancellationToken"></param>
		/// <returns>On success, return confirmation of factory reset</returns>
		[HttpPost]
		[OpenApiOperationAttribute("Restore device to factory settings", "On success, return confirmation of factory reset")]
		[SwaggerResponseAttribute(HttpStatusCode.OK, typeof(Response), Description = "On success, return confirmation of factory reset", IsNullable = false)]
		[Route("printers/{deviceId}/cmd/factoryReset", Name = "Device_FactoryReset")]
		public async Task<IActionResult> FactoryReset([FromBody] FactoryResetBody body, [BindRequired, Description("deviceId required to identify the device")] string deviceId, CancellationToken cancellationToken)
		{
			var actionId = ControllerContext.ActionDescriptor.AttributeRouteInfo?.Name;
			await DeviceServiceImpl.ShouldActionTimeOut(actionId);
			if (await DeviceServiceImpl.ShouldActionFail(actionId).ConfigureAwait(false))
			{
				Response errResp = new Response();
				errResp = DeviceServiceImpl.BuildErrorResponse("Action Error simulation Enabled For this action", ErrorId.FactoryReset_Error);
				return Ok(errResp);
			}
			// The posted body is handed to the service together with the id; this controller does
			// not inspect its contents.
			var success = await DeviceServiceImpl.FactoryResetAsync(body, deviceId, cancellationToken).ConfigureAwait(false);
			var response = new Response();
			var msg = string.Empty;
			if (success)
			{
				msg = $"Factory reset for device {deviceId}.";
				Logger.Debug(msg);
				response.success = msg;
			}
			else
			{
				// Any false from FactoryResetAsync yields this message, whether the id was unknown
				// or the reset itself failed.
				msg = $"Failed factory reset for device {deviceId}.";
				Logger.Warning(msg);
				response.error = new Common.GenericSim.Error { errorId = ErrorId.FactoryReset_Error, errorMessage = msg };
			}
			return Ok(response);
		}

		/// <summary>
		/// Update device firmware
		/// </summary>
		/// <param name="body">the device message to send</param>
		/// <param name="deviceId">deviceId required to identify the device</param>
		/// <param name="cancellationToken"></param>
		/// <returns>On success, return confirmation of firmware update start download</returns>
		[HttpPost]
		[OpenApiOperationAttribute("Update device firmware", "On success, return confirmation of firmware update start download")]
		[SwaggerResponseAttribute(HttpStatusCode.OK, typeof(Response), Description = "On success, return confirmation of firmware update start download", IsNullable = false)]
		[Route("printers/{deviceId}/cmd/installFirmwareUpdate", Name = "Device_InstallFirmwareUpdate")]
		public async Task<IActionResult> InstallFirmwareUpdate([FromBody] DownloadFileBody body, [BindRequired, Description("deviceId required to identify the device")] string deviceId, CancellationToken cancellationToken)
		{
			var actionId = ControllerContext.ActionDescriptor.AttributeRouteInfo?.Name;
			await DeviceServiceImpl.ShouldActionTimeOut(actionId);

			if (await DeviceServiceImpl.ShouldActionFail(actionId).ConfigureAwait(false))
			{
				Response response = new Response();
				response = DeviceServiceImpl.BuildErrorResponse("Action Error simulation Enabled For this action", ErrorId.InstallFirmwareUpdate_Error);
				return Ok(response);
			}
			// The device is fetched here only to check that it exists and to read its
			// generalInfo.deviceType, which the install call needs.
			var device = await DeviceServiceImpl.GetDeviceStateAsync(deviceId, cancellationToken).ConfigureAwait(false);
			if (device is null)
			{
				var errorMsg = $"Device with id {deviceId} not found.";
				Logger.Warning(errorMsg);
				// An unknown id returns at once with InstallFirmwareUpdate_Error, and the firmware
				// service is never called.
				return Ok(new Response { error = new Common.GenericSim.Error { errorId = ErrorId.InstallFirmwareUpdate_Error, errorMessage = errorMsg } });
			}
			// deviceType is read from generalInfo, so a device without generalInfo would fail here
			// before the service is called.
			var deviceType = device.generalInfo.deviceType;
			// The final false is the only argument that differs from the partial-download action
			// below. The request's cancellationToken is not passed to this call.
			var success = await DeviceServiceImpl.InstallFirmwareUpdateAsync(body, deviceId, deviceType, false).ConfigureAwait(true);
			var response1 = new Response();
			var msg = string.Empty;
			if (success)
			{
				msg = $"Install firmware update start success.";
				Logger.Debug(msg);
				response1.success = msg;
			}
			else
			{
				// The failure message includes the requested URL from the body together with the
				// device id.
				msg = $"Failed to start firmware update deviceId: {deviceId} url: {body.url}";
				Logger.Warning(msg);
				response1.error = new Common.GenericSim.Error { errorId = ErrorId.InstallFirmwareUpdate_Error, errorMessage = msg };
			}
			return Ok(response1);
		}

		/// <summary>
		/// Update device firmware
		/// </summary>
		/// <param name="body">the device message to send</param>
		/// <param name="deviceId">deviceId required to identify the device</param>
		/// <param name="cancellationToken"></param>
		/// <returns>On success, return confirmation of firmware update start download</returns>
		[HttpPost]
		[OpenApiOperationAttribute("Update device firmware", "On success, return confirmation of firmware update start download")]
		[SwaggerResponseAttribute(HttpStatusCode.OK, typeof(Response), Description = "On success, return confirmation of firmware update start download", IsNullable = false)]
		[Route("printers/{deviceId}/cmd/installFirmwareUpdatePartialDownload", Name = "Device_InstallFirmwareUpdatePartialDownload")]
		public async Task<IActionResult> InstallFirmwareUpdatePartialDownload([FromBody] DownloadFileBody body, [BindRequired, Description("deviceId required to identify the device")] string deviceId, CancellationToken cancellationToken)
		{
			var actionId = ControllerContext.ActionDescriptor.AttributeRouteInfo?.Name;
			await DeviceServiceImpl.ShouldActionTimeOut(actionId);

			if (await DeviceServiceImpl.ShouldActionFail(actionId).ConfigureAwait(false))
			{
				Response response = new Response();
				response = DeviceServiceImpl.BuildErrorResponse("Action Error simulation Enabled For this action", ErrorId.InstallFirmwareUpdate_Error);
				return Ok(response);
			}
			var device = await DeviceServiceImpl.GetDeviceStateAsync(deviceId, cancellationToken).ConfigureAwait(false);
			if (device is null)
			{
				var errorMsg = $"Device with id {deviceId} not found.";
				Logger.Warning(errorMsg);
				return Ok(new Response { error = new Common.GenericSim.Error { errorId = ErrorId.InstallFirmwareUpdate_Error, errorMessage = errorMsg } });
			}
			var deviceType = device.generalInfo.deviceType;
			// Passing true here is what sets this action apart from InstallFirmwareUpdate; the
			// routes, checks and messages are otherwise the same.
			var success = await DeviceServiceImpl.InstallFirmwareUpdateAsync(body, deviceId, deviceType, true).ConfigureAwait(true);
			var response1 = new Response();
			var msg = string.Empty;
			if (success)
			{
				msg = $"Install firmware update start success.";
				Logger.Debug(msg);
				response1.success = msg;
			}
			else
			{
				msg = $"Failed to start firmware update deviceId: {deviceId} url: {body.url}";
				Logger.Warning(msg);
				response1.error = new Common.GenericSim.Error { errorId = ErrorId.InstallFirmwareUpdate_Error, errorMessage = msg };
			}
			return Ok(response1);
		}
		/// <summary>
		/// Add a random number of new devices.  Device type and maximum number of newly added devices is configurable.
		/// </summary>
		/// <param name="cancellationToken"></param>
		/// <returns>On success, confirm device search started.  Confirmation of newly devices being added will come as a notification</returns>
		[HttpPost]
		[OpenApiOperationAttribute("Add a random number of new devices. Device type and maximum number of newly added devices is configurable.",
			"On success, confirm device search started. Confirmation of newly devices being added will come as a notification")]
		[SwaggerResponseAttribute(HttpStatusCode.OK, typeof(Response), Description = "On success, confirm device search started. Confirmation of newly devices being added will come as a notification", IsNullable = false)]
		[Route("printers/search", Name = "Device_SearchDevices")]
		public async Task<IActionResult> SearchDevices(CancellationToken cancellationToken)
		{
			// There are no timeout or failure simulation checks on this route. The configured
			// maximum number of new devices and the server address are passed through, and the
			// bool reflects only what the service reports, not the devices themselves.
			var success = await DeviceServiceImpl.SearchDevicesAsync(Settings.MaxNumberNewDevices, Settings.ServerAddress, cancellationToken).ConfigureAwait(false);
			var response = new Response();
			var msg = string.Empty;
			if (success)
			{
				msg = $"New device search start success.";
				Logger.Debug(msg);
				response.success = msg;
			}
			else
			{
				msg = $"Failed new device search.";
				Logger.Warning(msg);
				// A false from the service is reported as SearchDevices_Error, and status 200 is
				// kept.
				response.error = new Common.GenericSim.Error { errorId = ErrorId.SearchDevices_Error, errorMessage = msg };
			}
			return Ok(response);
		}

		/// <summary>
		/// Shutsdown device.
		/// </summary>
		/// <param name="deviceId">deviceId required to identify the device</param>
		/// <param name="cancellationToken"></param>
		/// <returns>On success, return confirmation of shutdown success</returns>
		[HttpPost]
		[OpenApiOperationAttribute("Shutsdown device.", "On success, return confirmation of shutdown success")]
		[SwaggerResponseAttribute(HttpStatusCode.OK, typeof(Response), Description = "On success, return confirmation of shutdown success", IsNullable = false)]
		[Route("printers/{deviceId}/cmd/shutdown", Name = "Device_ShutdownDevice")]
		public async Task<IActionResult> ShutdownDevice([BindRequired, Description("deviceId required to identify the device")] string deviceId, CancellationToken cancellationToken)
		{
			var actionId = ControllerContext.ActionDescriptor.AttributeRouteInfo?.Name;
			await DeviceServiceImpl.ShouldActionTimeOut(actionId);
			if (await DeviceServiceImpl.ShouldActionFail(actionId).ConfigureAwait(false))
			{
				Response response = new Response();
				response = DeviceServiceImpl.BuildErrorResponse("Action Error simulation Enabled For this action", ErrorId.ShutdownDevice_Error);
				return Ok(response);
			}
			// Returns a bool, and the message below depends only on it; no device lookup is done
			// first in this controller.
			var success = await DeviceServiceImpl.ShutdownDeviceAsync(deviceId, cancellationToken).ConfigureAwait(false);
			var response1 = new Response();
			var msg = string.Empty;
			if (success)
			{
				msg = $"Shutdown device {deviceId}.";
				Logger.Debug(msg);
				response1.success = msg;
			}
			else
			{
				// Any false from ShutdownDeviceAsync produces this message and
				// ShutdownDevice_Error.
				msg = $"Shutdown device {deviceId} failed.";
				Logger.Warning(msg);
				response1.error = new Common.GenericSim.Error { errorId = ErrorId.ShutdownDevice_Error, errorMessage = msg };
			}
			return Ok(response1);
		}

		/// <summary>
		/// Prints a test page on the device.
		/// </summary>
		/// <param name="deviceId">deviceId required to identify the device</param>
		/// <param name="cancellationToken"></param>
		/// <returns>On success, return confirmation of printing success</returns>
		[HttpPost]
		[OpenApiOperationAttribute("Prints a test page on the device.", "On success, return confirmation of printing success")]
		[SwaggerResponseAttribute(HttpStatusCode.OK, typeof(Response), Description = "On success, return confirmation of printing success", IsNullable = false)]
		[Route("printers/{deviceId}/cmd/printTestPage", Name = "Device_PrintTestPage")]
		public async Task<IActionResult> PrintTestPage([BindRequired, Description("deviceId required to identify the device")] string deviceId, CancellationToken cancellationToken)
		{
			var actionId = ControllerContext.ActionDescriptor.AttributeRouteInfo?.Name;
			await DeviceServiceImpl.ShouldActionTimeOut(actionId);
			if (await DeviceServiceImpl.ShouldActionFail(actionId).ConfigureAwait(false))
			{
				Response response = new Response();
				response = DeviceServiceImpl.BuildErrorResponse("Action Error simulation Enabled For this action", ErrorId.PrintTestPage_Error);
				return Ok(response);
			}
			// The service alone decides whether the test page "printed"; the controller only maps
			// true or false to a success text or PrintTestPage_Error.
			var printSuccess = await DeviceServiceImpl.PrintTestPageAsync(deviceId, cancellationToken).ConfigureAwait(false);
			var response1 = new Response();
			var msg = string.Empty;
			if (printSuccess)
			{
				msg = $"Print Test Page for device {deviceId}.";
				Logger.Debug(msg);
				response1.success = msg;
			}
			else
			{
				msg = $"Print Test Page for device {deviceId} failed.";
				Logger.Warning(msg);
				response1.error = new Common.GenericSim.Error { errorId = ErrorId.PrintTestPage_Error, errorMessage = msg };
			}
			return Ok(response1);
		}

		/// <summary>
		/// Change device settings
		/// </summary>
		/// <param name="body">changes to be updated</param>
		/// <param name="deviceId">deviceId required to identify the device</param>
		/// <param name="cancellationToken"></param>
		/// <returns>On success, return updated settings</returns>
		[HttpPost]
		[OpenApiOperationAttribute("Change device settings", "On success, return updated settings")]
		[SwaggerResponseAttribute(HttpStatusCode.OK, typeof(ChangeSettingsResponse), Description = "On success, return updated settings", IsNullable = false)]
		[Route("printers/{deviceId}/changeSettings", Name = "Device_ChangeSettings")]
		public async Task<IActionResult> ChangeSettings([FromBody, BindRequired, Description("changes to be updated")] SettingsRequestBody body, [BindRequired, Description("deviceId required to identify the device")] string deviceId, CancellationToken cancellationToken)
		{
			var actionId = ControllerContext.ActionDescriptor.AttributeRouteInfo?.Name;
			await DeviceServiceImpl.ShouldActionTimeOut(actionId);
			if (await DeviceServiceImpl.ShouldActionFail(actionId).ConfigureAwait(false))
			{
				Response response = new Response();
				response = DeviceServiceImpl.BuildErrorResponse("Action Error simulation Enabled For this action", ErrorId.ChangeSettings_Error);
				return Ok(response);
			}
			// The service returns the updated settings, or null. Any null is reported below as a
			// missing device, whatever the service's reason for it.
			var settings = await DeviceServiceImpl.ChangeSettingsAsync(body, deviceId, cancellationToken).ConfigureAwait(false);
			var response1 = new ChangeSettingsResponse();
			if (settings is not null)
			{
				Logger.Debug("Settings found for device with id {DeviceId}. Attempting to update them.", deviceId);
				// On success the settings object returned by the service is echoed back, not the
				// full device state.
				response1.settings = settings;
			}
			else
			{
				var errorMsg = $"Device with id {deviceId} not found.";
				Logger.Warning(errorMsg);
				response1.error = new Common.GenericSim.Error { errorId = ErrorId.ChangeSettings_Error, errorMessage = errorMsg };
			}

			return Ok(response1);
		}

		/// <summary>
		/// Change Files Data
		/// </summary>
		/// <param name="body">New Files Data</param>
		/// <param name="deviceId">deviceId required to identify the device</param>
		/// <param name="cancellationToken"></param>
		/// <returns>On success, return Device Files</returns>
		[HttpPost]
		[OpenApiOperationAttribute("Change Files Data", "On success, return Device Files")]
		[SwaggerResponseAttribute(HttpStatusCode.OK, typeof(DeviceStateResponse), Description = "On success, return Device Files", IsNullable = false)]
		[Route("printers/{deviceId}/changeAllowedTypes", Name = "Device_ChangeFiles")]
		public async Task<IActionResult> ChangeAllowedTypes([FromBody, BindRequired, Description("New Files Data")] Folder body, [BindRequired, Description("deviceId required to identify the device")] string deviceId, CancellationToken cancellationToken)
		{
			// This route reuses ChangeSettings_Error for both its simulated failure and its
			// not-found case.
			var actionId = ControllerContext.ActionDescriptor.AttributeRouteInfo?.Name;
			await DeviceServiceImpl.ShouldActionTimeOut(actionId);
			if (await DeviceServiceImpl.ShouldActionFail(actionId).ConfigureAwait(false))
			{
				Response response = new Response();
				response = DeviceServiceImpl.BuildErrorResponse("Action Error simulation Enabled For this action", ErrorId.ChangeSettings_Error);
				return Ok(response);
			}
			// This lookup takes no cancellation token, unlike the other lookups in this
			// controller.
			var residentState = await DeviceServiceImpl.GetDeviceStateAsync(deviceId).ConfigureAwait(false);
			var response1 = new DeviceStateResponse();
			if (residentState is not null)
			{
				Logger.Debug("Device found with id {DeviceId}. Attempting to update allowed file types.", deviceId);
				// Only allowedTypes is taken from the posted Folder; the body's other fields are
				// ignored. The assignment is made on the object the service returned, and that
				// same object is sent back whole.
				residentState.folder.allowedTypes = body.allowedTypes;
				response1.device = residentState;
			}
			else
			{
				var errorMsg = $"Device with id {deviceId} not found.";
				Logger.Warning(errorMsg);
				response1.error = new Common.GenericSim.Error { errorId = ErrorId.ChangeSettings_Error, errorMessage = errorMsg };
			}

			return Ok(response1);
		}

		/// <summary>
		/// Update certificates
		/// </summary>
		/// <param name="body">the device message to send</param>
		/// <param name="deviceId">deviceId required to identify the device</param>
		/// <param name="cancellationToken"></param>
		/// <returns>On success, return confirmation of staring download of certificate files</returns>
		[HttpPost]
		[OpenApiOperationAttribute("Update certificates", "On success, return confirmation of staring download of certificate files")]
		[SwaggerResponseAttribute(HttpStatusCode.OK, typeof(Response), Description = "On success, return confirmation of staring download of certificate files", IsNullable = false)]
		[Route("printers/{deviceId}/cmd/updateCertificates", Name = "Device_UpdateCertificates")]
		public async Task<IActionResult> UpdateCertificates([FromBody] UpdateCertificatesBody body, [BindRequired, Description("deviceId required to identify the device")] string deviceId, CancellationToken cancellationToken)
		{
			var actionId = ControllerContext.ActionDescriptor.AttributeRouteInfo?.Name;
			await DeviceServiceImpl.ShouldActionTimeOut(actionId);

			if (await DeviceServiceImpl.ShouldActionFail(actionId).ConfigureAwait(false))
			{
				Response response = new Response();
				response = DeviceServiceImpl.BuildErrorResponse("Action Error simulation Enabled For this action", ErrorId.UpdateCertificates_Error);
				return Ok(response);
			}
			// As with firmware, the lookup exists to reject unknown ids early and to supply
			// deviceType to the certificate service.
			var device = await DeviceServiceImpl.GetDeviceStateAsync(deviceId, cancellationToken).ConfigureAwait(false);
			if (device is null)
			{
				var errorMsg = $"Device with id {deviceId} not found.";
				Logger.Warning(errorMsg);
				return Ok(new Response { error = new Common.GenericSim.Error { errorId = ErrorId.UpdateCertificates_Error, errorMessage = errorMsg } });
			}
			var deviceType = device.generalInfo.deviceType;
			// PEM format is requested here. The Ethernet action below makes the identical call and
			// differs only in its route and success text.
			var success = await DeviceServiceImpl.UpdateCertificatesAsync(body, deviceId, deviceType, Common.CertificateFormat.PEM).ConfigureAwait(false);
			var response1 = new Response();
			var msg = string.Empty;
			if (success)
			{
				msg = $"Download certificate update files start success.";
				Logger.Debug(msg);
				response1.success = msg;
			}
			else
			{
				// The failure message echoes all three certificate URLs from the body, which helps
				// match the failure to the request.
				msg = $"Failed to start file download deviceId: {deviceId} caUrl: {body.caUrl}, clientKeyUrl: {body.clientKeyUrl}, clientUrl: {body.clientUrl}.";
				Logger.Warning(msg);
				response1.error = new Common.GenericSim.Error { errorId = ErrorId.UpdateCertificates_Error, errorMessage = msg };
			}
			return Ok(response1);
		}

		/// <summary>
		/// Update certificates
		/// </summary>
		/// <param name="body">the device message to send</param>
		/// <param name="deviceId">deviceId required to identify the device</param>
		/// <param name="cancellationToken"></param>
		/// <returns>On success, return confirmation of staring download of certificate files</returns>
		[HttpPost]
		[OpenApiOperationAttribute("Update certificates", "On success, return confirmation of staring download of certificate files")]
		[SwaggerResponseAttribute(HttpStatusCode.OK, typeof(Response), Description = "On success, return confirmation of starting download of certificate files", IsNullable = false)]
		[Route("printers/{deviceId}/cmd/updateCertificatesEthernet", Name = "Device_UpdateCertificates_Ethernet")]
		public async Task<IActionResult> UpdateEthernetCertificates([FromBody] UpdateCertificatesBody body, [BindRequired, Description("deviceId required to identify the device")] string deviceId, CancellationToken cancellationToken)
		{
			var actionId = ControllerContext.ActionDescriptor.AttributeRouteInfo?.Name;
			await DeviceServiceImpl.ShouldActionTimeOut(actionId);

			if (await DeviceServiceImpl.ShouldActionFail(actionId).ConfigureAwait(false))
			{
				Response response = new Response();
				response = DeviceServiceImpl.BuildErrorResponse("Action Error simulation Enabled For this action", ErrorId.UpdateCertificates_Error);
				return Ok(response);
			}
			var device = await DeviceServiceImpl.GetDeviceStateAsync(deviceId, cancellationToken).ConfigureAwait(false);
			if (device is null)
			{
				var errorMsg = $"Device with id {deviceId} not found.";
				Logger.Warning(errorMsg);
				return Ok(new Response { error = new Common.GenericSim.Error { errorId = ErrorId.UpdateCertificates_Error, errorMessage = errorMsg } });
			}
			var deviceType = device.generalInfo.deviceType;
			// Same service call and PEM format as UpdateCertificates; nothing Ethernet-specific is
			// passed to the service.
			var success = await DeviceServiceImpl.UpdateCertificatesAsync(body, deviceId, deviceType, Common.CertificateFormat.PEM).ConfigureAwait(false);
			var response1 = new Response();
			var msg = string.Empty;
			if (success)
			{
				// This success text is the only output that tells the two PEM actions apart.
				msg = $"Download ethernet certificate update files start success.";
				Logger.Debug(msg);
				response1.success = msg;
			}
			else
			{
				msg = $"Failed to start file download deviceId: {deviceId} caUrl: {body.caUrl}, clientKeyUrl: {body.clientKeyUrl}, clientUrl: {body.clientUrl}.";
				Logger.Warning(msg);
				response1.error = new Common.GenericSim.Error { errorId = ErrorId.UpdateCertificates_Error, errorMessage = msg };
			}
			return Ok(response1);
		}
		/// <summary>
		/// Update certificates
		/// </summary>
		/// <param name="body">the device message to send</param>
		/// <param name="deviceId">deviceId required to identify the device</param>
		/// <param name="cancellationToken"></param>
		/// <returns>On success, return confirmation of staring download of certificate files</returns>
		[HttpPost]
		[OpenApiOperationAttribute("Update certificates", "On success, return confirmation of staring download of certificate files")]
		[SwaggerResponseAttribute(HttpStatusCode.OK, typeof(Response), Description = "On success, return confirmation of staring download of certificate files", IsNullable = false)]
		[Route("printers/{deviceId}/cmd/updateCertificatesPkcs12", Name = "Device_UpdateCertificates_Pfx")]
		public async Task<IActionResult> UpdateCertificatesFromPkcs12([FromBody] UpdateCertificatesBody body, [BindRequired, Description("deviceId required to identify the device")] string deviceId, CancellationToken cancellationToken)
		{
			var actionId = ControllerContext.ActionDescriptor.AttributeRouteInfo?.Name;
			await DeviceServiceImpl.ShouldActionTimeOut(actionId);

			if (await DeviceServiceImpl.ShouldActionFail(actionId).ConfigureAwait(false))
			{
				Response response = new Response();
				response = DeviceServiceImpl.BuildErrorResponse("Action Error simulation Enabled For this action", ErrorId.UpdateCertificates_Error);
				return Ok(response);
			}
			var device = await DeviceServiceImpl.GetDeviceStateAsync(deviceId, cancellationToken).ConfigureAwait(false);
			if (device is null)
			{
				var errorMsg = $"Device with id {deviceId} not found.";
				Logger.Warning(errorMsg);
				return Ok(new Response { error = new Common.GenericSim.Error { errorId = ErrorId.UpdateCertificates_Error, errorMessage = errorMsg } });
			}
			var deviceType = device.generalInfo.deviceType;
			// PFX format is the only argument that differs from the PEM actions, so the service
			// chooses how to handle a PKCS#12 bundle.
			var success = await DeviceServiceImpl.UpdateCertificatesAsync(body, deviceId, deviceType, Common.CertificateFormat.PFX).ConfigureAwait(false);
			var response1 = new Response();
			var msg = string.Empty;
			if (success)
			{
				msg = $"Download certificate update files start success.";
				Logger.Debug(msg);
				response1.success = msg;
			}
			else
			{
				// The failure message names the same three URL fields as the PEM variants.
				msg = $"Failed to start file download deviceId: {deviceId} caUrl: {body.caUrl}, clientKeyUrl: {body.clientKeyUrl}, clientUrl: {body.clientUrl}.";
				Logger.Warning(msg);
				response1.error = new Common.GenericSim.Error { errorId = ErrorId.UpdateCertificates_Error, errorMessage = msg };
			}
			return Ok(response1);
		}

		/// <summary>
		/// Update certificates as Base64 encoded
		/// </summary>
		/// <param name="body">the device message to send</param>
		/// <param name="deviceId">deviceId required to identify the device</param>
		/// <param name="cancellationToken"></param>
		/// <returns>On success, return confirmation if passed encoded string and password are valid certificate and credentials</returns>
		[HttpPost]
		[OpenApiOperationAttribute("Update certificates as Base64 encoded", "On success, return confirmation if passed encoded string and password are valid certificate and credentials")]
		[SwaggerResponseAttribute(HttpStatusCode.OK, typeof(Response), Description = "On success, return confirmation if passed encoded string and password are valid certificate and credentials", IsNullable = false)]
		[Route("printers/{deviceId}/cmd/updateCertificatesPkcs12Base64", Name = "Device_UpdateCertificates_Pfx_Base64")]
		public async Task<IActionResult> UpdateCertificatesFromPkcs12Base64([FromBody] UpdateCertificatesInBase64Body body, [BindRequired, Description("deviceId required to identify the device")] string deviceId, CancellationToken cancellationToken)
		{
			var actionId = ControllerContext.ActionDescriptor.AttributeRouteInfo?.Name;
			await DeviceServiceImpl.ShouldActionTimeOut(actionId);

			if (await DeviceServiceImpl.ShouldActionFail(actionId).ConfigureAwait(false))
			{
				// Unlike the other actions, the error response is assigned directly, without first
				// creating a Response.
				Response response = DeviceServiceImpl.BuildErrorResponse("Action Error simulation Enabled For this action", ErrorId.UpdateCertificates_Error);
				return Ok(response);
			}

			// No device lookup happens first, so an unknown id is handled, if at all, inside
			// ValidateCertificateBase64. No cancellation token is passed.
			var success = await DeviceServiceImpl.ValidateCertificateBase64(body, deviceId);
			var response1 = new Response();
			var msg = string.Empty;
			if (success)
			{
				// Success here means the service accepted and validated the encoded certificate;
				// no download is involved.
				msg = $"Successfully received and validated certificate.";
				Logger.Debug(msg);
				response1.success = msg;
			}
			else
			{
				msg = $"Failed to receive and validate certificate.";
				Logger.Warning(msg);
				response1.error = new Common.GenericSim.Error { errorId = ErrorId.UpdateCertificates_Error, errorMessage = msg };
			}
			return Ok(response1);
		}

		/// <summary>
		/// Update connect root certificate
		/// </summary>
		/// <param name="body">the device message to send</param>
		/// <param name="deviceId">deviceId required to identify the device</param>
		/// <param name="cancellationToken"></param>
		/// <returns>On success, return confirmation of staring download of certificate</returns>
		[HttpPost]
		[OpenApiOperationAttribute("Update connect root certificate", "On success, return confirmation of staring download of certificate")]
		[SwaggerResponseAttribute(HttpStatusCode.OK, typeof(Response), Description = "On success, return confirmation of staring download of certificate", IsNullable = false)]
		[Route("printers/{deviceId}/cmd/updateConnectRootCertificate", Name = "Device_UpdateConnectRootCertificate")]
		public async Task<IActionResult> UpdateConnectRootCertificate([FromBody] UpdateConnectRootCertificateBody body, [BindRequired, Description("deviceId required to identify the device")] string deviceId, CancellationToken cancellationToken)
		{
			var actionId = ControllerContext.ActionDescriptor.AttributeRouteInfo?.Name;
			await DeviceServiceImpl.ShouldActionTimeOut(actionId);

			if (await DeviceServiceImpl.ShouldActionFail(actionId).ConfigureAwait(false))
			{
				Response response = new Response();
				response = DeviceServiceImpl.BuildErrorResponse("Action Error simulation Enabled For this action", ErrorId.UpdateCertificates_Error);
				return Ok(response);
			}
			// The device must exist before the background update starts, and its deviceType is
			// captured for that update.
			var device = await DeviceServiceImpl.GetDeviceStateAsync(deviceId, cancellationToken).ConfigureAwait(false);
			if (device is null)
			{
				var errorMsg = $"Device with id {deviceId} not found.";
				Logger.Warning(errorMsg);
				return Ok(new Response { error = new Common.GenericSim.Error { errorId = ErrorId.UpdateCertificates_Error, errorMessage = errorMsg } });
			}
			var deviceType = device.generalInfo.deviceType;
			// The task is discarded, so the bool the service returns is never seen. The response
			// below always reports that the download started, even if the update later fails or
			// throws. The request's cancellationToken is passed into the background call.
			_ = Task.Run(async () => { return await DeviceServiceImpl.UpdateConnectRootCertificateAsync(body, deviceId, deviceType, cancellationToken).ConfigureAwait(false); });
			var response1 = new Response();
			var msg = "Download root certificate update started.";
			Logger.Debug(msg);
			response1.success = msg;
			// Returns 200 with the "started" message as soon as the background task is scheduled.
			return Ok(response1);
		}

		/// <summary>
		/// Update webhook certificate
		/// </summary>
		/// <param name="body">the device message to send</param>
		/// <param name="deviceId">deviceId required to identify the device</param>
		/// <param name="cancellationToken"></param>
		/// <returns>On success, return confirmation of staring download of certificate</returns>
		[HttpPost]
		[OpenApiOperationAttribute("Update webhook certificate", "On success, return confirmation of staring download of certificate")]
		[SwaggerResponseAttribute(HttpStatusCode.OK, typeof(Response), Description = "On success, return confirmation of staring download of certificate", IsNullable = false)]
		[Route("printers/{deviceId}/cmd/updateWebhookCertificate", Name = "Device_UpdateWebhookCertificate")]
		public async Task<IActionResult> UpdateWebhookCertificate([FromBody] UpdateWebhookCertificateBody body, [BindRequired, Description("deviceId required to identify the device")] string deviceId, CancellationToken cancellationToken)
		{
			var actionId = ControllerContext.ActionDescriptor.AttributeRouteInfo?.Name;
			await DeviceServiceImpl.ShouldActionTimeOut(actionId);

			if (await DeviceServiceImpl.ShouldActionFail(actionId).ConfigureAwait(false))
			{
				Response response = new Response();
				response = DeviceServiceImpl.BuildErrorResponse("Action Error simulation Enabled For this action", ErrorId.UpdateCertificates_Error);
				return Ok(response);
			}
			var device = await DeviceServiceImpl.GetDeviceStateAsync(deviceId, cancellationToken).ConfigureAwait(false);
			var response1 = new Response();
			if (device is null)
			{
				var errorMsg = $"Device with id {deviceId} not found.";
				Logger.Warning(errorMsg);
				// The not-found case here carries ChangeSettings_Error, while a failed update
				// further down carries UpdateCertificates_Error.
				response1.error = new Common.GenericSim.Error { errorId = ErrorId.ChangeSettings_Error, errorMessage = errorMsg };
				return Ok(response1);
			}
			var deviceType = device.generalInfo.deviceType;
			// Unlike the root-certificate action, this one awaits the service result, so the
			// response reflects whether the webhook certificate update succeeded.
			if (await DeviceServiceImpl.UpdateWebhookCertificateAsync(body, deviceId, deviceType, cancellationToken).ConfigureAwait(false))
			{
				var msg = "Download root certificate update started.";
				Logger.Debug(msg);
				response1.success = msg;
			}
			else
			{
				// A false from the service produces a fixed message without the device id.
				response1.error = new Common.GenericSim.Error { errorId = ErrorId.UpdateCertificates_Error, errorMessage = "Failed to update webhook certificate" };
			}

			return Ok(response1);
		}

		/// <summary>
		/// Download file
		/// </summary>
		/// <param name="body">the request message to send</param>
		/// <param name="deviceId">deviceId required to identify the device</param>
		/// <param name="cancellationToken"></param>
		/// <returns>On success, return confirmation of staring download of file.</returns>
		[HttpPost]
		[OpenApiOperationAttribute("Download file", "On success, return confirmation of staring download of file.")]
		[SwaggerResponseAttribute(HttpStatusCode.OK, typeof(Response), Description = "On success, return confirmation of staring download of file.", IsNullable = false)]
		[Route("printers/{deviceId}/cmd/downloadFile", Name = "Device_DownloadFile")]
		public async Task<IActionResult> DownloadFile([FromBody] DownloadFileBody body, [BindRequired, Description("deviceId required to identify the device")] string deviceId, CancellationToken cancellationToken)
		{
			var actionId = ControllerContext.ActionDescriptor.AttributeRouteInfo?.Name;
			await DeviceServiceImpl.ShouldActionTimeOut(actionId);

			if (await DeviceServiceImpl.ShouldActionFail(actionId).ConfigureAwait(false))
			{
				Response response = new Response();
				// The simulated failure and the not-found case both use
				// InstallFirmwareUpdate_Error, even though this route downloads a general file.
				response = DeviceServiceImpl.BuildErrorResponse("Action Error simulation Enabled For this action", ErrorId.InstallFirmwareUpdate_Error);
				return Ok(response);
			}
			var device = await DeviceServiceImpl.GetDeviceStateAsync(deviceId, cancellationToken).ConfigureAwait(false);
			if (device is null)
			{
				var errorMsg = $"Device with id {deviceId} not found.";
				Logger.Warning(errorMsg);
				return Ok(new Response { error = new Common.GenericSim.Error { errorId = ErrorId.InstallFirmwareUpdate_Error, errorMessage = errorMsg } });
			}
			// deviceType is read on the request thread and captured by the background lambda
			// below.
			var deviceType = device.generalInfo.deviceType;
			// The Task.Run result is neither stored nor awaited, so the response returns at once.
			// Errors from DownloadFileAsync never reach the caller, and no cancellation token is
			// passed to it.
			Task.Run(async () =>
			{
				// RemoteFileDownload tells the shared download routine which kind of download this
				// is. The firmware actions reach the service through InstallFirmwareUpdateAsync
				// instead.
				await DeviceServiceImpl.DownloadFileAsync(body, deviceId, deviceType, Common.FileDownloadType.RemoteFileDownload).ConfigureAwait(false);
			});
			var response1 = new Response();
			var msg = "Download file start success.";
			Logger.Debug(msg);
			response1.success = msg;
			// Always answers with "Download file start success." once the device exists, whatever
			// the later outcome of the download.
			return Ok(response1);
		}

		/// <summary>
		/// Install Certificate
		/// </summary>
		/// <param name="body">the request message to send</param>
		/// <param name="deviceId">deviceId required to identify the device</param>
		/// <param name="cancellationToken"></param>
		/// <returns>On success, return result of installation.</returns>
		[HttpPost]
		[OpenApiOperationAttribute("Install Certificate", "On success, return result of installation.")]
		[SwaggerResponseAttribute(HttpStatusCode.OK, typeof(Response), Description = "On success, return result of installation.", IsNullable = false)]
		[Route("printers/{deviceId}/cmd/pushCertificate", Name = "Device_InstallCert")]
		public async Task<IActionResult> PushCertificate([FromBody] PushCertificateBody body, [BindRequired, Description("deviceId required to identify the device")] string deviceId, CancellationToken cancellationToken)
		{
			// The simulated failure, the not-found case and a failed install all report
			// InstallAppCertificate_Error.
			var actionId = ControllerContext.ActionDescriptor.AttributeRouteInfo?.Name;
			await DeviceServiceImpl.ShouldActionTimeOut(actionId);
			if (await DeviceServiceImpl.ShouldActionFail(actionId).ConfigureAwait(false))
			{
				Response response = new Response();
				response = DeviceServiceImpl.BuildErrorResponse("Action Error simulation Enabled For this action", ErrorId.InstallAppCertificate_Error);
				return Ok(response);
			}
			// The lookup only blocks unknown ids here; the install call below receives the body,
			// the id and the token.
			var device = await DeviceServiceImpl.GetDeviceStateAsync(deviceId, cancellationToken).ConfigureAwait(false);
			if (device is null)
			{
				var errorMsg = $"Device with id {deviceId} not found.";
				Logger.Warning(errorMsg);
				return Ok(new Response { error = new Common.GenericSim.Error { errorId = ErrorId.InstallAppCertificate_Error, errorMessage = errorMsg } });
			}
			var deviceType = device.generalInfo.deviceType;
			// Awaited, so the response reports the actual result of the install rather than just
			// that it started.
			var install = await DeviceServiceImpl.InstallCertificateAsync(body, deviceId, cancellationToken).ConfigureAwait(false);
			var response1 = new Response();
			if (install)
			{
				var msg = "Install certificate success";
				Logger.Debug(msg);
				response1.success = msg;
			}
			else
			{
				// A false from InstallCertificateAsync becomes a fixed failure message without the
				// device id, still returned with status 200.
				response1.error = new Common.GenericSim.Error { errorId = ErrorId.InstallAppCertificate_Error, errorMessage = "Failed to install certificate" };
			}
			return Ok(response1);
		}
	}
}
