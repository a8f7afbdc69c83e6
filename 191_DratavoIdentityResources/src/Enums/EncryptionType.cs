namespace Dratavo.Identity.Resources.Enums
{
    /// <summary>
    /// LDAP encryption type mapping for LK: ENCRYPTIONTYPE
    /// </summary>
    public enum EncryptionType
    {
        /// <summary>
        /// The value 0 is the default, so an unset field reads as no encryption.
        /// </summary>
        None = 0,
        /// <summary>
        /// The numbers mirror the ENCRYPTIONTYPE lookup and must not change.
        /// </summary>
        Ssl = 1
    }
}
