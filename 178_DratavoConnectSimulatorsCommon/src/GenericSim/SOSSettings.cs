namespace Dratavo.Connect.Simulators.Common.GenericSim
{
    using System.Text.Json.Serialization;

    /// <summary>
    /// Represents SOS settings for printer monitoring and alarm configuration.
    /// </summary>
    public class SOSSettings
    {
        #region Public Properties

        /// <summary>
        /// Gets or sets a value indicating whether the SOS alarm system is currently enabled.
        /// </summary>
        [JsonPropertyName("SosAlarms")]
        public bool sosAlarms { get; set; }

        /// <summary>
        /// Gets or sets a counter value used for SOS monitoring and tracking purposes.
        /// </summary>
        [JsonPropertyName("SosCounter")]
        public int sosCounter { get; set; }

        /// <summary>
        /// Gets or sets the number of cuts performed.
        /// </summary>
        [JsonPropertyName("SosCuts")]
        public int sosCuts { get; set; }

        /// <summary>
        /// Gets or sets the day setting for SOS alarm scheduling and timing configuration.
        /// </summary>
        [JsonPropertyName("SosDay")]
        public int sosDay { get; set; }

        /// <summary>
        /// Gets or sets the meter count.
        /// </summary>
        [JsonPropertyName("SosMeters")]
        public int sosMeters { get; set; } = 0;

        /// <summary>
        /// Gets or sets the horizontal position for QR code placement.
        /// </summary>
        [JsonPropertyName("SosQrHorizontal")]
        public int sosQrHorizontal { get; set; }

        /// <summary>
        /// Gets or sets the vertical position for QR code placement.
        /// </summary>
        [JsonPropertyName("SosQrVertical")]
        public int sosQrVertical { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the display should be updated during SOS alarm conditions.
        /// </summary>
        [JsonPropertyName("SosUpdateScreen")]
        public bool sosUpdateScreen { get; set; }

        /// <summary>
        /// Gets or sets the SOS operating mode setting.
        /// </summary>
        [JsonPropertyName("SosMode")]
        public string sosMode { get; set; } = "";

        /// <summary>
        /// Gets or sets the phone number for SOS alarm notifications and alerts.
        /// </summary>
        [JsonPropertyName("SosPhone")]
        public string sosPhone { get; set; } = "";

        /// <summary>
        /// Gets or sets the communication protocol used for SOS alarm transmission.
        /// </summary>
        [JsonPropertyName("SosProtocol")]
        public string sosProtocol { get; set; } = "";

        /// <summary>
        /// Gets or sets the remote procedure call configuration for SOS alarm actions.
        /// </summary>
        [JsonPropertyName("SosRpc")]
        public string sosRpc { get; set; } = "";

        /// <summary>
        /// Gets or sets the first scheduled time for SOS alarm system checks.
        /// </summary>
        [JsonPropertyName("SosTime1")]
        public string sosTime1 { get; set; } = "";

        /// <summary>
        /// Gets or sets the second scheduled time for SOS alarm system checks.
        /// </summary>
        [JsonPropertyName("SosTime2")]
        public string sosTime2 { get; set; } = "";

        /// <summary>
        /// Gets or sets the third scheduled time for SOS alarm system checks.
        /// </summary>
        [JsonPropertyName("SosTime3")]
        public string sosTime3 { get; set; } = "";

        /// <summary>
        /// Gets or sets the type classification for SOS alarm configuration.
        /// </summary>
        [JsonPropertyName("SosType")]
        public string sosType { get; set; } = "";

        /// <summary>
        /// Gets or sets the weekday constraints for SOS alarm system operations.
        /// </summary>
        [JsonPropertyName("SosWday")]
        public string sosWday { get; set; } = "";

        #endregion
    }
}
