/*
 * Unit system choice: Metric by default at zero, or Imperial.
 */
namespace Dratavo.IoT.ManagementServer.DataStructures.Settings
{
    public enum MeasurementSystem
    {
        Metric,
        Imperial
    }
}
