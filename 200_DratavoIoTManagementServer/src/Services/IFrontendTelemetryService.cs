/*
 * Declares intake of frontend telemetry, received as exported metrics service requests.
 */
using Dratavo.IoT.Telemetry.DataStructures;

namespace Dratavo.IoT.ManagementServer.Services;

public interface IFrontendTelemetryService
{
    void IncomingUpdate(ExportMetricsServiceRequestDto exportRequest);
}
