/*
 * Looks up a telemetry hub by its string id and returns it as the requested hub type.
 */
namespace Dratavo.IoT.Telemetry;

public interface ITelemetryService
{
    T GetTelemetryHub<T>(string id) where T : ITelemetryHub;
}
