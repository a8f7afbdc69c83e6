#nullable enable

using System;

namespace Dratavo.TelnoNex.DataTypes.Serialization
{
    /// <summary>
    /// Provides ability to create custom field converter for the specific class.
    /// </summary>
    public class DratavoCustomSerializerAttribute : Attribute
    {
        /// <summary>
        /// Serializer type that should be used for this class.
        /// </summary>
        public Type? SerializerType { get; init; }

        /// <summary>
        /// Conditional serializer type that can handle the serialization and deserialization for the type. 
        /// The serializer type to use for the type for which reliability condition is satisfied.
        /// 
        /// This Type must be implement the IDratavoCustomObjectSerializerReliabilityCondition. 
        /// </summary>
        public Type? ConditionalType { get; init; }
    }
}
