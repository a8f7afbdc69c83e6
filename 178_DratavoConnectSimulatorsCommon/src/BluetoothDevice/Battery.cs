using System.Text.Json.Serialization;

namespace Dratavo.Connect.Simulators.Common.BluetoothDevice
{
    /// <summary>
    /// Battery status; the JSON keys are capitalized, unlike most other sections.
    /// </summary>
    public class Battery
    {
        /// <summary>
        /// Starts full; SendDeviceErrorConditionAlert toggles this between 100 and 0.
        /// </summary>
        [JsonPropertyName("Level")] public int Level { get; set; } = 100;

        [JsonPropertyName("Cycles")]
        public int Cycles { get; set; } = 10;

        [JsonPropertyName("FullChgPwrOff")] 
        public bool FullChgPwrOff { get; set; } = true;

        [JsonPropertyName("EcoCharge")] 
        public bool EcoCharge { get; set; } = true;

        [JsonPropertyName("Present")] 
        public bool Present { get; set; } = true;
    }
}
