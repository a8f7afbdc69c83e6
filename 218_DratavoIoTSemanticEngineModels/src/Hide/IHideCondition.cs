/*
 * Hide rule contract: lists of data point, device type and protocol conditions, a flag for each
 * kind, and whether data point conditions are combined with logical OR. JSON polymorphism maps it
 * to HideCondition.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Dratavo.IoT.SemanticEngine.Models.Hide
{
    [JsonDerivedType(typeof(HideCondition), typeDiscriminator: nameof(HideCondition))]
    public interface IHideCondition
    {
        List<IHideDataPointCondition> HideDataPointConditions { get; }

        List<string> HideDeviceTypeConditions { get; }

        List<string> HideProtocolConditions { get; }

        bool HideDeviceTypeFlag { get; }

        bool HideDataPointFlag { get; }

        bool HideProtocolFlag { get; }

        bool UseLogicalOrForDataPointHide { get; }
    }
}
