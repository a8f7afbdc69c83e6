/*
 * Plain JSON holders for the applications section: Applications nests four sections under the keys
 * szpl, stcl, sdpl and sepl, and each section has a single rotation setting.
 */
using System.Text.Json.Serialization;

namespace Dratavo.Connect.Simulators.Common.BluetoothDevice
{
    public class Applications
    {
        [JsonPropertyName("szpl")] public SZPL SZPL { get; set; }

        [JsonPropertyName("stcl")] public STCL STCL { get; set; }

        [JsonPropertyName("sdpl")] public SDPL SDPL { get; set; }

        [JsonPropertyName("sepl")] public SEPL SEPL { get; set; }
    }

    public class SZPL
    {
        [JsonPropertyName("rotation")] public int Rotation { get; set; }
    }

    public class STCL
    {
        /// <summary>
        /// Unlike the other three sections, this rotation is a string, defaulting to "r0"; the
        /// integer ones default to 0.
        /// </summary>
        [JsonPropertyName("rotation")] public string Rotation { get; set; } = "r0";
    }

    public class SDPL
    {
        [JsonPropertyName("labelRotation")] public int LabelRotation { get; set; }
    }

    public class SEPL
    {
        [JsonPropertyName("labelRotation")] public int LabelRotation { get; set; }
    }
}
