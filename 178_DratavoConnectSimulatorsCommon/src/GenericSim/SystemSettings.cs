namespace Dratavo.Connect.Simulators.Common.GenericSim
{
    using System.Text.Json.Serialization;

    /// <summary>
    /// Represents comprehensive system configuration settings for printer and network management.
    /// </summary>
    public class SystemSettings
    {
        #region Public Properties

        /// <summary>
        /// Gets or sets the network configuration settings for wireless and network connectivity.
        /// </summary>
        [JsonPropertyName("GeneralNetworkSettings")]
        public GeneralNetworkSettings generalNetworkSettings { get; set; } = new GeneralNetworkSettings();

        /// <summary>
        /// Gets or sets the display configuration settings for printer user interface.
        /// </summary>
        [JsonPropertyName("DisplaySettings")]
        public DisplaySettings display { get; set; } = new DisplaySettings();

        /// <summary>
        /// Gets or sets the audio configuration settings for printer sound and notifications.
        /// </summary>
        [JsonPropertyName("AudioSettings")]
        public AudioSettings audio { get; set; } = new AudioSettings();

        /// <summary>
        /// Gets or sets the power management settings for printer power consumption and management.
        /// </summary>
        [JsonPropertyName("PowerSettings")]
        public PowerSettings power { get; set; } = new PowerSettings();

        /// <summary>
        /// Gets or sets the input device configuration settings for buttons, keyboard, and pairing.
        /// </summary>
        [JsonPropertyName("InputSettings")]
        public InputSettings input { get; set; } = new InputSettings();

        /// <summary>
        /// Gets or sets the printing and emulation settings for printer communication protocols.
        /// </summary>
        [JsonPropertyName("PrintingAndEmulation")]
        public EmulationSettings printingAndEmulation { get; set; } = new EmulationSettings();

        /// <summary>
        /// Gets or sets the time and date configuration settings for printer scheduling.
        /// </summary>
        [JsonPropertyName("TimeSettings")]
        public TimeSettings timeSettings { get; set; } = new TimeSettings();

        /// <summary>
        /// Gets or sets the service management settings for printer software services.
        /// </summary>
        [JsonPropertyName("ServiceManagementSettings")]
        public ServiceManagementSettings serviceManagementSettings { get; set; } = new ServiceManagementSettings();

        /// <summary>
        /// Gets or sets the I/O configuration settings for USB, Ethernet, Bluetooth, and Lock ports.
        /// </summary>
        [JsonPropertyName("IoSettings")]
        public IOSettings ioSettings { get; set; } = new IOSettings();

        /// <summary>
        /// Gets or sets the memory and storage configuration settings for printer memory management.
        /// </summary>
        [JsonPropertyName("MemorySettings")]
        public MemorySettings memorySettings { get; set; } = new MemorySettings();

        /// <summary>
        /// Gets or sets the VII system configuration settings.
        /// </summary>
        [JsonPropertyName("ViiSettings")]
        public VIISettings viiSettings { get; set; } = new VIISettings();

        /// <summary>
        /// Gets or sets the registry configuration settings for printer registration and alarm management.
        /// </summary>
        [JsonPropertyName("RegistrySettings")]
        public RegistrySettings registrySettings { get; set; } = new RegistrySettings();

        /// <summary>
        /// Gets or sets the SOS configuration settings for alarm and milestone notification systems.
        /// </summary>
        [JsonPropertyName("SosSettings")]
        public SOSSettings sosSettings { get; set; } = new SOSSettings();

        /// <summary>
        /// Gets or sets the firewall configuration settings for network security management.
        /// </summary>
        [JsonPropertyName("FirewallSettings")]
        public FirewallSettings firewallSettings { get; set; } = new FirewallSettings();

        /// <summary>
        /// Gets or sets the command configuration settings for printer diagnostics and operations.
        /// </summary>
        [JsonPropertyName("CommandSettings")]
        public CommandSettings commandSettings { get; set; } = new CommandSettings();

        /// <summary>
        /// Gets or sets the XML configuration settings for printer XML mode operations.
        /// </summary>
        [JsonPropertyName("XmlSettings")]
        public XMLSettings xmlSettings { get; set; } = new XMLSettings();

        /// <summary>
        /// Gets or sets the media configuration settings for printer media type and sensor calibration.
        /// </summary>
        [JsonPropertyName("MediaSettings")]
        public MediaSettings mediaSettings { get; set; } = new MediaSettings();

        #endregion
    }
}
