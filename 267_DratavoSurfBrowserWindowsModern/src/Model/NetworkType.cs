namespace Dratavo.SurfBrowser.WindowsModern.Model
{
    /// <summary>
    /// Represents the type of network connection.
    /// </summary>
    public enum NetworkType
    {
        /// <summary>
        /// Unknown network type.
        /// </summary>
        Unknown,

        /// <summary>
        /// Ethernet network type.
        /// </summary>
        Ethernet,

        /// <summary>
        /// Wi-Fi network type.
        /// </summary>
        WiFi,

        /// <summary>
        /// Cellular network type.
        /// </summary>
        Cellular,

        /// <summary>
        /// Other network type.
        /// </summary>
        Other
    }
}
