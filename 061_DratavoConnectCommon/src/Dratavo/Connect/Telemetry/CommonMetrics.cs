/*
 * Common metric identifiers, each tagged with a telemetry name through CommonMetricInfo.
 */
namespace Dratavo.Connect.Telemetry;

public enum CommonMetrics
{
    [CommonMetricInfo("DeviceProfileProcessing")]
    DeviceProfileProcessing,

    [CommonMetricInfo("ProfileSerialization")]
    ProfileSerialization
}
