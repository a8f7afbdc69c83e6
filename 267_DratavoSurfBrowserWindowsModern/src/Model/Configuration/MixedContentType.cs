namespace Dratavo.SurfBrowser.WindowsModern.Model.Configuration
{
    /// <summary>
    /// Represents the type of mixed content handling in the browser.
    /// </summary>
    public enum MixedContentType
    {
        /// <summary>
        /// Never allow mixed content.
        /// </summary>
        NeverAllow = 0,

        /// <summary>
        /// Always allow mixed content.
        /// </summary>
        AlwaysAllow = 1,

        /// <summary>
        /// Use compatibility mode for mixed content.
        /// </summary>
        CompatibilityMode = 2
    }
}
