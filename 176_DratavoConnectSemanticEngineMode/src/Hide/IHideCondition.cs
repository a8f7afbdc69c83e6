using System.Text.Json.Serialization;

namespace Dratavo.Connect.SemanticEngine.Models.Hide
{
    /// <summary>
    /// HideCondition is the only registered implementation for JSON.
    /// </summary>
    [JsonDerivedType(typeof(HideCondition), typeDiscriminator: "HideCondition")]
    public interface IHideCondition
    {

        /// <summary>
        ///     Returns whether the device/protocol has to be hidden based on the device/protocol with default data
        /// </summary>
        List<IHideDataPointCondition> HideDataPointConditions { get; }

        /// <summary>
        ///     Returns whether the device has to be hidden based on the device/protocol with default data
        /// </summary>
        List<string> HideDeviceTypeConditions { get; }

        /// <summary>
        ///     Returns whether the device/protocol transport has to be hidden based on the device/protocol with default data
        /// </summary>
        List<string> HideProtocolConditions { get; }

        /// <summary>
        /// Whether hiding by device type applies.
        /// </summary>
        bool HideDeviceTypeFlag { get; }

        /// <summary>
        /// Whether hiding by data point conditions applies.
        /// </summary>
        bool HideDataPointFlag { get; }

        /// <summary>
        /// Whether hiding by protocol applies.
        /// </summary>
        bool HideProtocolFlag { get; }

        /// <summary>
        /// When true, any one data point condition hides. Otherwise, by the name, all of them must
        /// match.
        /// </summary>
        bool UseLogicalOrForDataPointHide { get; }

    }
}
