/*
 * Represents one property's current value within State, together with its id, names, the id of the
 * profile property it comes from, and the same resource type, inheritance and override metadata
 * that ProfileProperty carries. StateLite keeps only Value from it.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;

using Dratavo.Connect.ProtocolDefinitions.Models.Profile;
using Dratavo.Connect.ProtocolDefinitions.Models.Actions;

namespace Dratavo.Connect.ProtocolDefinitions.Models.State
{
    public class StateProperty : IStateProperty, IProperty
    {
        [DataMember(Name = "id"), JsonPropertyName("id")]
        public string Id { get; set; }
        [DataMember(Name = "name"), JsonPropertyName("name")]
        public string Name { get; set; }
        [DataMember(Name = "value"), JsonPropertyName("value")]
        public string Value { get; set; }
        /// <summary>
        /// Refers to a profile property by id, not by object reference.
        /// </summary>
        [DataMember(Name = "profilePropertyId"), JsonPropertyName("profilePropertyId")]
        public string ProfilePropertyId { get; set; }
        [DataMember(Name = "longName"), JsonPropertyName("longName")]
        public string LongName { get; set; }
        [DataMember(Name = "type"), JsonPropertyName("type")]
        public ResourceType Type { get; set; }
        [DataMember(Name = "isAbstract"), JsonPropertyName("isAbstract")]
        public bool IsAbstract { get; set; }
        [DataMember(Name = "isInherited"), JsonPropertyName("isInherited")]
        public bool IsInherited { get; set; }
        [DataMember(Name = "hasConversion"), JsonPropertyName("hasConversion")]
        public bool HasConversion { get; set; }
        [DataMember(Name = "isActionAbstract"), JsonPropertyName("isActionAbstract")]
        public bool IsActionAbstract { get; set; }
        [DataMember(Name = "overrides"), JsonPropertyName("overrides")]
        public List<string> Overrides { get; set; }

        public override string ToString()
        {
            // E.g. Id "p1", Name "temp", Value "21" gives "stateproperty p1 temp 21"; null members
            // print as empty text.
            return $"stateproperty {this.Id} {this.Name} {this.Value}";
        }
    }
}
