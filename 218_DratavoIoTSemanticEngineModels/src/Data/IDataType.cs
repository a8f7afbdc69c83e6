/*
 * Common description of a data type: name, units, preferred metric and imperial units, optional
 * size limits, display precision and step size.
 */
namespace Dratavo.IoT.SemanticEngine.Models.Data
{
    public interface IDataType
    {
        string Name { get; }

        string UnitOfMeasure { get; }

        string PreferredMetricUnits { get; }

        string PreferredImperialUnits { get; }

        uint? MaxStringLength { get; }

        uint? MaxFileSizeKb { get; }

        string DisplayPrecision { get; }

        double? StepSize { get; }
    }
}
