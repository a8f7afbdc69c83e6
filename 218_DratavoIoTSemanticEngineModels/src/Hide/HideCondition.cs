/*
 * Holds the rules for hiding an action or argument by device type, protocol or data point values,
 * copied from the parser hide block. The device type and protocol lists are assigned by reference,
 * so they share the parser's list instances. Each data point rule is wrapped in a
 * HideDataPointCondition.
 */
using System.Text.Json.Serialization;
using Dratavo.IoT.SemanticEngine.Parser;

namespace Dratavo.IoT.SemanticEngine.Models.Hide;

public class HideCondition : IHideCondition
{
    [JsonConstructor]
    public HideCondition()
    {
        // for JSON deserialization
    }

    public HideCondition(Parser.Hide hide)
    {
        HideDeviceTypeConditions = hide.HideDeviceType;
        HideProtocolConditions = hide.HideProtocol;
        HideDeviceTypeFlag = hide.DeviceTypeHidingFlag;
        HideProtocolFlag = hide.ProtocolHidingFlag;
        HideDataPointFlag = hide.DataPointHidingFlag;
        UseLogicalOrForDataPointHide = hide.useLogicalOrForDataPointHide;
        // Data point rules are built only when the data point flag is set. When it is not set,
        // HideDataPointConditions stays null rather than empty.
        if (HideDataPointFlag)
        {
            HideDataPointConditions = new List<IHideDataPointCondition>();
            foreach (HideDataPoint condition in hide.HideDataPoint)
            {
                HideDataPointConditions.Add(new HideDataPointCondition(condition));
            }
        }
    }

    public List<IHideDataPointCondition> HideDataPointConditions { get; }

    public List<string> HideDeviceTypeConditions { get; }

    public List<string> HideProtocolConditions { get; }

    public bool HideDeviceTypeFlag { get; }

    public bool HideDataPointFlag { get; }

    public bool HideProtocolFlag { get; }

    public bool UseLogicalOrForDataPointHide { get; }
}
