using System;

namespace Dratavo.TelnoNex.DataTypes.Serialization
{
    /// <summary>
    /// Specifies that the class defines or implements a serializable type.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DratavoDataContractAttribute : Attribute
    {
        /// <summary>
        /// When <see langword="true" />, indicates that only fields or properties that have the <see cref="DratavoDataMemberAttribute"/> applied
        /// are serialized. Otherwise, all properties and fields are serialized.
        /// </summary>
        public bool DataMemberOnly { get; init; }

        /// <summary>
        /// When <see langword="true" />, indicates whether to serialize fields and properties defined in the base types 
        /// when the type declares its own data contract.
        /// </summary>
        public bool DeclaredOnly { get; init; }

        /// <summary>
        /// When <see langword="true" />, indicates whether the type name is serialized in addition to the member names.
        /// </summary>
        public bool SerializeKey { get; init; }
    }
}
