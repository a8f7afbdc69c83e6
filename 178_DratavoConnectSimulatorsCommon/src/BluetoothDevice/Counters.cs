/*
 * Serializes usage counters as a JSON section whose lower camel case keys are fixed by
 * JsonPropertyName.
 */
using System;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.Simulators.Common.BluetoothDevice
{
    /// <summary>
    /// Usage counters, all starting at zero.
    /// </summary>
    public class Counters
    {
        [JsonPropertyName("life")] public int Life { get; set; }

        [JsonPropertyName("head1")] public int Head1 { get; set; }

        [JsonPropertyName("head2")] public int Head2 { get; set; }

        [JsonPropertyName("head3")] public int Head3 { get; set; }

        [JsonPropertyName("cutter")] public int Cutter { get; set; }

        /// <summary>
        /// Set to local time when each instance is created, unless deserialized JSON overwrites it.
        /// </summary>
        [JsonPropertyName("lastCountersDateTime")]
        public DateTime LastCountersDateTime { get; set; } = DateTime.Now;
    }
}
