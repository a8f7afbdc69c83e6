/*
 * Aborts requests to the SatoDevice or BluetoothDevice controllers when the registry reports the
 * whole adapter, or the device named by the deviceId route value, as killed. All other requests go
 * straight to the next middleware. The protocol is picked from the endpoint's controller metadata,
 * so routing must already have resolved the endpoint when this runs.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.Controllers;
using Serilog;
using Dratavo.Connect.Simulators.GenericThermal.Helpers;
using Dratavo.Connect.Simulators.GenericThermal.Services;
using System.Reflection;

namespace Dratavo.Connect.Simulators.GenericThermal.Middleware;

internal class KilledDeviceMiddleware
{
    /// <summary>
    /// GetCurrentMethod here is the static initializer, so DeclaringType is this class and every
    /// log event carries it as its source context.
    /// </summary>
    private static readonly ILogger Logger = Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);

    private readonly RequestDelegate _next;
    private readonly IKilledRegistry _killedRegistry;

    /// <summary>
    /// Conventional middleware is built once for the application, so this one registry instance
    /// serves every request.
    /// </summary>
    public KilledDeviceMiddleware(RequestDelegate next, IKilledRegistry killedRegistry)
    {
        _next = next;
        _killedRegistry = killedRegistry;
    }

    public async Task Invoke(HttpContext context)
    {
        var endpoint = context.GetEndpoint();
        Protocol? protocol = default;

        if (endpoint is not null)
        {
            var controller = endpoint.Metadata.GetMetadata<ControllerActionDescriptor>();
            // ControllerName drops the Controller suffix. Any other name, or a missing controller
            // descriptor, leaves protocol null.
            switch (controller?.ControllerName)
            {
                case "SatoDevice":
                    protocol = Protocol.sato;
                    break;
                case "BluetoothDevice":
                    protocol = Protocol.bt;
                    break;
                default:
                    break;
            }
        }

        if (!protocol.HasValue)
        {
            // Not a request we're interested in - just continue.
            await _next.Invoke(context);
            return;
        }

        // The adapter check runs first, so a killed adapter drops every request for that protocol,
        // including routes without a deviceId.
        if (_killedRegistry.IsAdapterKilled(protocol.Value))
        {
            // Adapter is killed.
            Logger.Information("Adapter {Protocol} is killed. Ignoring the request.", protocol);
            // Abort closes the connection without writing any response.
            context.Abort();
            return;
        }

        if (context.Request.RouteValues.TryGetValue("deviceId", out var deviceIdValue))
        {
            // Only concerned with controller endpoints that handle device requests.
            var deviceId = deviceIdValue!.ToString();
            if (_killedRegistry.IsDeviceKilled(protocol.Value, deviceId!))
            {
                // Device is killed.
                Logger.Information("Device {DeviceId} is killed. Ignoring the request.", deviceId);
                context.Abort();
                return;
            }
        }

        await _next.Invoke(context);
    }
}
