namespace Dratavo.Identity.Resources.Enums
{
    /// <summary>
    /// All basic auth header types
    /// </summary>
    public enum BasicAuthenticationHeaderTypes
    {
        /// <summary>
        /// Basic Auth
        /// </summary>
        Rfc6749 = 0,

        /// <summary>
        /// QueryString
        /// </summary>
        Rfc2617 = 1
    }
}
