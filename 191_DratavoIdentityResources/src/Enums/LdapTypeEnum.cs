namespace Dratavo.Identity.Resources.Enums
{
    /// <summary>
    /// Ldap directory types
    /// </summary>
    public enum LdapTypeEnum
    {
        /// <summary>
        /// Generic
        /// </summary>        
        OTHER = 0,

        /// <summary>
        /// Active Directory
        /// </summary>
        ACTIVEDIRECTORY = 1,

        /// <summary>
        /// Open Directory
        /// </summary>
        OPENDIRECTORY = 2,

        /// <summary>
        /// Domino LDAP Directory Server
        /// </summary>
        DOMINO = 3
    }
}
