using System;

namespace Dratavo.TelnoNex.DataTypes.Serialization
{
    /// <summary>
    /// Indicates that a field or property shall be serialized.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class DratavoDataMemberAttribute : Attribute
    {
        /// <summary>
        /// Gets or sets the explicit serialization order for the member.
        /// </summary>
        public int Key { get; init; } = int.MaxValue;
    }
}
