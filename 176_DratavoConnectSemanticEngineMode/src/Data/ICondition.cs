using System.Text.Json.Serialization;

namespace Dratavo.Connect.SemanticEngine.Models.Data
{
    /// <summary>
    /// The discriminators let JSON restore the concrete condition type. A new implementation must
    /// be registered here, or it cannot be deserialized.
    /// </summary>
    [JsonDerivedType(typeof(RangeCondition), typeDiscriminator: "RangeCondition")]
    [JsonDerivedType(typeof(EnumCondition), typeDiscriminator: "EnumCondition")]
    public interface ICondition
    {
        /// <summary>
        ///     Gets or sets the expression.
        /// </summary>
        /// <value>
        ///     The expression.
        /// </value>
        string Expression { get; set; }

        /// <summary>
        /// Returns the value to use: the input when it is allowed, otherwise a replacement chosen
        /// by the condition.
        /// </summary>
        string Apply(string value);

        /// <summary>
        /// Creates a deep copy of the current instance.
        /// </summary>
        ICondition Clone();
    }
}
