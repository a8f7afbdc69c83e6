/*
 * Flattened form of State that keeps only each property's value keyed by property id, plus the
 * semantic tags. Both collections are always created, so readers never see null after
 * construction.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;
using Dratavo.Connect.Common.Definitions.DataTypes;


namespace Dratavo.Connect.ProtocolDefinitions.Models.State
{
    /// <summary>
    /// Immutable state
    /// </summary>
    public class StateLite
    {
        [DataMember(Name = "properties"), JsonPropertyName("properties")]
        public Dictionary<string, string> Properties { get; set; }
        [JsonPropertyName("semanticTags")]
        public List<SemanticTag> SemanticTags { get; set; }

        public StateLite()
        {
            Properties = new Dictionary<string, string>();
            SemanticTags = new List<SemanticTag>();
        }

        public StateLite(State stateHeavy) : this()
        {
            // A null source yields empty properties and tags.
            if (stateHeavy != null)
            {
                foreach (var pair in stateHeavy.Properties)
                {
                    // Keys come from a dictionary and so cannot repeat; every StateProperty in the
                    // source must be non-null.
                    Properties[pair.Key] = pair.Value.Value;
                }

                // Tags are copied into a new list, but the tag objects themselves are shared with
                // the source.
                stateHeavy.SemanticTags?.ForEach(tag => SemanticTags.Add(tag));
            }
        }
    }
}
