namespace Dratavo.Connect.ManagementServer.DataStructures.Settings;

/// <summary>
/// The measurement system the UI shows values in (setting "MeasurementSystemConfig").
/// </summary>
public class MeasurementSystemConfig
{
    public MeasurementSystem MeasurementSystem { get; set; }
}
