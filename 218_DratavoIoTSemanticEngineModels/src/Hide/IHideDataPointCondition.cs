/*
 * Condition on one referenced data point, given as an optional boolean value, a range constraint
 * or an enumeration constraint. JSON reads it as HideDataPointCondition.
 */
using System.Text.Json.Serialization;
using Dratavo.IoT.SemanticEngine.Models.Data;

namespace Dratavo.IoT.SemanticEngine.Models.Hide
{
    [JsonDerivedType(typeof(HideDataPointCondition), typeDiscriminator: nameof(HideDataPointCondition))]
    public interface IHideDataPointCondition
    {
        string DataPointReferenceId { get; }

        bool? BooleanValue { get; }

        ISimpleTypeRangeConstraint Range { get; }

        ISimpleTypeEnumConstraint Enumeration { get; }
    }
}
