using Dratavo.Connect.Telemetry;
using Dratavo.Connect.Telemetry.DataStructures;

namespace Dratavo.Connect.ManagementServer.Services;

/// <summary>
/// If the telemetry service has no hub with this id, every update is silently dropped.
/// </summary>
public class FrontendTelemetryService : IFrontendTelemetryService
{
    private readonly FrontendTelemetryHub? telemetryHub;

    public FrontendTelemetryService(ITelemetryService telemetryService)
    {
        telemetryHub = telemetryService.GetTelemetryHub<FrontendTelemetryHub>(FrontendTelemetryHub.HubId);
        // Activating here builds the hub's trackers before any update can reach it.
        telemetryHub?.Activate();
    }

    /// <summary>
    ///     IncomingUpdate is used for the conversion from a full dto to an internalised object that is then used to log
    ///     started traces and counter updates.
    /// </summary>
    /// <param name="exportRequest">
    ///     ExportMetricsServiceRequestDto object that encapsulates all traces and counters
    ///     exported from an instance to the service telemetry.
    /// </param>
    public void IncomingUpdate(ExportMetricsServiceRequestDto? exportRequest)
    {
        telemetryHub?.IncomingUpdate(exportRequest);
    }
}
