namespace Dratavo.SurfBrowser.WindowsModern.Model.Configuration
{
    /// <summary>
    /// Kiosk mode section of the payload.
    /// </summary>
    public class KioskModeSettings
    {
        /// <summary>
        /// Null (not set) allows several tabs.
        /// </summary>
        public bool? AllowMultipleTabs { get; set; }
    }
}
