/*
 * Converts a parser hide definition into model conditions saying when a device type, protocol or
 * data point is hidden. The device type and protocol lists and the flags are copied directly, and
 * one HideDataPointCondition is built per parser data point entry.
 */
using Dratavo.Connect.SemanticEngine.Models.Data;
using Dratavo.Connect.SemanticEngine.Parser;

using System.Text.Json.Serialization;

namespace Dratavo.Connect.SemanticEngine.Models.Hide;

public class HideCondition : IHideCondition
{
  [JsonConstructor]
  public HideCondition() { } 

  public HideCondition(Dratavo.Connect.SemanticEngine.Parser.Hide hide)
  {
    HideDeviceTypeConditions = hide.HideDeviceType;
    HideProtocolConditions = hide.HideProtocol;
    HideDeviceTypeFlag = hide.DeviceTypeHidingFlag;
    HideProtocolFlag = hide.ProtocolHidingFlag;
    HideDataPointFlag = hide.DataPointHidingFlag;
    UseLogicalOrForDataPointHide = hide.useLogicalOrForDataPointHide;

    // The data point list is built only when the flag is set. Otherwise HideDataPointConditions
    // stays null even if the parser supplied entries.
    if (HideDataPointFlag)
    {
      HideDataPointConditions = new List<IHideDataPointCondition>();
      foreach (var dataPoint in hide.HideDataPoint)
      {
        HideDataPointConditions.Add(new HideDataPointCondition(dataPoint));
      }
    }
  }

  public List<IHideDataPointCondition>? HideDataPointConditions { get; }
  public List<string>? HideDeviceTypeConditions { get; }
  public List<string>? HideProtocolConditions { get; }
  public bool HideDeviceTypeFlag { get; }
  public bool HideDataPointFlag { get; }
  public bool HideProtocolFlag { get; }
  public bool UseLogicalOrForDataPointHide { get; }
}

internal class HideDataPointCondition : IHideDataPointCondition
{
  [JsonConstructor] 
  public HideDataPointCondition() { }

  public HideDataPointCondition(HideDataPoint hide)
  {
    DataPointReferenceId = hide.dataPointId;
    BooleanValue = hide.BooleanValue;
    // Each value test is wrapped as a constraint only when the parser gave one, so a condition may
    // carry a boolean, an enumeration, a range, or none of them.
    Enumeration = hide.Enumeration is null ? null : new SimpleTypeEnumConstraint(hide.Enumeration);
    Range = hide.Range is null ? null : new SimpleTypeRangeConstraint(hide.Range);
  }

  public string DataPointReferenceId { get; }
  public bool? BooleanValue { get; }
  public ISimpleTypeRangeConstraint? Range { get; }
  public ISimpleTypeEnumConstraint? Enumeration { get; }
}
