/*
 * Offers test-only HTTP hooks that change how the simulator behaves while it runs. They mark
 * devices or whole protocol adapters as killed through the injected IKilledRegistry, edit fields
 * on the device state objects returned by IDeviceService, set static delay values on
 * LoggerMiddleware, and arm action failure or timeout modes in the device service. Every route is
 * a plain GET or POST under test/ and returns an empty 200 on success. Where a device edit throws,
 * for example because no device was found, the action returns 400 with the exception message.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using NSwag.Annotations;
using Dratavo.IoT.Common.Extensions;
using Dratavo.IoT.Simulators.GenericThermal.Services;
using Dratavo.IoT.Simulators.GenericThermal.Services.BluetoothDevice;
using System.ComponentModel;
using System.Net;

namespace Dratavo.IoT.Simulators.GenericThermal.Controllers;

using Filters;
using Helpers;
using Helpers.Mqtt;
using Services.Mqtt;
using ILogger = Serilog.ILogger;
using Log = Serilog.Log;
using BluetoothDevice = Dratavo.IoT.Simulators.Common.BluetoothDevice;

[ApiController, Produces("application/json"), OpenApiTag("Test")]
public class TestController : ControllerBase
{

    private readonly IDeviceService DeviceServiceImpl;

    private readonly IKilledRegistry _killedRegistry;

    private static readonly ILogger Logger = Log.ForContext(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

    public TestController(IDeviceService implementation, IKilledRegistry killedRegistry)
    {
        DeviceServiceImpl = implementation;
        _killedRegistry = killedRegistry;
    }

    //
    // Summary:
    //     Switch devices on/off.
    //
    // Parameters:
    //   request:
    //     True to switch on; false to switch off.
    [HttpPost, Route("test/switch/{protocol}")]
    public IActionResult SwitchDevices(Protocol protocol, [FromBody] Common.BluetoothDevice.Requests.SwitchDevicesRequest request)
    {
        // Enabled false adds each listed id to the killed registry for the given protocol, and
        // true removes each one. An empty DeviceIds list changes nothing and still returns 200.
        if (!request.Enabled)
        {
            foreach (string deviceId in request.DeviceIds)
            {
                _killedRegistry.AddDevice(protocol, deviceId);
            }
        }
        else //if enabled
        {
            foreach (string deviceId2 in request.DeviceIds)
            {
                _killedRegistry.RemoveDevice(protocol, deviceId2);
            }
        }
        return Ok();
    }

    [HttpPost, Route("test/killall/{protocol}")]
    public IActionResult KillAllDevices(Protocol protocol, [FromQuery] bool killed)
    {
        // This sets a single flag for the whole protocol adapter from the query string. If
        // "killed" is missing, model binding leaves it at false.
        _killedRegistry.SetAdapterKillStatus(protocol, killed);
        return Ok();
    }

    [OpenApiOperation($$"""Get a Device's internalId""")]
    [SwaggerResponse(HttpStatusCode.OK, typeof(Models.Responses.DiscoverDevicesResponse), Description = "On success, Returns the internal id of a device", IsNullable = false)]
    [HttpGet, Route("test/getid", Name = "GetId")]
    public async Task<IActionResult> GetId()
    {
        // Despite the route name, this returns whatever GetAllDeviceStatesAsync produces for all
        // devices, not a single id.
        var vm = await DeviceServiceImpl.GetAllDeviceStatesAsync();
        return Ok(vm);
    }

    [OpenApiOperation($$"""Change the Ip Address of a device""")]
    [SwaggerResponse(HttpStatusCode.OK, typeof(Models.Responses.DiscoverDevicesResponse), Description = "On success, Returns the list of the currently available devices", IsNullable = false)]
    [HttpGet, Route("test/setip/{deviceId}/{newIp}", Name = "ChangeIp")]
    public async Task<IActionResult> ChangeIP(
        [BindRequired, Description("Id of the device")] string deviceId,
        [BindRequired, Description("new Ip")] string newIp)
    {
        // If no device is found, or networking, wlan or lan is null, the property access throws
        // and the catch turns it into a 400. wlan is written first, so a null lan can leave only
        // the wlan address changed.
        var device = await DeviceServiceImpl.GetDeviceStateAsync(deviceId);
        try
        {
            device.networking.wlan.ipAddress = newIp;
            device.networking.lan.ipAddress = newIp;
        }
        catch (Exception ex)
        {
            return BadRequest(ex.Message);
        }

        return Ok();
    }

    [OpenApiOperation($$"""Set a simulated delay for API calls including checkins (ms)""")]
    [SwaggerResponse(HttpStatusCode.OK, typeof(System.Net.HttpStatusCode), Description = "Set a simulated delay for checkins (ms)", IsNullable = false)]
    [HttpGet, Route("test/setdelay/{newDelay}", Name = "SetDelay")]
    public async Task<IActionResult> SetDelay(
        [BindRequired, Description("delay")] int newDelay)
    {
        Logger.Information("Setting API delay to {NewDelay}", newDelay);
        // API_DELAY_MS is a static field, so the new value is shared by every request in the
        // process until it is set again. No range check is made on newDelay.
        LoggerMiddleware.API_DELAY_MS = newDelay;
        return Ok();
    }

    [OpenApiOperation($$"""Set a simulated sequential delay for API calls (delay between any API calls)""")]
    [SwaggerResponse(HttpStatusCode.OK, typeof(System.Net.HttpStatusCode), Description = "Set a simulated sequential delay for requests (ms)", IsNullable = false)]
    [HttpGet, Route("test/setsequentialdelay/{newDelay}", Name = "SetSequentialDelay")]
    public async Task<IActionResult> SetSequentialDelay(
        [BindRequired, Description("delay")] int newDelay)
    {
        Logger.Information("Setting API sequential delay to {NewDelay}", newDelay);
        // Like SetDelay, this writes a process-wide static. The two delay values are separate
        // fields and can be set on their own.
        LoggerMiddleware.API_SEQUENTIAL_DELAY_MS = newDelay;
        return Ok();
    }

    [OpenApiOperation($$"""Set device property to connected""")]
    [SwaggerResponse(HttpStatusCode.OK, typeof(System.Net.HttpStatusCode), Description = "Set device property to connected", IsNullable = false)]
    [HttpGet, Route("test/setConnected/{deviceId}", Name = "SetConnected")]
    public async Task<IActionResult> SetConnected(
        [BindRequired, Description("Id of the device")] string deviceId)
    {
        Logger.Information("Setting device property to connected for device {DeviceId}", deviceId);
        var device = await DeviceServiceImpl.GetDeviceStateAsync(deviceId).ConfigureAwait(false);
        try
        {
            // Writes onto the object returned by GetDeviceStateAsync. A null device causes a
            // NullReferenceException here, which becomes a 400.
            device.generalInfo.connected = true;
        }
        catch (Exception ex)
        {
            return BadRequest(ex.Message);
        }

        return Ok();
    }

    [OpenApiOperation($$"""Set device property to disconnected""")]
    [SwaggerResponse(HttpStatusCode.OK, typeof(System.Net.HttpStatusCode), Description = "Set device property to disconnected", IsNullable = false)]
    [HttpGet, Route("test/setDisconnected/{deviceId}", Name = "SetDisconnected")]
    public async Task<IActionResult> SetDisconnected(
        [BindRequired, Description("Id of the device")] string deviceId)
    {
        Logger.Information("Setting device property to connected for device {DeviceId}", deviceId);
        var device = await DeviceServiceImpl.GetDeviceStateAsync(deviceId).ConfigureAwait(false);
        try
        {
            // Same path as SetConnected, but it stores false. A missing device again ends in a 400
            // with the exception message.
            device.generalInfo.connected = false;
        }
        catch (Exception ex)
        {
            return BadRequest(ex.Message);
        }

        return Ok();
    }

    [OpenApiOperation($$"""Set device action to fail""")]
    [SwaggerResponse(HttpStatusCode.OK, typeof(System.Net.HttpStatusCode), Description = "Device action failure mode set successfully", IsNullable = false)]
    [HttpGet, Route("test/setActionFailureMode", Name = "SetActionFailureMode")]
    public async Task<IActionResult> SetActionFailureMode(
        [FromQuery] string? messageId
    )
    {
        // When messageId is omitted, the log shows "ALL", but null itself is what gets passed to
        // SetActionFailure.
        Logger.Information("Setting device action failure mode for messageId: {MessageId}", messageId ?? "ALL");
        try
        {
            DeviceServiceImpl.SetActionFailure(messageId);
        }
        catch (Exception ex)
        {
            return BadRequest(ex.Message);
        }
        return Ok();
    }

    [OpenApiOperation($$"""Set device action to timeout""")]
    [SwaggerResponse(HttpStatusCode.OK, typeof(System.Net.HttpStatusCode), Description = "Device action timeout mode set successfully", IsNullable = false)]
    [HttpGet, Route("test/setActionTimeOutMode", Name = "SetActionTimeOutMode")]
    public async Task<IActionResult> SetActionTimeOutMode(
        [FromQuery] string? messageId
    )
    {
        Logger.Information("Setting device action failure mode for messageId: {MessageId}", messageId ?? "ALL");
        try
        {
            // Mirrors SetActionFailureMode: a null messageId is passed unchanged to
            // SetActionTimeOut, and any exception it throws is returned as a 400.
            DeviceServiceImpl.SetActionTimeOut(messageId);
        }
        catch (Exception ex)
        {
            return BadRequest(ex.Message);
        }
        return Ok();
    }
}
