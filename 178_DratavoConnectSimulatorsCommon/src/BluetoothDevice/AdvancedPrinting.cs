/*
 * Holds the advanced print options as JSON-mapped properties with simulator defaults. The
 * serializer or the device constructor fills it.
 */
using System.Text.Json.Serialization;

namespace Dratavo.Connect.Simulators.Common.BluetoothDevice
{
    /// <summary>
    /// Advanced print options serialized under the printing "advanced" key.
    /// </summary>
    public class AdvancedPrinting
    {
        [JsonPropertyName("labelNearEnd")] public bool LabelNearEnd { get; set; } = true;

        /// <summary>
        /// HeadCheck is free text, and nothing here limits which values it may take.
        /// </summary>
        [JsonPropertyName("headCheck")]
        public string HeadCheck { get; set; } = "NONE";

        [JsonPropertyName("checkMediaSize")]
        public bool CheckMediaSize { get; set; } = true;

        [JsonPropertyName("headCheckPages")]
        public int HeadCheckPages { get; set; } = 1000;
    }
}
