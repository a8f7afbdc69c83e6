/*
 * Serves test endpoints that change simulator state at run time. They mark single devices or whole
 * protocol adapters as killed through IKilledRegistry, edit fields of device state objects from
 * IDeviceService, arm action failure or timeout modes, and set request delays held in static
 * LoggerMiddleware fields. Device edits write straight into the object returned by
 * GetDeviceStateAsync, with no save call afterwards. Exceptions raised during an edit come back as
 * 400 carrying the exception message. Most of the mutating endpoints use GET.
 */
using System.ComponentModel;
using System.Net;
using System.Reflection;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using NSwag.Annotations;
using Serilog;
using Dratavo.Connect.Simulators.Common.BluetoothDevice.Requests;
using Dratavo.Connect.Simulators.Common.GenericSim;
using Dratavo.Connect.Simulators.GenericThermal.Helpers;
using Dratavo.Connect.Simulators.GenericThermal.Models.Responses;
using Dratavo.Connect.Simulators.GenericThermal.Services;
using ILogger = Serilog.ILogger;

namespace Dratavo.Connect.Simulators.GenericThermal.Controllers;

[ApiController]
[Produces("application/json")]
[OpenApiTag("Test")]
public class TestController : ControllerBase
{
    /// <summary>
    /// Static logger tagged with this controller's type as context and shared by every request.
    /// </summary>
    private static readonly ILogger Logger = Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);

    private readonly IDeviceService DeviceServiceImpl;
    private readonly IKilledRegistry _killedRegistry;

    public TestController(IDeviceService implementation, IKilledRegistry killedRegistry)
    {
        DeviceServiceImpl = implementation;
        _killedRegistry = killedRegistry;
    }

    [HttpPost]
    [Route("test/switch/{protocol}")]
    public IActionResult SwitchDevices(Protocol protocol, [FromBody] SwitchDevicesRequest request)
    {
        // Enabled false adds each listed device to the killed registry for the protocol, and
        // Enabled true removes each one. A null DeviceIds list throws in the foreach.
        if (!request.Enabled)
        {
            foreach (var deviceId in request.DeviceIds)
            {
                _killedRegistry.AddDevice(protocol, deviceId);
            }
        }
        else if (request.Enabled)
        {
            foreach (var deviceId in request.DeviceIds)
            {
                _killedRegistry.RemoveDevice(protocol, deviceId);
            }
        }

        return Ok();
    }

    [HttpPost]
    [Route("test/killall/{protocol}")]
    public IActionResult KillAllDevices(Protocol protocol, [FromQuery] bool killed)
    {

        // Sets the kill flag for the whole protocol adapter. The killed query value is not
        // required, so omitting it binds false, which un-kills the adapter.
        _killedRegistry.SetAdapterKillStatus(protocol, killed);
        return Ok();
    }


    [OpenApiOperation("Get a Device's internalId")]
    [SwaggerResponse(HttpStatusCode.OK, typeof(DiscoverDevicesResponse), Description = "On success, Returns the internal id of a device", IsNullable = false)]
    [HttpGet]
    [Route("test/getid", Name = "GetId")]
    public async Task<IActionResult> GetId()
    {
        // Returns the entire collection from GetAllDeviceStatesAsync as the 200 body.
        var devsList = await DeviceServiceImpl.GetAllDeviceStatesAsync();

        return Ok(devsList);
    }

    [OpenApiOperation("Change the Ip Address of a device")]
    [SwaggerResponse(HttpStatusCode.OK, typeof(DiscoverDevicesResponse), Description = "On success, Returns the list of the currently available devices", IsNullable = false)]
    [HttpGet]
    [Route("test/setip/{deviceId}/{newIp}", Name = "ChangeIp")]
    public async Task<IActionResult> ChangeIP([BindRequired, Description("Id of the device")] string deviceId, [BindRequired, Description("new Ip")] string newIp)
    {
        // The state object is fetched outside the try block, so an exception thrown by the fetch
        // itself is not turned into a 400.
        var dev = await DeviceServiceImpl.GetDeviceStateAsync(deviceId);

        try
        {
            // Both the WLAN and LAN addresses get the same string, and newIp is not checked for
            // format. If dev is null, the NullReferenceException is caught below and returned as
            // 400.
            dev.networking.wlan.ipAddress = newIp;
            dev.networking.lan.ipAddress = newIp;
        }
        catch (Exception e)
        {
            return BadRequest(e.Message);
        }


        return Ok();
    }

    [OpenApiOperation("Set a simulated delay for API calls including checkins (ms)")]
    [SwaggerResponse(HttpStatusCode.OK, typeof(HttpStatusCode), Description = "Set a simulated delay for checkins (ms)", IsNullable = false)]
    [HttpGet]
    [Route("test/setdelay/{newDelay}", Name = "SetDelay")]
    public async Task<IActionResult> SetDelay([BindRequired, Description("delay")] int newDelay)
    {
        Logger.Information("Setting API delay to {NewDelay}", newDelay);
        // Stored in a static field, so the delay is process-wide and affects every later request
        // until set again.
        LoggerMiddleware.API_DELAY_MS = newDelay;
        return Ok();
    }

    [OpenApiOperation("Set a simulated sequential delay for API calls (delay between any API calls)")]
    [SwaggerResponse(HttpStatusCode.OK, typeof(HttpStatusCode), Description = "Set a simulated sequential delay for requests (ms)", IsNullable = false)]
    [HttpGet]
    [Route("test/setsequentialdelay/{newDelay}", Name = "SetSequentialDelay")]
    public async Task<IActionResult> SetSequentialDelay([BindRequired, Description("delay")] int newDelay)
    {
        Logger.Information("Setting API sequential delay to {NewDelay}", newDelay);
        // Also static and process-wide, separate from the per-call delay set by SetDelay.
        LoggerMiddleware.API_SEQUENTIAL_DELAY_MS = newDelay;
        return Ok();
    }

    [OpenApiOperation("Set device property to connected")]
    [SwaggerResponse(HttpStatusCode.OK, typeof(HttpStatusCode), Description = "Set device property to connected", IsNullable = false)]
    [HttpGet]
    [Route("test/setConnected/{deviceId}", Name = "SetConnected")]
    public async Task<IActionResult> SetConnected(
        [BindRequired, Description("Id of the device")]
        string deviceId)
    {
        Logger.Information("Setting device property to connected for device {DeviceId}", deviceId);
        var dev = await DeviceServiceImpl.GetDeviceStateAsync(deviceId).ConfigureAwait(false);

        try
        {
            // Sets the flag on the returned state object directly. A null dev surfaces as 400
            // through the catch.
            dev.generalInfo.connected = true;
        }
        catch (Exception e)
        {
            return BadRequest(e.Message);
        }

        return Ok();
    }

    [OpenApiOperation("Set device property to disconnected")]
    [SwaggerResponse(HttpStatusCode.OK, typeof(HttpStatusCode), Description = "Set device property to disconnected", IsNullable = false)]
    [HttpGet]
    [Route("test/setDisconnected/{deviceId}", Name = "SetDisconnected")]
    public async Task<IActionResult> SetDisconnected(
        [BindRequired, Description("Id of the device")]
        string deviceId)
    {
        Logger.Information("Setting device property to disconnected for device {DeviceId}", deviceId);
        var dev = await DeviceServiceImpl.GetDeviceStateAsync(deviceId).ConfigureAwait(false);

        try
        {
            // Mirrors SetConnected with false.
            dev.generalInfo.connected = false;
        }
        catch (Exception e)
        {
            return BadRequest(e.Message);
        }

        return Ok();
    }

    [OpenApiOperation("Set device action to fail")]
    [SwaggerResponse(HttpStatusCode.OK, typeof(HttpStatusCode), Description = "Device action failure mode set successfully", IsNullable = false)]
    [HttpGet]
    [Route("test/setActionFailureMode", Name = "SetActionFailureMode")]
    public async Task<IActionResult> SetActionFailureMode([FromQuery] string messageId)
    {
        // A missing messageId binds as null and is logged as "ALL". The null itself is passed to
        // SetActionFailure unchanged.
        Logger.Information("Setting device action failure mode for messageId: {MessageId}", messageId ?? "ALL");
        try
        {
            DeviceServiceImpl.SetActionFailure(messageId);
        }
        catch (Exception e)
        {
            return BadRequest(e.Message);
        }

        return Ok();
    }

    [OpenApiOperation("Set device action to timeout")]
    [SwaggerResponse(HttpStatusCode.OK, typeof(HttpStatusCode), Description = "Device action timeout mode set successfully", IsNullable = false)]
    [HttpGet]
    [Route("test/setActionTimeOutMode", Name = "SetActionTimeOutMode")]
    public async Task<IActionResult> SetActionTimeOutMode([FromQuery] string messageId)
    {
        Logger.Information("Setting device action timeout mode for messageId: {MessageId}", messageId ?? "ALL");
        try
        {
            // As with failure mode, a null messageId is passed through to the service as-is, and
            // any thrown exception becomes 400.
            DeviceServiceImpl.SetActionTimeOut(messageId);
        }
        catch (Exception e)
        {
            return BadRequest(e.Message);
        }

        return Ok();
    }
}
