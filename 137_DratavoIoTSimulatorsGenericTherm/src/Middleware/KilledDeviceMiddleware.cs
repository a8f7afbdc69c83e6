using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.Controllers;
using Dratavo.IoT.Simulators.GenericThermal.Helpers;
using Dratavo.IoT.Simulators.GenericThermal.Services;
using ILogger = Serilog.ILogger;

namespace Dratavo.IoT.Simulators.GenericThermal.Middleware;

/// <summary>
/// Middleware to check if the incoming request targets a killed device or a killed adapter.
/// This must run before all authentication and mutating controller logic.
/// </summary>
internal class KilledDeviceMiddleware
{
    private readonly RequestDelegate _next;
    private readonly IKilledRegistry _killedRegistry;
    private static readonly ILogger Logger = Serilog.Log.ForContext(System.Reflection.MethodBase.GetCurrentMethod()?.DeclaringType);

    public KilledDeviceMiddleware(RequestDelegate next, IKilledRegistry killedRegistry)
    {
        _next = next;
        _killedRegistry = killedRegistry;
    }

    /// <summary>
    /// Relies on endpoint routing having run first. Without a selected endpoint, GetEndpoint
    /// returns null and the request passes straight through.
    /// </summary>
    public async Task Invoke(HttpContext context)
    {
        var endpoint = context.GetEndpoint();
        Protocol? protocol = null;

        // Determine the protocol based on the controller
        if (endpoint?.Metadata.GetMetadata<ControllerActionDescriptor>() is { } controller)
        {
            // Only these two exact controller names are gated. Renaming either controller removes
            // it from the killed checks.
            switch (controller.ControllerName)
            {
                case "SatoDevice":
                    protocol = Protocol.sato;
                    break;
                case "BluetoothDevice":
                    protocol = Protocol.bt;
                    break;
            }
        }

        if (protocol == null)
        {
            // Not a protocol-specific controller, pass through
            await _next(context);
            return;
        }

        // Check if adapter is killed
        if (_killedRegistry.IsAdapterKilled(protocol.Value))
        {
            Logger.Information("Adapter {Protocol} is killed. Ignoring the request.", protocol);
            // Abort drops the connection without writing a response, so the client sees a
            // connection failure rather than a status code.
            context.Abort();
            return;
        }

        // Check if the device is killed
        if (context.Request.RouteValues.TryGetValue("deviceId", out var deviceIdRaw))
        {
            var deviceId = deviceIdRaw.ToString();
            if (_killedRegistry.IsDeviceKilled(protocol.Value, deviceId))
            {
                Logger.Information("Device {DeviceId} is killed. Ignoring the request.", deviceId);
                context.Abort(); // For HTTP connections
                return;
            }
        }

        await _next(context);
    }
}
