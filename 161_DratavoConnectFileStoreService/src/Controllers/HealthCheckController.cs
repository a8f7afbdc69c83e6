/*
 * Provides two authenticated health endpoints. health-check asks the health service for an array
 * of states, passing along the caller's Authorization header. health-check-instance returns only
 * the state of the instance that answers.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Net.Http.Headers;
using Dratavo.Connect.FileStoreService.Services;

namespace Dratavo.Connect.FileStoreService.Controllers;

[Authorize]
[ApiController]
public class HealthCheckController : FsControllerBase
{
    public HealthCheckController(IHealthCheckService healthCheckService)
    {
        HealthCheckService = healthCheckService;
    }

    private IHealthCheckService HealthCheckService { get; }

    [HttpGet("health-check")]
    public async Task<IActionResult> GetHealthCheckState()
    {
        // The raw header value is forwarded unchanged, and the service decides how to use it.
        string authorization = Request.Headers[HeaderNames.Authorization];
        var result = await HealthCheckService.GetHealthCheckStateAsync(authorization);
        return Ok(result);
    }

    [HttpGet("health-check-instance")]
    public async Task<IActionResult> GetHealthCheckStateInstance()
    {
        var result = await HealthCheckService.GetInstanceHealthAsync();
        return Ok(result);
    }
}
