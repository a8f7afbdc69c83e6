/*
 * Hands out and releases simulated devices. ObtainDevice picks the Bluetooth service or the REST
 * device service by matching the request's DeviceType string exactly, and it returns whatever
 * state that service produces. DropUsedDevice releases a device by id through the REST device
 * service alone. A missing device id, or an obtain that produces nothing, gives a logged 400. A
 * failed drop is instead reported as an error object inside a 200 response.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using NSwag.Annotations;
using Serilog;
using Dratavo.Connect.Simulators.Common;
using Dratavo.Connect.Simulators.Common.BluetoothDevice.Responses;
using Dratavo.Connect.Simulators.Common.GenericSim;
using Dratavo.Connect.Simulators.Common.Sato;
using Dratavo.Connect.Simulators.Common.Sato.DTO;
using Response = Dratavo.Connect.Simulators.Common.GenericSim.Response;
using Error = Dratavo.Connect.Simulators.Common.GenericSim.Error;
using Dratavo.Connect.Simulators.GenericThermal.Models.Responses;
using Dratavo.Connect.Simulators.GenericThermal.Services;
using System.ComponentModel;
using System.Net;
using System.Reflection;

namespace Dratavo.Connect.Simulators.GenericThermal.Controllers
{
    [ApiController]
    [Authorize(AuthenticationSchemes = "BasicAuthentication")]
    [Produces("application/json")]
    [OpenApiTag("Communication")]
    public class CommunicationController : ControllerBase
    {
        private readonly IDeviceService _deviceService;
        private readonly IBluetoothDeviceService _bluetoothDeviceService;
        
        /// <summary>
        /// The logger is static and shared by all instances, and it is tagged with this
        /// controller's type as its Serilog source context.
        /// </summary>
        private static readonly ILogger Logger = Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);
        public CommunicationController(IDeviceService deviceService, IBluetoothDeviceService bluetoothDeviceService)
        {
            _deviceService = deviceService;
            _bluetoothDeviceService = bluetoothDeviceService;
        }

        [OpenApiOperation("Use device state of specified device type", "On success, return device state and mark device as taken.")]
        [SwaggerResponse(HttpStatusCode.OK, typeof(List<Simulator>), Description = "On success, return device state and mark device as taken.")]
        [HttpPost("communication/obtainDevice", Name = "Communication_ObtainDevice")]
        public async Task<IActionResult> ObtainDevice([FromBody] ObtainDeviceRequest request, CancellationToken cancellationToken)
        {
            // It starts as null so that a DeviceType matching no case falls through to the null
            // check below.
            object result = null!;
            // Matching is exact and case-sensitive on the whole string; a RESTPrinterSimulator
            // type ending in @@4, for example, matches no case.
            switch (request.DeviceType)
            {
                case "SATO@@PW208NX@@8":
                    result = await _bluetoothDeviceService.ObtainDeviceAsync(request, cancellationToken);
                    break;
                case "DRATAVO@@RESTPrinterSimulator@@1":
                case "DRATAVO@@RESTPrinterSimulator@@2":
                case "DRATAVO@@RESTPrinterSimulator@@3":
                case "DRATAVO@@RESTPrinterSimulator@@5":
                    // The four REST simulator variants listed above all share the same service
                    // call.
                    result = await _deviceService.ObtainDeviceAsync(request, cancellationToken);
                    break;
            }

            // This catches both an unrecognised DeviceType and a service that returned null.
            if (result == null)
            {
                Logger.Error("Unable to obtain device with the provided parameters.");
                return BadRequest("Unable to obtain device with the provided parameters.");
            }

            return Ok(result);
        }

        [OpenApiOperation("Drop device state that was used", "On success, return confirmation of device state being dropped.")]
        [SwaggerResponse(HttpStatusCode.OK, typeof(Response), Description = "On success, return confirmation of device state being dropped.")]
        [HttpPost]
        [Route("communication/dropUsedDevice", Name = "Communication_DropUsedDevice")]
        public async Task<IActionResult> DropUsedDevice(
            [BindRequired][Description("deviceId required to identify the device")][FromQuery] string deviceId, CancellationToken cancellationToken)
        {
            // Empty ids are rejected with a logged 400 before the service is consulted.
            if (string.IsNullOrEmpty(deviceId))
            {
                Logger.Error("DeviceId is null or empty.");
                return BadRequest("DeviceId is null or empty.");
            }
            
            Response response = new();
            
            // When the service returns false, the body carries an error with DeviceNotFound; both
            // branches answer 200, so callers must check whether error or success is set.
            if (!await _deviceService.DropUsedDeviceAsync(deviceId, cancellationToken))
            {
                string errorMessage = $"Unable to to drop device state {deviceId}";
                Logger.Error(errorMessage);
                response.error = new Error { errorId = ErrorId.DeviceNotFound, errorMessage = errorMessage };
            }
            else
            {
                string successMessage = $"{deviceId} has been dropped from usage.";
                response.success = successMessage;
                // The structured template records the id as a DeviceId property instead of
                // formatting it into the text.
                Logger.Debug("Device with id {DeviceId} is DROPPED", deviceId);
            }
            return Ok(response);
        }
    }
}
