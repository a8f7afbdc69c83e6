/*
 * Flash and RAM figures as four independent ints. The available and free values are neither
 * derived from nor checked against the totals.
 */
using System.Text.Json.Serialization;

namespace Dratavo.IoT.Simulators.Common.GenericSim
{
    public class MemorySettings
    {
        [JsonPropertyName("FlashMemoryAvailable")]
        public int FlashMemoryAvailable { get; set; } = 512;

        [JsonPropertyName("FlashMemoryTotal")]
        public int FlashMemoryTotal { get; set; } = 2048;

        [JsonPropertyName("TotalRAM")]
        public int TotalRAM { get; set; } = 4096;

        [JsonPropertyName("FreeRAM")]
        public int FreeRAM { get; set; } = 1024;
    }
}
