/*
 * Describes a sub-property of a profile property by name, long name and resource type;
 * ProfileProperty stores these keyed by path.
 */
using System.Text.Json.Serialization;

namespace Dratavo.Connect.ProtocolDefinitions.Models.Profile
{
    public class ProfilePropertyDetail
    {
        [JsonPropertyName("name")]
        public string Name { get; set; }
        [JsonPropertyName("longName")]
        public string LongName { get; set; }
        [JsonPropertyName("type")]
        public ResourceType Type { get; set; }

        public override string ToString()
        {
            // Requires Type to be non-null; the format is "name | longName | type".
            return $"{Name} | {LongName} | {Type.Type}";
        }
    }
}
