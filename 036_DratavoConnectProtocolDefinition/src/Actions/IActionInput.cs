using Dratavo.Connect.ProtocolDefinitions.Models.Actions;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.SemanticEngine.Parser
{
    /// <summary>
    /// Defines an input for an action
    /// </summary>
    public interface IActionInput
    {
        /// <summary>
        /// Unique identifier which may be used in mappings
        /// </summary>
        [JsonPropertyName("id")]
        string Id { get; set; }

        /// <summary>
        /// List of values which populate an enum input drop down
        /// </summary>
        [JsonPropertyName("values")]
        ListOfValues Values { get; set; }

        /// <summary>
        /// Type of input
        /// </summary>
        [JsonPropertyName("type")]
        ActionInputType Type { get; set; }

        /// <summary>
        /// User friendly name of the input
        /// </summary>
        [JsonPropertyName("name")]
        string Name { get; set; }

        /// <summary>
        /// User friendly hint about the input
        /// </summary>
        [JsonPropertyName("hint")]
        string Hint { get; set; }

        /// <summary>
        /// Reference to object in registry, or direct value if -value is specified.
        /// </summary>
        [JsonPropertyName("resourceReference")]
        string ResourceReference { get; set; }

        /// <summary>
        /// True if it is optional Input otherwise false
        /// </summary>
        [JsonPropertyName("optional")]
        bool Optional { get; set; }

        /// <summary>
        /// If true - this input is sent as secret by service api
        /// </summary>
        [JsonPropertyName("secret")]
        bool Secret { get; set; }

        /// <summary>
        /// Assigns a semantic meaning to an action argument, which determines how it is treated by the Intent engine when understanding intent.
        /// </summary>
        [JsonPropertyName("argSemanticType")]
        ArgSemanticType? ArgSemanticType { get; set; }
    }

    /// <summary>
    /// Defines the input type
    /// </summary>
    public interface IActionInputType
    {
        /// <summary>
        /// Type of input, default is STRING
        /// </summary>
        [JsonPropertyName("type")]
        Common.Definitions.DataTypes.PropertyType Type { get; set; }

        /// <summary>
        /// Default value of an input
        /// </summary>
        [JsonPropertyName("defaultValue")]
        List<string> DefaultValue { get; }

        /// <summary>
        /// If true, input can have value which is equal to comma separated string in the input 
        /// Only allowed on string types
        /// Always false on other input types.
        /// </summary>
        [JsonPropertyName("isList")]
        bool IsList { get; set; }
        
        /// <summary>
        /// List of enum values, for populating the options in dropdown
        /// </summary>
        [JsonPropertyName("enumValues")]
        ProtocolDefinitions.Models.Data.Enum EnumValues { get; set; }

        /// <summary>
        /// Range values for User to enter, should not be specified if an enum input is provided
        /// </summary>
        [JsonPropertyName("rangeValues")]
        ProtocolDefinitions.Models.Data.Range RangeValues { get; set; }

        /// <summary>
        /// Conditional values for User to enter
        /// </summary>
        [JsonPropertyName("conditionValues")]
        List<SemanticEngine.Models.Data.ICondition> ConditionValues { get; set; }

        /// <summary>
        /// Conditional to hide the input field
        /// </summary>
        [JsonPropertyName("hideCondition")]
        SemanticEngine.Models.Hide.IHideCondition HideCondition { get; set; }
        
        /// <summary>
        /// Unit of measure. This field may be used by UI to convert from one reference to another.
        /// </summary>

        [JsonPropertyName("unitOfMeasure")]
        string UnitOfMeasure { get; set; }

        /// <summary>
        /// Maximum length of string, only valid for input type string on property / action. This will be ignored for all other input types.
        /// </summary>
        [JsonPropertyName("maxStringLength")]
        uint? MaxStringLength { get; set; }

        /// <summary>
        /// Maximum size of file, only valid for fileUpload input type. This will be ignored for all other input types.
        /// </summary>
        [JsonPropertyName("maxFileSizeKb")]
        uint? MaxFileSizeKb { get; set; }
        
        /// <summary>
        /// Preferred metric unit of the argument. This is used by the agent to determine the system preferred unit by the user
        /// </summary>
        [JsonPropertyName("preferredMetricUnits")]
        string PreferredMetricUnits { get; set; }
        
        /// <summary>
        /// Preferred imperial unit of measurement. This is used by the agent to determine the system preferred unit by the user
        /// </summary>
        [JsonPropertyName("preferredImperialUnits")]
        string PreferredImperialUnits { get; set; }
    }

    /// <summary>
    /// Holds the entries of an input's value list, serialized under "value". The interface exposes
    /// only a getter, so deserializing through this interface cannot replace the list. Callers add
    /// to the existing list instead, and they must not assume it is non-null until an implementing
    /// type initializes it. The type is reached through the "values" field of IActionInput, which
    /// is declared as ListOfValues; this interface only fixes the JSON name of its single member.
    /// Because the JSON name here is "value" singular while the containing field is "values", a
    /// payload nests as values.value. Renaming either name breaks every stored definition and every
    /// client reading them, since the names are part of the exchanged contract. An empty list is a
    /// valid state and still serializes as an empty array.
    /// </summary>
    public interface IListOfValues
    {
        /// <summary>
        /// Actual list of values.
        /// </summary>
        [JsonPropertyName("value")]
        List<string> Value { get; }
    }
}
