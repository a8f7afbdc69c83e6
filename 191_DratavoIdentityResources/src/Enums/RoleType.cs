namespace Dratavo.Identity.Resources.Enums
{
    /// <summary>
    /// Role type enum
    /// </summary>
    public enum RoleType
    {
        /// <summary>
        /// IDENTITY ROLE
        /// </summary>
        IDENTITYROLE = 1,

        /// <summary>
        /// TANENT ROLE CREATED BY IDENTITY ADMIN
        /// </summary>
        TANENTROLECREATEDBYIDENTITYADMIN = 2,

        /// <summary>
        /// TANENT ROLE CREATED BY TANENT ADMIN
        /// </summary>
        TANENTROLECREATEDBYTANENTADMIN = 3
    }
}
