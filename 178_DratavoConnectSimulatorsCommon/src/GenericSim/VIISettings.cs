namespace Dratavo.Connect.Simulators.Common.GenericSim
{
    using System.Text.Json.Serialization;

    /// <summary>
    /// Represents VII system configuration settings.
    /// </summary>
    public class VIISettings
    {
        #region Public Properties

        /// <summary>
        /// Gets or sets the security mode for VII communication.
        /// </summary>
        [JsonPropertyName("VIISecurityMode")]
        public string viiSecurityMode { get; set; } = "WPA2";

        /// <summary>
        /// Gets or sets the execution mode for VII operations.
        /// </summary>
        [JsonPropertyName("VIIExecutionMode")]
        public string viiExecutionMode { get; set; } = "Auto";

        /// <summary>
        /// Gets or sets the verifier mode setting for VII validation.
        /// </summary>
        [JsonPropertyName("VIIVerifierMode")]
        public string viiVerifierMode { get; set; } = "Enabled";

        /// <summary>
        /// Gets or sets the command channel assignment for VII communication.
        /// </summary>
        [JsonPropertyName("VIICommandChannel")]
        public string viiCommandChannel { get; set; } = "CH1";

        /// <summary>
        /// Gets or sets the feedback channel assignment for VII communication.
        /// </summary>
        [JsonPropertyName("VIIFeedbackChannel")]
        public string viiFeedbackChannel { get; set; } = "CH2";

        /// <summary>
        /// Gets or sets the image channel assignment for VII image transmission.
        /// </summary>
        [JsonPropertyName("VIIImageChannel")]
        public string viiImageChannel { get; set; } = "CH3";

        #endregion
    }
}
