namespace Dratavo.SurfBrowser.WindowsModern.Model.Configuration
{
    /// <summary>
    /// Represents the type of authentication to be used in the application.
    /// </summary>
    public enum AuthenticationType
    {
        /// <summary>
        /// Lightweight Directory Access Protocol
        /// </summary>
        LDAP = 0,
        /// <summary>
        /// Identity Provider
        /// </summary>
        IDP = 1
    }
}
