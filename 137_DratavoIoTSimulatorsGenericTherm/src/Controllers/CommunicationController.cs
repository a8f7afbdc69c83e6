/*
 * Hands out simulated devices to test clients and takes them back. ObtainDevice sends a request to
 * one of two injected services by exact match on its DeviceType string. A null result, including
 * one from an unknown type, becomes 400 Bad Request. DropUsedDevice releases a device by id
 * through the REST device service and reports the outcome in the body of a 200 response, not
 * through the status code. Failures are logged through one static Serilog logger.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Dratavo.IoT.Simulators.Common;
using Dratavo.IoT.Simulators.Common.GenericSim;
using Dratavo.IoT.Simulators.Common.Telrivia.DTO;
using Dratavo.IoT.Simulators.GenericThermal.Services;
using NSwag.Annotations;
using Serilog;
using System.Reflection;
using Microsoft.AspNetCore.Authorization;
using System.ComponentModel;

namespace Dratavo.IoT.Simulators.GenericThermal.Controllers
{
    [ApiController]
    [Produces("application/json")]
    [Authorize(AuthenticationSchemes = "BasicAuthentication")]
    [OpenApiTag("Communication")]
    public class CommunicationController : ControllerBase
    {
        /// <summary>
        /// Static logger tagged with this class as its source context, resolved through reflection
        /// when the type is initialized.
        /// </summary>
        private static readonly ILogger Logger = Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);
        private readonly IDeviceService _deviceService;
        private readonly IBluetoothDeviceService _bluetoothDeviceService;

        public CommunicationController(IDeviceService deviceService, IBluetoothDeviceService bluetoothDeviceService)
        {
            _deviceService = deviceService;
            _bluetoothDeviceService = bluetoothDeviceService;
        }

        [OpenApiOperation("Use device state of specified device type",
              "On success, return device state and mark device as taken.")]
        [SwaggerResponse(System.Net.HttpStatusCode.OK, typeof(List<Simulator>), Description = "On success, return device state and mark device as taken.")]
        [HttpPost("communication/obtainDevice", Name = "Communication_ObtainDevice")]
        public async Task<IActionResult> ObtainDevice([FromBody] ObtainDeviceRequest request, CancellationToken cancellationToken)
        {
            // Stays null unless a case matches and its service returns a device, so the single
            // null check below covers unknown types and empty service results alike.
            object? obtainedSimulator = null;

            // Matching is exact and case-sensitive; a null DeviceType matches no case and falls
            // through to default.
            switch (request.DeviceType)
            {
                // These four REST printer variants are served by _deviceService.
                case "DRATAVO@@RESTPrinterSimulator@@1":
                case "DRATAVO@@RESTPrinterSimulator@@2":
                case "DRATAVO@@RESTPrinterSimulator@@3":
                case "DRATAVO@@RESTPrinterSimulator@@5":
                    obtainedSimulator = await _deviceService.ObtainDeviceAsync(request, cancellationToken);
                    break;
                // This type alone is served by the Bluetooth device service.
                case "SATO@@PW208NX@@8":
                    obtainedSimulator = await _bluetoothDeviceService.ObtainDeviceAsync(request, cancellationToken);
                    break;
                default:
                    break;
            }

            // A 400 here does not tell the caller whether the type was unknown or the service
            // returned null; both paths log the same message.
            if (obtainedSimulator == null)
            {
                Logger.Error("Unable to obtain device with the provided parameters.");
                return BadRequest("Unable to obtain device with the provided parameters.");
            }

            return Ok(obtainedSimulator);
        }

        [HttpPost]
        [OpenApiOperation("Drop device state that was used",
              "On success, return confirmation of device state being dropped.")]
        [SwaggerResponse(System.Net.HttpStatusCode.OK, typeof(Response), Description = "On success, return confirmation of device state being dropped.")]
        [Route("communication/dropUsedDevice", Name = "Communication_DropUsedDevice")]
        public async Task<IActionResult> DropUsedDevice([BindRequired, Description("deviceId required to identify the device"), FromQuery] string deviceId, CancellationToken cancellationToken)
        {
            // Rejects a null or empty id with 400 before the service is called.
            if (string.IsNullOrEmpty(deviceId))
            {
                Logger.Error("DeviceId is null or empty.");
                return BadRequest("DeviceId is null or empty.");
            }

            // This object is returned with status 200 in both outcomes, and only one of error or
            // success is filled, so callers must read the body to tell failure from success.
            Response response = new Response();

            // The drop always goes to _deviceService, whichever service handed the device out.
            if (!await _deviceService.DropUsedDeviceAsync(deviceId, cancellationToken))
            {
                string message = "Unable to to drop device state " + deviceId;
                Logger.Error(message);
                // Any false result from the service is mapped to ErrorId.UnableToFindDevice.
                response.error = new Error() { errorId = ErrorId.UnableToFindDevice, errorMessage = message };
            }
            else
            {
                string message = deviceId + " has been dropped from usage.";
                response.success = message;
                // The level check skips the Debug call entirely when Debug logging is off.
                if (Logger.IsEnabled(Serilog.Events.LogEventLevel.Debug))
                {
                    Logger.Debug("Device with id {DeviceId} is DROPPED", deviceId);
                }
            }

            return Ok(response);
        }
    }
}
