/*
 * Exposes the simulator's Sato-style HTTP routes under v1/ and passes each one to the injected
 * ISatoDeviceService, turning what the service returns into the response body. The read and
 * settings actions share one pattern: await the service, log, and return 200 OK, with a null body
 * when the service returned nothing (or, for discovery, an empty set). Only the firmware and
 * directory actions catch exceptions and turn them into a 500. The class-wide static logger is
 * shared by every request.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using NSwag.Annotations;
using Serilog;
using Dratavo.IoT.Simulators.Common.Telrivia;
using Dratavo.IoT.Simulators.Common.Telrivia.DTO;
using Dratavo.IoT.Simulators.GenericThermal.Services;
using System.ComponentModel;
using System.Net;
using SatoResponse = Dratavo.IoT.Simulators.Common.Telrivia.DTO.Response;

namespace Dratavo.IoT.Simulators.GenericThermal.Controllers;

[ApiController, Produces("application/json"), Authorize(AuthenticationSchemes = Services.Authentication.BasicAuthenticationHandler.SchemeName), OpenApiTag("SatoDevices")]
public class SatoDeviceController : ControllerBase
{

    private readonly ISatoDeviceService SatoDeviceService;

    /// <summary>
    /// GetCurrentMethod runs inside the static initializer, so DeclaringType is
    /// SatoDeviceController, and log events are tagged with this class as their source context.
    /// </summary>
    private static readonly ILogger Logger = Log.ForContext(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

    public SatoDeviceController(ISatoDeviceService satoDeviceService)
    {
        SatoDeviceService = satoDeviceService;
    }


    /// <summary>
    /// Discover devices
    /// </summary>
    /// <param name="cancellationToken">The cancellation profile</param>
    /// <returns>On success, returns devices.</returns>
    [HttpGet]
    [OpenApiOperation("""Discover devices""", """On success, returns devices.""")]
    [SwaggerResponse(HttpStatusCode.OK, typeof(SatoDiscoverDevicesResponse), Description = "On success, returns devices.", IsNullable = false)]
    [Route($$"""v1/info/generalInfo""", Name = "SatoDevice_DiscoverDevices")]
    public async Task<IActionResult> DiscoverDevices(CancellationToken cancellationToken)
    {
        // ConfigureAwait(false) means the rest of the method need not resume on the original
        // context; nothing after this line depends on that context.
        var response =  await SatoDeviceService.DiscoverDevicesAsync(cancellationToken).ConfigureAwait(false);

        SatoDiscoverDevicesResponse vm = new SatoDiscoverDevicesResponse();

        // Only a non-empty result fills GeneralInfo. A null or empty result replaces the view
        // model with null, so the caller still gets 200 OK but with a null body instead of an
        // empty list.
        if (response != null && response.Count() > 0)
        {
            Logger.Debug("Found {Count} devices", response.Count());
            vm.GeneralInfo = response.ToList();
        }
        else
        {
            Logger.Error("No device found");
            vm = null;
        }

        return Ok(vm);
    }

    /// <summary>
    /// Get device info
    /// </summary>
    /// <param name="deviceId">Id of the device</param>
    /// <param name="cancellationToken">The cancellation profile</param>
    /// <returns>On success, returns device state</returns>
    [HttpGet]
    [OpenApiOperation("""Get device info""", """On success, returns device state""")]
    [SwaggerResponse(HttpStatusCode.OK, typeof(SatoDevice), Description = "On success, returns device state.", IsNullable = false)]
    [Route($$"""v1/{deviceId}/info""", Name = "SatoDevice_GetDeviceState")]
    public async Task<IActionResult> GetDeviceState(
        [BindRequired, Description("Id of the device")] string deviceId,
        CancellationToken cancellationToken)
    {
        var response = await SatoDeviceService.GetDeviceStateAsync(deviceId, cancellationToken).ConfigureAwait(false);
        
        SatoInfo vm = new SatoInfo();

        // The SatoInfo created above is replaced on both branches, so the response is either
        // exactly the service's object or null.
        if (response != null)
        {
            vm = response;
        }
        else
        {
            // With a $$ raw string the interpolation holes use double braces, so deviceId "p1"
            // becomes "Device with id p1 not found".
            String ex = $$"""Device with id {{deviceId}} not found""";
            Logger.Error(ex);
            vm = null;
        }

        return Ok(vm);
    }

    /// <summary>
    /// Install firmware update
    /// </summary>
    /// <param name="body">The firmware to install</param>
    /// <param name="deviceId">Id of the device</param>
    /// <param name="cancellationToken">The cancellation profile</param>
    /// <returns>On success, install firmware update.</returns>
    [HttpPost]
    [OpenApiOperation("""Install firmware update""", """On success, install firmware update.""")]
    [SwaggerResponse(HttpStatusCode.OK, typeof(SatoResponse), Description = "On success, install firmware update.", IsNullable = false)]
    [Route($$"""v1/{deviceId}/control/installFirmware""", Name = "SatoDevice_InstallFirmwareUpdate")]
    public async Task<IActionResult> InstallFirmwareUpdate(
        [FromBody] InstallFirmwareDTO body,
        [BindRequired, Description("deviceId required to identify the device")] string deviceId,
        CancellationToken cancellationToken)
    {
        // Two failure paths are kept apart. An exception from the service becomes a bare 500,
        // while a normal false result still returns 200 with an error object in the body.
        try
        {
            bool started = await SatoDeviceService.InstallFirmwareAsync(body, deviceId, cancellationToken);

            SatoResponse vm = new SatoResponse();
            string resultText = string.Empty;

            if (started)
            {
                resultText = "Install firmware update start success.";
                Logger.Debug(resultText);
                vm.success = resultText;
            }
            else
            {
                // body.File is put into both the log and the response message, so the caller can
                // see which firmware location failed to start.
                resultText = $"Failed to start firmware update url: {body.File}";
                Logger.Warning("{ResultText}", resultText);
                // The success text and the error are set on different branches, so a response
                // carries either success or error, never both.
                vm.error = new Error { errorId = ErrorId.FirmwareUpdateFailed, errorMessage = resultText };
            }

            return Ok(vm);
        }
        catch (Exception ex)
        {
            Logger.Error(ex.Message);
            return StatusCode(500);
        }
    }

    /// <summary>
    /// Change device settings
    /// </summary>
    /// <param name="body">Changes to be updated</param>
    /// <param name="deviceId">Id of the device</param>
    /// <param name="cancellationToken">The cancellation profile</param>
    /// <returns>On success, returns new settings.</returns>
    [HttpPut]
    [OpenApiOperation("""Change device settings""", """On success, returns new settings.""")]
    [SwaggerResponse(HttpStatusCode.OK, typeof(SatoSettings), Description = "On success, returns new settings.", IsNullable = false)]
    [Route($$"""v1/{deviceId}/settings""", Name = "SatoDevice_ChangeSettings")]
    public async Task<IActionResult> ChangeSettings(
        [FromBody, BindRequired, Description("changes to be updated")] SatoSettingsDTO body,
        [BindRequired, Description("deviceId required to identify the device")] string deviceId,
        CancellationToken cancellationToken)
    {
        // The service is expected to return the settings after the change, or null when the device
        // is unknown. That null becomes a 200 response with a null body, not a 404.
        var response = await SatoDeviceService.ChangeSettingsAsync(body, deviceId, cancellationToken).ConfigureAwait(false);

        SatoSettings vm = new SatoSettings();

        if (response != null)
        {
            Logger.Debug("Settings found for device with id {DeviceId}.", deviceId);
            vm = response;
        }
        else
        {
            String ex = $"Device with id {deviceId} not found.";
            vm = null;
            Logger.Error(ex);
        }

        return Ok(vm);
    }

    /// <summary>
    /// Get device settings
    /// </summary>
    /// <param name="deviceId">Id of the device</param>
    /// <param name="cancellationToken">The cancellation profile</param>
    /// <returns>On success, returns settings for the device.</returns>
    [HttpGet]
    [OpenApiOperation("""Get device settings""", """On success, returns  settings.""")]
    [SwaggerResponse(HttpStatusCode.OK, typeof(SatoSettings), Description = "On success, returns  settings.", IsNullable = false)]
    [Route($$"""v1/{deviceId}/settings""", Name = "SatoDevice_ChangeSettings")]
    public async Task<IActionResult> GetSettings(
        [BindRequired, Description("deviceId required to identify the device")] string deviceId,
        CancellationToken cancellationToken)
    {
        // Same null handling as ChangeSettings: a missing device is logged as an error and
        // answered with 200 and a null body.
        var response = await SatoDeviceService.GetSettingsAsync(deviceId, cancellationToken).ConfigureAwait(false);

        SatoSettings vm = new SatoSettings();

        if (response != null)
        {
            Logger.Debug("Settings found for device with id {DeviceId}.", deviceId);
            vm = response;
        }
        else
        {
            String ex = $"Device with id {deviceId} not found.";
            vm = null;
            Logger.Error(ex);
        }

        return Ok(vm);
    }

    /// <summary>
    /// This action takes its route straight from the HttpGet template, and the fixed path segments
    /// after the device id are part of the URL clients must call.
    /// </summary>
    [HttpGet("v1/{deviceId}/drive/mnt/data/user/downloads")]
    public async Task<IActionResult> GetSatoDirectory([BindRequired, Description("Id of the device")] string deviceId, CancellationToken cancellationToken)
    {
        try
        {
            // Any exception from the directory lookup is logged with its stack trace and answered
            // with a plain 500 that has no body.
            var response = await SatoDeviceService.GetSatoDirectory(deviceId, cancellationToken);
            return Ok(response);
        }
        catch (Exception e)
        {
            Logger.Error(e, "Error getting sato directory");
            return StatusCode(500);
        }
    }
}
