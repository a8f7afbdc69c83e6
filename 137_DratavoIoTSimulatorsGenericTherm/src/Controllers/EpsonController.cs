using System.Collections.Concurrent;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using NSwag.Annotations;
using Serilog;
using Dratavo.IoT.Simulators.GenericThermal.Controllers;
using Dratavo.IoT.Simulators.GenericThermal.Helpers.Mqtt;
using Dratavo.IoT.Simulators.GenericThermal.Models.Responses;
using System.ComponentModel;
using System.Net;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Logging;
using Dratavo.IoT.Common.Extensions;
using Dratavo.IoT.Simulators.GenericThermal.Helpers;
using Dratavo.IoT.Simulators.GenericThermal.Models.Epson;
using Dratavo.IoT.Simulators.GenericThermal.Services;
using Dratavo.IoT.Simulators.GenericThermal.Services.Mqtt;
using System.Text.Json.Nodes;

namespace Dratavo.IoT.Simulators.GenericThermal.Controllers;

/// <summary>
/// Answers the Epson-style device API, behind basic authentication, by dispatching on the group
/// segment or on properties found in the JSON body.
/// </summary>
[ApiController]
[Produces("application/json")]
[OpenApiTag("Epson")]
[Authorize(AuthenticationSchemes = "BasicAuthentication")]
public class EpsonController : ControllerBase
{
    private readonly IEpsonService EpsonService;
    public EpsonController(IEpsonService epsonService)
    {
        EpsonService = epsonService;
    }

    /// <summary>
    /// Get requests for epson devices
    /// </summary>
    /// <param name="id">Id of the device</param>
    /// <param name="group">Desired group of information</param>
    /// <param name="cancellationToken"></param>
    /// <returns>On success, Returns the result of the Get request</returns>
    [HttpGet]
    [OpenApiOperation("""Get requests for epson devices""", """On success, Returns the result of the Get request""")]
    [SwaggerResponse(HttpStatusCode.OK, typeof(DiscoverDevicesResponse), Description = "On success, Returns the result of the Get request", IsNullable = false)]
    [Route("api/v1/device/{id}/{group}", Name = "Epson_Get")]
    public async Task<IActionResult> Get(
        [BindRequired, Description("Id of the device")]string id,
        [BindRequired, Description("Desired group of information")] string group,
        CancellationToken cancellationToken)
    {
        // Group matching ignores case, so "alldevices" and "AllDevices" both take this branch; the
        // id is passed on as given.
        if (group.ToUpperInvariant() == "ALLDEVICES")
        {
            var result = EpsonService.DiscoverDevices(id);
            return Ok(result);
        }

        if (group.ToUpperInvariant() == "ALL")
        {
            // A null device is reported as a bare 500 rather than 404, for the "ALL" and
            // "DEVICESTATUS" groups alike.
            var result = EpsonService.GetDevice(id);
            if (result == null)
                return StatusCode(500);

            return Ok(result);
        }

        if (group.ToUpperInvariant() == "DEVICESTATUS")
        {
            var result = EpsonService.GetPic(id);
            if (result == null)
                return StatusCode(500);

            return Ok(result);
        }

        // An unrecognised group is not an error: it returns 200 with an empty body.
        return Ok();
    }

    /// <summary>
    /// Post requests for epson devices
    /// </summary>
    /// <param name="id">Id of the device</param>
    /// <param name="body">The actual body sent in the request</param>
    /// <param name="cancellationToken"></param>
    /// <returns>On success, Returns the result of the Put request</returns>
    [HttpPost]
    [OpenApiOperation("""Post requests for epson devices""", """On success, Returns the result of the Put request""")]
    [SwaggerResponse(HttpStatusCode.OK, typeof(DiscoverDevicesResponse), Description = "On success, Returns the result of the Put request", IsNullable = false)]
    [Route("api/v1/device/{id}", Name = "Epson_Post")]
    public async Task<IActionResult> Post(
        [BindRequired, Description("Id of the device")] string id,
        [FromBody] JsonNode body,
        CancellationToken cancellationToken)
    {
        // The body is probed by property path, so the first matching key decides the action; a
        // body holding both keys is treated as a log retrieval.
        if (body.GetPropertyValueByPath("RetrieveLogFile") != null)
        {
            var uriBuilder = new UriBuilder();
            uriBuilder.Scheme = "http";
            // The log link is built from the host name DNS resolves for "LocalHost", on port 8080,
            // always pointing at test.txt regardless of the device id.
            uriBuilder.Host = Dns.GetHostEntry("LocalHost").HostName;
            uriBuilder.Port = 8080;
            uriBuilder.Path = "test.txt";
            // The device id is echoed into the event so the caller can match the log link to the
            // device it asked about.
            EventWrapper result = new EventWrapper(new EventEpson(id, "Info", uriBuilder.Uri.ToString()));
            
            return Ok(result);
        }

        if (body.GetPropertyValueByPath("DiscoverPrinters") != null)
        {
            // Printer discovery is accepted with an empty 200 and no further action.
            return Ok();
        }

        // A body with neither known property is answered with 500.
        return StatusCode(500);
    }

    /// <summary>
    /// Changes settings for the device
    /// </summary>
    /// <param name="id">Id of the device</param>
    /// <param name="body">The actual body sent in the request</param>
    /// <param name="cancellationToken"></param>
    /// <returns>On success, Returns the operation token to be used for tracking</returns>
    [HttpPut]
    [OpenApiOperation("""Changes settings for the device""", """On success, Returns the operation token to be used for tracking""")]
    [SwaggerResponse(HttpStatusCode.OK, typeof(DiscoverDevicesResponse), Description = "On success, Returns the operation token to be used for tracking", IsNullable = false)]
    [Route("api/v1/device/{id}", Name = "Epson_Put")]
    public async Task<IActionResult> Put(
        [BindRequired, Description("Id of the device")] string id,
        [FromBody] JsonNode body,
        CancellationToken cancellationToken)
    {
        // The token is only meaningful when the call returns true; on false the request gets a
        // bare 500 and the token is discarded.
        if (EpsonService.SetDeviceStateAsync(id, body, out string token))
        {
            // The false flag and the token go back wrapped so the caller can track the settings
            // operation by that token.
            ResponseWrapper result = new ResponseWrapper(new Response(false, token));
            return Ok(result);
        }
        return StatusCode(500);
    }
    
    /// <summary>
    /// Subscribe for alerts
    /// </summary>
    /// <param name="body">The actual body sent in the request</param>
    /// <param name="cancellationToken"></param>
    /// <returns>On success, On success, Returns the subscriber information</returns>
    [HttpPost]
    [OpenApiOperation("""Subscribe for alerts""", """On success, On success, Returns the subscriber information""")]
    [SwaggerResponse(HttpStatusCode.OK, typeof(DiscoverDevicesResponse), Description = "On success, Returns the subscriber information", IsNullable = false)]
    [Route("api/v1/agent", Name = "Epson_Subscribe")]
    public async Task<IActionResult> Subscribe(
        [FromBody] EpsonSubscribeBodyWrapper body,
        CancellationToken cancellationToken)
    {
        // The unwrapped subscription body is handed to the service, and its JSON result is
        // returned as is.
        JsonNode result = await EpsonService.SubscribeAsync(body.EpsonSubscribeBody, cancellationToken);
        return Ok(result);
    }
}
