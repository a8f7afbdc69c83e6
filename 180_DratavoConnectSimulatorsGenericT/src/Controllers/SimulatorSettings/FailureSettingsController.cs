/*
 * Exposes GET and PUT on a single route for reading and replacing the download failure
 * configuration, and delegates both to the injected IFailureSettingsService. The controller holds
 * no state of its own beyond that service reference. A read returns whatever the service currently
 * holds, so a successful PUT is visible to the next GET only through the service.
 */
using System.Net;
using Microsoft.AspNetCore.Mvc;
using NSwag.Annotations;
using Dratavo.Connect.Simulators.Common.FailureManager;
using Dratavo.Connect.Simulators.GenericThermal.Models.Bodies;
using Dratavo.Connect.Simulators.GenericThermal.Models.Responses;
using Dratavo.Connect.Simulators.GenericThermal.Services.SimulatorSettings;

namespace Dratavo.Connect.Simulators.GenericThermal.Controllers.SimulatorSettings;

[ApiController]
[Produces("application/json")]
[OpenApiTag("GenericThermal simulator failure settings")]
public class FailureSettingsController : ControllerBase
{
    private readonly IFailureSettingsService _failureSettingsService;

    public FailureSettingsController(
        IFailureSettingsService failureSettingsService,
        IFailureManager failureManager)
    {
        _failureSettingsService = failureSettingsService;
    }

    /// <summary>
    /// Returns the existing download failure settings for the generic thermal system.
    /// </summary>
    [OpenApiOperation("Retrieve current download failure configuration.",
        "Returns the existing download failure settings for the generic thermal system.")]
    [SwaggerResponse(HttpStatusCode.OK, typeof(DownloadFailureResponse),
        Description = "Returns the current download failure configuration.", IsNullable = false)]
    [HttpGet]
    [Route("api/v1/genericthermal/failure/download", Name = "Download Failure Settings")]
    public async Task<IActionResult> GetDownloadFailureSettings(CancellationToken cancellationToken)
    {
        // GetDownloadFailureConfig is called synchronously, and the cancellation token is not
        // passed to it. Whatever it returns is serialized as the 200 body.
        var response = _failureSettingsService.GetDownloadFailureConfig();
        return Ok(response);
    }

    /// <summary>
    /// Updates or replaces the current download failure settings for the generic thermal simulator.
    /// </summary>
    [OpenApiOperation("Replace current download failure configuration.",
        "Updates or replaces the current download failure settings for the generic thermal simulator.")]
    [SwaggerResponse(HttpStatusCode.NoContent, null, Description = "On success, return nothing")]
    [SwaggerResponse(HttpStatusCode.BadRequest, null, Description = "Incorrect input values")]
    [SwaggerResponse(HttpStatusCode.InternalServerError, null,
        Description = "Internal error, if you got this try restarting simulator")]
    [HttpPut]
    [Route("api/v1/genericthermal/failure/download", Name = "Download Failure Settings")]
    public async Task<IActionResult> SetDownloadFailureSettings(
        [FromBody] DownloadFailureBody body,
        CancellationToken cancellationToken)
    {
        // [ApiController] returns an automatic 400 for a body that fails model binding or
        // validation, before this method runs. Inside it, any exception thrown by the service
        // becomes a 500 problem-details response whose detail is the exception message.
        try
        {
            _failureSettingsService.SetDownloadFailureConfig(body);
        }
        catch (Exception e)
        {
            return Problem(e.Message, statusCode: 500, title: "Internal Server Error");
        }

        // Success returns 204 with no body, so a caller must issue the GET to see the stored
        // values.
        return NoContent();
    }
}
