/*
 * Serializable models for the simulated printer's info and settings responses.
 */
using System.Text.Json.Serialization;

namespace Dratavo.Connect.Simulators.Common.Sato

{
    public class SatoInfo
    {
        /// <summary>
        /// Creates all six sections, so a SatoInfo built in code has no null sections.
        /// SatoDevice.InitDevice and SendDeviceErrorConditionAlert rely on this.
        /// </summary>
        public SatoInfo()
        {
            this.GeneralInfo = new GeneralInfo();
            this.Status = new Status();
            this.Counters = new Counters();
            this.DeviceOptions = new DeviceOptions();
            this.Network = new Network();
            this.SatoSystem = new SatoSystem();
        }

        /** Printer GeneralInfo **/
        [JsonPropertyName("generalInfo")]
        public GeneralInfo GeneralInfo { get; set; }

        /** Printer Status **/
        [JsonPropertyName("status")]
        public Status Status { get; set; }

        /**Printer Counters**/
        [JsonPropertyName("counters")]
        public Counters Counters { get; set; }

        /**Printer Device Options **/
        [JsonPropertyName("deviceOptions")]
        public DeviceOptions DeviceOptions { get; set; }

        /**Printer Network**/
        [JsonPropertyName("network")]
        public Network Network { get; set; }

        /**Printer System**/
        [JsonPropertyName("system")]
        public SatoSystem SatoSystem { get; set; }

    }

    /// <summary>
    /// Envelope for settings under the JSON key "success". SatoDevice.UpdateSettings writes into
    /// this SettingsDetails instance by reflection.
    /// </summary>
    public class SatoSettings
    {
        [JsonPropertyName("success")]
        public SettingsDetails SettingsDetails { get; set; } = new ();
    }
}
