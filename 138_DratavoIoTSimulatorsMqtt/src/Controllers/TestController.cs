/*
 * Exposes HTTP GET endpoints under the test/ route that steer the simulated devices while the
 * simulator runs. Each action forwards its route or query values to the injected device service
 * and keeps no state of its own. Apart from the id listing, any exception from the service becomes
 * a 400 response that carries only the exception message, and success returns an empty 200. The id
 * listing returns, as JSON, whatever ids the service holds at the time of the call.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using NSwag.Annotations;
using Serilog;
using Dratavo.IoT.Simulators.Mqtt;
using Dratavo.IoT.Simulators.Mqtt.Services;
using System.ComponentModel;
using System.Net;
using System.Reflection;

namespace Dratavo.IoT.Simulators.Mqtt.Controllers
{
    [Produces("application/json")]
    [OpenApiTag("Test")]
    [ApiController]
    public class TestController : ControllerBase
    {
        /// <summary>
        /// Supplied by dependency injection. All device state and error-simulation settings live
        /// behind it, so nothing here has to outlive a request.
        /// </summary>
        private readonly IDeviceService DeviceServiceImpl;
        public TestController(IDeviceService implementation)
        {
            DeviceServiceImpl = implementation;
        }

        [HttpGet]
        [OpenApiOperation("Get all Devices internalIds")]
        [SwaggerResponse(System.Net.HttpStatusCode.OK, typeof(List<int>), IsNullable = false, Description = "On success, Returns the internal ids of devices")]
        [Route("test/getid", Name = "GetId")]
        public async Task<IActionResult> GetId()
        {

            // There is no try/catch here, so a failure in the service surfaces as an unhandled
            // exception rather than a 400.
            List<string> devices = await DeviceServiceImpl.GetAllDeviceIds();

            return Ok(devices);
        }

        [HttpGet]
        [OpenApiOperation("Change the Ip Address of a device")]
        [SwaggerResponse(System.Net.HttpStatusCode.OK, typeof(System.Net.HttpStatusCode), IsNullable = false, Description = "On success, Returns the list of the currently available devices")]
        [Route("test/setip/{deviceId}/{newIp}", Name = "ChangeIp")]
        public async Task<IActionResult> ChangeIP([BindRequired, Description("Id of the device")] string deviceId, [BindRequired, Description("new Ip")] string newIp)
        {

            try
            {
                // The service throws for an unknown id, and the catch below handles it. The bool
                // result is not read, so a false return from the device still yields 200.
                DeviceServiceImpl.SetDeviceIpAddress(deviceId, newIp);
            }
            catch (Exception e)
            {
                return BadRequest(e.Message);
            }

            return Ok();
        }

        /// <summary>
        /// Set a simulated delay for API calls including checkins (ms)
        /// </summary>
        [HttpGet]
        [OpenApiOperation("Set a simulated delay for API calls including checkins (ms)")]
        [SwaggerResponse(System.Net.HttpStatusCode.OK, typeof(System.Net.HttpStatusCode), IsNullable = false, Description = "Set a simulated delay for checkins (ms)")]
        [Route("test/setdelay/{newDelay}", Name = "SetDelay")]
        public async Task<IActionResult> SetDelay([BindRequired, Description("delay")] int newDelay)
        {
            try
            {
                // newDelay is bound from the route as an int. A non-numeric segment fails model
                // binding, and ApiController answers 400 before this method runs. The value is
                // passed on unchanged to every device.
                DeviceServiceImpl.SetDelay(newDelay);
            }
            catch (Exception e)
            {
                return BadRequest(e.Message);
            }

            return Ok();
        }

        /// <summary>
        /// Toggle simulated failure for all devices
        /// </summary>
        [HttpGet]
        [OpenApiOperation("Set a simulated delay for API calls including checkins (ms)")]
        [SwaggerResponse(System.Net.HttpStatusCode.OK, typeof(System.Net.HttpStatusCode), IsNullable = false, Description = "Set a simulated delay for checkins (ms)")]
        [Route("test/fail", Name = "ToggleFail")]
        public async Task<IActionResult> Fail()
        {
            try
            {
                // Each call forwards one toggle request to every device, and the controller does
                // not track the resulting state.
                DeviceServiceImpl.ToggleFail();
            }
            catch (Exception e)
            {
                return BadRequest(e.Message);
            }

            return Ok();
        }

        [HttpGet]
        [OpenApiOperation("Set device property to disconnected")]
        [SwaggerResponse(System.Net.HttpStatusCode.OK, typeof(System.Net.HttpStatusCode), IsNullable = false, Description = "Set device property to disconnected")]
        [Route("test/setDisconnected/{deviceId}", Name = "SetDisconnected")]
        public async Task<IActionResult> SetDisconnected([BindRequired, Description("Id of the device")] string deviceId)
        {
            Logger.Information($"Setting device property to connected for device {deviceId}");
            try
            {
                // Awaited so that an unknown id, or a failure inside the device's disconnect,
                // reaches the catch. The bool result is discarded.
                await DeviceServiceImpl.SetDeviceDisconnectedAsync(deviceId).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                return BadRequest(e.Message);
            }
            return Ok();
        }

        [HttpGet]
        [OpenApiOperation("Set device action to timeout")]
        [SwaggerResponse(System.Net.HttpStatusCode.OK, typeof(System.Net.HttpStatusCode), IsNullable = false, Description = "Device action timeout mode set successfully")]
        [SwaggerResponse(System.Net.HttpStatusCode.BadRequest, typeof(string), Description = "Invalid request")]
        [Route("test/setActionTimeOutMode", Name = "SetActionTimeOutMode")]
        public async Task<IActionResult> SetActionTimeOutMode([FromQuery] string? messageId)
        {
            // A missing messageId is logged as ALL because the service applies a null or empty
            // value to every action.
            Logger.Information($"Setting device action timeout mode for messageId: {messageId ?? "ALL"}");
            try
            {
                // messageId may hold several comma-separated ids. Each call replaces the previous
                // id list and turns failure mode off. Example: ?messageId=a, b,,a targets the set
                // {a, b}.
                DeviceServiceImpl.SetActionTimeOut(messageId);
            }
            catch (Exception e)
            {
                return BadRequest(e.Message);
            }
            return Ok();
        }

        [HttpGet]
        [OpenApiOperation("Set device action to fail")]
        [SwaggerResponse(System.Net.HttpStatusCode.OK, typeof(System.Net.HttpStatusCode), IsNullable = false, Description = "Device action failure mode set successfully")]
        [SwaggerResponse(System.Net.HttpStatusCode.BadRequest, typeof(string), Description = "Invalid request")]
        [Route("test/setActionFailureMode", Name = "SetActionFailureMode")]
        public async Task<IActionResult> SetActionFailureMode([FromQuery] string? messageId, bool? shouldFailureSendAlert)
        {
            Logger.Information($"Setting device action failure mode for messageId: {messageId ?? "ALL"}");
            try
            {
                // shouldFailureSendAlert is bound from the query string. When it is absent, the
                // default for bool gives false, so failures send no alert unless asked.
                var sendAlertsOrNot = shouldFailureSendAlert ?? default;
                // Like the timeout endpoint, this replaces any earlier id list and turns timeout
                // mode off, so the two modes do not stay on together through these endpoints.
                DeviceServiceImpl.SetActionFailure(messageId, sendAlertsOrNot);
            }
            catch (Exception e)
            {
                return BadRequest(e.Message);
            }
            return Ok();
        }

        /// <summary>
        /// Static Serilog logger tagged with this class as its source context, shared by every
        /// controller instance.
        /// </summary>
        private static readonly ILogger Logger = global::Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
