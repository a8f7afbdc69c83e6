namespace Dratavo.Connect.Telemetry;

/// <summary>
/// Attribute for instructing how to name compound metrics based on the enum value
/// </summary>
public class CommonMetricInfoAttribute : Attribute
{
    /// <summary>
    /// Taken as the metric name by CommonMetricsTeleHub instead of the enum member name.
    /// </summary>
    public string Name { get; }
    public CommonMetricInfoAttribute(string name)
    {
        Name = name;
    }
}
