using System.Text.Json.Serialization;
using Dratavo.Connect.SemanticEngine.Models.Data;

namespace Dratavo.Connect.SemanticEngine.Models.Hide
{
    /// <summary>
    /// The discriminator lets this condition round-trip through JSON.
    /// </summary>
    [JsonDerivedType(typeof(HideDataPointCondition), typeDiscriminator: "HideDataPointCondition")]
    public interface IHideDataPointCondition
    {

        /// <summary>
        ///     Returns whether the device/protocol has to be hidden based on the device/protocol with default data
        /// </summary>
        string DataPointReferenceId { get; }

        /// <summary>
        ///     Returns whether the device/protocol has to be hidden based on the device/protocol with default data
        /// </summary>
        bool? BooleanValue { get; }


        /// <summary>
        ///     Returns whether the device/protocol datapoint has to be hidden based on the device/protocol with default data in the
        ///     defined range.
        /// </summary>
        ISimpleTypeRangeConstraint Range { get; }

        /// <summary>
        ///     Returns whether the device/protocol datapoint has to be hidden based on the device/protocol with default data in the
        ///     defined enum.
        /// </summary>
        ISimpleTypeEnumConstraint Enumeration { get; }
    }
}
