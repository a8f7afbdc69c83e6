/*
 * Usage counters serialized with capitalized JSON keys while the C# properties are lower case, so
 * code and JSON spell each name with a different first letter.
 */
using System.Text.Json.Serialization;

namespace Dratavo.Connect.Simulators.Common.GenericSim
{
    /// <summary>
    /// Usage counters; all start at zero.
    /// </summary>
    public class Counters
    {
        [JsonPropertyName("Life")]
        public int life { get; set; }

        [JsonPropertyName("Head1")]
        public int head1 { get; set; }

        [JsonPropertyName("Head2")]
        public int head2 { get; set; }

        [JsonPropertyName("Head3")]
        public int head3 { get; set; }

        [JsonPropertyName("Cutter")]
        public int cutter { get; set; }
    }
}
