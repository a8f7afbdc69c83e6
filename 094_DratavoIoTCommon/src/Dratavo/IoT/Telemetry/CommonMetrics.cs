/*
 * Lists shared metrics, each carrying a CommonMetricInfo attribute with its text name.
 */
namespace Dratavo.IoT.Telemetry;

public enum CommonMetrics
{
    [CommonMetricInfo("DeviceProfileProcessing")]
    DeviceProfileProcessing,
}
