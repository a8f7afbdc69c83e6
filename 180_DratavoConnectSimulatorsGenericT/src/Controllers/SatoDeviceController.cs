/*
 * Simulates a Sato printer REST API behind the "BasicAuthentication" scheme, passing device state
 * to an injected ISatoDeviceService and logging through a Serilog logger bound to this class. The
 * discovery, info and settings actions await the service and, when it yields nothing, log an error
 * and hand Ok a null value instead of an error status. The file, firmware and certificate actions
 * turn a false service result into a Response with an error id and catch exceptions as a 500.
 * Shutdown and test print never call the service and always report success. Each action is
 * declared async; the file, delete and certificate actions call the service synchronously, and
 * only the awaited calls receive the cancellation token.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using NSwag.Annotations;
using Serilog;
using Dratavo.Connect.Simulators.Common.Sato;
using Dratavo.Connect.Simulators.Common.Sato.DTO;
using ErrorId = Dratavo.Connect.Simulators.Common.GenericSim.ErrorId;
using Dratavo.Connect.Simulators.GenericThermal.Services;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Net;

namespace Dratavo.Connect.Simulators.GenericThermal.Controllers
{
    [ApiController]
    [Authorize(AuthenticationSchemes = "BasicAuthentication")]
    [Produces("application/json")]
    [OpenApiTag("SatoDevices")]
    public class SatoDeviceController : ControllerBase
    {
        /// <summary>
        /// Static, so one logger is shared by every controller instance; the reflected declaring
        /// type is this class, which tags each log event with it as the source context.
        /// </summary>
        private static readonly Serilog.ILogger Logger = Serilog.Log.ForContext(System.Reflection.MethodBase.GetCurrentMethod()!.DeclaringType);

        private readonly ISatoDeviceService SatoDeviceService;

        public SatoDeviceController(ISatoDeviceService satoDeviceService)
        {
            SatoDeviceService = satoDeviceService;
        }

        /// <summary>
        /// Discover devices
        /// </summary>
        /// <returns>On success, returns devices.</returns>
        [OpenApiOperation("Discover devices", "On success, returns devices.")]
        [SwaggerResponse(HttpStatusCode.OK, typeof(SatoDiscoverDevicesResponse), Description = "On success, returns devices.", IsNullable = false)]
        [HttpGet("v1/info/generalInfo", Name = "SatoDevice_DiscoverDevices")]
        public async Task<IActionResult> DiscoverDevices(CancellationToken cancellationToken)
        {
            // ConfigureAwait(false) resumes without the captured context. The result is counted
            // twice below, so a lazily built sequence is enumerated again on each Count().
            var devices = await SatoDeviceService.DiscoverDevicesAsync(cancellationToken).ConfigureAwait(false);
            SatoDiscoverDevicesResponse response = new SatoDiscoverDevicesResponse();

            // Both a null result and an empty one take the error branch; with three devices, for
            // example, this logs "Found 3 devices" and copies all three into GeneralInfo.
            if (devices != null && devices.Count() > 0)
            {
                Logger.Debug("Found {Count} devices", devices.Count());
                response.GeneralInfo = devices.ToList();
            }
            else
            {
                Logger.Error("No device found");
                // The whole response is replaced by null, so callers get no object rather than an
                // empty GeneralInfo list.
                response = null;
            }

            return Ok(response);
        }

        /// <summary>
        /// Get device info
        /// </summary>
        /// <param name="deviceId">Device identifier.</param>
        /// <returns>On success, returns device state</returns>
        [OpenApiOperation("Get device info", "On success, returns device state")]
        [SwaggerResponse(HttpStatusCode.OK, typeof(SatoDevice), Description = "On success, returns device state.", IsNullable = false)]
        [HttpGet("v1/{deviceId}/info", Name = "SatoDevice_GetDeviceState")]
        public async Task<IActionResult> GetDeviceState([BindRequired, Description("Id of the device")] string deviceId, CancellationToken cancellationToken)
        {
            var state = await SatoDeviceService.GetDeviceStateAsync(deviceId, cancellationToken).ConfigureAwait(false);
            // This new instance is always overwritten, by the service result or by null, so it
            // never reaches the caller.
            SatoInfo sato = new SatoInfo();

            if (state != null)
            {
                sato = state;
            }
            else
            {
                // A missing device is only logged; the response still goes through Ok with a null
                // body, not a 404.
                string error = $"Device with id {deviceId} not found";
                Logger.Error(error);
                sato = null;
            }

            return Ok(sato);
        }

        /// <summary>
        /// Install firmware update
        /// </summary>
        /// <param name="body">Data model for the update file name, SHA 256 hash and size</param>
        /// <param name="deviceId">Device identifier</param>
        /// <returns>Install firmware update response</returns>
        [OpenApiOperation("Install firmware update", "On success, install firmware update.")]
        [SwaggerResponse(HttpStatusCode.OK, typeof(Response), Description = "On success, install firmware update.", IsNullable = false)]
        [HttpPost("v1/{deviceId}/control/installFirmware", Name = "SatoDevice_InstallFirmwareUpdate")]
        public async Task<IActionResult> InstallFirmwareUpdate([FromBody] InstallFirmwareDTO body, [BindRequired, Description("deviceId required to identify the device")] string deviceId, CancellationToken cancellationToken)
        {
            try
            {
                // Only an exception leads to a 500; a false result still returns 200, with the
                // failure described in the Response body.
                bool flag = await SatoDeviceService.InstallFirmwareAsync(body, deviceId, cancellationToken);
                Response response = new Response();
                string msg = string.Empty;
                if (flag)
                {
                    msg = "Install firmware update start success.";
                    Logger.Debug(msg);
                    response.success = msg;
                }
                else
                {
                    // The file from the request body is put into both the warning log and the
                    // error message, so the caller can see which update failed to start.
                    msg = $"Failed to start firmware update url: {body.File}";
                    Logger.Warning("{ResultText}", msg);
                    // A failed start is reported with ErrorId.InternalError, whatever the
                    // service's reason for returning false.
                    response.error = new Error()
                    {
                        errorId = ErrorId.InternalError,
                        errorMessage = msg
                    };
                }

                return Ok(response);
            }
            catch (Exception ex)
            {
                // Only the exception message is logged here, without the stack trace, unlike the
                // later catch blocks that pass the exception itself.
                Logger.Error(ex.Message);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Change device settings
        /// </summary>
        /// <param name="body">Sato settings to be updated.</param>
        /// <param name="deviceId">Device identifier.</param>
        /// <returns>On success, returns new settings.</returns>
        [OpenApiOperation("Change device settings", "On success, returns new settings.")]
        [SwaggerResponse(HttpStatusCode.OK, typeof(SatoSettings), Description = "On success, returns new settings.", IsNullable = false)]
        [HttpPut("v1/{deviceId}/settings", Name = "SatoDevice_ChangeSettings")]
        public async Task<IActionResult> ChangeSettings([FromBody, BindRequired, Description("changes to be updated")] SatoSettingsDTO body,
          [BindRequired, Description("deviceId required to identify the device")] string deviceId, CancellationToken cancellationToken)
        {
            // The returned settings are passed back as they are; the DTO is not echoed if the
            // service returns null.
            var response = await SatoDeviceService.ChangeSettingsAsync(body, deviceId, cancellationToken).ConfigureAwait(false);
            SatoSettings toReturn = new SatoSettings();
            if (response != null)
            {
                Logger.Debug("Settings found for device with id {DeviceId}.", deviceId);
                toReturn = response;
            }
            else
            {
                string errorMsg = $"Device with id {deviceId} not found.";
                // A null result means the device was not found; it is logged and the body becomes
                // null with a 200-style Ok.
                toReturn = null;
                Logger.Error(errorMsg);
            }

            return Ok(toReturn);
        }

        /// <summary>
        /// Get device settings
        /// </summary>
        /// <param name="deviceId">Device identifier.</param>
        /// <returns>On success, returns  settings.</returns>
        [OpenApiOperation("Get device settings", "On success, returns  settings.")]
        [SwaggerResponse(HttpStatusCode.OK, typeof(SatoSettings), Description = "On success, returns  settings.", IsNullable = false)]
        [HttpGet("v1/{deviceId}/settings", Name = "SatoDevice_ChangeSettings")]
        public async Task<IActionResult> GetSettings([BindRequired, Description("deviceId required to identify the device")] string deviceId, CancellationToken cancellationToken)
        {
            // Same shape as ChangeSettings: the service result is returned as is, or null with an
            // error log when the device is unknown.
            var response = await SatoDeviceService.GetSettingsAsync(deviceId, cancellationToken).ConfigureAwait(false);
            SatoSettings toReturn = new SatoSettings();
            if (response != null)
            {
                Logger.Debug("Settings found for device with id {DeviceId}.", deviceId);
                toReturn = response;
            }
            else
            {
                string errorMsg = $"Device with id {deviceId} not found.";
                toReturn = null;
                Logger.Error(errorMsg);
            }

            return Ok(toReturn);
        }

        /// <summary>
        /// Get device files
        /// </summary>
        /// <param name="deviceId">Device identifier.</param>
        [OpenApiOperation("Get device files", "On success, returns  files on device.")]
        [SwaggerResponse(HttpStatusCode.OK, typeof(SatoDirectory), Description = "On success, returns files on device.", IsNullable = false)]
        [HttpGet("v1/{deviceId}/drive/mnt/data/user/downloads")]
        public async Task<IActionResult> GetSatoDirectory(
          [BindRequired, Description("Id of the device")] string deviceId, CancellationToken cancellationToken)
        {
            try
            {
                // The directory object is returned as the service builds it; any exception,
                // including one for an unknown device, becomes a 500.
                SatoDirectory satoDirectory = await SatoDeviceService.GetSatoDirectory(deviceId, cancellationToken);
                return Ok(satoDirectory);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Error getting sato directory");
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Upload file to device
        /// </summary>
        /// <param name="deviceId">Device identifier.</param>
        /// <param name="file">File.</param>
        /// <returns>On success, returns success message.</returns>
        [OpenApiOperation("Upload file to device", "On success, returns success message.")]
        [SwaggerResponse(HttpStatusCode.OK, typeof(Response), Description = "On success, returns success message.", IsNullable = false)]
        [HttpPost("v1/{deviceId}/drive/mnt/data/user/downloads")]
        public async Task<IActionResult> DownloadFile(
          [BindRequired, Description("Id of the device")] string deviceId, [FromForm(Name = "file")] IFormFile file, CancellationToken cancellationToken)
        {
            try
            {
                // The upload content is never read; only the file name, the length narrowed from
                // long to int, and the fixed tag "File" reach the service. A true result means the
                // file was recorded for the device.
                if (SatoDeviceService.AddFile(deviceId, file.FileName, (int)file.Length, "File"))
                    return Ok(new Response()
                    {
                        success = $"Successfully saved file at path {file.FileName}"
                    });
                // A false result gives a 400 that reuses ErrorId.InstallFirmwareFileNotFound, and
                // the message points the caller at a possibly unknown device id.
                return BadRequest(new Response()
                {
                    error = new Simulators.Common.Sato.DTO.Error()
                    {
                        errorId = ErrorId.InstallFirmwareFileNotFound,
                        errorMessage = $"Error while writing file. Check if device with {deviceId} exists."
                    }
                });
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Error getting sato directory");
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Delete file from device
        /// </summary>
        /// <param name="deviceId">Device identifier.</param>
        /// <param name="path">File path.</param>
        /// <returns>On success, returns success message.</returns>
        [OpenApiOperation("Delete file from device", "On success, returns success message.")]
        [SwaggerResponse(HttpStatusCode.OK, typeof(Response), Description = "On success, returns success message.", IsNullable = false)]
        [HttpGet("v1/{deviceId}/drive")]
        public async Task<IActionResult> DeleteFile(
          [BindRequired, Description("Id of the device")] string deviceId, [FromQuery(Name = "path"), Required, Description("Full file path")] string path, CancellationToken cancellationToken)
        {
            try
            {
                // The file is removed through a GET, with the full path taken from the required
                // "path" query value and passed to the service unchanged.
                if (SatoDeviceService.DeleteFile(deviceId, path))
                    return Ok(new Response()
                    {
                        success = $"Successfully deleted file at path {path}"
                    });
                // A failed delete gives a 400 with the same error id as a failed upload.
                return BadRequest(new Response()
                {
                    error = new Simulators.Common.Sato.DTO.Error()
                    {
                        errorId = ErrorId.InstallFirmwareFileNotFound,
                        errorMessage = $"Error while deleting file. Check if device with {deviceId} exists."
                    }
                });
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Error getting sato directory");
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Download certificate to device
        /// </summary>
        /// <param name="deviceId">Device identifier.</param>
        /// <param name="body">Certificate.</param>
        /// <returns>On success, returns success message.</returns>
        [OpenApiOperation("Download certificate to device", "On success, returns success message.")]
        [SwaggerResponse(HttpStatusCode.OK, typeof(Response), Description = "On success, returns success message.", IsNullable = false)]
        [HttpPost("v1/{deviceId}/control/installFsCert")]
        public async Task<IActionResult> DownloadFSCert(
          [BindRequired, Description("Id of the device")] string deviceId, [FromBody] SatoDownloadFSCertDTO body, CancellationToken cancellationToken)
        {
            try
            {
                // All four certificate fields come from the body and go to the service without
                // checks here; the service's verdict alone decides success.
                if (SatoDeviceService.ValidateCert(deviceId, body.content, body.size, body.hash, body.name))
                    return Ok(new Response()
                    {
                        success = "Successfully downloaded FS cert"
                    });
                // A rejected certificate gives a 400 with ErrorId.InstallFsCertFailed.
                return BadRequest(new Response()
                {
                    error = new Simulators.Common.Sato.DTO.Error()
                    {
                        errorId = ErrorId.InstallFsCertFailed,
                        errorMessage = $"Error while validating fs certificate. Check if device with {deviceId} exists."
                    }
                });
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Error getting sato directory");
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Shutdown device
        /// </summary>
        /// <param name="deviceId">Device identifier.</param>
        /// <returns>On success, returns success message.</returns>
        [OpenApiOperation("Shutdown device", "On success, returns success message.")]
        [SwaggerResponse(HttpStatusCode.OK, typeof(Response), Description = "On success, returns success message.", IsNullable = false)]
        [HttpGet("v1/{deviceId}/control/shutdown")]
        public async Task<IActionResult> Shutdown(
          [BindRequired, Description("Id of the device")] string deviceId, CancellationToken cancellationToken)
        {
            // The device id is not looked up, so any id, known or not, gets this fixed success
            // message.
            var resposne = "Shutdown successful";
            return Ok(new Response()
            {
                success = resposne
            });
        }

        /// <summary>
        /// Print test page
        /// </summary>
        /// <param name="deviceId">Device identifier.</param>
        /// <returns>On success, returns success message.</returns>
        [OpenApiOperation("Print test page", "On success, returns success message.")]
        [SwaggerResponse(HttpStatusCode.OK, typeof(Response), Description = "On success, returns success message.", IsNullable = false)]
        [HttpGet("v1/{deviceId}/control/testPrint")]
        public async Task<IActionResult> PrintTest(
          [BindRequired, Description("Id of the device")] string deviceId, CancellationToken cancellationToken)
        {
            // Like Shutdown, this never reaches the service and always answers with the same
            // success text.
            var resposne = "Test print successful";
            return Ok(new Response()
            {
                success = resposne
            });
        }
    }
}
