namespace Dratavo.Identity.Resources.Enums
{
    /// <summary>
    /// All auth types
    /// </summary>
    public enum AuthenticationTypeEnum
    {
        /// <summary>
        /// Anonymous
        /// </summary>
        ANONYMOUS = 0,

        /// <summary>
        /// Basic Auth
        /// </summary>
        BASIC = 1,

         /// <summary>
        /// Negotiate , kerberos
        /// </summary>
        NEGOTIATE = 2
    }
}
