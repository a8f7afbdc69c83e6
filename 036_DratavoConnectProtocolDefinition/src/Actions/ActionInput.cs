/*
 * Describes one input of an action: its id, display text, type, allowed values and flags for
 * optional and secret inputs. Clone copies it so that its type and value list are independent of
 * the source.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Dratavo.Connect.Common.Extensions;
using Dratavo.Connect.SemanticEngine.Parser;

namespace Dratavo.Connect.ProtocolDefinitions.Models.Actions
{
    public sealed class ActionInput : IActionInput
    {
        [JsonPropertyName("id")]
        public string Id { get; set; }
        [JsonPropertyName("values")]
        public ListOfValues Values { get; set; }
        [JsonPropertyName("type")]
        public ActionInputType Type { get; set; }
        [JsonPropertyName("name")]
        public string Name { get; set; }
        [JsonPropertyName("hint")]
        public string Hint { get; set; }
        [JsonPropertyName("resourceReference")]
        public string ResourceReference { get; set; }
        [JsonPropertyName("optional")]
        public bool Optional { get; set; }
        [JsonPropertyName("secret")]
        public bool Secret { get; set; }
        [JsonPropertyName("argSemanticType")]
        public ArgSemanticType? ArgSemanticType { get; set; }

        public ActionInput Clone()
        {
            // Shallow copy first; the reference members that can be changed in place are replaced
            // below.
            ActionInput clone = (ActionInput)MemberwiseClone();
            // Null stays null; otherwise the type is deep-copied by ActionInputType.Clone.
            clone.Type = Type?.Clone();
            if (Values != null)
            {
                // A new list keeps additions to the clone out of the source, and copying the
                // string references is enough because strings are immutable.
                clone.Values = new ListOfValues();
                clone.Values.Value.AddRange(Values.Value);
            }
            return clone;
        }
    }
}
