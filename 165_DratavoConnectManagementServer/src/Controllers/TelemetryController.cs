using Microsoft.AspNetCore.Mvc;
using Dratavo.Connect.ManagementServer.Filters;
using Dratavo.Connect.ManagementServer.Services;
using Dratavo.Connect.ManagementServer.Services.Tenants;
using Dratavo.Connect.Telemetry.DataStructures;
using NSwag.Annotations;
using Serilog;
using Dratavo.Connect.ManagementServer.WebEntities;

namespace Dratavo.Connect.ManagementServer.Controllers;

/// <summary>
/// This is used for telemetry purposes.
/// </summary>
[OpenApiIgnore]
public class TelemetryController : BaseApiController
{
    private readonly IFrontendTelemetryService frontendTelemetryService;

    public TelemetryController(IFrontendTelemetryService frontendTelemetryService)
    {
        this.frontendTelemetryService = frontendTelemetryService;
    }

    /// <summary>
    /// This is used to receive metrics from other services to build up telemetry report for Connect Instance.
    /// </summary>
    [Route("api/telemetry/metrics")]
    [HttpPost]
    [ConnectAuthorize]
    public IActionResult ReceiveMetrics([FromBody]ExportMetricsServiceRequestDto exportRequest)
    {
        // The body is handed to the service as is; this action always answers 200 once the service
        // returns.
        frontendTelemetryService.IncomingUpdate(exportRequest);

        // No body is returned, because the caller only sends metrics.
        return Ok();
    }
}
