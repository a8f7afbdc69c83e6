/*
 * Unit system; Metric is the default value 0.
 */
namespace Dratavo.Connect.ManagementServer.DataStructures.Settings
{
    public enum MeasurementSystem
    {
        Metric = 0,
        Imperial = 1,
    }
}
