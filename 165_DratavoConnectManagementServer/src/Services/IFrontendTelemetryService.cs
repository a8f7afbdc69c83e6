namespace Dratavo.Connect.ManagementServer.Services;

using Dratavo.Connect.Telemetry.DataStructures;

public interface IFrontendTelemetryService
{
    /// <summary>
    /// Input point for metrics from UI.
    /// </summary>
    public void IncomingUpdate(ExportMetricsServiceRequestDto exportRequest);
}
