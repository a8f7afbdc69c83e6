using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.ProtocolDefinitions.Models.Profile
{
    /// <summary>
    /// Defines a Property schema
    /// </summary>
    public interface IProperty
    {
        /// <summary>
        /// Property Identifier
        /// </summary>
        [JsonPropertyName("id")]
        string Id { get; set; }

        /// <summary>
        /// User friendly property name
        /// </summary>
        [JsonPropertyName("name")]
        string Name { get; set; }

        /// <summary>
        /// User friendly long name of the property, or short description
        /// </summary>
        [JsonPropertyName("longName")]
        string LongName { get; set; }

        /// <summary>
        /// The type of the property, every state property will always have ResourceType.Property
        /// </summary>
        [JsonPropertyName("resourceType")]
        ResourceType Type { get; set; }
        
        /// <summary>
        /// if true, the property is inherited from the base property
        /// </summary>
        [JsonPropertyName("isInherited")]
        bool IsInherited { get; set; }
        
        /// <summary>
        /// if true, the property has a conversion
        /// </summary>
        [JsonPropertyName("hasConversion")]
        bool HasConversion { get; set; }
        
        /// <summary>
        /// if true, the property is abstract
        /// </summary>
        [JsonPropertyName("isAbstract")]
        bool IsAbstract { get; set; }
        
        /// <summary>
        /// if true, the property is implemented in iot plugin
        /// </summary>
        [JsonPropertyName("isActionAbstract")]
        bool IsActionAbstract { get; set; }
        
        /// <summary>
        /// List of overrides of the property
        /// </summary>
        [JsonPropertyName("overrides")]
        List<string> Overrides { get; set; }
    }
}
