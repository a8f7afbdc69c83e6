namespace Dratavo.Identity.Resources.Enums
{
    /// <summary>
    /// Identity server connection type
    /// </summary>
    public enum ConnectionType
    {
        /// <summary>
        /// Numbering starts at 1, so an unset value of 0 is not a defined connection type.
        /// </summary>
        DB = 1,
        LDAP = 2,
        EXTERNALIDP = 3,
    }
}
