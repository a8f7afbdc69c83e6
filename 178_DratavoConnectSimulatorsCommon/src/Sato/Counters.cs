/*
 * Usage counters for the simulated printer, mixing integer and fractional counts.
 */
using System.Text.Json.Serialization;

namespace Dratavo.Connect.Simulators.Common.Sato

{
    public class Counters
    {
        [JsonPropertyName("head2")]
        public int Head2 { get; set; }

        [JsonPropertyName("head3")]
        public int Head3 { get; set; }

        /// <summary>
        /// Life and Head1 share the same fractional default, while Head2 and Head3 stay at zero.
        /// </summary>
        [JsonPropertyName("life")]
        public double Life { get; set; } = 8014.45833333;

        [JsonPropertyName("head1")]
        public double Head1 { get; set; } = 8014.45833333;

        [JsonPropertyName("cutter")]
        public int Cutter { get; set; } = 52;
    }
}
