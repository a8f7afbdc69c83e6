using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using NSwag.Annotations;
using Dratavo.IoT.Simulators.GenericThermal.Models.Responses;
using Dratavo.IoT.Simulators.GenericThermal.Services;
using Dratavo.IoT.Simulators.GenericThermal.Services.SimulatorSettings;
using System.ComponentModel;
using System.Net;

namespace Dratavo.IoT.Simulators.GenericThermal.Controllers.SimulatorSettings;

/// <summary>
/// Exposes the download failure settings so testers can read and replace how simulated firmware
/// downloads fail.
/// </summary>
[ApiController]
[Produces("application/json")]
[OpenApiTag("GenericThermal simulator failure settings")]
public class FailureSettingsController : ControllerBase
{
    private readonly IFailureSettingsService _failureSettingsService;

    /// <summary>
    /// The failure manager is accepted from the container but not kept; only the failure settings
    /// service is used by this controller.
    /// </summary>
    public FailureSettingsController(IFailureSettingsService failureSettingsService, Common.FailureManager.IFailureManager failureManager)
    {
        _failureSettingsService = failureSettingsService;
    }

    /// <summary>
    /// Retrieve current download failure configuration.
    /// </summary>
    /// <remarks>
    /// Returns the existing download failure settings for the generic thermal system.
    /// </remarks>
    /// <response code="200">Returns the current download failure configuration.</response>
    /// <param name="cancellationToken"></param>
    [HttpGet]
    [OpenApiOperation($$"""Retrieve current download failure configuration.""",
$$"""Returns the existing download failure settings for the generic thermal system.""")]
    [SwaggerResponse(HttpStatusCode.OK, typeof(DownloadFailureResponse), Description = "Returns the current download failure configuration.", IsNullable = false)]
    [Route("api/v1/genericthermal/failure/download", Name = "Download Failure Settings")]
    public async Task<IActionResult> GetDownloadFailureSettings(CancellationToken cancellationToken)
    {
        // Returns whatever configuration the service holds, with no null check, so a missing
        // configuration is sent as an empty 200 body.
        var response = _failureSettingsService.GetDownloadFailureConfig();
        return Ok(response);
    }

    /// <summary>
    /// Replace current download failure configuration.
    /// </summary>
    /// <remarks>
    /// Updates or replaces the current download failure settings for the generic thermal simulator.
    /// </remarks>
    /// <response code="204">Success updating the download failure settings.</response>
    /// <response code="400">Incorrect input values.</response>
    /// <response code="500">Internal error, if you got this try restarting simulator.</response>
    /// <param name="body">The new download failure configuration.</param>
    /// <param name="cancellationToken"></param>
    [HttpPut]
    [OpenApiOperation($$"""Replace current download failure configuration.""",
$$"""Updates or replaces the current download failure settings for the generic thermal simulator.""")]
    [SwaggerResponse(HttpStatusCode.NoContent, null, Description = "On success, return nothing")]
    [SwaggerResponse(HttpStatusCode.BadRequest, null, Description = "Incorrect input values")]
    [SwaggerResponse(HttpStatusCode.InternalServerError, null, Description = "Internal error, if you got this try restarting simulator")]
    [Route("api/v1/genericthermal/failure/download", Name = "Download Failure Settings")]
    public async Task<IActionResult> SetDownloadFailureSettings([FromBody] Models.Bodies.DownloadFailureBody body, CancellationToken cancellationToken)
    {
        // Any exception from the service becomes a 500 problem response carrying the exception
        // message; nothing here produces the documented 400.
        try
        {
            _failureSettingsService.SetDownloadFailureConfig(body);
        }
        catch (Exception ex)
        {
            return Problem(ex.Message, null, 500, "Internal Server Error");
        }
        // 204 is returned only after the service call completed without throwing.
        return NoContent();
    }
}
