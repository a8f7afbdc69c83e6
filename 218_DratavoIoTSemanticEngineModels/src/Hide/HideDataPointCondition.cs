/*
 * One hide rule tied to a data point. It compares the data point with a boolean value, an
 * enumeration or a range, and each check stays null when the parser rule does not supply it.
 */
using System.Text.Json.Serialization;
using Dratavo.IoT.SemanticEngine.Models.Data;
using Dratavo.IoT.SemanticEngine.Parser;

namespace Dratavo.IoT.SemanticEngine.Models.Hide;

internal class HideDataPointCondition : IHideDataPointCondition
{
    [JsonConstructor]
    public HideDataPointCondition()
    {
        // for JSON deserialization
    }

    public HideDataPointCondition(HideDataPoint hide)
    {
        DataPointReferenceId = hide.dataPointId;
        BooleanValue = hide.BooleanValue;
        // Enumeration and range are wrapped independently, so a rule may carry both, one or
        // neither.
        Enumeration = hide.Enumeration != null ? new SimpleTypeEnumConstraint(hide.Enumeration) : null;
        Range = hide.Range != null ? new SimpleTypeRangeConstraint(hide.Range) : null;
    }

    public string DataPointReferenceId { get; }

    public bool? BooleanValue { get; }

    public ISimpleTypeRangeConstraint Range { get; }

    public ISimpleTypeEnumConstraint Enumeration { get; }
}
