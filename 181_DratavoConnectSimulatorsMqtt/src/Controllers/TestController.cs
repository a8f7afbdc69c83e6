/*
 * Exposes HTTP GET endpoints under test/ that let a tester inspect and steer simulated devices at
 * run time. Most actions forward to the injected IDeviceService: listing device ids, changing a
 * device's IP, setting a delay, toggling failure, marking a device disconnected, arming action
 * timeout or failure modes, and publishing a print event. Seven of them wrap the call in
 * try/catch, turning any exception into 400 with its message and success into 200. The CSV export
 * pairs the TCP device list with the HTTP server address from AppSettings, and the config endpoint
 * returns the TCP section directly.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.Extensions.Options;
using NSwag.Annotations;
using Serilog;
using Dratavo.Connect.Simulators.Common;
using Dratavo.Connect.Simulators.Mqtt.Printers;
using Dratavo.Connect.Simulators.Mqtt.Services;
using Dratavo.Connect.Simulators.Mqtt.Config;
using Dratavo.Connect.Simulators.Tcp;
using Dratavo.Connect.Simulators.Tcp.Services;

namespace Dratavo.Connect.Simulators.Mqtt.Controllers
{
    [ApiController]
    [Produces("application/json")]
    [OpenApiTag("Test")]
    public class TestController : ControllerBase
    {
        /// <summary>
        /// The controller keeps no device state of its own; every action reads or changes devices
        /// only through this service.
        /// </summary>
        private readonly IDeviceService DeviceServiceImpl;
        private readonly TcpDeviceBulkImportCsvGenerator _csvGenerator;

        private readonly AppSettings appSettings;
        public TestController(
            IOptions<AppSettings> appSettings,
            IDeviceService implementation,
            TcpDeviceBulkImportCsvGenerator csvGenerator)
        {
            DeviceServiceImpl = implementation;
            _csvGenerator = csvGenerator;
            // The options value is read once per controller instance. IOptions does not reflect
            // configuration reloads, so these settings stay as bound at startup.
            this.appSettings = appSettings.Value;
        }

        [OpenApiOperation("Get all Devices internalIds")]
        [SwaggerResponse(HttpStatusCode.OK, typeof(List<int>), Description = "On success, Returns the internal ids of devices", IsNullable = false)]
        [HttpGet("test/getid", Name = "GetId")]
        public IActionResult GetId()
        {
            // The ids come straight from the service as strings; an empty list still yields 200
            // with [].
            List<string> deviceIds = DeviceServiceImpl.GetAllDeviceIds();
            return Ok(deviceIds);
        }

        //SetIP
        [OpenApiOperation("Change the Ip Address of a device")]
        [SwaggerResponse(HttpStatusCode.OK, typeof(HttpStatusCode), Description = "On success, Returns the list of the currently available devices", IsNullable = false)]
        [HttpGet("test/setip/{deviceId}/{newIp}", Name = "ChangeIp")]
        public async Task<IActionResult> ChangeIP(
            [BindRequired][Description("Id of the device")] string deviceId,
            [BindRequired][Description("new Ip")] string newIp)
        {
            // Nothing in this action is awaited, so it completes synchronously and returns an
            // already finished task; the same holds for the other actions without await.
            try
            {
                // The boolean result is discarded. The action answers 200 whether the service
                // returns true or false, and only a thrown exception becomes 400.
                DeviceServiceImpl.SetDeviceIpAddress(deviceId, newIp);
            }
            catch (Exception e)
            {
                return BadRequest(e.Message);
            }

            return Ok();
        }

        [OpenApiOperation("Set a simulated delay for API calls including checkins (ms)")]
        [SwaggerResponse(HttpStatusCode.OK, typeof(HttpStatusCode), Description = "Set a simulated delay for checkins (ms)", IsNullable = false)]
        [HttpGet("test/setdelay/{newDelay}", Name = "SetDelay")]
        public async Task<IActionResult> SetDelay(
            [BindRequired][Description("delay")] int newDelay)
        {
            try
            {
                // The route only guarantees an int. Any rejection of the value, such as a negative
                // delay, must come from the service as an exception, which the catch below turns
                // into 400.
                DeviceServiceImpl.SetDelay(newDelay);
            }
            catch (Exception e)
            {
                return BadRequest(e.Message);
            }

            return Ok();
        }

        [OpenApiOperation("Set a simulated delay for API calls including checkins (ms)")]
        [SwaggerResponse(HttpStatusCode.OK, typeof(HttpStatusCode), Description = "Set a simulated delay for checkins (ms)", IsNullable = false)]
        [HttpGet("test/fail", Name = "ToggleFail")]
        public async Task<IActionResult> Fail()
        {
            try
            {
                // The request carries no value, so the resulting mode is decided entirely inside
                // the service.
                DeviceServiceImpl.ToggleFail();
            }
            catch (Exception e)
            {
                return BadRequest(e.Message);
            }

            return Ok();
        }

        /// <summary>
        /// Tags log entries with TestController as their source context. Reflection finds it here
        /// because the current method is this class's static initializer, whose declaring type is
        /// the controller.
        /// </summary>
        private static readonly ILogger Logger = Log.ForContext(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        [OpenApiOperation("Set device property to disconnected")]
        [SwaggerResponse(HttpStatusCode.OK, typeof(HttpStatusCode), Description = "Set device property to disconnected", IsNullable = false)]
        [HttpGet("test/setDisconnected/{deviceId}", Name = "SetDisconnected")]
        public async Task<IActionResult> SetDisconnected([BindRequired][Description("Id of the device")] string deviceId)
        {
            Logger.Information($"Setting device property to disconnected for device {deviceId}");
            try
            {
                // This is the only awaited service call. ConfigureAwait(false) skips capturing a
                // context, and a faulted task surfaces here as an exception caught below.
                await DeviceServiceImpl.SetDeviceDisconnectedAsync(deviceId).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                return BadRequest(e.Message);
            }

            return Ok();
        }

        [OpenApiOperation("Set device action to timeout")]
        [SwaggerResponse(HttpStatusCode.OK, typeof(HttpStatusCode), Description = "Device action timeout mode set successfully", IsNullable = false)]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(string), Description = "Invalid request")]
        [HttpGet("test/setActionTimeOutMode", Name = "SetActionTimeOutMode")]
        public async Task<IActionResult> SetActionTimeOutMode([FromQuery] string messageId)
        {
            // A missing messageId query parameter binds as null. The log then shows ALL, and null
            // is passed to the service unchanged.
            Logger.Information($"Setting device action timeout mode for messageId: {messageId ?? "ALL"}");
            try
            {
                DeviceServiceImpl.SetActionTimeOut(messageId);
            }
            catch (Exception ex)
            {
                return BadRequest(ex.Message);
            }

            return Ok();
        }

        [OpenApiOperation("Set device action to fail")]
        [SwaggerResponse(HttpStatusCode.OK, typeof(HttpStatusCode), Description = "Device action failure mode set successfully", IsNullable = false)]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(string), Description = "Invalid request")]
        [HttpGet("test/setActionFailureMode", Name = "SetActionFailureMode")]
        public async Task<IActionResult> SetActionFailureMode([FromQuery] string messageId, bool? shouldFailureSendAlert)
        {
            Logger.Information($"Setting device action failure mode for messageId: {messageId ?? "ALL"}");
            try
            {
                // The alert flag is optional in the query and becomes false when absent. So
                // ?messageId=42 calls SetActionFailure("42", false), while adding
                // &shouldFailureSendAlert=true passes true.
                DeviceServiceImpl.SetActionFailure(messageId,shouldFailureSendAlert ?? false);
            }
            catch (Exception ex)
            {
                return BadRequest(ex.Message);
            }

            return Ok();
        }

        /// <summary>
        /// Triggers Zebra printer's print event for a simulated device.
        /// This simulates the printer's printout state change event for device.
        /// </summary>
        /// <param name="deviceId">Id of the device for which to trigger the print event.</param>
        /// <returns><see cref="IActionResult"/> signifying the overall result of the call.</returns>
        [OpenApiOperation("Simulate a Zebra device print event")]
        [SwaggerResponse(HttpStatusCode.OK, typeof(HttpStatusCode), Description = "Device event published", IsNullable = false)]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(string), Description = "Invalid request")]
        [HttpGet("test/simulateEvent/{deviceId}", Name = "Simulate a Zebra device print event")]
        public async Task<IActionResult> SimulateZebraPrintEvent([BindRequired][Description("Id of the device")] string deviceId)
        {
            try
            {
                // Uses a structured template, so DeviceId is logged as a named property rather
                // than baked into the text as the interpolated messages above are.
                Logger.Debug("Simulating a print device event for device {DeviceId}", deviceId);
                DeviceServiceImpl.SimulateZebraPrintEvent(deviceId);
            }
            catch (Exception ex)
            {
                return BadRequest(ex.Message);
            }

            return Ok();
        }

        // Devices bulk import
        [OpenApiOperation("Generate TCP Devices list CSV")]
        [Produces("text/csv")]
        [SwaggerResponse(HttpStatusCode.OK, typeof(FileResult), Description = "On success, Returns CSV export file with TCP devices")]
        [HttpGet("test/tcpDevicesBulkImport", Name = "Generate TCP Devices list CSV in Devices Bulk Import format")]
        public async Task<IActionResult> ExportRowsCsvAsync(CancellationToken cancellationToken)
        {
            // Unlike the other actions, this one has no try/catch. A failure while fetching
            // devices or building the CSV propagates to the ASP.NET Core pipeline instead of
            // becoming 400.
            var devices = DeviceServiceImpl.GetAllTcpDevices();
            // The token is bound from the request's abort signal and handed to the generator, so
            // generation can stop when the client disconnects.
            Stream csvStream = await _csvGenerator.CreateCsvAsync(devices, appSettings.HttpServerAddress, cancellationToken);
            string fileName =
                $"simulated_tcp_devices_{DateTime.UtcNow:yyyyMMdd_HHmmss}.csv";
            // FileStreamResult copies the stream into the response and disposes it afterwards,
            // which is why the stream is not disposed here.
            return File(csvStream, "text/csv; charset=utf-8", fileName);
        }

        /// <summary>
        /// Return's current TCP simulator config
        /// </summary>
        /// <returns><see cref="IActionResult"/> with the TCP simulator config.</returns> 
        [OpenApiOperation("Get TCP Simulator Config")]
        [SwaggerResponse(HttpStatusCode.OK, typeof(TcpConfig), Description = "On success, Returns current TCP simulator settings", IsNullable = false)]
        [HttpGet("test/tcpSimulatorConfig", Name = "Get TCP Simulator Config")]
        public IActionResult GetTcpSimulatorConfig()
        {
            // Returns the TCP section as bound at startup, with no copy or filtering of its
            // values.
            TcpConfig config = appSettings.TcpConfig;
            return Ok(config);
        }
    }
}
