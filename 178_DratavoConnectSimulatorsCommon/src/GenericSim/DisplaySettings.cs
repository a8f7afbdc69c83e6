/*
 * Holds display, menu and language settings mapped to JSON keys, each with a default that applies
 * when its key is absent.
 */
using System.Text.Json.Serialization;

namespace Dratavo.Connect.Simulators.Common.GenericSim
{
    /// <summary>
    /// The timing and brightness values use different types: backlightAutoOnTimer is the text "30",
    /// while displayBrightness (80) and screenTimeout (300) are ints.
    /// </summary>
    public class DisplaySettings
    {
        [JsonPropertyName("BacklightAutoOnTimer")]
        public string backlightAutoOnTimer { get; set; } = "30";

        [JsonPropertyName("BacklightMode")]
        public string backlightMode { get; set; } = "Auto";

        /// <summary>
        /// menuLanguage, displayLanguage and displayLanguageWebPage are three separate keys. Each
        /// defaults to English, and nothing here ties them to one another.
        /// </summary>
        [JsonPropertyName("MenuLanguage")]
        public string menuLanguage { get; set; } = "English";

        [JsonPropertyName("MenuMode")]
        public string menuMode { get; set; } = "Standard";

        [JsonPropertyName("TopLevelMenu")]
        public string topLevelMenu { get; set; } = "Main";

        [JsonPropertyName("DisplayBrightness")]
        public int displayBrightness { get; set; } = 80;

        [JsonPropertyName("IdleInformation")]
        public string idleInformation { get; set; } = "Standby";

        [JsonPropertyName("TimeFormat")]
        public string timeFormat { get; set; } = "24-hour";

        /// <summary>
        /// dateFormat and timeFormat are stored as text labels; nothing in this class parses or
        /// applies them.
        /// </summary>
        [JsonPropertyName("DateFormat")]
        public string dateFormat { get; set; } = "YYYY-MM-DD";

        [JsonPropertyName("MenuAccess")]
        public string menuAccess { get; set; } = "Enabled";

        [JsonPropertyName("InformationAccess")]
        public string informationAccess { get; set; } = "Enabled";

        [JsonPropertyName("ScreenTimeout")]
        public int screenTimeout { get; set; } = 300;

        [JsonPropertyName("FeedKeyAccess")]
        public bool feedKeyAccess { get; set; } = true;

        [JsonPropertyName("DisplayLanguage")]
        public string displayLanguage { get; set; } = "English";

        [JsonPropertyName("DisplayLanguageWebPage")]
        public string displayLanguageWebPage { get; set; } = "English";

        [JsonPropertyName("KeyboardInput")]
        public string keyboardInput { get; set; } = "QWERTY";
    }
}
