using System.Diagnostics.CodeAnalysis;

namespace Dratavo.XTSocket.Transform.Enums
{
    /// <summary>
    /// Defines all possible schema keys and its respective values
    /// </summary> 
    public enum SchemaKeys
    {
        /// <summary>
        /// The return value of the source code method that provides business logic 
        /// for generation of schema items and publishing of the  Web application returns value.
        ///
        /// This will inform the Host Manager Client (the consumer of the webkit service provider)
        /// or MAM Agent how to handle the data being provided. Schema return types are defined
        /// based on strongly typed primitives. There are five possible values:
        /// </summary>
        returnType,
        /// <summary>
        /// Any UI field defined in the schema should have a unique description. This description will be used to allow IT staff to
        /// provide contextual grouping and sorting within the policy interface. This field is required.
        /// </summary>
        description,
        /// <summary>
        /// This key is required for any message that will require parameters.
        /// The value of this key must be a JSON object that describes the arguments and their returnType.
        /// </summary>
        arguments,
        /// <summary>
        /// This classifies the purpose of the data being provided by the client service. This field is
        /// required and populated with the <see cref="FeatureType"/> of the relevant data.
        /// </summary>
        featureType,
        /// <summary>
        /// This key is required for values of returnType "ARRAY" and must be a JSON object containing
        /// a valid returnType for its valid values.
        /// </summary>
        /// <example>
        /// {
        ///     "item": {
        ///         "returnType": "STRING"
        ///     }
        /// }
        /// </example>
        item,
        /// <summary>
        /// The schema for custom or complex data structures. This is valid only when there are multiple attributes to send for one feature
        /// This key can be used in place of "returnType" so ensure that either returnType or reference is provided.
        /// If "reference" is used, then the reference uri must be valid and resolvable by lookup inside the JSON object with keys that match
        /// all the text after the "#" symbol.
        /// </summary>
        /// <example>
        /// {
        ///     "reference": "#/properties/weather/properties/current/properties/temperature"
        /// }
        /// </example>
        reference
    }
}
